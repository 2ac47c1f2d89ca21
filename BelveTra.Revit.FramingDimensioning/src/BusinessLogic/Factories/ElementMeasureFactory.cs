using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.Common.Factories;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories
{
    /// <summary>
    /// The measure of one element by its faces: a rebar by its lines, an element of a linked model
    /// by its faces moved into the host model. An element without faces (a grid, a level) gives a
    /// measure without extents, measured by its location line.
    /// </summary>
    public class ElementMeasureFactory : IFactory<ElementWithFaceMeasure, ElementMeasureFactoryHelper>
    {
        public ElementWithFaceMeasure Create(ElementMeasureFactoryHelper helper)
        {
            if (helper.Instance is Rebar || helper.Instance is RebarInSystem)
            {
                return new RebarWithLinesMeasure(helper.ElementOrLinkedElement, helper.FacesProvider, helper.ViewX, helper.ViewY, helper.View);
            }
            if (helper.ElementOrLinkedElement.LinkedInstance != null)
            {
                return new LinkedElementWithFaceMeasure(helper.ElementOrLinkedElement, helper.FacesProvider, helper.ViewX, helper.ViewY, helper.View);
            }
            return new ElementWithFaceMeasure(helper.ElementOrLinkedElement, helper.FacesProvider, helper.ViewX, helper.ViewY, helper.View, true, helper.NestedElements);
        }
    }
}
