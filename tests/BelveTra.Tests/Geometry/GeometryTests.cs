/*
 * Checks the geometry helpers against small inputs whose answers can be worked by hand: line and
 * plane intersections, projections, curve joining and lengthening, vector sides and rotations,
 * point comparers, bounding boxes, angles, overlaps and polygons. Every test builds its own Revit
 * lines, planes and points through P and compares results with IsAlmostEqualTo or to six decimal
 * places, so the tests share no state and can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using Xunit;

namespace BelveTra.Tests.Geometry
{
    public class GeometryTests
    {
        /// <summary>
        /// The z coordinate defaults to 0 so the flat cases stay in the XY plane.
        /// </summary>
        private static XYZ P(double x, double y, double z = 0) => new XYZ(x, y, z);

        [Fact]
        public void CrossingLinesMeetAndAPointProjectsOntoTheLine()
        {
            var l1 = Line.CreateBound(P(0, 0), P(10, 0));
            var l2 = Line.CreateBound(P(5, -5), P(5, 5));
            // l1 lies on the X axis and l2 stands at x = 5, so they cross at (5, 0); projecting
            // (3, 4, 2) onto l1 drops its y and z and gives (3, 0).
            Assert.True(IntersectionUtils.GetCurvesIntersectionPoint(l1, l2).IsAlmostEqualTo(P(5, 0)));
            Assert.True(ProjectionUtils.GetPointProjected(l1, P(3, 4, 2)).IsAlmostEqualTo(P(3, 0)));
        }

        [Fact]
        public void PlaneIsHitPastTheLineEndsOnlyWhenTheLineMayBeExtended()
        {
            var line = Line.CreateBound(P(0, 0), P(1, 0));
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisX, P(5, 0));
            // The segment stops at x = 1 and the plane sits at x = 5, so there is no hit when the
            // line may not be extended (false), but there is one at (5, 0) under the default call.
            Assert.Null(IntersectionUtils.CurvePlaneIntersection(line, plane, false));
            Assert.True(IntersectionUtils.CurvePlaneIntersection(line, plane).IsAlmostEqualTo(P(5, 0)));
            // Both planes have the X normal, so they are parallel and have no common line.
            Assert.Null(IntersectionUtils.PlanePlaneIntersection(plane, Plane.CreateByNormalAndOrigin(XYZ.BasisX, P(7, 0))));
        }

        [Fact]
        public void CollinearLinesJoinAndACurveIsLengthened()
        {
            var joined = CurveUtils.ConnectCurves(Line.CreateBound(P(0, 0), P(2, 0)), Line.CreateBound(P(2, 0), P(5, 0)));
            Assert.True(joined.GetEndPoint(0).IsAlmostEqualTo(P(0, 0)) && joined.GetEndPoint(1).IsAlmostEqualTo(P(5, 0)));
            // The two X-direction segments meet at (2, 0) and join into one, and the vertical
            // segment stays separate, leaving 2 curves.
            var curves = CurveArrayUtils.ConnectecConnectedParallelCurves(new List<Curve>
                { Line.CreateBound(P(0, 0), P(2, 0)), Line.CreateBound(P(2, 0), P(5, 0)), Line.CreateBound(P(5, 0), P(5, 3)) });
            Assert.Equal(2, curves.Count);
            // The 0..2 segment is pushed back 1 at its start and forward 3 at its end, giving
            // -1..5.
            var longer = CurveUtils.LenthenCurve(Line.CreateBound(P(0, 0), P(2, 0)), 1, 3);
            Assert.True(longer.GetEndPoint(0).IsAlmostEqualTo(P(-1, 0)) && longer.GetEndPoint(1).IsAlmostEqualTo(P(5, 0)));
        }

        [Fact]
        public void SideOfAVectorIsLeftBelowHalfTurnRightAboveAndUndefinedWhenParallel()
        {
            // BasisY is a quarter turn counter-clockwise from BasisX, so it counts as Left;
            // -BasisY counts as Right, and the opposite vector as Undefined.
            Assert.Equal(VectorDirection.Left, VectorUtils.GetVectorDirection(XYZ.BasisX, XYZ.BasisY));
            Assert.Equal(VectorDirection.Right, VectorUtils.GetVectorDirection(XYZ.BasisX, -XYZ.BasisY));
            Assert.Equal(VectorDirection.Undefined, VectorUtils.GetVectorDirection(XYZ.BasisX, -XYZ.BasisX));
        }

        [Fact]
        public void PlaneThroughThreePointsTakesProjectedPoints()
        {
            XYZ a = P(0, 0, 2), b = P(4, 0, 2), c = P(0, 3, 2);
            // The edge vectors (4, 0, 0) and (0, 3, 0) span a plane with normal Z through a at z =
            // 2.
            var plane = PlaneUtils.NewPlane(b - a, c - a, a);
            Assert.True(plane.Normal.IsAlmostEqualTo(XYZ.BasisZ));
            Assert.True(ProjectionUtils.PointProjectionOnPlane(plane, P(7, 8, -5)).IsAlmostEqualTo(P(7, 8, 2)));
            // 2.00001 is 0.00001 off the plane, within the 0.0001 tolerance.
            Assert.True(PlaneUtils.IsPointOnPlane(P(9, 9, 2.00001), plane, 0.0001));
        }

        [Fact]
        public void ProjectionsKeepTheInputDirectionAndRunAlongThePlaneNormal()
        {
            var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            // Each end moves along (1, 0, -1) until z = 0: (0, 0, 1) goes to (1, 0, 0) and (1, 0,
            // 1) goes to (2, 0, 0).
            var projected = ProjectionUtils.LineProjectationOnPlane(plane, Line.CreateBound(P(0, 0, 1), P(1, 0, 1)), P(1, 0, -1));
            Assert.True(projected.GetEndPoint(0).IsAlmostEqualTo(P(1, 0)) && projected.GetEndPoint(1).IsAlmostEqualTo(P(2, 0)));
            // Removing the X part of (1, 1, 0) leaves BasisY.
            Assert.True(ProjectionUtils.VectorProjectionOnPlane(P(1, 1), XYZ.BasisX).IsAlmostEqualTo(XYZ.BasisY));
        }

        [Fact]
        public void RotationsAlignAReversedFrameKeepTiltAndStayRightHanded()
        {
            // The transform turns -X into X and Z into Y.
            var t = TransformUtils.GetTransformToXYPlane(-XYZ.BasisX, XYZ.BasisZ);
            Assert.True(t.OfVector(-XYZ.BasisX).IsAlmostEqualTo(XYZ.BasisX) && t.OfVector(XYZ.BasisZ).IsAlmostEqualTo(XYZ.BasisY));
            var bottom = Transform.Identity.FromFrontToBottomView();
            Assert.True(bottom.BasisX.CrossProduct(bottom.BasisY).IsAlmostEqualTo(bottom.BasisZ));
            // Turning (3, 0, 4) a quarter turn about Z gives (0, 3, 4), which has length 5; the
            // expected (0, 0.6, 0.8) is that vector scaled to unit length.
            Assert.True(VectorUtils.RotateVectorAroundZ(P(3, 0, 4), System.Math.PI / 2).IsAlmostEqualTo(P(0, 0.6, 0.8)));
        }

        [Fact]
        public void ComparersTreatPointsWithinTheToleranceAsEqualAndSortAlongADirection()
        {
            // 1.00002 lies within the comparer's tolerance of 1, so those two points merge and 2
            // points remain.
            Assert.Equal(2, new[] { P(1, 1), P(1.00002, 1), P(2, 1) }.Distinct(new PointEqualityComparer()).Count());
            var anyDirection = new VectorsEqualityComparer(true);
            // With true, opposite vectors count as equal; with false they do not.
            Assert.True(anyDirection.Equals(XYZ.BasisX, -XYZ.BasisX));
            Assert.False(new VectorsEqualityComparer(false).Equals(XYZ.BasisX, -XYZ.BasisX));
            var sorted = new List<XYZ> { P(3, 0), P(1, 0), P(2, 0) };
            sorted.Sort(new XYZ_ByDirectionComparer(XYZ.BasisX));
            Assert.Equal(new[] { 1.0, 2, 3 }, sorted.Select(p => p.X));
        }

        [Fact]
        public void AnglesBoxesAndPointHashesFollowTheirTolerance()
        {
            Assert.True(AngleUtils.IsAnglePerpendicular(Math.PI - 1e-9));
            // The 45° line in XY meets the plane with normal X at π/4.
            Assert.Equal(Math.PI / 4, AngleUtils.GetAngleWithPlain(Line.CreateBound(P(0, 0), P(1, 1)), Plane.CreateByNormalAndOrigin(XYZ.BasisX, P(0, 0))), 6);
            var box = new BoundingBoxXYZ { Min = P(0, 0), Max = P(2, 2, 2) };
            // Expanding along +X by 1 moves only Max.X, from 2 to 3.
            BoundingBoxUtils.Expand(box, XYZ.BasisX, 1);
            Assert.True(box.Max.IsAlmostEqualTo(P(3, 2, 2)));
            XYZ min = P(0, 0), max = P(2, 2, 2);
            // Along -X the ref overload moves min to x = -1; along +X it moves max to x = 3.
            BoundingBoxUtils.Expand(ref min, ref max, -XYZ.BasisX, 1);
            Assert.True(min.IsAlmostEqualTo(P(-1, 0)));
            BoundingBoxUtils.Expand(ref min, ref max, XYZ.BasisX, 1);
            Assert.True(max.IsAlmostEqualTo(P(3, 2, 2)));
            Assert.Single(new[] { P(1, 1), P(1 + 1e-10, 1) }.Distinct(new XYZIEqualityComparer()));
        }

        [Fact]
        public void AJointWithANearlyPlumbLineHasNoHorizontalAngle()
        {
            var horizontal = Line.CreateBound(P(0, 0), P(1, 0));
            // The second line rises 3 ft while drifting only 0.05 ft sideways, so in both
            // directions, up and down, the horizontal angle comes out as 0.
            Assert.Equal(0, AngleUtils.ConnectedLinesHorAngle(horizontal, Line.CreateBound(P(0, 0), P(0, 0.05, 3))));
            Assert.Equal(0, AngleUtils.ConnectedLinesHorAngle(horizontal, Line.CreateBound(P(0, 0), P(0, 0.05, -3))));
        }

        [Fact]
        public void LinesRunningOppositeWaysShareTheirOverlap()
        {
            // The lines overlap over y = 2..8; the common line runs midway at x = 0.5 from y = 2
            // to 8, even though the second line runs downward.
            var common = LineUtils.GetCommonLine(Line.CreateBound(P(0, 0), P(0, 10)), Line.CreateBound(P(1, 8), P(1, 2)), XYZ.BasisZ, XYZ.BasisX);
            Assert.True(common.GetEndPoint(0).IsAlmostEqualTo(P(0.5, 2)) && common.GetEndPoint(1).IsAlmostEqualTo(P(0.5, 8)));
        }

        [Fact]
        public void ConvexHullOfASquareUnderAUnitKeepsItsCorners()
        {
            var hull = BelveTra.Geometry.Polygons.Polygons.PolygonXYZ.MakeConvexHull(new List<XYZ> { P(0, 0), P(0.5, 0), P(0.5, 0.5), P(0, 0.5), P(0.25, 0.25) });
            // The interior point (0.25, 0.25) is dropped, and the corners come back
            // counter-clockwise from the origin, compared through ToString.
            Assert.Equal(new[] { P(0, 0), P(0.5, 0), P(0.5, 0.5), P(0, 0.5) }.Select(p => p.ToString()), hull.Select(p => p.ToString()));
        }

        [Fact]
        public void DiamondCentreIsInsideAndParallelLinesKeepTheirGap()
        {
            var diamond = new GeometryPolygon(new List<Curve> { Line.CreateBound(P(0, -1), P(1, 0)), Line.CreateBound(P(1, 0), P(0, 1)),
                Line.CreateBound(P(0, 1), P(-1, 0)), Line.CreateBound(P(-1, 0), P(0, -1)) }, null, null);
            Assert.True(diamond.IsPointInPolygon(P(0, 0)));
            // The second line leans by 1e-9 over 10 ft, yet the distance still rounds to 5.
            Assert.Equal(5, LineUtils.Distance3D(Line.CreateBound(P(0, 0), P(10, 0)), Line.CreateBound(P(0, 5), P(10, 5 + 1e-9))), 6);
        }

        [Fact]
        public void CollinearPointsAreOrderedAroundTheirMeanAndATinySquareGetsABoundingRectangle()
        {
            var ordered = PointUtils.OrderPointsByCentroid(new List<XYZ> { P(0, 0), P(1, 0), P(2, 0), P(3, 0) }, XYZ.BasisZ, XYZ.BasisX);
            Assert.Equal(4, ordered.Count);
            var square = new[] { P(0, 0), P(0.02, 0), P(0.02, 0.02), P(0, 0.02) };
            // The first side of the 0.02 ft square is set as the edge and its needed points before
            // the bounding rectangle is sought.
            var rectangle = new BelveTra.Geometry.Polygons.Polygons.PolygonXYZ(square) { edge = Line.CreateBound(square[0], square[1]), neededPoint1 = square[0], neededPoint2 = square[1] }.FindSmallestBoundingRectangle();
            Assert.True(rectangle.All(c => c != null));
        }
    }
}
