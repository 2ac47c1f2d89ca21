using System;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing
{
    [Flags]
    public enum CalculateFormulasForEnds
    {
        None = 0,
        Start = 1,
        End = 1 << 1,
        // Callers pass Both for "calculate both ends", which None already means.
        Both = None
    }

    public static class CalculateFormulasForEndsExtensions
    {
        /// <summary>
        /// None means both ends are calculated. The combined Start | End value also
        /// means both ends are calculated.
        /// </summary>
        public static bool IsStartCalculatable(this CalculateFormulasForEnds enu)
        {
            return enu == CalculateFormulasForEnds.None || (enu & CalculateFormulasForEnds.Start) != 0;
        }
        public static bool IsEndCalculatable(this CalculateFormulasForEnds enu)
        {
            return enu == CalculateFormulasForEnds.None || (enu & CalculateFormulasForEnds.End) != 0;
        }
    }
}
