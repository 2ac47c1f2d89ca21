/*
 * Static predicates check a cut's faces on a parsed beam and decide whether the cut can be read as
 * a given machining type, such as a V end cut, housing, opening, mortise, seat or bird's mouth.
 * Each predicate runs cheap gates first, such as face count, planar or cylindrical face kinds and
 * cut position, and only then runs geometric tests. These tests cast lines from face centres or
 * along normals against the beam's faces and bounding planes, group faces by normal, and measure
 * angles on a plane. Many predicates read bounding planes through beam.BP and host cut positions
 * through cut.HostSolidData.BF, and several pass a local position by ref into the goes-through
 * check, which may rewrite it. Two predicates change the cut they test: the rectangular opening
 * test can move a face from CutFaces to UndifiendCutFaces, and the bird's mouth on edge test
 * overwrites cut.Position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts
{
    public static class CutsRecognizeUtils
    {
        /// <summary>
        /// Returns true when the hip/valley one-sided bird's mouth calculation gives a non-null
        /// result for this beam and cut; any exception from that calculation is swallowed and
        /// reported as false.
        /// </summary>
        public static bool IsPossibleOneSidedBirdMouthHipValleyCut(IParsedElement beam, CutInfo cut)
        {
            try
            {
                return HipValleyOneSideBirdMouthCutHundegger.CalculateInitialInfo(beam, cut) != null;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Orders a pair of vectors, and the faces they belong to, into left and right relative to
        /// vectorBy on the plane with normal angleOnNormal. The faces are swapped exactly when
        /// GetAndDefineLeftRightVectors swaps the vectors, so fiL stays paired with vL and fiR with
        /// vR. If either vector is null, nothing is touched and false is returned.
        /// </summary>
        public static bool GetAndDefineLeftRightSides(XYZ vectorBy, XYZ angleOnNormal, ref FaceInfo fiL, ref FaceInfo fiR, ref XYZ vL, ref XYZ vR)
        {
            bool res = false;

            if (vL != null && vR != null)
            {
                res = GetAndDefineLeftRightVectors(vectorBy, angleOnNormal, ref vL, ref vR);
                // The face swap must mirror the vector swap, otherwise each face would end up
                // paired with the other face's vector.
                if (res)
                {
                    var tmp_fi = fiL;
                    fiL = fiR;
                    fiR = tmp_fi;
                }
            }
            return res;
        }

        /// <summary>
        /// Swaps vL and vR when needed so they come out in left/right order relative to vectorBy,
        /// and returns true only if it swapped. Each vector is first classed by isOnTheLeftByPlane,
        /// and plane angles from AngleOnPlaneTo decide the order when both fall on the same side.
        /// </summary>
        public static bool GetAndDefineLeftRightVectors(XYZ vectorBy, XYZ angleOnNormal, ref XYZ vL, ref XYZ vR)
        {
            bool res = false;
            if (vL != null && vR != null)
            {
                // Both vectors off the left side: the one with the smaller angle must end up as
                // vL. Example: vL at 2.0 rad and vR at 1.0 rad gives a swap, so vL then holds the
                // 1.0 rad vector.
                if (!vL.isOnTheLeftByPlane(vectorBy, angleOnNormal) && !vR.isOnTheLeftByPlane(vectorBy, angleOnNormal))
                {
                    double angle_left = vL.AngleOnPlaneTo(vectorBy, angleOnNormal);
                    double angle_right = vR.AngleOnPlaneTo(vectorBy, angleOnNormal);
                    if (angle_right < angle_left)
                        res = true;
                }
                else if (vL.isOnTheLeftByPlane(vectorBy, angleOnNormal) && vR.isOnTheLeftByPlane(vectorBy, angleOnNormal))
                {
                    double angle_left = vL.AngleOnPlaneTo(vectorBy, angleOnNormal);
                    double angle_right = vR.AngleOnPlaneTo(vectorBy, angleOnNormal);
                    // When both vectors are on the left the rule is reversed: a swap happens if
                    // vR's angle is larger, so vL ends up with the larger angle.
                    if (angle_right > angle_left)
                        res = true;
                }
                else if (!vL.isOnTheLeftByPlane(vectorBy, angleOnNormal))
                    res = true;

                // In the mixed case, res is true when vL is off the left and vR is on it, so vR
                // takes the left slot; when vL is on the left and vR is not, the order already
                // fits and nothing is swapped.
                if (res)
                {
                    var tmp_v = vL;
                    vL = vR;
                    vR = tmp_v;
                }
            }
            return res;
        }

        /// <summary>
        /// Tests a two-face cut for a V-shaped end cut. Both faces must be planar and meet in a
        /// straight edge, each face normal must match a bounding plane normal, and the edge
        /// projected onto the Left plane must be parallel to the top and bottom normals. The normal
        /// lines must then reach one shared side plane, no beam face may lie along the edge
        /// direction, and along the beam axis each face needs a free side and a hit on the Left
        /// plane.
        /// </summary>
        public static bool IsPossibleVEndCut(IParsedElement beam, CutInfo cut)
        {
            if (cut.CutFaces.All(f => f.F is PlanarFace) && cut.CutFaces.Count == 2)
            {
                Edge connectionEdge = FaceInfo.GetConnectionEdge(cut.CutFaces[0], cut.CutFaces[1]);
                if (connectionEdge != null && connectionEdge.AsCurve() is Line)
                {
                    // Every cut face normal has to match some bounding plane normal in either
                    // direction; one unmatched face rejects the cut at once.
                    if (!cut.CutFaces.All(x => beam.BP.AllPlanes.Any(p => p.Normal.IsVectorsEqualAnySide(x.N))))
                    {
                        return false;
                    }

                    Curve projectedCurve = connectionEdge.AsCurve().CurveProjectionOnPlane(beam.BP.Left);
                    if (projectedCurve != null)
                    {
                        // Both comparisons use the projected edge direction, so it must be
                        // parallel to the bottom normal and the top normal at the same time.
                        if (beam.BP.Bottom.Normal.IsVectorsEqualAnySide(projectedCurve.GetVectorOfCurve())
                            && beam.BP.Top.Normal.IsVectorsEqualAnySide(projectedCurve.GetVectorOfCurve()))
                        {
                            // Lines of 1,000,000 units along each face's own normal must all reach
                            // the Left plane or all reach the Right plane; one face reaching each
                            // side fails this gate.
                            if (cut.CutFaces.All(cf => IntersectingPlaneFromFaceCenter(cf, cf.N, beam.BP.Left))
                                || cut.CutFaces.All(cf => IntersectingPlaneFromFaceCenter(cf, cf.N, beam.BP.Right)))
                            {
                                Curve edgeCurve = connectionEdge.AsCurve();
                                XYZ curveVector = edgeCurve.GetVectorOfCurve();

                                // The edge direction is tried both ways from each face centre with
                                // an unbounded line, and any hit on a beam face rejects the cut.
                                if (!cut.CutFaces[0].IsUnboundLineFromFaceCenterIntersecting(curveVector, beam.Faces, Transform.Identity)
                                    && !cut.CutFaces[0].IsUnboundLineFromFaceCenterIntersecting(curveVector.Negate(), beam.Faces, Transform.Identity)
                                    && !cut.CutFaces[1].IsUnboundLineFromFaceCenterIntersecting(curveVector, beam.Faces, Transform.Identity)
                                    && !cut.CutFaces[1].IsUnboundLineFromFaceCenterIntersecting(curveVector.Negate(), beam.Faces, Transform.Identity))
                                {

                                    // Along the beam's location direction, each face needs at
                                    // least one side free of beam faces and at least one side
                                    // reaching the Left plane.
                                    XYZ beamLine = beam.LoctionLineDirection();
                                    if (NoIntersectionToOneOrOtherSideFromFaceCenter(cut.CutFaces[0], beamLine, beam.Faces) && NoIntersectionToOneOrOtherSideFromFaceCenter(cut.CutFaces[1], beamLine, beam.Faces)
                                        && IntersectingPlaneToOneOrOtherSideFromFaceCenter(cut.CutFaces[0], beamLine, beam.BP.Left) && IntersectingPlaneToOneOrOtherSideFromFaceCenter(cut.CutFaces[1], beamLine, beam.BP.Left))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same gates in the same order as the beam overload, but it works from explicit bounding
        /// planes, all beam faces and cut faces, so no IParsedElement is needed.
        /// </summary>
        public static bool IsPossibleVEndCut(BoundingPlanes bp, List<FaceInfo> allFaces, List<FaceInfo> cutFaces)
        {
            if (cutFaces.All(f => f.F is PlanarFace) && cutFaces.Count == 2)
            {
                Edge connectionEdge = FaceInfo.GetConnectionEdge(cutFaces[0], cutFaces[1]);
                if (connectionEdge != null && connectionEdge.AsCurve() is Line)
                {
                    if (!cutFaces.All(x => bp.AllPlanes.Any(p => p.Normal.IsVectorsEqualAnySide(x.N))))
                    {
                        return false;
                    }

                    Curve projectedCurve = connectionEdge.AsCurve().CurveProjectionOnPlane(bp.Left);
                    if (projectedCurve != null)
                    {
                        if (bp.Bottom.Normal.IsVectorsEqualAnySide(projectedCurve.GetVectorOfCurve())
                            && bp.Top.Normal.IsVectorsEqualAnySide(projectedCurve.GetVectorOfCurve()))
                        {
                            if (cutFaces.All(cf => IntersectingPlaneFromFaceCenter(cf, cf.N, bp.Left))
                                || cutFaces.All(cf => IntersectingPlaneFromFaceCenter(cf, cf.N, bp.Right)))
                            {
                                Curve edgeCurve = connectionEdge.AsCurve();
                                XYZ curveVector = edgeCurve.GetVectorOfCurve();

                                if (!cutFaces[0].IsUnboundLineFromFaceCenterIntersecting(curveVector, allFaces, Transform.Identity)
                                    && !cutFaces[0].IsUnboundLineFromFaceCenterIntersecting(curveVector.Negate(), allFaces, Transform.Identity)
                                    && !cutFaces[1].IsUnboundLineFromFaceCenterIntersecting(curveVector, allFaces, Transform.Identity)
                                    && !cutFaces[1].IsUnboundLineFromFaceCenterIntersecting(curveVector.Negate(), allFaces, Transform.Identity))
                                {

                                    // The axis for the last step is the Right plane normal rather
                                    // than a location line direction.
                                    XYZ beamLine = bp.Right.Normal;
                                    if (NoIntersectionToOneOrOtherSideFromFaceCenter(cutFaces[0], beamLine, allFaces) && NoIntersectionToOneOrOtherSideFromFaceCenter(cutFaces[1], beamLine, allFaces)
                                        && IntersectingPlaneToOneOrOtherSideFromFaceCenter(cutFaces[0], beamLine, bp.Left) && IntersectingPlaneToOneOrOtherSideFromFaceCenter(cutFaces[1], beamLine, bp.Left)
                                        )
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when the line from the face centre along dir, or the line along the opposite
        /// direction, misses all given faces; false only when both directions hit something.
        /// </summary>
        public static bool NoIntersectionToOneOrOtherSideFromFaceCenter(FaceInfo fi, XYZ dir, List<FaceInfo> faces)
        {
            return !fi.IsLenghtenedLineFromFaceCenterIntersecting(dir, faces) || !fi.IsLenghtenedLineFromFaceCenterIntersecting(dir.Negate(), faces);
        }

        /// <summary>
        /// Builds two lines from the face centre, 1,000,000 units along dir and 1,000,000 units
        /// against it, and reports whether either crosses plane p; a plane farther than that from
        /// the centre is not found.
        /// </summary>
        public static bool IntersectingPlaneToOneOrOtherSideFromFaceCenter(FaceInfo fi, XYZ dir, Plane p)
        {
            Curve l1 = fi.C.NewLine(fi.C + dir * 1000000.0, true);
            Curve l2 = fi.C.NewLine(fi.C + dir.Negate() * 1000000.0, true);
            return IntersectionUtils.CurvePlaneIntersection(l1, p, false) != null || IntersectionUtils.CurvePlaneIntersection(l2, p, false) != null;
        }

        /// <summary>
        /// One-sided form of the test above: only the line along dir is built, so a plane lying
        /// behind the face centre relative to dir gives false.
        /// </summary>
        public static bool IntersectingPlaneFromFaceCenter(FaceInfo fi, XYZ dir, Plane p)
        {
            Curve l1 = fi.C.NewLine(fi.C + dir * 1000000.0, true);
            return IntersectionUtils.CurvePlaneIntersection(l1, p, false) != null;
        }

        /// <summary>
        /// The result depends only on the cut: exactly four planar faces and a passing goes-through
        /// check.
        /// </summary>
        public static bool IsPossibleTwoBirdCuts(IParsedElement beam, CutInfo cut)
        {
            return cut.CutFaces.All(f => f.F is PlanarFace)
                && cut.CutFaces.Count == 4
                && CutInfo.CheckIfCutGoesThrough(cut, false);
        }

        /// <summary>
        /// Accepts any even face count, so an empty face list passes the first two gates and four
        /// faces passes the two-bird test as well.
        /// </summary>
        public static bool IsPossibleSeveralBirdCuts(IParsedElement beam, CutInfo cut)
        {
            return cut.CutFaces.All(f => f.F is PlanarFace)
                && cut.CutFaces.Count % 2 == 0
                && CutInfo.CheckIfCutGoesThrough(cut, false);
        }

        /// <summary>
        /// Accepts three or four planar faces with perpendicular connected faces, at the
        /// FenceOpSide, FenceSide, TableSide or TopSide position, that fail the goes-through check.
        /// Orientation is then checked: distinct face points are averaged to a middle point, and
        /// each face normal must equal the vector GetVector gives from that point's projection on
        /// the face plane to the middle point.
        /// </summary>
        public static bool IsPosibleHousingCutTypeByFaces(IParsedElement beam, CutInfo cut)
        {
            bool res = cut.CutFaces.All(x => x.F is PlanarFace)
           && (cut.CutFaces.Count == 3 || cut.CutFaces.Count == 4)
           && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
           && !CutInfo.CheckIfCutGoesThrough(cut, false)
          && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces)
          ;
            if (res)
            {
                // Reset so that an empty or null point list leaves the result false.
                res = false;

                List<XYZ> facesPoints = FaceInfo.CollectAllCutFacesPoints(cut.CutFaces);
                if (!facesPoints.IsNullOrEmptyIList())
                {
                    // Points shared by adjacent faces are collapsed first so each corner counts
                    // once in the middle point.
                    facesPoints = facesPoints.GetDistinctPoints().ToList();
                    XYZ middlePoint = facesPoints.GetMiddlePoint();
                    res = cut.CutFaces.All(fi => fi.N.AreEqual(middlePoint.GetOnPlane(fi.P).GetVector(middlePoint)));
                }
            }
            return res;
        }


        /// <summary>
        /// Three-face test for a housing rotated on the end. It uses the same face-kind,
        /// perpendicularity and position gates as the housing test but requires the cut not to pass
        /// it. The host cut positions must include Left or Right, and neither side plane around the
        /// position chosen by the goes-through check may be among them.
        /// </summary>
        public static bool IsPosibleRotatedHousingOnEndCutTypeByFaces(IParsedElement beam, CutInfo cut)
        {
            bool res = false;

            if (cut.CutFaces.All(x => x.F is PlanarFace)
              && cut.CutFaces.Count == 3
              && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces)
              && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
              && !IsPosibleHousingCutTypeByFaces(beam, cut)
              )
            {
                List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                if (cutPoss.Any(x => x == CutPosition.Left || x == CutPosition.Right))
                {
                    CutPosition cp = cut.Position;
                    // cp starts as cut.Position and is passed by ref, so the plane picked below
                    // follows whatever position the check settles on; cut.Position itself is not
                    // written here.
                    if (CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cp, false))
                    {
                        Plane cutPositionPlane = beam.BP.GetBoundingPlaneByPosition(cp);
                        Plane leftSidePlane = null, rightSidePlane = null; beam.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);

                        var leftSidePosition = beam.BP.FindPositionByNormal(leftSidePlane.Normal);
                        var rightSidePosition = beam.BP.FindPositionByNormal(rightSidePlane.Normal);


                        // The side planes to the left and right of the position plane must not
                        // appear among the cut positions, so a cut reaching either side is
                        // rejected.
                        if (!cutPoss.Any(x => x == leftSidePosition) && !cutPoss.Any(x => x == rightSidePosition))
                        {
                            // Exactly two normal groups are required, and the group with two faces
                            // must be perpendicular to the position plane.
                            var grF = FaceInfo.GroupFacesByNormals(cut.CutFaces, true);
                            res = grF.Count == 2 && CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(grF.FirstOrDefault(x => x.Value.Count == 2).Value, cutPositionPlane);
                        }
                    }
                }
            }

            return res;
        }


        /// <summary>
        /// Runs the same gates as the rotated housing test but ends with only the two-group count,
        /// without the perpendicularity check, so any cut the rotated housing test accepts also
        /// passes here.
        /// </summary>
        public static bool IsPosibleRotatedAndBeveldFrontSlotOnEndCutTypeByFaces(IParsedElement beam, CutInfo cut)
        {
            bool res = false;

            if (cut.CutFaces.All(x => x.F is PlanarFace)
              && cut.CutFaces.Count == 3
              && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces)
              && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
              && !IsPosibleHousingCutTypeByFaces(beam, cut)
              )
            {
                List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                if (cutPoss.Any(x => x == CutPosition.Left || x == CutPosition.Right))
                {
                    CutPosition cp = cut.Position;
                    if (CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cp, false))
                    {
                        Plane cutPositionPlane = beam.BP.GetBoundingPlaneByPosition(cp);
                        Plane leftSidePlane = null, rightSidePlane = null; beam.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);

                        var leftSidePosition = beam.BP.FindPositionByNormal(leftSidePlane.Normal);
                        var rightSidePosition = beam.BP.FindPositionByNormal(rightSidePlane.Normal);


                        if (!cutPoss.Any(x => x == leftSidePosition) && !cutPoss.Any(x => x == rightSidePosition))
                        {
                            var grF = FaceInfo.GroupFacesByNormals(cut.CutFaces, true);
                            res = grF.Count == 2;
                        }
                    }
                }
            }

            return res;
        }

        /// <summary>
        /// Has three routes to true. A closed loop of four or five planar faces on the main face
        /// passes directly. Three non-housing faces pass when they go through without touching the
        /// side planes. Four perpendicular non-housing faces in two normal groups are flattened
        /// onto the main face; if the three shortest segments close a loop, the longest face moves
        /// from CutFaces to UndifiendCutFaces.
        /// </summary>
        public static bool IsPosibleRectangularOpening(IParsedElement beam, CutInfo cut)
        {
            List<Edge> openingLoop = null;
            bool result = FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces, ref openingLoop)
                && (cut.CutFaces.Count == 4 || cut.CutFaces.Count == 5)
                && cut.CutFaces.All(x => x.F is PlanarFace);

            // The three-face and four-face routes cannot both run because of their count tests,
            // and a three-face housing skips both and stays false.
            if (!result && cut.CutFaces.Count == 3 && !IsPosibleHousingCutTypeByFaces(beam, cut))
            {
                // Unlike the rotated housing test, no Left/Right check is made on these positions
                // before the goes-through check.
                List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                CutPosition cp = cut.Position;
                if (CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cp, false))
                {
                    Plane cutPositionPlane = beam.BP.GetBoundingPlaneByPosition(cp);
                    Plane leftSidePlane = null, rightSidePlane = null; beam.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);

                    var leftSidePosition = beam.BP.FindPositionByNormal(leftSidePlane.Normal);
                    var rightSidePosition = beam.BP.FindPositionByNormal(rightSidePlane.Normal);


                    if (!cutPoss.Any(x => x == leftSidePosition) && !cutPoss.Any(x => x == rightSidePosition))
                    {

                        result = cut.CutFaces.All(x => x.F is PlanarFace)
                        && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
                        && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces);
                    }
                }
            }
            else if (!result && !IsPosibleHousingCutTypeByFaces(beam, cut) && cut.CutFaces.Count == 4 && cut.CutFaces.All(x => x.F is PlanarFace)
                && FaceInfo.CheckIfConnectedFacesArePerpendicular(cut.CutFaces))
            {
                var cfGroups = FaceInfo.GroupFacesByNormalsList(cut.CutFaces, true);
                if (cfGroups.Count == 2)
                {
                    try
                    {
                        List<Tuple<Curve, FaceInfo>> facesCurvesOnPlane = new List<Tuple<Curve, FaceInfo>>();
                        foreach (var f in cut.CutFaces)
                        {
                            List<Curve> curves = new List<Curve>();
                            foreach (var c in f.EdgesAllAsCurves)
                            {
                                // Each face edge is projected onto the main face plane, and null
                                // projections are dropped.
                                Curve projectionCurve = cut.MainFace.P.Project(c);
                                if (projectionCurve != null)
                                {
                                    curves.Add(projectionCurve);
                                }
                            }
                            // Each face is reduced to one bound segment between the two most
                            // distant endpoints of its projected edges; any exception in this
                            // block is caught and leaves the result false.
                            var points = curves.EndPoints().GetMostDistantTwoPoints();
                            Line line = points[0].NewLineBound(points[1]);
                            facesCurvesOnPlane.Add(Tuple.Create<Curve, FaceInfo>(line, f));
                        }
                        // After sorting by length, index 3 is the longest segment and the first
                        // three go to TryToCloseLoopByOneMissing. Example: lengths 2, 2, 3 and 5
                        // give the candidates 2, 2 and 3, and the face behind the 5 is the one
                        // moved out if the loop closes.
                        facesCurvesOnPlane = facesCurvesOnPlane.OrderBy(x => x.Item1.ApproximateLength).ToList();
                        var loop = facesCurvesOnPlane.Select(x => x.Item1).ToList().GetRange(0, 3);
                        loop = loop.TryToCloseLoopByOneMissing();
                        // loop?.Count guards a null result from the closing step; only a closed
                        // loop of four segments is accepted.
                        if (loop?.Count == 4 && loop.CheckIfLoopIsClosed())
                        {
                            // This changes the cut: faces with the longest segment's GUID leave
                            // CutFaces and that face is kept in UndifiendCutFaces.
                            cut.CutFaces.RemoveAll(cf => cf.GUID == facesCurvesOnPlane[3].Item2.GUID);
                            cut.UndifiendCutFaces.Add(facesCurvesOnPlane[3].Item2);
                            result = true;
                        }
                    }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Needs three planar faces whose host cut positions include Left or Right, that pass the
        /// goes-through check with a possibly rewritten position, and that stay off both side
        /// planes of that position. Unlike the housing tests, it has no position or
        /// perpendicularity gate.
        /// </summary>
        public static bool IsPosibleCutoutOnEndWup(IParsedElement beam, CutInfo cut)
        {
            bool res = false;
            if (cut.CutFaces.Count == 3 && cut.CutFaces.All(x => x.F is PlanarFace))
            {
                List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                if (cutPoss.Any(x => x == CutPosition.Left || x == CutPosition.Right))
                {
                    CutPosition cp = cut.Position;
                    if (CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cp, false))
                    {
                        Plane cutPositionPlane = beam.BP.GetBoundingPlaneByPosition(cp);
                        Plane leftSidePlane = null, rightSidePlane = null; beam.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);

                        var leftSidePosition = beam.BP.FindPositionByNormal(leftSidePlane.Normal);
                        var rightSidePosition = beam.BP.FindPositionByNormal(rightSidePlane.Normal);


                        if (!cutPoss.Any(x => x == leftSidePosition) && !cutPoss.Any(x => x == rightSidePosition))
                        {
                            // Faces are grouped here by hand: a face joins the first group that
                            // already holds a face with a parallel normal in either direction, or
                            // else starts a new group. Each of the three faces lands in one group,
                            // so two groups means sizes two and one, and Find then returns a list.
                            List<List<FaceInfo>> grF = new List<List<FaceInfo>>();

                            foreach (var cutFace in cut.CutFaces)
                            {
                                if (grF.Any(x => x.Any(f => f.N.IsVectorsEqualAnySideByPointCompare(cutFace.N))))
                                {
                                    grF[grF.FindIndex(x => x.Any(f => f.N.IsVectorsEqualAnySideByPointCompare(cutFace.N)))].Add(cutFace);
                                }
                                else
                                {
                                    grF.Add(new List<FaceInfo>() { cutFace });
                                }
                            }

                            res = grF.Count == 2 && CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(grF.Find(x => x.Count == 2), cutPositionPlane);
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns true outright for two cylindrical faces, or for three faces of which exactly two
        /// are cylindrical. Any other cut with a cylindrical face passes when all cylinder axes are
        /// parallel to the first one in either direction; a cut with none returns false. Example:
        /// five faces with two cylinders of matching axis take the second branch and return true.
        /// </summary>
        public static bool IsPosibleRoundOpening(IParsedElement beam, CutInfo cut)
        {
            if ((cut.CutFaces.Count == 2 && cut.CutFaces.All(x => x.F is CylindricalFace))
                || (cut.CutFaces.Count == 3 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2))
                return true;

            else if (cut.CutFaces.Any(cf => cf.F is CylindricalFace))
            {
                List<CylindricalFace> cylFaces = cut.CutFaces.FindAll(cf => cf.F is CylindricalFace).Select(x => x.F as CylindricalFace).ToList();
                // cylFaces has at least one entry here because of the Any test above, so index 0
                // exists.
                Autodesk.Revit.DB.XYZ axis = cylFaces[0].Axis;
                return cylFaces.All(f => f.Axis.AreEqualInAnyDirection(axis));
            }
            return false;
        }

        /// <summary>
        /// Requires a closed loop on the main face, then accepts only these mixes: 4 faces with 2
        /// cylindrical and 2 planar, 5 with 2 and 3, 9 with 4 and 5, 8 with 4 and 4, or 8 all
        /// planar. A face of another kind counts only toward the total, so 5 faces with 2
        /// cylindrical, 2 planar and 1 other fail.
        /// </summary>
        public static bool IsPosibleMortise(IParsedElement beam, CutInfo cut)
        {
            bool result = false;
            List<Edge> openingLoop = null;
            if (FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces, ref openingLoop))
            {
                result = (cut.CutFaces.Count == 4 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2 && cut.CutFaces.Count(x => x.F is PlanarFace) == 2)
                    || (cut.CutFaces.Count == 5 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 2 && cut.CutFaces.Count(x => x.F is PlanarFace) == 3)
                    || (cut.CutFaces.Count == 9 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 4 && cut.CutFaces.Count(x => x.F is PlanarFace) == 5)
                    || (cut.CutFaces.Count == 8 && cut.CutFaces.Count(x => x.F is CylindricalFace) == 4 && cut.CutFaces.Count(x => x.F is PlanarFace) == 4)
                    || cut.CutFaces.Count == 8 && cut.CutFaces.Count(x => x.F is PlanarFace) == 8
                    ;
            }


            return result;
        }

        /// <summary>
        /// Needs three faces at a set position, split into two normal groups with one group of two,
        /// and none parallel to the position plane normal within the planar tolerance. They must
        /// then be planar, on one of the four side positions and going through, with each normal at
        /// a right angle to the left side plane normal. Any exception gives false.
        /// </summary>
        public static bool IsPosibleRotatedSeatCut(IParsedElement beam, CutInfo cut)
        {
            try
            {
                if (cut.CutFaces.Count == 3 && cut.Position!= CutPosition.None)
                {
                    List<List<FaceInfo>> grF = CutInfo.GroupCutFacesByNormal(cut);
                    // x?.Count tolerates null entries coming from the grouping.
                    if (grF.Count == 2 && grF.Any(x => x?.Count == 2))
                    {
                        Plane cutPositionPlane = beam.BP.GetBoundingPlaneByPosition(cut.Position);

                        if (cut.CutFaces.All(x => !x.N.IsVectorsEqualAnySideByPointCompare(cutPositionPlane.Normal, PointUtils.defaultPlanarTolerance)))
                        {
                            // This overload of FindLeftRightSidePlanesForCutPossition takes the
                            // position itself instead of its bounding plane.
                            Plane leftSidePlane = null, rightSidePlane = null; beam.BP.FindLeftRightSidePlanesForCutPossition(cut.Position, ref leftSidePlane, ref rightSidePlane);
                            return cut.CutFaces.All(x => x.F is PlanarFace)
                                        && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
                                        && CutInfo.CheckIfCutGoesThrough(cut, false)
                                        && cut.CutFaces.All(cf => AngleUtils.GetRealAngle(cf.N, leftSidePlane.Normal).IsDoublesEqual(Math.PI / 2.0));
                        }
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Accepts two, three or five planar faces on one of the four side positions that go
        /// through. Every face must then cross the right side plane, and against each other face
        /// the two crossing lines must meet at 0 or 90 degrees; the first failure returns false.
        /// </summary>
        public static bool IsPosibleLapOrBirdCutTypeByFaces(IParsedElement beamM, CutInfo cut)
        {
            bool result = cut.CutFaces.All(x => x.F is PlanarFace)
              && (cut.CutFaces.Count == 2 || cut.CutFaces.Count == 3 || cut.CutFaces.Count == 5)
              && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
              && CutInfo.CheckIfCutGoesThrough(cut, false);

            if (result)
            {
                CutPosition cutPosition = cut.Position;
                List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                // This call is made for the position it writes into cutPosition, which selects the
                // side planes below.
                CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cutPosition, true);

                Plane leftSidePlane = null;
                Plane rightSidePlane = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPosition, ref leftSidePlane, ref rightSidePlane);
                if (rightSidePlane != null && leftSidePlane != null)
                {
                    foreach (var item in cut.CutFaces)
                    {
                        Line intersection = IntersectionUtils.PlanePlaneIntersection(item.P, rightSidePlane);
                        if (intersection != null)
                        {
                            foreach (var otherFace in cut.CutFaces)
                            {
                                if (item.GUID != otherFace.GUID)
                                {
                                    // The reference plane has the two faces' normal cross product
                                    // as its normal and passes through the right side plane
                                    // origin; for parallel faces the product is zero and the right
                                    // side plane itself is kept.
                                    XYZ planeNormal = item.N.GetCrossProduct(otherFace.N)?.Normalize();


                                    Plane refPlane = rightSidePlane;
                                    if (planeNormal != null && !PointUtils.IsTwoPointsEqualByDoubleComparison(planeNormal, Autodesk.Revit.DB.XYZ.Zero))
                                    {
                                        refPlane = PlaneUtils.NewPlane(planeNormal, refPlane.Origin);
                                    }
                                    Line intersection1 = IntersectionUtils.PlanePlaneIntersection(otherFace.P, refPlane);
                                    if (intersection1 != null)
                                    {
                                        double angle = AngleUtils.GetSmallestAngleOnPlane(intersection.Direction, intersection1.Direction, refPlane.Normal);
                                        // Only parallel or perpendicular directions are allowed;
                                        // an angle such as pi/3 returns false at once.
                                        if (!angle.IsDoublesEqual(0) && !angle.IsDoublesEqual(Math.PI / 2.0))
                                            return false;
                                    }
                                    else
                                        return false;
                                }
                            }
                        }
                        else
                            return false;
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Needs two planar faces meeting in a straight edge along a side plane normal, with
        /// exactly three host cut positions including Left or Right. The normal lines from both
        /// face centres must cross, and each must hit exactly two bounding planes. The two lines
        /// must share exactly one of those planes, and it must be a side plane. On success
        /// cut.Position is overwritten with that shared position.
        /// </summary>
        public static bool IsPossibleBirdMouthOnEdge(IParsedElement beam, CutInfo cut)
        {
            try
            {
                if (cut.CutFaces.All(f => f.F is PlanarFace) && cut.CutFaces.Count == 2)
                {
                    Edge connectionEdge = FaceInfo.GetConnectionEdge(cut.CutFaces[0], cut.CutFaces[1]);
                    if (connectionEdge != null && connectionEdge.AsCurve() is Line)
                    {
                        Line connectionLine = connectionEdge.AsCurve() as Line;
                        if (beam.BP.SidePlanes.Any(x => x.Normal.IsVectorsEqualAnySideByPointCompare(connectionLine.Direction)))
                        {
                            List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                            if (cutPoss.Count == 3 && cutPoss.Any(x => x == CutPosition.Left || x == CutPosition.Right))
                            {

                                // Lines of 1,000,000 units from each face centre along its normal;
                                // a crossing point shows that the two normals converge.
                                var line0IntersectionCheck = cut.CutFaces[0].C.NewLineBound(cut.CutFaces[0].C + cut.CutFaces[0].N * 1000000.0);
                                var line1IntersectionCheck = cut.CutFaces[1].C.NewLineBound(cut.CutFaces[1].C + cut.CutFaces[1].N * 1000000.0);

                                XYZ intersectionPoint = line0IntersectionCheck.GetCurvesIntersectionPoint(line1IntersectionCheck, null);
                                if (intersectionPoint != null)
                                {
                                    var ipt1 = beam.BP.FindIntersectingPlanes(line0IntersectionCheck, false, true);
                                    var ipt2 = beam.BP.FindIntersectingPlanes(line1IntersectionCheck, false, true);
                                    if (ipt1.Count == 2 && ipt2.Count == 2)
                                    {
                                        // Planes are matched by their position key Item1, and the
                                        // one shared plane is the plane the mouth sits on.
                                        var common = ipt1.FindAll(x => ipt2.Find(y => y.Item1 == x.Item1) != null);
                                        if (common.Count == 1 && beam.BP.SidePlanes.Any(x => common[0].Item2.Normal.IsTwoPointsEqual(x.Normal)))
                                        {
                                            var biggestPlane = common[0].Item2;
                                            var sidePlane = beam.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(biggestPlane);


                                            FaceInfo lf = cut.CutFaces[0];
                                            FaceInfo rf = cut.CutFaces[1];
                                            XYZ lv = null;
                                            XYZ rv = null;
                                            // The Revit application's short curve tolerance for
                                            // the element's document is passed to the left/right
                                            // face and vector decision.
                                            FaceInfo.GetAndDefineLeftRightFaceAndVector(sidePlane.Normal, biggestPlane.Normal, ref lf, ref rf, ref lv, ref rv, beam.E.Document.Application.ShortCurveTolerance);
                                            double angle = lv.AngleOnPlaneTo(rv, sidePlane.Normal);
                                            if (angle.IsDoublesEqual(Math.PI / 2.0))
                                            {
                                                double angle_lv_b = lv.AngleOnPlaneTo(biggestPlane.Normal, sidePlane.Normal);
                                                double angle_b_rv = biggestPlane.Normal.AngleOnPlaneTo(rv, sidePlane.Normal);

                                                // The bounding plane normal must fall strictly
                                                // inside the right angle between lv and rv: 40 and
                                                // 50 degrees pass, while 0 and 90 fail because 90 is
                                                // not below pi/2.
                                                if (angle_lv_b < Math.PI / 2.0 && angle_b_rv < Math.PI / 2.0)
                                                {
                                                    // The shared bounding plane's position replaces the
                                                    // cut's position, a side effect callers see although
                                                    // the method only returns a bool.
                                                    cut.Position = common[0].Item1;
                                                    return true;
                                                }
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
            { }
            return false;
        }

        /// <summary>
        /// Needs a closed loop on the main face made of planar faces on one of the four side
        /// positions; the result is then the goes-through check itself.
        /// </summary>
        public static bool IsPosibleProfileOpening(IParsedElement beam, CutInfo cut)
        {
            List<Edge> openingLoop = null;
            if (FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces, ref openingLoop)
                && cut.CutFaces.All(x => x.F is PlanarFace)
                && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
              )
                return CutInfo.CheckIfCutGoesThrough(cut, false);
            return false;

        }

        /// <summary>
        /// A null cut info or face list makes the first test not true, giving false. Otherwise it
        /// needs four or five planar faces, at least one face for which
        /// IsUnboundLineFromFaceEdgesIntersecting along its own normal finds no beam face, and at
        /// least one face whose edges run at 0 or 90 degrees. All three values are computed before
        /// they are combined, and any exception gives false.
        /// </summary>
        public static bool IsPossibleCombinedHousingByOneFace(IParsedElement beam, CutInfo cutInfo)
        {
            try
            {
                if (cutInfo?.CutFaces?.All(x => x.F is PlanarFace) == true)
                {

                    bool possibleCount = cutInfo.CutFaces.Count == 4 || cutInfo.CutFaces.Count == 5;
                    bool possibleIntersection = cutInfo.CutFaces.Any(fi => !fi.IsUnboundLineFromFaceEdgesIntersecting(fi.N, beam.Faces, Transform.Identity));
                    bool possibleParallel0or90 = cutInfo.CutFaces.Any(fi => fi.EdgesAllAsCurves.AreCurveDirectionWithAngle0or90());
                    return possibleCount && possibleIntersection && possibleParallel0or90;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns the goes-through check run with its last flag set to true; the position it may
        /// rewrite lands in a local copy, so cut.Position stays as it was.
        /// </summary>
        public static bool IsPosibleProfileForFullLength(IParsedElement beamM, CutInfo cut)
        {
            CutPosition cutPosition = cut.Position;
            List<CutPosition> cutPoss = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
            return CutInfo.CheckIfCutGoesThrough(cut, cutPoss, ref cutPosition, true);
        }
    }
}
