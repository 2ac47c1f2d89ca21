using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplit
{
    /// <summary>
    /// Calculates the splits that plates get automatically.
    /// </summary>
    public interface IAutoPlateSplitter
    {
        List<SegmentSplitInfo> CalculateAutoSplitsOfPlates();
    }
}
