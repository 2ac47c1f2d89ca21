/*
 * Extends the rectangular hole cut with slot bounding data, a distance from the cut position plane
 * and an orientation that defaults to Width. None of these extras take part in the inherited
 * AreEqual.
 */
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class EndSlotCut : RectHoleCut
    {
        public SlotCutBoundingInfo SlotBoundig { get; set; }
        public double DistanceFromCutPositionPlane { get; set; }
        public Geometry.VectorDirection Orientation { get; set; } = Geometry.VectorDirection.Width;

        public EndSlotCut(CutInfo cutInfo) : base (cutInfo)
        {}
    }
}
