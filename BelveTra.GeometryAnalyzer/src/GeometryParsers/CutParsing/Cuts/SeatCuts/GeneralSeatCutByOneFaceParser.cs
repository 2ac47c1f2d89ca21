/*
 * Recognizes seat cuts on a parsed beam from a cut made of planar faces and builds SeatCut objects
 * describing each one. IsPossibleSeatCutsByOneFace is a static precheck; Calculate then filters
 * the cut faces, asks CalculateSeatCutForFaces for a main cut per face, which may add extra cuts
 * for adjacent end faces through CalculateAdditionalSeatCut. The collected cuts are then grouped
 * by JoinPerpendicularSeatCutsWithCommonEdge, and ExtractMoreParallelCut picks which member of
 * each group becomes the main cut. Every level catches exceptions and falls back to an empty list,
 * the unchanged input or null instead of throwing.
 */
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts
{
    /// <summary>
    /// Stateless parser with no fields, so one instance can be reused across beams and cuts.
    /// </summary>
    public class GeneralSeatCutByOneFaceParser : ICutParser
    {
        /// <summary>
        /// Returns true only when every cut face is planar and each face reported by
        /// FindCommonFaces is either a clean plane cut against the beam faces (tolerance 0.00985)
        /// or contained in beam.BF; a null cutInfo or null CutFaces makes the test false.
        /// </summary>
        public static bool IsPossibleSeatCutsByOneFace(IParsedElement beam, CutInfo cutInfo)
        {
            try
            {
                if (cutInfo?.CutFaces?.All(x => x.F is PlanarFace) == true)
                {
                    var commonFaces = FaceInfo.FindCommonFaces(cutInfo.CutFaces);
                    // Common faces that cut the beam cleanly do not block a one-face seat cut, so
                    // they are dropped before the final emptiness check.
                    commonFaces.RemoveAll(x => CutInfo.CheckIfFacePlaneCutIsClean(x, beam.Faces, 0.00985));
                    commonFaces.RemoveAll(x => beam.BF.Contains(x, true, true, true, true, true, true, false, true));
                    return commonFaces.IsNullOrEmptyIList();
                }
            }
            catch { }
            // Reached when a face is not planar, the input is null, or any helper throws.
            return false;
        }

        /// <summary>
        /// Builds seat cuts face by face, then joins perpendicular neighbours; the returned list
        /// holds main cuts, with grouped cuts reachable through their JoinedCuts.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var seatCuts = new List<SeatCut>();

                foreach (var face in cut.CutFaces)
                {
                    // Skips cylindrical faces, faces whose edges extended along their own normal
                    // hit the beam, and faces whose normal matches the beam's right side plane in
                    // either direction.
                    if (!(face.F is CylindricalFace)
                        && !CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(face, face.N, beam.Faces, Transform.Identity)
                        && !face.N.AreEqualInAnyDirection(beam.BP.Right))
                    {
                        // One face can yield up to three cuts: its own cut plus an additional cut
                        // at each end.
                        var cuts = CalculateSeatCutForFaces(beam, face);
                        if (!cuts.IsNullOrEmptyIList())
                        {
                            seatCuts.AddRange(cuts);
                        }
                    }
                }

                if (!seatCuts.IsNullOrEmptyIList())
                {
                    seatCuts = JoinPerpendicularSeatCutsWithCommonEdge(seatCuts);
                }

                // SeatCut is exposed through the ICut interface, so the list is re-typed rather
                // than rebuilt.
                return seatCuts.Cast<ICut>().ToList();
            }
            catch { }
            // Any exception discards partial results and yields an empty list.
            return new List<ICut>();
        }

        /// <summary>
        /// Greedy grouping: each still-unprocessed cut becomes a main cut and claims every
        /// unprocessed cut whose CenterFace shares an edge with its own at a right angle (tolerance
        /// 0.001). Joining is not transitive: if A meets B and B meets C at right angles but A does
        /// not touch C, A claims B, and C later becomes its own main cut because B is already
        /// processed.
        /// </summary>
        private List<SeatCut> JoinPerpendicularSeatCutsWithCommonEdge(List<SeatCut> seatCuts)
        {
            try
            {
                var cutMains = new List<SeatCut>();
                var processedSeatCuts = new List<SeatCut>();

                foreach (var main in seatCuts)
                {
                    if (!processedSeatCuts.Any(ac => ac.Equals(main)))
                    {
                        // The main cut is marked processed before the inner loop so it cannot join
                        // itself.
                        processedSeatCuts.Add(main);
                        foreach (var sub in seatCuts)
                        {
                            if (!processedSeatCuts.Any(ac => ac.Equals(sub)))
                            {
                                Edge commonEdge = null;
                                if (FaceInfo.IsConnectedToFace(main.CenterFace, sub.CenterFace, ref commonEdge))
                                {
                                    // A null angle from GetAngleBetweenConnectedFaces becomes 0
                                    // and therefore never counts as perpendicular.
                                    if (DoubleUtilities.IsDoublesEqual(main.CenterFace.F.GetAngleBetweenConnectedFaces(sub.CenterFace.F).GetValueOrDefault(), Math.PI / 2, 0.001))
                                    {
                                        processedSeatCuts.Add(sub);
                                        main.JoinedCuts.Add(sub);
                                    }
                                }
                            }
                        }

                        cutMains.Add(main);
                    }
                }

                var result = new List<SeatCut>();

                foreach (var cut in cutMains)
                {
                    if (!cut.JoinedCuts.IsNullOrEmptyIList())
                    {
                        // Groups are reordered so the member chosen by ExtractMoreParallelCut
                        // leads and holds the others.
                        result.Add(ExtractMoreParallelCut(cut));
                    }
                    else
                    {
                        result.Add(cut);
                    }
                }

                return result;
            }
            catch { }
            // On failure the original list is returned, but JoinedCuts lists already filled on
            // main cuts stay filled.
            return seatCuts;
        }

        /// <summary>
        /// Picks, from sc and its joined cuts, the cut whose CenterFace normal gives the smallest
        /// angle to the cut position plane's normal, measured with sc's left side plane, and makes
        /// it the owner of all the others.
        /// </summary>
        private SeatCut ExtractMoreParallelCut(SeatCut sc)
        {
            try
            {
                var plane = sc.CutPositionPlane;

                var cuts = new List<SeatCut>() { sc };
                cuts.AddRange(sc.JoinedCuts.Cast<SeatCut>().ToList());

                SeatCut result = null;
                // The strict comparison keeps the earlier cut on ties, so sc wins a tie because it
                // is first in the list.
                double lastAngle = double.MaxValue;
                foreach (var cut in cuts)
                {
                    var newAngle = cut.CenterFace.N.GetAngleOnPlane(plane.Normal, sc.LeftSidePlane, true, false, false);
                    if (newAngle < lastAngle)
                    {
                        result = cut;
                        lastAngle = newAngle;
                    }
                }

                // Clearing first and then re-adding flattens the group to one level: every other
                // cut ends up directly under the result with an empty JoinedCuts of its own.
                result.JoinedCuts.Clear();
                foreach (var cut in cuts)
                {
                    if (!result.Equals(cut))
                    {
                        cut.JoinedCuts.Clear();
                        result.JoinedCuts.Add(cut);
                    }
                }

                return result;
            }
            catch { }
            // If no angle is below double.MaxValue, result stays null, the Clear call throws, and
            // sc is returned as given.
            return sc;
        }

        /// <summary>
        /// Chooses the beam side plane nearest the face normal as the cut position, requires the
        /// face to be open toward both the left and right side planes, then projects the face
        /// outline onto the side planes to get four corner points that define the cut rectangle.
        /// </summary>
        private List<SeatCut> CalculateSeatCutForFaces(IParsedElement beamM, FaceInfo fi)
        {
            var result = new List<SeatCut>();

            // A null plane or CutPosition.None leaves the result empty.
            var cutPositionPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(fi.N, beamM.BP.Right.Normal);
            if (cutPositionPlane != null)
            {
                var cutPosition = beamM.BP.FindPositionByNormal(cutPositionPlane.Normal);
                if (cutPosition != CutPosition.None)
                {
                    Plane leftSidePlane = null;
                    Plane rightSidePlane = null;

                    beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);

                    if (leftSidePlane != null && rightSidePlane != null)
                    {
                        // Lines from the face edges and from its center, along both side normals,
                        // must miss all beam faces. The center line starts 0.0033 off the face
                        // along its normal, so it does not begin on the face's own surface.
                        if (!CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(fi, leftSidePlane.Normal, beamM.Faces, Transform.Identity)
                        && !CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(fi, rightSidePlane.Normal, beamM.Faces, Transform.Identity)
                        && !CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(fi, leftSidePlane.Normal, beamM.Faces, Transform.CreateTranslation(fi.N * 0.0033))
                        && !CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(fi, rightSidePlane.Normal, beamM.Faces, Transform.CreateTranslation(fi.N * 0.0033)))
                        {
                            // Edges share endpoints, and projection can merge distinct points, so
                            // duplicates are removed both before and after projecting.
                            var rightPlaneP = ProjectionUtils.PointsProjectionOnPlane(rightSidePlane, fi.EdgesAll.GetPoints().GetDistinctPoints()).GetDistinctPoints();

                            var fp = rightPlaneP.GetMostDistantTwoPoints();
                            if (!fp.IsNullOrEmptyIList())
                            {
                                // Sorting along the right normal fixes which end is the start, so
                                // sLp is the lower point in that direction and eLp the higher.
                                fp = fp.SortPointsInDirection(beamM.BP.Right.Normal);
                                var sLp = fp[0];
                                var eLp = fp[1];

                                // The projection keeps the order of fp, so sRp pairs with sLp and
                                // eRp with eLp across the cut width.
                                var lpp = ProjectionUtils.PointsProjectionOnPlane(leftSidePlane, fp);

                                var sRp = lpp[0];
                                var eRp = lpp[1];

                                var result_SeatCut = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { fi } });

                                result_SeatCut.Type = CutType.SeatCut;
                                result_SeatCut.Position = cutPosition;
                                result_SeatCut.CutPositionPlane = cutPositionPlane;
                                result_SeatCut.LeftSidePlane = leftSidePlane;
                                result_SeatCut.RightSidePlane = rightSidePlane;

                                result_SeatCut.CenterFace = fi;

                                result_SeatCut.CutLenght = sLp.DistanceTo(eLp);

                                result_SeatCut.TopSideCenterFaceCurve = LineUtils.NewLineBound(sRp, eRp);

                                // The bottom curve joins the pair projected on the right side
                                // plane; the top curve joins the same points projected on the left
                                // side plane.
                                result_SeatCut.BottomSideCenterFaceCurve = LineUtils.NewLineBound(sLp, eLp);
                                // A failure here leaves CenterFaceCenterWidthCurve and
                                // CenterFaceNormal unset, but the cut is still produced.
                                try
                                {
                                    result_SeatCut.CenterFaceCenterWidthCurve = result_SeatCut.BottomSideCenterFaceCurve.MiddlePoint().NewLine(result_SeatCut.TopSideCenterFaceCurve.MiddlePoint(), true);
                                    result_SeatCut.CenterFaceNormal = result_SeatCut.CenterFace.N;
                                }
                                catch (Exception) { }
                                // The insertion point is the midpoint of the bottom curve, and the
                                // depth point starts at the same place.
                                result_SeatCut.InsertionPoint = sLp.GetMiddlePoint(eLp);
                                result_SeatCut.DepthPoint = result_SeatCut.InsertionPoint;


                                result_SeatCut.CutWidth = leftSidePlane.GetDistanceBetweenPlanes(rightSidePlane);


                                result_SeatCut.LeftSideCenterFaceCurve = LineUtils.NewLineBound(sLp, sRp);
                                result_SeatCut.RightSideCenterFaceCurve = LineUtils.NewLineBound(eLp, eRp);
                                // The face normal flattened into the right side plane; the side
                                // curves on the cut position are found by sliding each corner
                                // along it until it meets the cut position plane.
                                var vectorO = VectorUtils.GetVectorOnPlane(fi.N, rightSidePlane)?.Normalize();

                                result_SeatCut.LeftSideCenterFaceCurveOnCutPosition = LineUtils.NewLineBound(LineUtils.NewLineUnbound(sLp, vectorO).CurvePlaneIntersection(cutPositionPlane, true), LineUtils.NewLineUnbound(sRp, vectorO).CurvePlaneIntersection(cutPositionPlane, true));

                                result_SeatCut.RightSideCenterFaceCurveOnCutPosition = LineUtils.NewLineBound(LineUtils.NewLineUnbound(eLp, vectorO).CurvePlaneIntersection(cutPositionPlane, true), LineUtils.NewLineUnbound(eRp, vectorO).CurvePlaneIntersection(cutPositionPlane, true));

                                // End cuts are only sought when the face is tilted relative to the
                                // cut position normal (tolerance 0.0001) and both bottom endpoints
                                // lie strictly off the cut position plane.
                                if (!fi.N.IsTwoPointsEqualByDoubleComparison(cutPositionPlane.Normal, 0.0001) && sLp.DistanceTo(ProjectionUtils.PointProjectionOnPlane(cutPositionPlane, sLp)) > 0 && eLp.DistanceTo(ProjectionUtils.PointProjectionOnPlane(cutPositionPlane, eLp)) > 0)
                                {
                                    // Looks for the face joined along the start-side edge and
                                    // accepts it only when its normal sits at a right angle to the
                                    // cut position normal, measured on the right side plane.
                                    var lf = fi.FindJoindedFaceByEdgeCurve(LineUtils.NewLineBound(sLp, sRp));
                                    if (lf != null && DoubleUtilities.IsDoublesEqual(Math.PI / 2, AngleUtils.GetSmallestAngleOnPlane(lf.N, cutPositionPlane.Normal, rightSidePlane.Normal)))
                                    {
                                        var cs = CalculateAdditionalSeatCut(beamM, cutPosition, fi, lf, VectorDirection.Left, cutPositionPlane, leftSidePlane, rightSidePlane, sRp, eRp, sLp, eLp);

                                        if (cs != null)
                                        {
                                            result.Add(cs);
                                        }
                                    }

                                    var rf = fi.FindJoindedFaceByEdgeCurve(LineUtils.NewLineBound(eLp, eRp));
                                    if (rf != null && DoubleUtilities.IsDoublesEqual(Math.PI / 2, AngleUtils.GetSmallestAngleOnPlane(rf.N, cutPositionPlane.Normal, rightSidePlane.Normal)))
                                    {
                                        var cs = CalculateAdditionalSeatCut(beamM, cutPosition, fi, rf, VectorDirection.Right, cutPositionPlane, leftSidePlane, rightSidePlane, sRp, eRp, sLp, eLp);
                                        if (cs != null)
                                        {
                                            result.Add(cs);
                                        }
                                    }
                                }

                                // The main cut is appended after any end cuts, so those come first
                                // in the returned list.
                                result.Add(result_SeatCut);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a cut for a face adjoining fi at one end. The caller passes its points in the
        /// order sRp, eRp, sLp, eLp, so here sLp and eLp hold the corners on the left side plane
        /// and sRp and eRp those on the right side plane. Returns null if the angle test fails or
        /// anything throws.
        /// </summary>
        private SeatCut CalculateAdditionalSeatCut(IParsedElement beamM, CutPosition cutPosition, FaceInfo fi, FaceInfo faceOnEnd, VectorDirection side,
            Plane cutPositionPlane, Plane leftSidePlane, Plane rightSidePlane,
            XYZ sLp, XYZ eLp, XYZ sRp, XYZ eRp)
        {
            try
            {
                var rp_srp_erp_vectorO = VectorUtils.GetVectorOnPlane(faceOnEnd.N, rightSidePlane)?.Normalize();
                var rp_sLp_Rp_vectorO = VectorUtils.GetVectorOnPlane(fi.N, rightSidePlane)?.Normalize();
                if (rp_srp_erp_vectorO != null && rp_sLp_Rp_vectorO != null)
                {
                    // Both normals are flattened into the right side plane; the arguments are
                    // swapped for the right side, so each side measures the angle in mirrored
                    // order.
                    var angleBetween = side == VectorDirection.Left
                        ? AngleUtils.GetAngleOnPlane(rp_srp_erp_vectorO, rp_sLp_Rp_vectorO, rightSidePlane.Normal, false, false, false)
                        : AngleUtils.GetAngleOnPlane(rp_sLp_Rp_vectorO, rp_srp_erp_vectorO, rightSidePlane.Normal, false, false, false);
                    if (angleBetween < Math.PI / 2)
                    {
                        var point = side == VectorDirection.Left ? sRp : eRp;
                        // A plane parallel to the cut position plane through the end's right-plane
                        // corner; all four corners are projected onto it to form the end cut
                        // rectangle.
                        var plane = PlaneUtils.NewPlane(cutPositionPlane.Normal, point);

                        var sp = ProjectionUtils.PointProjectionOnPlane(plane, sRp);
                        var ep = ProjectionUtils.PointProjectionOnPlane(plane, sLp);

                        var er = ProjectionUtils.PointProjectionOnPlane(plane, eRp);
                        var el = ProjectionUtils.PointProjectionOnPlane(plane, eLp);

                        var result_SeatCut = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { faceOnEnd } });
                        result_SeatCut.Type = CutType.SeatCut;
                        result_SeatCut.Position = cutPosition;
                        result_SeatCut.CutPositionPlane = cutPositionPlane;
                        result_SeatCut.LeftSidePlane = leftSidePlane;
                        result_SeatCut.RightSidePlane = rightSidePlane;

                        // The end face is kept only in CutInfo.CutFaces; CenterFace is left null.
                        result_SeatCut.CenterFace = null;

                        result_SeatCut.CutLenght = sp.DistanceTo(er);

                        result_SeatCut.TopSideCenterFaceCurve = LineUtils.NewLineBound(ep, el);
                        result_SeatCut.BottomSideCenterFaceCurve = LineUtils.NewLineBound(sp, er);

                        result_SeatCut.LeftSideCenterFaceCurve = LineUtils.NewLineBound(sp, ep);
                        result_SeatCut.RightSideCenterFaceCurve = LineUtils.NewLineBound(er, el);
                        // The corners already lie on a plane parallel to the cut position, so
                        // moving along its normal drops them straight onto the cut position plane.
                        var vectorO = cutPositionPlane.Normal;

                        result_SeatCut.LeftSideCenterFaceCurveOnCutPosition = LineUtils.NewLineBound(LineUtils.NewLineUnbound(sp, vectorO).CurvePlaneIntersection(cutPositionPlane, true), LineUtils.NewLineUnbound(ep, vectorO).CurvePlaneIntersection(cutPositionPlane, true));
                        result_SeatCut.RightSideCenterFaceCurveOnCutPosition = LineUtils.NewLineBound(LineUtils.NewLineUnbound(er, vectorO).CurvePlaneIntersection(cutPositionPlane, true), LineUtils.NewLineUnbound(el, vectorO).CurvePlaneIntersection(cutPositionPlane, true));

                        result_SeatCut.InsertionPoint = sp.GetMiddlePoint(er);
                        result_SeatCut.DepthPoint = result_SeatCut.InsertionPoint;
                        // CutDepth is the offset between the auxiliary plane and the cut position
                        // plane; for example, if the chosen corner sits 0.05 off the cut position
                        // plane, every projected corner and the insertion point are 0.05 off,
                        // giving a CutDepth of 0.05.
                        result_SeatCut.CutDepth = result_SeatCut.DepthPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(cutPositionPlane, result_SeatCut.DepthPoint));
                        result_SeatCut.CutWidth = leftSidePlane.GetDistanceBetweenPlanes(rightSidePlane);
                        result_SeatCut.Orientation = side;

                        return result_SeatCut;
                    }
                }
            }
            catch { }
            // Returned when a flattened normal is null, the angle is at least π/2, or any step
            // throws.
            return null;
        }
    }
}
