/*
 * Contract for bounding-line arguments with one settable Revit View property, V.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers.MeasurementBoundings
{
    public interface IMeasurementBoundingLinesArgs
    {
        View V { get; set; }
    }
}
