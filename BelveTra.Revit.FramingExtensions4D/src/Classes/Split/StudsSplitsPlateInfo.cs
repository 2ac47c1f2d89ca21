using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// Why one end of a split plate or nogging piece was cut, stored with the piece's framing
    /// beam: the split reason, whether the split lies at the start (true) or the end (false) of
    /// the piece, and the split settings that were in force there. Serializable: keep the
    /// parameterless constructor and the public setters.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(TJoinGapSplitInfo))]
    public class StudsSplitsPlateInfo
    {
        public SplitReasons SplitReason { get; set; } = SplitReasons.TopBottomPlateSplit;

        public bool SplitsAtStart { get; set; }

        /// <summary>
        /// Set when the split was placed from a frame end (wall end or T join) and carries that
        /// joint's split settings; null otherwise.
        /// </summary>
        public FrameJoinSplitData FrameEndSplitData { get; set; }

        /// <summary>
        /// Lengthening data of an automatic plate split; null for other splits.
        /// </summary>
        public FrameJoinSplitData AutoPlateSplitData { get; set; }

        public StudsSplitsPlateInfo()
        {
        }

        public bool HasFrameEndSplitData() => FrameEndSplitData != null;

        public bool HasAutoPlateSplitData() => AutoPlateSplitData != null;
    }

    /// <summary>
    /// Split info of a piece that ends at a gap in the layer at a T join (SplitReasons.GapInLayer).
    /// </summary>
    public class TJoinGapSplitInfo : StudsSplitsPlateInfo
    {
        public TJoinGapSplitInfo()
        {
            SplitReason = SplitReasons.GapInLayer;
        }
    }
}
