/*
 * Picks, for each measurement, whichever of two fixed end points lies on the same side of their
 * midpoint as the measurement's center, judged along the line that joins them.
 */
using System.Collections.Generic;

using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public class SideProviderByCenter : IMeasurementSideProvider
    {
        /// <summary>
        /// Координаты конечной точки первой стороны.
        /// </summary>
        private XYZ _side1;

        /// <summary>
        /// Координаты конечной точки второй стороны.
        /// </summary>
        private XYZ _side2;

        private Line _lineForProjection;

        /// <summary>
        /// Компаратор точек.
        /// </summary>
        private IEqualityComparer<XYZ> _pointEqualityComparer;

        public SideProviderByCenter(XYZ side1, XYZ side2)
        {
            _side1 = side1;
            _side2 = side2;
            // An unbound line through side1, pointing toward side2.
            _lineForProjection = Line.CreateUnbound(side1, (side2 - side1).Normalize());
            _pointEqualityComparer = new PointEqualityComparer();
        }

        public XYZ Provide(Measurement measurement)
        {
            // Example: side1 (0,0,0), side2 (10,0,0). A center projecting to x=7 gives direction
            // (1,0,0), equal to the line direction, so side2 is returned; at x=3 it gives
            // (-1,0,0), so side1.
            var pointOnLine = ProjectionUtils.GetPointProjected(_lineForProjection, measurement.Center);
            var direction = (pointOnLine - ((_side1 + _side2) / 2)).Normalize();

            return _pointEqualityComparer.Equals(direction, _lineForProjection.Direction) ? _side2 : _side1;
        }
    }
}
