/*
 * Selects the Bottom reference type for the shared single-reference-plane strategy and forwards
 * the measure and order directions, view, total flag and section flag unchanged to the base
 * constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class BottomReferencePlaneMeasurementStrategy : SingleReferencePlaneMeasurementStrategy
    {
        public BottomReferencePlaneMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(
            FamilyInstanceReferenceType.Bottom, measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }
    }
}
