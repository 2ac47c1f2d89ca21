/*
 * Contract for joining two measurements into a single resulting measurement.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination
{
    public interface IMeasureJoinRule
    {
        Measurement Join(Measurement measurement1, Measurement measurement2);
    }
}
