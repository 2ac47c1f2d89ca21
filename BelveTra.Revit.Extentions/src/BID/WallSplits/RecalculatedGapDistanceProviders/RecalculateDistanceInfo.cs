/*
 * Carries the input for RecalculatedDistanceProvider: wall W, the wall across its gap, and the end
 * index of W to check.
 */
using BelveTra.Revit.Extentions.BID.WallSplits;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.BID.WallSplits.RecalculatedGapDistanceProviders
{
    public class RecalculateDistanceInfo
    {
        public WallSplitPersitInformation WallSplitInfo { get; set; }

        public int End { get; set; }

        public Wall W { get; set; }
        public Wall WallJoining { get; set; }

    }
}
