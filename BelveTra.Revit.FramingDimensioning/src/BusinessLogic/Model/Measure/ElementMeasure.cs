/*
 * Abstract base for a measure of one element: it passes the view's horizontal and vertical
 * directions to ElementMeasureBase and keeps the measured element plus an optional list of nested
 * elements, which stays null when the caller passes none.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using System.Collections.Generic;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public abstract class ElementMeasure : ElementMeasureBase
    {
        public ElementMeasure(ElementOrLinkedElement instance, XYZ viewX, XYZ viewY, List<ElementOrLinkedElement> nestedElements = null) : base(viewX, viewY)
        {
            this.Element = instance;
            this.NestedElements = nestedElements;
        }
        public ElementOrLinkedElement Element { get; private set; }
        public List<ElementOrLinkedElement> NestedElements { get; private set; }
    }
}
