/*
 * Declares how to get an XYZ side for a given measurement.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public interface IMeasurementSideProvider
    {
        XYZ Provide(Measurement measurement);
    }
}
