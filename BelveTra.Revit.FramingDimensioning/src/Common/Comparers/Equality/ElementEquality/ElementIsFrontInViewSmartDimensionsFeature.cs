/*
 * Decides whether an element is shown front-on in a view and hands that test to the front-in-view
 * comparers. The view's normal is fixed at construction; each test compares it with the direction
 * ElementDirectionProvider gives for the element.
 */
using BelveTra.Common.Model;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Model.DTOs;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.FramingDimensioning.Common.Comparers.Equality.ElementEquality
{
    public class ElementIsFrontInViewSmartDimensionsFeature 
    {
        private readonly ElementDirectionProvider _directionProvider;

        public ElementIsFrontInViewSmartDimensionsFeature(View view)
        {
            // Cross product of the view's right and up directions, normalized: a unit vector
            // perpendicular to the view plane.
            _directionProvider = new ElementDirectionProvider(view.RightDirection.CrossProduct(view.UpDirection).Normalize());
        }

        public bool IsElementFrontInView(ElementOrLinkedElement el)
        {
            return !VectorUtils.IsVectorsEqual(_directionProvider._viewDirection, _directionProvider.Provide(el));
        }

        public bool IsElementFrontInView(Element el)
        {
            // Wraps a plain element with its own document so both overloads share one direction
            // lookup.
            return !VectorUtils.IsVectorsEqual(_directionProvider._viewDirection, _directionProvider.Provide(new ElementOrLinkedElement(el, el?.Document)));
        }

        public void InitIfNeeded(DisplayModel<ElementComparerModel> valueProvider)
        {
            // The two checks are independent and any other comparer type is left as is; the method
            // group binds to the overload that matches each field's delegate type.
            if (valueProvider?.Value?.ElementComparer is ElementIsFrontInViewEqualityComparer)
            {
                var c = valueProvider.Value.ElementComparer as ElementIsFrontInViewEqualityComparer;
                c.IsElementFrontInView = IsElementFrontInView;
            }
            if (valueProvider?.Value?.ElementComparer is ElementIsFrontInViewEqualityComparerElement)
            {
                var c = valueProvider.Value.ElementComparer as ElementIsFrontInViewEqualityComparerElement;
                c.IsElementFrontInView = IsElementFrontInView;
            }
        }
    }
}
