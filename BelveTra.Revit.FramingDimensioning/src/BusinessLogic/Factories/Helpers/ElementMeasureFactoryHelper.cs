/*
 * Bundles one element to be measured with the inputs a measurement factory needs: the element
 * wrapper, a face callback, the view's X and Y directions and the view. The constructor that takes
 * nested data chains to the main constructor with the top-most parent element, then keeps the
 * nested element list. When the helper is built from a single element, that list stays null.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers
{
    public class ElementMeasureFactoryHelper
    {
        public Element Instance { get; private set; }
        public LinkedElementData LinkedInstance { get; private set; }

        public ElementOrLinkedElement ElementOrLinkedElement;
        public List<ElementOrLinkedElement> NestedElements;

        /// <summary>
        /// When the element's document is linked into curDocument, this picks the first link
        /// instance whose loaded document has the same PathName. Links with no loaded document are
        /// passed over by the null-conditional, and FirstOrDefault hands null to LinkedElementData
        /// when no link matches.
        /// </summary>
        public ElementMeasureFactoryHelper (ElementOrLinkedElement instance, Func<Element, ICollection<FaceAndTransfom>> facesProvider,
            XYZ viewX, XYZ viewY, Document curDocument, View view)
        {
            ElementOrLinkedElement = instance;
            Instance = instance.Instance;
            FacesProvider = facesProvider;
            ViewX = viewX;
            ViewY = viewY;
            if (instance.Instance.IsElementLinked(curDocument))
            {
                var link = curDocument.GetLinkedDocumentsInstances().Cast<RevitLinkInstance>().FirstOrDefault(x => x.GetLinkDocument()?.PathName == instance.Instance.Document.PathName);
                LinkedInstance = new LinkedElementData(instance.Instance, link);
            }
            View = view;
        }

        public ElementMeasureFactoryHelper(SystemMeasurementInfoFactoryByConfiguration.NestedElementData nested, Func<Element, ICollection<FaceAndTransfom>> facesProvider,
            XYZ viewX, XYZ viewY, Document curDocument, View view) : this (nested?.MostParentElement, facesProvider, viewX, viewY, curDocument, view)
        {
            NestedElements = nested?.NestedElements;
        }

        /// <summary>
        /// Stored as given; nothing in this class invokes it.
        /// </summary>
        public Func<Element, ICollection<FaceAndTransfom>> FacesProvider { get; private set; }
        public XYZ ViewX { get; private set; }
        public XYZ ViewY { get; private set; }
        public View View { get; private set; }

    }
}
