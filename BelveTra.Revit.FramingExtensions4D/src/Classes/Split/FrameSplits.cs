using System.Collections.Generic;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// The splits stored with a frame (TotalFrame.SplitsOfFrame): plate splits and the splits made by the split-stud command.
    /// </summary>
    public class FrameSplits
    {
        public List<SegmentSplitInfo> Splits { get; set; } = new List<SegmentSplitInfo>();

        public StudSplitRepository StudSplits { get; set; } = new StudSplitRepository();
    }
}
