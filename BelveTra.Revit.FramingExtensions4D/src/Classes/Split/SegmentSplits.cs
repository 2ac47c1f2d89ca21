using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// The splits of one segment (ProfileSegment.Splits).
    /// </summary>
    public class SegmentSplits
    {
        public List<SegmentSplitInfo> Splits { get; set; } = new List<SegmentSplitInfo>();
    }
}
