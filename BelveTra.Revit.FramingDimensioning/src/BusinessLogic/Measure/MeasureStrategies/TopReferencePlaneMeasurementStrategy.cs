/*
 * Selects the Top reference type for the shared single-reference-plane strategy and forwards the
 * measure and order directions, view, total flag and section flag unchanged to the base
 * constructor.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class TopReferencePlaneMeasurementStrategy : SingleReferencePlaneMeasurementStrategy
    {
        public TopReferencePlaneMeasurementStrategy(XYZ measureDirection, XYZ measureOrderDirection, View view = null, bool isMeasuringTotal = false, bool isSectionMeasurement = false) : base(
            FamilyInstanceReferenceType.Top, measureDirection, measureOrderDirection, view, isMeasuringTotal, isSectionMeasurement)
        {
        }
    }
}
