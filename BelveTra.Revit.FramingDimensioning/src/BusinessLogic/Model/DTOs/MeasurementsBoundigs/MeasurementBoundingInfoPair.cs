/*
 * Holds one Line and one Plane, each null until assigned.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs.MeasurementsBoundigs;

public class MeasurementBoundingInfoPair
{
    public Line L { get; set; }
    public Plane P { get; set; }
}
