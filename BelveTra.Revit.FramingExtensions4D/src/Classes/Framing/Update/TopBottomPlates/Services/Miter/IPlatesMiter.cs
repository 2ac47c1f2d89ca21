using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    /// <summary>
    /// Mitres the ends of neighbouring plate segments (PlateMiterFactory).
    /// </summary>
    public interface IPlatesMiter
    {
        void Miter<T>(List<T> segments, bool fallbackRotateBySlope) where T : ProfileSegment;
    }
}
