/*
 * A flag set for a measurement's state; Standard is zero, meaning no flags are set.
 */
using System;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Enums
{
    [Flags]
    public enum MeasurementState
    {
        Standard = 0,
        Unique = 1
    }
}
