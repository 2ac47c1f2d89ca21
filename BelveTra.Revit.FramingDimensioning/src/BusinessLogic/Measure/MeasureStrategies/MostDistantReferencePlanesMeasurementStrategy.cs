/*
 * Narrows a family instance's reference lines to those on named reference planes before the base
 * reference-plane strategy uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class MostDistantReferencePlanesMeasurementStrategy : ReferencePlanesMeasurementStrategy
    {
        public MostDistantReferencePlanesMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, 
            View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) 
            : base(measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        { }

        /// <summary>
        /// Keeps the lines, in input order, whose reference type from fi.GetReferenceType satisfies
        /// IsNamedReferencePlane; if none match, the result is an empty list.
        /// </summary>
        protected override List<Tuple<Line, Tuple<Transform, XYZ>>> GetReferencePlaneLines(IEnumerable<Tuple<Line, Tuple<Transform, XYZ>>> lines, FamilyInstance fi)
        {
            List<Tuple<Line, Tuple<Transform, XYZ>>> rpLines = lines
                .Where(x => fi.GetReferenceType(x.Item1.Reference).IsNamedReferencePlane()).ToList();

            return rpLines;
        }
    }
}
