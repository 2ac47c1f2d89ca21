/*
 * Holds bounding lines and bounding planes together, both settable.
 */
namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;

public class MeasurementBoundingInfo
{
    public MeasurementBoundingLines Lines { get; set; }
    public MeasurementBoundingPlanes Planes { get; set; }
}
