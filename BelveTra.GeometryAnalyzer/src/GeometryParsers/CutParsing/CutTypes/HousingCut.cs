/*
 * Checks whether another seat cut matches this one in placement and orientation while being no
 * larger in any dimension. It tests location and angle fields first, then size, then the angle
 * check, and returns false at the first stage that fails.
 */
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes
{
    public class HousingCut : SeatCut
    {
        public HousingCut(CutInfo cutInfo) : base(cutInfo) { }

        public override string ToString()
            => CutData.Type.ToString();

        public override bool AreEqual(ICut other)
        {
            // HousingCut derives from SeatCut, so the cast below always gives a non-null SeatCut;
            // any other cut type returns false.
            if (other is HousingCut || other is SeatCut)
            {
                var o = other as SeatCut;

                // Points match within 0.0001; the scalar fields use IsDoublesEqual.
                var resut =
                    Position == o.Position &&
                    Type == o.Type &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(InsertionPoint, o.InsertionPoint, 0.0001) &&
                    PointUtils.IsTwoPointsEqualByDoubleComparison(DepthPoint, o.DepthPoint, 0.0001) &&
                    DistanceFromStart1.IsDoublesEqual(o.DistanceFromStart1) &&
                    DistanceFromEnd1.IsDoublesEqual(o.DistanceFromEnd1) &&
                    DistanceFromReferenceSide.IsDoublesEqual(o.DistanceFromReferenceSide) &&
                    Bevel.IsDoublesEqual(o.Bevel) &&
                    RotationAngle.IsDoublesEqual(o.RotationAngle);

                if (resut)
                {
                    // One-sided: with widths 10 and 8, only the 10-wide cut's AreEqual returns
                    // true.
                    var boolResult =
                        CutWidth.IsMoreOrEqual(o.CutWidth)  &&
                        CutLenght.IsMoreOrEqual(o.CutLenght) &&
                        CutDepth.IsMoreOrEqual(o.CutDepth);

                    if (boolResult)
                        return Angle.IsAngleDifference0Or180(o.Angle);
                }
            }

            return false;
        }
    }
}
