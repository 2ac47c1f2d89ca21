/*
 * Counts, for each measurement, how many earlier measurements had the same position once
 * FirstMeasure is projected onto a plane normal to OrderDirection and then onto one normal to
 * Direction × OrderDirection. Positions are compared with XYZEqualityComparer, and the counts last
 * as long as the manager instance.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class SameNearestElementMoveToSidesManager
    {
        private readonly Dictionary<XYZ, int> _sameMeasurementPositionMap =
            new Dictionary<XYZ, int>(new XYZEqualityComparer());
        int Offset = 0;

        public int GetOffset(Measurement measurement)
        {
            XYZ dirOfOrder = measurement.Direction.CrossProduct(measurement.OrderDirection).Normalize();
            Plane plane = PlaneUtils.NewPlane(measurement.OrderDirection, XYZ.Zero);
            XYZ p = plane.PointProjectionOnPlane(measurement.FirstMeasure);
            Plane plane1 = PlaneUtils.NewPlane(dirOfOrder, XYZ.Zero);
            p = plane1.PointProjectionOnPlane(p);

            // The first call for a position returns 0, the next 1, then 2.
            if (!this._sameMeasurementPositionMap.ContainsKey(p))
            {
                this._sameMeasurementPositionMap.Add(p, 0);
            }

            int i = this._sameMeasurementPositionMap[p];
            this._sameMeasurementPositionMap[p] = this._sameMeasurementPositionMap[p] + 1;
            return i;
        }
    }
}
