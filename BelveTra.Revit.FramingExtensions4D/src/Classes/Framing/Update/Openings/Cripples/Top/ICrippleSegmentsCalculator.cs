using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top
{
    /// <summary>
    /// Calculates the cripple segments needed for a placement.
    /// </summary>
    public interface ICrippleSegmentsCalculator
    {
        List<VerticalFrameSegment> Calculate(CripplePlacementData placementData);
    }
}
