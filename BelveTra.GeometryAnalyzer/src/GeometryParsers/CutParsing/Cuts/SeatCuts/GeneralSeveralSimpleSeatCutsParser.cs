/*
 * Turns one seat-type cut on a beam into a list of SeatCut records, each holding the side planes,
 * the edge curves of its floor face, and its width, length and depth. Calculate first filters the
 * cut by its position and by CutInfo.CheckIfCutGoesThrough, then keeps the cut faces whose normal
 * equals the normal of the beam's bounding plane at that position. If every cut face is parallel
 * either to that plane or to the beam's right side, each kept face can give its own cut.
 * Otherwise, when FaceInfo.CheckIfConnectedFacesArePerpendicular accepts the faces and exactly one
 * face is kept, GenerateCenterCut builds a center cut and CalculateAngledSeatCutByEndFace adds a
 * cut for each end face found to its left or right. Both paths measure a face by projecting its
 * points onto the right side plane and intersecting lines with the left and right side planes
 * found for the cut position.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts
{
	public class GeneralSeveralSimpleSeatCutsParser : ICutParser
	{
		/// <summary>
		/// Never returns null. An exception anywhere in the parsing is swallowed by the empty
		/// catch, and the cuts added before it are returned. A cut at any position outside the four
		/// listed below, or one that does not pass CheckIfCutGoesThrough, gives an empty list.
		/// </summary>
		public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
		{
			var cuts = new List<ICut>();
			try
			{
				// Only these four positions have a bounding plane and a pair of side planes that
				// the steps below can use.
				if (cut.Position == CutPosition.FenceSide
					|| cut.Position == CutPosition.FenceOpSide
					|| cut.Position == CutPosition.TableSide
					|| cut.Position == CutPosition.TopSide)
				{
					if (CutInfo.CheckIfCutGoesThrough(cut, true))
					{
						var cutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);
						// The candidate floor faces of the seat are the faces whose normal equals
						// the normal of the position plane. If there are none, nothing is
						// produced.
						var cfs = cut.CutFaces.FindAll(x => VectorUtils.IsVectorsEqual(cutPositionPlane.Normal, x.N));
                        if (!cfs.IsNullOrEmptyIList())
                        {
                            // This stays true only if every cut face is parallel to the position
                            // plane or to the right side of the beam, in either direction within
                            // 0.0001. One face at any other angle sends the cut to the
                            // perpendicular-faces branch.
                            var isSideCutRiezel = true;
                            foreach (var single in cut.CutFaces)
                            {
                                if (!VectorUtils.IsVectorsEqual(cutPositionPlane.Normal, single.N) && !VectorUtils.IsVectorsEqualAnySideByPointCompare(beamM.BP.Right.Normal, single.N, 0.0001d))
                                {
                                    isSideCutRiezel = false;
                                    break;
                                }
                            }

                            var doc = beamM.E.Document;
                            if (isSideCutRiezel)
                            {
                                // The floor faces are ordered along the beam's right normal,
                                // measured from the start point taken from the solids. The cuts
                                // are therefore added in that order.
                                cfs = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cfs, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);
                                Plane pl = null;
                                Plane pr = null;
                                // Both planes are filled by reference for this position. If either
                                // one is left null, no cut is made for any face in this branch.
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cut.Position, ref pl, ref pr);
                                if (pl != null && pr != null)
                                {
                                    var direction = pr.Normal;
                                    foreach (var face in cfs)
                                    {
                                        // Connected parallel edges are merged before their end
                                        // points are taken, so the point list holds the corners of
                                        // the face rather than every piece of a split edge.
                                        var faceEdges = face.EdgesAll.GetEdgesAsCurves();
                                        faceEdges = faceEdges.ConnectecConnectedParallelCurves();
                                        var pointsOfFace = faceEdges.GetPointsOfCurves();
                                        var pointsOfFacesOnPlane = new List<XYZ>();
                                        foreach (var pointOfFaceOnFaceBaPlane in pointsOfFace)
                                        {
                                            // Each corner is moved along the right plane's normal
                                            // onto that plane, using an unbounded line. This
                                            // reduces the face to its extent along the beam.
                                            // Corners for which no intersection is returned are
                                            // dropped.
                                            var p = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(pointOfFaceOnFaceBaPlane, direction), pr);
                                            if (p != null)
                                            {
                                                pointsOfFacesOnPlane.Add(p);
                                            }
                                        }

                                        // After sorting along the right normal, the first and last
                                        // points are the two ends of the face along the beam. With
                                        // the corners projected to 2.0 and 2.0 (same spot), 2.0,
                                        // 3.5 and 3.5 along the beam, those ends are at 2.0 and
                                        // 3.5.
                                        pointsOfFacesOnPlane = PointUtils.SortPointsInDirection(pointsOfFacesOnPlane, beamM.BP.Right.Normal);

                                        // From each end, a bound 10-unit segment runs along the
                                        // right plane's normal. These segments are then
                                        // intersected with both side planes to span the full width
                                        // between them.
                                        var cl1 = LineUtils.NewLineBound(pointsOfFacesOnPlane.FirstOrDefault(), pointsOfFacesOnPlane.FirstOrDefault() + direction * 10d);
                                        var cl2 = LineUtils.NewLineBound(pointsOfFacesOnPlane.LastOrDefault(), pointsOfFacesOnPlane.LastOrDefault() + direction * 10d);

                                        var p1OfplaneLeft = IntersectionUtils.CurvePlaneIntersection(cl1, pr);
                                        var p1OfplaneRight = IntersectionUtils.CurvePlaneIntersection(cl1, pl);
                                        var p2OfplaneLeft = IntersectionUtils.CurvePlaneIntersection(cl2, pr);
                                        var p2OfplaneRight = IntersectionUtils.CurvePlaneIntersection(cl2, pl);

                                        // All four side-plane hits are needed. If any one is
                                        // missing, this face is skipped without a cut, and the
                                        // remaining faces are still processed.
                                        if (p1OfplaneLeft != null && p1OfplaneRight != null && p2OfplaneLeft != null && p2OfplaneRight != null)
                                        {
                                            // Each of cl1 and cl2 now runs across the width from
                                            // the hit on pr to the hit on pl, at one end of the
                                            // face. The top curve links the two pl hits and the
                                            // bottom curve links the two pr hits.
                                            cl1 = LineUtils.NewLineBound(p1OfplaneLeft, p1OfplaneRight);
                                            cl2 = LineUtils.NewLineBound(p2OfplaneLeft, p2OfplaneRight);

                                            var c = new SeatCut(cut)
                                            {
                                                Type = CutType.SeatCut,
                                                Position = cut.Position,
                                                LeftSidePlane = pl,
                                                RightSidePlane = pr,
                                                CutPositionPlane = cutPositionPlane,
                                                CenterFace = face,
                                                LeftFace = null,
                                                RightFace = null,
                                                LeftSideCenterFaceCurve = cl1,
                                                RightSideCenterFaceCurve = cl2,
                                                TopSideCenterFaceCurve = LineUtils.NewLineBound(p1OfplaneRight, p2OfplaneRight),
                                                BottomSideCenterFaceCurve = LineUtils.NewLineBound(p1OfplaneLeft, p2OfplaneLeft)
                                            };
                                            // The center width curve joins the middle of the
                                            // bottom curve to the middle of the top curve, so it
                                            // crosses the cut's width at half its length.
                                            c.CenterFaceCenterWidthCurve = PointExtensions.NewLine(c.BottomSideCenterFaceCurve.MiddlePoint(), c.TopSideCenterFaceCurve.MiddlePoint(), true);
                                            c.CenterFaceNormal = face.N;
                                            c.InsertionPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                                            c.DepthPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                                            // Width is the distance between the two side planes
                                            // along cl1. Length is the extent of the face along
                                            // the beam. In the example above, the length comes to
                                            // 1.5.
                                            c.CutWidth = cl1.ApproximateLength;
                                            c.CutLenght = c.BottomSideCenterFaceCurve.ApproximateLength;
                                            // Depth is measured from the middle of the bottom
                                            // curve, along the face normal, over a 10000-unit
                                            // segment to the position plane. It is the gap between
                                            // the seat floor and the beam's outer face.
                                            var cutDepthLine = LineUtils.NewLineBound(c.DepthPoint, c.DepthPoint + face.N * 10000d);
                                            var cutDepthCurvePoint = IntersectionUtils.CurvePlaneIntersection(cutDepthLine, cutPositionPlane);
                                            c.CutDepth = c.DepthPoint.DistanceTo(cutDepthCurvePoint);

                                            cuts.Add(c);
                                        }
                                    }
                                }
                            }
                            else if (FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces) && cfs.Count == 1)
                            {
                                // This branch needs one floor face whose neighbours meet it at
                                // right angles. It builds a center cut, plus an angled cut for
                                // each neighbour found to the left or right of that face.
                                Plane pl = null;
                                Plane pr = null;
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(cut.Position, ref pl, ref pr);

                                if (pl != null && pr != null)
                                {
                                    var centerFace = cfs[0];

                                    var direction = pr.Normal;
                                    var faceEdges = centerFace.EdgesAll.GetEdgesAsCurves();
                                    faceEdges = faceEdges.ConnectecConnectedParallelCurves();
                                    var pointsOfFace = faceEdges.GetPointsOfCurves();
                                    var pointsOfCenterFaceOnRightPlane = new List<XYZ>();
                                    foreach (var pt in pointsOfFace)
                                    {
                                        var p = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(pt, direction), pr);
                                        if (p != null)
                                        {
                                            pointsOfCenterFaceOnRightPlane.Add(p);
                                        }
                                    }

                                    // As in the first branch, the floor face's corners are
                                    // projected onto the right plane and sorted along the beam.
                                    // Their middle point then serves as the reference for telling
                                    // left from right.
                                    pointsOfCenterFaceOnRightPlane = PointUtils.SortPointsInDirection(pointsOfCenterFaceOnRightPlane, beamM.BP.Right.Normal);

                                    var middleOfTheCenterFaceOnRightPlane = pointsOfCenterFaceOnRightPlane.GetMiddlePoint();
                                    // Every cut face except the floor face is ordered along the
                                    // beam. The floor face is excluded by GUID.
                                    var orderedByCenterFacesWithoutCenterFace = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces.FindAll(ci => ci.GUID != centerFace.GUID), beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);

                                    // A neighbour counts as the left or right end face when its
                                    // center, projected onto the floor face's plane and then onto
                                    // the right plane, lies in the beam's left or right direction
                                    // from the floor's middle point. Find takes the first match in
                                    // beam order.
                                    var LeftSideFace = orderedByCenterFacesWithoutCenterFace.Find(x => middleOfTheCenterFaceOnRightPlane.GetVector(x.C.GetOnPlane(centerFace.P).GetOnPlane(pr)).AreEqual(beamM.BP.Left.Normal));
                                    var RightSideFace = orderedByCenterFacesWithoutCenterFace.Find(x => middleOfTheCenterFaceOnRightPlane.GetVector(x.C.GetOnPlane(centerFace.P).GetOnPlane(pr)).AreEqual(beamM.BP.Right.Normal));


                                    // The projected floor corners are split into those on the left
                                    // and those on the right of the middle point, using the same
                                    // direction test.
                                    var pl_dist_ptCenter = pointsOfCenterFaceOnRightPlane.FindAll(x => middleOfTheCenterFaceOnRightPlane.GetVector(x).AreEqual(beamM.BP.Left.Normal));
                                    var pr_dist_ptCenter = pointsOfCenterFaceOnRightPlane.FindAll(x => middleOfTheCenterFaceOnRightPlane.GetVector(x).AreEqual(beamM.BP.Right.Normal));

                                    // If there is no end face on a side, only the corner farthest
                                    // from the middle is kept on that side. The center cut then
                                    // reaches the full extent of the floor there.
                                    if (LeftSideFace == null)
                                    {
                                        pl_dist_ptCenter = new List<XYZ>() { pl_dist_ptCenter.OrderBy(x => x.DistanceTo(middleOfTheCenterFaceOnRightPlane)).LastOrDefault() };
                                    }
                                    if (RightSideFace == null)
                                    {
                                        pr_dist_ptCenter = new List<XYZ>() { pr_dist_ptCenter.OrderBy(x => x.DistanceTo(middleOfTheCenterFaceOnRightPlane)).LastOrDefault() };
                                    }


                                    // One point from each side is chosen with GetNearestTwoPoints.
                                    // These two points are then re-sorted along the beam, so the
                                    // first one is always the point toward the left direction.
                                    var cutFacePoints_CenterFace = pl_dist_ptCenter.GetNearestTwoPoints(pr_dist_ptCenter);

                                    cutFacePoints_CenterFace = PointUtils.SortPointsInDirection(cutFacePoints_CenterFace, beamM.BP.Right.Normal);

                                    // A null here means the side planes did not give all four
                                    // intersections. In that case no angled cuts are tried either.
                                    var centerCut = GenerateCenterCut(beamM, cut, centerFace, cutPositionPlane, cutFacePoints_CenterFace, pl, pr);

                                    if (centerCut != null)
                                    {
                                        cuts.Add(centerCut);

                                        // Each angled cut is optional. When
                                        // CalculateAngledSeatCutByEndFace returns null, only that
                                        // side's cut is left out.
                                        if (LeftSideFace != null)
                                        {
                                            var angledCutBytLeftFace = CalculateAngledSeatCutByEndFace(beamM, cut, centerFace, LeftSideFace, cutPositionPlane, pl, pr, VectorDirection.Left);
                                            if (angledCutBytLeftFace != null)
                                            {
                                                cuts.Add(angledCutBytLeftFace);
                                            }
                                        }

                                        if (RightSideFace != null)
                                        {
                                            var angledCutBytRightFace = CalculateAngledSeatCutByEndFace(beamM, cut, centerFace, RightSideFace, cutPositionPlane, pl, pr, VectorDirection.Right);
                                            if (angledCutBytRightFace != null)
                                            {
                                                cuts.Add(angledCutBytRightFace);
                                            }
                                        }
                                    }
                                }
                            }
                        }
					}
				}
			}
			catch
			{
			}
			// The list can hold cuts from only part of the faces when a later face failed or
			// threw.
			return cuts;
		}

        /// <summary>
        /// Builds the same rectangular seat cut as the per-face loop in Calculate. The difference
        /// is that the two end points along the beam are given by the caller instead of being taken
        /// from the face, so the cut can be narrower than the face. The list must be sorted along
        /// the beam. The first point gives the LeftSideCenterFaceCurve and the last gives the
        /// RightSideCenterFaceCurve.
        /// </summary>
        private SeatCut GenerateCenterCut(IParsedElement beamM, CutInfo cut, FaceInfo centerFace, Plane cutPositionPlane, List<XYZ> pointsOfCenterFaceOnRightPlane, Plane leftSidePlane, Plane rightSidePlane)
        {
            var doc = beamM.E.Document;
            // Each 10-unit segment runs along the right plane's normal and is then cut by both
            // side planes. This carries an end point across the full width between the planes.
            var cl1 = LineUtils.NewLineBound(pointsOfCenterFaceOnRightPlane.FirstOrDefault(), pointsOfCenterFaceOnRightPlane.FirstOrDefault() + rightSidePlane.Normal * 10d);
            var cl2 = LineUtils.NewLineBound(pointsOfCenterFaceOnRightPlane.LastOrDefault(), pointsOfCenterFaceOnRightPlane.LastOrDefault() + rightSidePlane.Normal * 10d);

            var p1OfplaneLeft = IntersectionUtils.CurvePlaneIntersection(cl1, rightSidePlane);
            var p1OfplaneRight = IntersectionUtils.CurvePlaneIntersection(cl1, leftSidePlane);
            var p2OfplaneLeft = IntersectionUtils.CurvePlaneIntersection(cl2, rightSidePlane);
            var p2OfplaneRight = IntersectionUtils.CurvePlaneIntersection(cl2, leftSidePlane);

            // Returns null unless all four intersections exist. The SeatCut is only built from a
            // complete rectangle.
            if (p1OfplaneLeft != null && p1OfplaneRight != null && p2OfplaneLeft != null && p2OfplaneRight != null)
            {
                cl1 = LineUtils.NewLineBound(p1OfplaneLeft, p1OfplaneRight);
                cl2 = LineUtils.NewLineBound(p2OfplaneLeft, p2OfplaneRight);

                var c = new SeatCut(cut)
                {
                    Type = CutType.SeatCut,
                    Position = cut.Position,
                    LeftSidePlane = leftSidePlane,
                    RightSidePlane = rightSidePlane,
                    CutPositionPlane = cutPositionPlane,
                    CenterFace = centerFace,
                    LeftFace = null,
                    RightFace = null,
                    LeftSideCenterFaceCurve = cl1,
                    RightSideCenterFaceCurve = cl2,
                    TopSideCenterFaceCurve = LineUtils.NewLineBound(p1OfplaneRight, p2OfplaneRight),
                    BottomSideCenterFaceCurve = LineUtils.NewLineBound(p1OfplaneLeft, p2OfplaneLeft)
                };
                c.CenterFaceCenterWidthCurve = PointExtensions.NewLine(c.BottomSideCenterFaceCurve.MiddlePoint(), c.TopSideCenterFaceCurve.MiddlePoint(), true);
                c.CenterFaceNormal = centerFace.N;
                c.InsertionPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                c.DepthPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                // Width is the distance between the planes along the first end curve. Length is
                // the distance between the two chosen points along the bottom curve.
                c.CutWidth = cl1.ApproximateLength;
                c.CutLenght = c.BottomSideCenterFaceCurve.ApproximateLength;
                var cutDepthLine = LineUtils.NewLineBound(c.DepthPoint, c.DepthPoint + centerFace.N * 10000d);
                var cutDepthCurvePoint = IntersectionUtils.CurvePlaneIntersection(cutDepthLine, cutPositionPlane);
                c.CutDepth = c.DepthPoint.DistanceTo(cutDepthCurvePoint);
                return c;
            }
            return null;
        }

        /// <summary>
        /// Builds the cut between the floor face and one end face, but only when their shared edge
        /// is slanted, seen on the position plane, relative to the beam's right direction. It
        /// returns null when there is no shared edge, when the edge is square to the beam, or when
        /// anything throws. The exception is written to the debug output. endFaceSide decides
        /// whether the end face and the edge curve are stored as the left or the right side.
        /// </summary>
        private SeatCut CalculateAngledSeatCutByEndFace(IParsedElement beamM, CutInfo cut, FaceInfo centerFace, FaceInfo endFace, Plane cutPositionPlane, Plane leftSidePlane, Plane rightSidePlane, VectorDirection endFaceSide)
        {
            try
            {
                var doc = beamM.E.Document;
                var connectionEdgeBetweenCenterAndLeftFace = FaceInfo.GetConnectionEdge(centerFace, endFace)?.AsCurve();
                if (connectionEdgeBetweenCenterAndLeftFace != null)
                {
                    // The edge curve is cloned before MakeUnbound. The copy is extended to meet
                    // both side planes, and the curve on the face is not changed.
                    var crv = connectionEdgeBetweenCenterAndLeftFace.Clone();
                    crv.MakeUnbound();

                    var p1l = IntersectionUtils.CurvePlaneIntersection(crv, leftSidePlane);
                    var p1r = IntersectionUtils.CurvePlaneIntersection(crv, rightSidePlane);

                    // firstLine runs along the shared edge from the right side plane (p1r) to the
                    // left side plane (p1l), so it spans the whole width.
                    var firstLine = PointExtensions.NewLine(p1r, p1l, true);
                    
                    var firsLineDirection = firstLine.Direction();

                    // An edge at exactly 90 degrees to the right normal would give a plain
                    // rectangular end, so no angled cut is made for it.
                    if (!(beamM.BP.Right.Normal.GetAngleOnPlane(firsLineDirection, cutPositionPlane, false, false, true)).IsAngle90())
                    {
                        // Projecting p1l straight onto the right plane shows how far the slanted
                        // edge runs along the beam across the width. For example, if p1l lands 0.3
                        // from p1r, distanceDifference is 0.3.
                        var p2r = p1l.GetOnPlane(rightSidePlane);
                        var distanceDifference = p2r.DistanceTo(p1r);
                        // The shared edge is moved 0.3 in that example along the end face's
                        // normal, giving a parallel line on the far side of the angled seat.
                        var p3 = firstLine.GetEndPoint(0) + endFace.N * distanceDifference;
                        var p4 = firstLine.GetEndPoint(1) + endFace.N * distanceDifference;

                        var secondLine = PointExtensions.NewLine(p3, p4, true);
                        secondLine.MakeUnbound();

                        // The moved line is extended and cut by both side planes again, so p3 lies
                        // on the right plane and p4 on the left plane. This stays true whatever
                        // the offset.
                        p3 = IntersectionUtils.CurvePlaneIntersection(secondLine, rightSidePlane);
                        p4 = IntersectionUtils.CurvePlaneIntersection(secondLine, leftSidePlane);

                        secondLine = PointExtensions.NewLine(p3, p4, true);

                        var c = new SeatCut(cut)
                        {
                            Type = CutType.SeatCut,
                            Position = cut.Position,
                            LeftSidePlane = leftSidePlane,
                            RightSidePlane = rightSidePlane,
                            CutPositionPlane = cutPositionPlane,
                            CenterFace = centerFace,
                        };

                        // On both sides, the top curve joins the two left-plane points and the
                        // bottom curve joins the two right-plane points. Only which edge line
                        // counts as the left or the right curve is swapped.
                        if (endFaceSide == VectorDirection.Left)
                        {
                            c.LeftFace = endFace;

                            c.LeftSideCenterFaceCurve = firstLine;
                            c.RightSideCenterFaceCurve = secondLine;

                            c.TopSideCenterFaceCurve = LineUtils.NewLineBound(p1l, p4);
                            c.BottomSideCenterFaceCurve = LineUtils.NewLineBound(p1r, p3);

                        }
                        else
                        {
                            c.RightFace = endFace;

                            c.LeftSideCenterFaceCurve = secondLine;
                            c.RightSideCenterFaceCurve = firstLine;

                            c.TopSideCenterFaceCurve = LineUtils.NewLineBound(p1l, p4);
                            c.BottomSideCenterFaceCurve = LineUtils.NewLineBound(p1r, p3);
                        }
                        c.CenterFaceCenterWidthCurve = PointExtensions.NewLine(c.BottomSideCenterFaceCurve.MiddlePoint(), c.TopSideCenterFaceCurve.MiddlePoint(), true);
                        c.CenterFaceNormal = c.CenterFace.N;
                        c.InsertionPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                        c.DepthPoint = c.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                        // Width is taken along the left side curve. For a left end face this is
                        // the slanted shared edge, and for a right end face it is the moved edge.
                        c.CutWidth = c.LeftSideCenterFaceCurve.ApproximateLength;
                        c.CutLenght = c.BottomSideCenterFaceCurve.ApproximateLength;

                        // Depth is measured from the middle of the bottom curve along the floor
                        // face normal, not along the end face normal.
                        var cutDepthLine = LineUtils.NewLineBound(c.DepthPoint, c.DepthPoint + centerFace.N * 10000d);
                        var cutDepthCurvePoint = IntersectionUtils.CurvePlaneIntersection(cutDepthLine, cutPositionPlane);
                        c.CutDepth = c.DepthPoint.DistanceTo(cutDepthCurvePoint);
                        return c;
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
            }
            // Null means no angled cut. The caller then leaves this side out.
            return null;
        }
    }
}
