/*
 * Pairs a measurement with an XYZ direction; both are set once in the constructor and cannot be
 * changed from outside.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

public class MeasurementWithDirection
{
    public MeasurementWithDirection(Measurement measurement, XYZ direction)
    {
        Measurement = measurement;
        Direction = direction;
    }

    public Measurement Measurement { get; private set; }
    public XYZ Direction { get; private set; }
}
