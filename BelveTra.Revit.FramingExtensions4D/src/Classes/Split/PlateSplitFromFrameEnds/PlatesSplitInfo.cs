using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds
{
    /// <summary>
    /// Split and shorten settings of the plates at one frame end connection.
    /// </summary>
    public class PlatesSplitInfo
    {
        public bool IsExpanded { get; set; }

        public bool CutEndByConnectionAngle { get; set; } = true;

        public PlateSplitShortenSettings TopPlate { get; set; } = new PlateSplitShortenSettings();
        public PlateSplitShortenSettings BottomPlate { get; set; } = new PlateSplitShortenSettings();
        public PlateSplitShortenSettings TopCover { get; set; } = new PlateSplitShortenSettings();
        public PlateSplitShortenSettings BottomPad { get; set; } = new PlateSplitShortenSettings();

        public bool HasAnyActiveShorten() => new[] { TopPlate, BottomPlate, TopCover, BottomPad }.Any(x => x?.HasActiveShorten() == true);
    }

    /// <summary>
    /// One row of split data per item of the plate block, in the block's order (an item joining
    /// several plates splits them all by its row).
    /// </summary>
    public class PlateSplitShortenSettings
    {
        public List<FrameJoinSplitData> PlateSplitData { get; set; } = new List<FrameJoinSplitData>() { new FrameJoinSplitData() };

        public bool HasActiveSplits() => PlateSplitData.Any(x => x != null && x.HasSplitAndValidStudNumber());

        public bool HasActiveShorten() => PlateSplitData.Any(x => x != null && x.HasShortenAndValidStudNumber());

        /// <summary>
        /// Keeps the rows of the items still in the block and adds or drops rows so there is one
        /// per block item, as the frame end splits read them.
        /// </summary>
        public void Synch(CustomConnectionBase plateBlock)
        {
            int count = plateBlock?.Definition?.Items?.Count ?? 0;
            while (PlateSplitData.Count < count) PlateSplitData.Add(new FrameJoinSplitData());
            if (PlateSplitData.Count > count) PlateSplitData.RemoveRange(count, PlateSplitData.Count - count);
        }
    }
}
