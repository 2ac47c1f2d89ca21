/*
 * Chooses the dimension reference for an element's location line. GetReference pairs every line of
 * the element instance with its own transform, maps each line's direction into model space through
 * the link transform, and projects that direction onto the view plane. It then takes the first
 * line with a reference that runs parallel to the measure direction, and falls back to one
 * parallel to the element's view direction. The chosen reference goes through the element's
 * reference converter, and null is returned when no line qualifies.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class LocationLineMeasureReferenceRule : IMeasureReferenceRule
    {
        readonly IEqualityComparer<XYZ> _pointEqualityComparer;
        readonly Plane _viewPlane;
        readonly View _view;

        public LocationLineMeasureReferenceRule(Plane viewPlane, View view)
        {
            _pointEqualityComparer = new PointEqualityComparer();
            _viewPlane = viewPlane;
            _view = view;
        }

        public Reference GetReference(ElementMeasure measurable, XYZ measureDirection, XYZ measureOrderDirection)
        {
            var viewDirection = measurable.ViewDirection;
            var transform = measurable.Element.GetLinkedTransform();
            var lines =

            from tp in measurable.Element.Instance.GetLinesAntTransformsAll(out var trOut, true, _view)
            let l = tp.Item1
            let trInv = tp.Item2
            let tr = transform.Multiply(trInv)
            let direction = GetProjectedDirection(tr.OfVector(l.Direction), _viewPlane)
            select Tuple.Create(l, direction);

            var line = lines.FirstOrDefault(l => measureDirection.IsParallel(l.Item2) && l.Item1.Reference != null);
            line = line ?? lines.FirstOrDefault(l => viewDirection.IsParallel(l.Item2) && l.Item1.Reference != null);

            return line == null ? null : measurable.Element.GetReferenceConverter()(line.Item1.Reference);
        }

        /// <summary>
        /// The plane given by the view strategy passes through the origin, so projecting the vector
        /// as a point removes its component along the normal.
        /// </summary>
        XYZ GetProjectedDirection(XYZ direction, Plane viewPlane)
        {
            var po = viewPlane.Project(direction);
            // A direction along the plane normal projects to zero and cannot be normalized, so it
            // is kept unchanged; e.g. with normal (0,0,1), the direction (0,0,1) stays (0,0,1).
            return _pointEqualityComparer.Equals(po, XYZ.Zero) ? direction : po.Normalize();
        }
    }
}
