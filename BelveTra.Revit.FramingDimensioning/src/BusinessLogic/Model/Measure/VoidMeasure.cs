/*
 * Measure for a void element built from its lines: SetModelLines collects the lines and transforms
 * of the element geometry without a view, keeping only lines that carry a reference, and this runs
 * before Initialize.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class VoidMeasure : ElementMeasure
    {
        private ICollection<Tuple<Line, Transform>> _modelLines;

        public VoidMeasure(ElementOrLinkedElement element, XYZ viewX, XYZ viewY) : base(element, viewX, viewY)
        {
            SetModelLines(element);
            this.Initialize();
        }

        private void SetModelLines(ElementOrLinkedElement element)
        {
            var t = Transform.Identity;

            // Lines without a reference are dropped because a dimension cannot attach to them.
            _modelLines = LineUtils.GetLinesAntTransformsAll(element.Instance, out t, true, null).Where(l => l.Item1.Reference != null).ToList();
        }
    }
}
