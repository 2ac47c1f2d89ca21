/*
 * Selects the Left reference type for the shared single-reference-plane strategy and forwards the
 * measure and order directions, view, total flag and section flag unchanged to the base
 * constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class LeftReferencePlaneMeasurementStrategy : SingleReferencePlaneMeasurementStrategy
    {
        public LeftReferencePlaneMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(
            FamilyInstanceReferenceType.Left, measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }
    }
}
