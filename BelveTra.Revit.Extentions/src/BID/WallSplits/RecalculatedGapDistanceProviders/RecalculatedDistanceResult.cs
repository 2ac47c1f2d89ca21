/*
 * Output of RecalculatedDistanceProvider: the wall end to move and the gap measured there.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.BID.WallSplits.RecalculatedGapDistanceProviders
{
    public class RecalculatedDistanceResult
    {
        public int RecalculatedEnd { get; set; }
        /// <summary>
        /// -1 marks a distance that was never set.
        /// </summary>
        public double RecalculatedDistance { get; set; } = -1;
    }
}
