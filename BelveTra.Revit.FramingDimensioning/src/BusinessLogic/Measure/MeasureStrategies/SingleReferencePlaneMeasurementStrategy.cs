/*
 * Narrows the reference-plane strategy to one family reference type chosen at construction; the
 * override keeps only candidate lines whose reference reports that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    /// <summary>
    /// Selects reference planes whose family reference type exactly equals one configured type;
    /// planes of every other type are ignored.
    /// </summary>
    public class SingleReferencePlaneMeasurementStrategy : ReferencePlanesMeasurementStrategy
    {
        /// <summary>
        /// Set once in the constructor and never changed, so one instance always filters for the
        /// same type.
        /// </summary>
        private readonly FamilyInstanceReferenceType _familyInstanceReferenceType;

        public SingleReferencePlaneMeasurementStrategy(FamilyInstanceReferenceType familyInstanceReferenceType,
            XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(measureDirection,
            measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
            _familyInstanceReferenceType = familyInstanceReferenceType;
        }

        protected override List<Tuple<Line, Tuple<Transform, XYZ>>> GetReferencePlaneLines(
            IEnumerable<Tuple<Line, Tuple<Transform, XYZ>>> lines,
            FamilyInstance fi)
        {
            // When no line matches, or the input is empty, the result is an empty list rather than
            // null.
            return lines.Where(x =>
                    fi.GetReferenceType(x.Item1.Reference) == _familyInstanceReferenceType)
                .ToList();
        }
    }
}
