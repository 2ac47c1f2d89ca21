/*
 * Narrows the candidate lines handed over by ReferencePlanesMeasurementStrategy to those whose
 * reference the family instance reports as a center reference plane, and leaves the rest of
 * measuring to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class CenterReferencePlaneMeasurementStrategy : ReferencePlanesMeasurementStrategy
    {
        public CenterReferencePlaneMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }

        /// <summary>
        /// Only each line's Reference is inspected, and the transform and projected direction pass
        /// through untouched; the result is a new list, which is empty when no line qualifies.
        /// </summary>
        protected override List<Tuple<Line, Tuple<Transform, XYZ>>> GetReferencePlaneLines(
            IEnumerable<Tuple<Line, Tuple<Transform, XYZ>>> lines, FamilyInstance fi)
        {
            return lines.Where(x =>
                fi.GetReferenceType(x.Item1.Reference).IsCenterReferencePlane()).ToList();
        }
    }
}
