/*
 * Builds seat-cut descriptions for a beam from the faces of one of its cuts. Calculate tries the
 * cut at its current position and, if that yields nothing, retries once at the position
 * CheckIfCutGoesThrough reports, then restores the position. CalculateSeatCutsForFaces either
 * splits the faces into groups around a face joined to all others, when the cut touches Left,
 * Right and some other position, or passes the cut on whole. CalculateSeatCutForFaces then
 * profiles each group on a mid plane, picks the center face with the injected delegate, may flip
 * the cut position and recurse once, and derives the side curves, width, length and depth.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Line = Autodesk.Revit.DB.Line;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts
{
    /// <summary>
    /// Implements ICutParser. Its only state is the center-face chooser set in the constructor, so
    /// one instance can be reused for many beams and cuts.
    /// </summary>
    public class GeneralSeatCutParser : ICutParser
    {
        /// <summary>
        /// Takes the mid-plane profile curves paired with their faces and the cut position plane,
        /// and returns the pair to treat as the center face. A null return stops that group with no
        /// seat cut. Both public static methods below match this signature.
        /// </summary>
        private Func<List<Tuple<Curve, FaceInfo>>, Plane, Tuple<Curve, FaceInfo>> _centerFaceExtractor;

        /// <summary>
        /// The delegate is stored as given. It is only invoked once every cut face of a group has
        /// produced a profile curve.
        /// </summary>
        public GeneralSeatCutParser(Func<List<Tuple<Curve, FaceInfo>>, Plane, Tuple<Curve, FaceInfo>> centerFaceExtractor)
        {
            _centerFaceExtractor = centerFaceExtractor;
        }

        /// <summary>
        /// Never returns null. An exception anywhere inside ends in an empty list, and so does a
        /// cut for which neither position gives a seat cut.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                // CalculateSeatCutForFaces can overwrite cut.Position when it flips the cut plane,
                // so the starting value is kept and restored before the retry.
                var originalPosition = cut.Position;
                var sCuts = CalculateSeatCutsForFaces(beam, cut, false);

                // The second attempt only runs when the first produced no seat cut at all. A
                // partial result is kept as it is.
                if (CollectionUtils.IsNullOrEmptyIList(sCuts))
                {
                    cut.Position = originalPosition;
                    var position = cut.Position;
                    var opositePosition = cut.Position;

                    // CheckIfCutGoesThrough can replace opositePosition through the ref argument.
                    // The retry happens only when it reports the cut as going through and hands
                    // back a position different from the current one. Otherwise sCuts stays the
                    // empty list from the first pass.
                    if (CutInfo.CheckIfCutGoesThrough(cut, ref opositePosition) && opositePosition != position)
                    {
                        // The alternative position is set only for the duration of the second
                        // pass. It is put back afterwards, because the inner calls may have
                        // changed it again.
                        cut.Position = opositePosition;
                        sCuts = CalculateSeatCutsForFaces(beam, cut, false);
                        cut.Position = position;
                    }
                }

                // CalculateSeatCutsForFaces always returns a list, so this check only fails if an
                // exception left sCuts unassigned. The copy is needed because List<SeatCut> cannot
                // be returned as List<ICut>.
                if (sCuts != null)
                {
                    var cuts = new List<ICut>();
                    sCuts.ForEach(c => cuts.Add(c));
                    return cuts;
                }
            }
            catch {}

            // Reached after a caught exception or when sCuts is null.
            return new List<ICut>();
        }

        /// <summary>
        /// The reversed flag is forwarded unchanged to every group. Calculate always passes false,
        /// so only the recursion inside CalculateSeatCutForFaces ever sets it.
        /// </summary>
        private List<SeatCut> CalculateSeatCutsForFaces(IParsedElement beamM, CutInfo cut, bool reversed)
        {
            var cutsInfo = new List<SeatCut>();

            try
            {
                var doc = beamM.E.Document;
                // The set of cut positions touched by all the faces drives both the gate below and
                // the decision whether to split into groups.
                var cutPositions = cut.HostSolidData.BF.FindCutPositions(cut.AllFaces);
                var position = cut.Position;

                // Only the boolean result matters at this level. CalculateSeatCutForFaces
                // recomputes the positions and the position itself for each group.
                if (CutInfo.CheckIfCutGoesThrough(cut, cutPositions, ref position, true))
                {
                    // Splitting needs Left, Right and at least one other position. For example
                    // {Left, Right, TopSide} is split into groups, while {Left, TopSide} or {Left,
                    // Right} is handled as a single cut.
                    if (cutPositions.Any(x => x == CutPosition.Left) &&
                        cutPositions.Any(x => x == CutPosition.Right) &&
                        cutPositions.Any(x => x != CutPosition.Left && x != CutPosition.Right))
                    {
                        // Groups whose calculation returns null are skipped, so the result can
                        // hold fewer seat cuts than there are groups. No groups gives an empty
                        // result.
                        var groupedCuts = GroupFaces(beamM, cut);

                        if (!CollectionUtils.IsNullOrEmptyIList(groupedCuts))
                        {
                            foreach (var cf in groupedCuts)
                            {
                                var c = CalculateSeatCutForFaces(beamM, cf, reversed);

                                if (c != null)
                                {
                                    cutsInfo.Add(c);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The whole cut, with all its CutFaces, is evaluated as one seat cut.
                        var c = CalculateSeatCutForFaces(beamM, cut, reversed);

                        if (c != null)
                        {
                            cutsInfo.Add(c);
                        }
                    }
                }
            }
            catch { }

            // cutsInfo is declared outside the try block, so seat cuts added before an exception
            // are still returned.
            return cutsInfo;
        }

        /// <summary>
        /// Splits one cut into several CutInfo groups. Each group contains the common face plus one
        /// face, or two facing faces, from the remaining ones. Returns an empty list when no common
        /// face exists, when the remaining faces are not all parallel, or on an exception.
        /// </summary>
        private List<CutInfo> GroupFaces(IParsedElement beamM, CutInfo cut)
        {
            var cuts = new List<CutInfo>();

            try
            {
                var doc = beamM.E.Document;

                FaceInfo commonFace = null;

                // The first face whose JoinedFaces reference every other face becomes the common
                // face. A cut with a single face has no remaining faces, so no common face is
                // chosen and the result is empty.
                foreach (var fi in cut.AllFaces)
                {
                    var remainingFaces = cut.AllFaces.FindAll(x => !x.Equals(fi));

                    if (!CollectionUtils.IsNullOrEmptyIList(remainingFaces))
                    {
                        if (remainingFaces.All(rfi => fi.JoinedFaces.Any(jfi => jfi.JoinedFace.Equals(rfi))))
                        {
                            commonFace = fi;
                            break;
                        }
                    }
                }

                if (commonFace != null)
                {
                    // These are every face except the common one. Their N values must be parallel,
                    // in either direction, for grouping to go on.
                    var rFacesOriginal = cut.AllFaces.FindAll(fi => !fi.Equals(commonFace));

                    if (!CollectionUtils.IsNullOrEmptyIList(rFacesOriginal))
                    {
                        var n = rFacesOriginal[0].N;

                        if (rFacesOriginal.All(fi => fi.N.AreEqualInAnyDirection(n)))
                        {
                            // The faces are ordered relative to the beam start point and the Right
                            // normal, so neighbours in the list are the candidates for pairing.
                            var remainingFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(rFacesOriginal, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);

                            var processedFaces = new List<FaceInfo>();

                            // Walks adjacent pairs. processedFaces ensures each face lands in
                            // exactly one group, because a face already taken as the partner of
                            // its predecessor is skipped.
                            for (int i = 0; i < remainingFaces.Count - 1; i++)
                            {
                                if (!processedFaces.Any(af => af.Equals(remainingFaces[i])))
                                {
                                    processedFaces.Add(remainingFaces[i]);

                                    // A ray of length 100000 from the face's C along its N is
                                    // tested against the next face's P. A hit makes the two faces
                                    // one group. For example, with ordered faces A, B, C, D: if
                                    // A's ray hits B, the group is {common, A, B}; B is then
                                    // skipped; if C's ray misses D, the group is {common, C}; D is
                                    // added alone after the loop.
                                    var line = PointExtensions.NewLine(remainingFaces[i].C, remainingFaces[i].C + remainingFaces[i].N * 100000d, true);

                                    if (line.Intersect(remainingFaces[i + 1].P) != null)
                                    {
                                        processedFaces.Add(remainingFaces[i + 1]);

                                        // Every group shares Position, Type and HostSolidData with
                                        // the source cut, and uses the common face both as
                                        // MainFace and as the first of its CutFaces.
                                        var cf = new CutInfo()
                                        {
                                            MainFace = commonFace,
                                            CutFaces = new List<FaceInfo>() { commonFace, remainingFaces[i], remainingFaces[i + 1] },
                                            Position = cut.Position,
                                            Type = cut.Type,
                                            HostSolidData = cut.HostSolidData,
                                        };

                                        cuts.Add(cf);
                                    }
                                    else
                                    {
                                        var cf = new CutInfo()
                                        {
                                            MainFace = commonFace,
                                            CutFaces = new List<FaceInfo>() { commonFace, remainingFaces[i] },
                                            Position = cut.Position,
                                            Type = cut.Type,
                                            HostSolidData = cut.HostSolidData,
                                        };

                                        cuts.Add(cf);
                                    }
                                }
                            }

                            // The loop never visits the last face on its own, so it is added here
                            // unless it was already paired. With exactly one remaining face, the
                            // loop does not run and this creates the only group.
                            if (!processedFaces.Any(af => af.Equals(remainingFaces.LastOrDefault())))
                            {
                                var cf = new CutInfo()
                                {
                                    MainFace = commonFace,
                                    CutFaces = new List<FaceInfo>() { commonFace, remainingFaces.LastOrDefault() },
                                    Position = cut.Position,
                                    Type = cut.Type,
                                    HostSolidData = cut.HostSolidData,
                                };

                                cuts.Add(cf);
                            }
                        }
                    }
                }
            }
            catch { }

            return cuts;
        }

        /// <summary>
        /// Returns one SeatCut for the faces of cut, or null when any geometric step fails. It
        /// reorders cut.CutFaces in place and may change cut.Position. Recursion happens only when
        /// reversed is false and then passes true, so the depth is at most one.
        /// </summary>
        private SeatCut CalculateSeatCutForFaces(IParsedElement beamM, CutInfo cut, bool reversed)
        {
            var doc = beamM.E.Document;
            var cutPositions = cut.HostSolidData.BF.FindCutPositions(cut.AllFaces);
            var position = cut.Position;

            // position may be updated through the ref argument. It selects the cut position plane
            // and the two side planes used for every later step.
            if (CutInfo.CheckIfCutGoesThrough(cut, cutPositions, ref position, true))
            {
                var cutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(position);
                Plane leftSidePlane = null, rightSidePlane = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(position, ref leftSidePlane, ref rightSidePlane);
                var leftPosition = beamM.BP.FindPositionByNormal(leftSidePlane.Normal);
                var rightPosition = beamM.BP.FindPositionByNormal(rightSidePlane.Normal);

                // The mid plane goes through the middle of CenterL with the right side plane's
                // normal. It is turned into a 10000 by 10000 planar face so that it can be
                // intersected with the cut faces.
                var midPlane = PlaneUtils.NewPlane(rightSidePlane.Normal, CurveUtils.GetMiddlePointOfCurve(beamM.BP.CenterL));

                var midPlanarFace = midPlane.ConvertToPlanarFace(10000d, 10000d);

                if (midPlanarFace != null)
                {
                    // The reordered CutFaces fix the order of cutFacesProfile, so indices 0 and 1
                    // below refer to the first and second face in this order.
                    cut.CutFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);

                    var cutFacesProfile = new List<Tuple<Curve, FaceInfo>>();

                    foreach (var item in cut.CutFaces)
                    {
                        Curve intersection = null;
                        // Each cut face cut by the mid-plane face contributes its intersection
                        // curve, paired with the face.
                        midPlanarFace.Intersect(item.F, out intersection);

                        if (intersection != null)
                        {
                            cutFacesProfile.Add(new Tuple<Curve, FaceInfo>(intersection, item));
                        }
                    }

                    // If any cut face misses the mid plane, the profile is incomplete and the
                    // method returns null.
                    if (cutFacesProfile.Count == cut.CutFaces.Count)
                    {
                        var centerFaceProfile = _centerFaceExtractor( cutFacesProfile, cutPositionPlane);

                        if (centerFaceProfile != null)
                        {
                            // A ray of length 100000 from the center face's C along its N must
                            // reach the cut position plane. If it misses, the plane with the
                            // negated normal is used instead, and the position and side planes are
                            // rebuilt for it.
                            var onPlaneLine = PointExtensions.NewLine(centerFaceProfile.Item2.C, centerFaceProfile.Item2.C + centerFaceProfile.Item2.N * 100000d, true);

                            if (cutPositionPlane.Intersect(onPlaneLine) == null)
                            {
                                cutPositionPlane = beamM.BP.FindPlaneByNormal(cutPositionPlane.Normal.Negate(), ref position);
                                cut.Position = position;

                                beamM.BP.FindLeftRightSidePlanesForCutPossition(position, ref leftSidePlane, ref rightSidePlane);

                                leftPosition = beamM.BP.FindPositionByNormal(leftSidePlane.Normal);
                                rightPosition = beamM.BP.FindPositionByNormal(rightSidePlane.Normal);
                            }

                            // This special case is for an unreversed two-face cut whose positions
                            // are exactly FenceOpSide, FenceSide, TableSide and TopSide. Here the
                            // chosen side of the beam may be wrong, and the cut is retried from
                            // the opposite position.
                            if (!reversed &&
                                cutFacesProfile.Count == 2 && 
                                cutPositions.Count == 4 &&
                                cutPositions.Contains(CutPosition.FenceOpSide) &&
                                cutPositions.Contains(CutPosition.FenceSide) &&
                                cutPositions.Contains(CutPosition.TableSide) &&
                                cutPositions.Contains(CutPosition.TopSide))
                            {
                                // The test point lies 10000 along the center face's N, and 0.017
                                // is passed through as the tolerance. If that point is not in
                                // front of the cut position plane, the position is flipped and the
                                // method recurses with reversed set.
                                if (!PlaneUtils.IsPointInFrontOfPlaneByNormal(centerFaceProfile.Item2.C + centerFaceProfile.Item2.N * 10000d, cutPositionPlane, false, 0.017))
                                {
                                    cut.Position = CutInfo.GetOpositePosition(cut.Position);
                                    return CalculateSeatCutForFaces(beamM, cut, true);
                                }
                                else
                                {
                                    // For each of the two profiles, the point where it meets the
                                    // cut position plane is taken, plus the endpoint of that
                                    // profile lying farther than ShortCurveTolerance from that
                                    // point.
                                    var intersection1sp = IntersectionUtils.CurvePlaneIntersection(cutFacesProfile[0].Item1, cutPositionPlane, true);

                                    if (intersection1sp != null)
                                    {
                                        var cs = CurveUtils.GetEndPoints(cutFacesProfile[0].Item1).Find(x => !x.IsTwoPointsEqualByDoubleComparison(intersection1sp) && x.DistanceTo(intersection1sp) > doc.Application.ShortCurveTolerance);

                                        if (cs != null)
                                        {
                                            var intersection2sp = IntersectionUtils.CurvePlaneIntersection(cutFacesProfile[1].Item1, cutPositionPlane, true);

                                            if (intersection2sp != null)
                                            {
                                                var ex = CurveUtils.GetEndPoints(cutFacesProfile[1].Item1).Find(x => !x.IsTwoPointsEqualByDoubleComparison(intersection2sp) && x.DistanceTo(intersection2sp) > doc.Application.ShortCurveTolerance);

                                                if (ex != null)
                                                {
                                                    // Each vector runs from the far endpoint to the
                                                    // plane intersection. Both angles are measured in
                                                    // the plane around the right side plane's normal,
                                                    // starting from the cut position plane's normal.
                                                    var v1dir = VectorUtils.GetVector(cs, intersection1sp);
                                                    var v2dir = VectorUtils.GetVector(ex, intersection2sp);

                                                    var v1Angle = AngleUtils.GetAngleOnPlane(cutPositionPlane.Normal, v1dir, rightSidePlane.Normal, false, false, false);
                                                    var v2Angle = AngleUtils.GetAngleOnPlane(cutPositionPlane.Normal, v2dir, rightSidePlane.Normal, false, false, false);

                                                    // The center face must be the profile with the
                                                    // smaller angle. For example, if v1Angle is smaller
                                                    // than v2Angle but the center face is profile 1, the
                                                    // position is flipped and the method recurses.
                                                    if ((v1Angle < v2Angle && centerFaceProfile.Item2.GUID == cutFacesProfile[1].Item2.GUID) ||
                                                        (v2Angle < v1Angle && centerFaceProfile.Item2.GUID == cutFacesProfile[0].Item2.GUID))
                                                    {
                                                        cut.Position = CutInfo.GetOpositePosition(cut.Position);
                                                        return CalculateSeatCutForFaces(beamM, cut, true);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // After removal, cutFacesProfile holds only the side-face profiles.
                            cutFacesProfile.RemoveAll(x => x.Item2.GUID == centerFaceProfile.Item2.GUID);

                            // Orienting the center profile line along the Right normal gives its
                            // endpoints a fixed meaning. The side profile touching endpoint 0 is
                            // taken as left/low, and the one touching endpoint 1 as right/high.
                            centerFaceProfile = new Tuple<Curve, FaceInfo>(LineUtils.MakeLineGoDirection(centerFaceProfile.Item1 as Line, beamM.BP.Right.Normal), centerFaceProfile.Item2);

                            var centerLeftLowSideProfile = cutFacesProfile.FirstOrDefault(x => CurveUtils.AreConnectedInEndPoint(centerFaceProfile.Item1, x.Item1, CurveUtils.GetEndPoint(centerFaceProfile.Item1, 0)));
                            var centerRightHighSideProfile = cutFacesProfile.FirstOrDefault(x => CurveUtils.AreConnectedInEndPoint(centerFaceProfile.Item1, x.Item1, CurveUtils.GetEndPoint(centerFaceProfile.Item1, 1)));

                            // For cuts touching Left, Right and another position, the endpoint
                            // match is replaced. Two sides take the first and last profile in face
                            // order. A single side is classed by whether a point far along its N
                            // lies in front of BP.Left, and the other variable keeps its
                            // endpoint-match value.
                            if (cutPositions.Any(x => x == CutPosition.Left) && cutPositions.Any(x => x == CutPosition.Right) && cutPositions.Any(x => x != CutPosition.Left && x != CutPosition.Right))
                            {
                                if (cutFacesProfile.Count == 2)
                                {
                                    centerLeftLowSideProfile = cutFacesProfile.FirstOrDefault();
                                    centerRightHighSideProfile = cutFacesProfile.LastOrDefault();
                                }
                                else
                                {
                                    var p = cutFacesProfile.FirstOrDefault().Item2.C + (cutFacesProfile.FirstOrDefault().Item2.N * 1000000d);

                                    if (p.IsPointInFrontOfPlane(beamM.BP.Left))
                                    {
                                        centerRightHighSideProfile = cutFacesProfile.FirstOrDefault();
                                    }
                                    else
                                    {
                                        centerLeftLowSideProfile = cutFacesProfile.FirstOrDefault();
                                    }
                                }
                            }

                            // When both sides exist, their N values must be exactly opposite.
                            // Otherwise the faces do not form a seat and the result is null.
                            if (centerLeftLowSideProfile != null && centerRightHighSideProfile != null && !centerLeftLowSideProfile.Item2.N.IsAlmostEqualTo(centerRightHighSideProfile.Item2.N.Negate()))
                            {
                                return null;
                            }

                            // The edge shared by the center face and the first side face gives
                            // dirV, the direction of every construction line below. Without such
                            // an edge the method returns null.
                            var connectionEdge = FaceInfo.GetConnectionEdge(centerFaceProfile.Item2, cutFacesProfile.FirstOrDefault().Item2)?.AsCurve();

                            if (connectionEdge != null)
                            {
                                var dirV = connectionEdge.GetVectorOfCurve();

                                Curve botSideCenterFaceCurve = null;
                                Curve topSideCenterFaceCurve = null;

                                if (cutPositions.Any(x => x == CutPosition.Left) && cutPositions.Any(x => x == CutPosition.Right) && cutPositions.Any(x => x != CutPosition.Left && x != CutPosition.Right))
                                {
                                    // The corner points come from the edges joining the center
                                    // face to each side. When one side is missing, the extreme
                                    // edge point of the center face along the Right or Left normal
                                    // stands in for it.
                                    List<XYZ> vPoints = null;

                                    if (centerLeftLowSideProfile != null && centerRightHighSideProfile != null)
                                    {
                                        var connectionEdgeLeft = FaceInfo.GetConnectionEdge(centerFaceProfile.Item2, centerLeftLowSideProfile.Item2)?.AsCurve();
                                        var connectionEdgeRight = FaceInfo.GetConnectionEdge(centerFaceProfile.Item2, centerRightHighSideProfile.Item2)?.AsCurve();

                                        vPoints = CurveUtils.GetPointsOfCurves(new List<Curve>() { connectionEdgeLeft, connectionEdgeRight }, true, true);
                                    }
                                    else if (centerRightHighSideProfile != null)
                                    {
                                        var connectionEdgeRight = FaceInfo.GetConnectionEdge(centerFaceProfile.Item2, centerRightHighSideProfile.Item2)?.AsCurve();
                                        vPoints = CurveUtils.GetPointsOfCurves(new List<Curve>() { connectionEdgeRight }, true, true);
                                        var c = centerFaceProfile.Item2.EdgesAll.AsCurves();
                                        c = c.ConnectecConnectedParallelCurves();
                                        var p = c.GetPointsOfCurves(true, true);
                                        p = p.SortPointsInDirection(beamM.BP.Right.Normal);
                                        vPoints.Add(p.FirstOrDefault());
                                    }
                                    else if (centerLeftLowSideProfile != null)
                                    {
                                        var connectionEdgeLeft = FaceInfo.GetConnectionEdge(centerFaceProfile.Item2, centerLeftLowSideProfile.Item2)?.AsCurve();
                                        vPoints = CurveUtils.GetPointsOfCurves(new List<Curve>() { connectionEdgeLeft }, true, true);
                                        var c = centerFaceProfile.Item2.EdgesAll.AsCurves();
                                        c = c.ConnectecConnectedParallelCurves();
                                        var p = c.GetPointsOfCurves(true, true);
                                        p = p.SortPointsInDirection(beamM.BP.Left.Normal);
                                        vPoints.Add(p.FirstOrDefault());
                                    }

                                    if (vPoints != null)
                                    {
                                        var points = new List<XYZ>();

                                        foreach (var item in vPoints)
                                        {
                                            // Each point is projected along dirV onto the right
                                            // side plane, so all candidates lie on one plane
                                            // before being sorted.
                                            var point = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(item, dirV), rightSidePlane, true);
                                            if (point != null)
                                            {
                                                points.Add(point);
                                            }
                                        }

                                        // After sorting along the Right normal, the first and last
                                        // points are the two extremes. Each becomes a line of
                                        // length 10 along dirV, which only carries a point and a
                                        // direction into the plane intersections below.
                                        points = points.SortPointsInDirection(beamM.BP.Right.Normal);
                                        topSideCenterFaceCurve = LineUtils.NewLineBound(points.FirstOrDefault(), points.FirstOrDefault() + dirV * 10);
                                        botSideCenterFaceCurve = LineUtils.NewLineBound(points.LastOrDefault(), points.LastOrDefault() + dirV * 10);
                                    }
                                }
                                else
                                {
                                    // In the unsplit case, every endpoint of the center face's
                                    // edges is a candidate, after connected parallel edges are
                                    // merged.
                                    var c = centerFaceProfile.Item2.EdgesAll.AsCurves();
                                    c = c.ConnectecConnectedParallelCurves();
                                    var p = c.GetPointsOfCurves(true, true);

                                    var points = new List<XYZ>();

                                    foreach (var item in p)
                                    {
                                        var point = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(item, dirV), rightSidePlane, true);
                                        if (point != null)
                                        {
                                            points.Add(point);
                                        }
                                    }

                                    points = points.SortPointsInDirection(beamM.BP.Right.Normal);
                                    topSideCenterFaceCurve = LineUtils.NewLineBound(points.FirstOrDefault(), points.FirstOrDefault() + dirV * 10);
                                    botSideCenterFaceCurve = LineUtils.NewLineBound(points.LastOrDefault(), points.LastOrDefault() + dirV * 10);
                                }

                                if (botSideCenterFaceCurve != null && topSideCenterFaceCurve != null)
                                {
                                    // Intersecting both lines with both side planes gives the four
                                    // corners. All four must exist, or the method returns null.
                                    var leftSideCutPoint1 = IntersectionUtils.CurvePlaneIntersection(topSideCenterFaceCurve, rightSidePlane, true);
                                    var leftSideCutPoint2 = IntersectionUtils.CurvePlaneIntersection(topSideCenterFaceCurve, leftSidePlane, true);

                                    var rightSideCutPoint1 = IntersectionUtils.CurvePlaneIntersection(botSideCenterFaceCurve, rightSidePlane, true);
                                    var rightSideCutPoint2 = IntersectionUtils.CurvePlaneIntersection(botSideCenterFaceCurve, leftSidePlane, true);

                                    if (leftSideCutPoint1 != null && leftSideCutPoint2 != null && rightSideCutPoint1 != null && rightSideCutPoint2 != null)
                                    {
                                        // Each line is now bounded between the two side planes.
                                        // The line through the first sorted point becomes
                                        // LeftSideCenterFaceCurve, and the other becomes
                                        // RightSideCenterFaceCurve.
                                        topSideCenterFaceCurve = LineUtils.NewLineBound(leftSideCutPoint1, leftSideCutPoint2);
                                        botSideCenterFaceCurve = LineUtils.NewLineBound(rightSideCutPoint1, rightSideCutPoint2);


                                        var seatCut = new SeatCut(cut);
                                        seatCut.Type = CutType.SeatCut;
                                        seatCut.Position = position;
                                        seatCut.LeftSidePlane = leftSidePlane;
                                        seatCut.RightSidePlane = rightSidePlane;
                                        seatCut.CutPositionPlane = cutPositionPlane;
                                        seatCut.CenterFace = centerFaceProfile.Item2;
                                        seatCut.LeftFace = centerLeftLowSideProfile?.Item2;
                                        seatCut.RightFace = centerRightHighSideProfile?.Item2;
                                        seatCut.LeftSideCenterFaceCurve = topSideCenterFaceCurve;
                                        seatCut.RightSideCenterFaceCurve = botSideCenterFaceCurve;
                                        // TopSideCenterFaceCurve joins the two corners on
                                        // leftSidePlane, and BottomSideCenterFaceCurve joins the
                                        // two on rightSidePlane. CenterFaceCenterWidthCurve joins
                                        // their midpoints.
                                        seatCut.TopSideCenterFaceCurve = LineUtils.NewLineBound(leftSideCutPoint2, rightSideCutPoint2);
                                        seatCut.BottomSideCenterFaceCurve = LineUtils.NewLineBound(leftSideCutPoint1, rightSideCutPoint1);
                                        seatCut.CenterFaceCenterWidthCurve = seatCut.BottomSideCenterFaceCurve.MiddlePoint().NewLine(seatCut.TopSideCenterFaceCurve.MiddlePoint(), true);
                                        seatCut.CenterFaceNormal = seatCut.CenterFace.N;
                                        // Both InsertionPoint and DepthPoint are the midpoint of
                                        // the bottom curve.
                                        seatCut.InsertionPoint = seatCut.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();
                                        seatCut.DepthPoint = seatCut.BottomSideCenterFaceCurve.GetMiddlePointOfCurve();

                                        // CutWidth is the span between the side planes along the
                                        // first line. CutLenght is the length of the bottom curve.
                                        seatCut.CutWidth = seatCut.LeftSideCenterFaceCurve.ApproximateLength;
                                        seatCut.CutLenght = seatCut.BottomSideCenterFaceCurve.ApproximateLength;

                                        // CutDepth is the distance from DepthPoint, along the
                                        // center face's N, to the cut position plane, searched up
                                        // to 10000.
                                        var zLine = LineUtils.NewLineBound(seatCut.DepthPoint, seatCut.DepthPoint + centerFaceProfile.Item2.N * 10000d);
                                        var onPlanePointProfileSP = IntersectionUtils.CurvePlaneIntersection(zLine, cutPositionPlane, true);
                                        seatCut.CutDepth = seatCut.DepthPoint.DistanceTo(onPlanePointProfileSP);

                                        return seatCut;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached whenever a gate above fails: the cut does not go through, the mid face is
            // missing, the profile is incomplete, no center face is found, or no connection edge
            // or corner exists.
            return null;
        }

        /// <summary>
        /// Picks the first profile whose curve direction is perpendicular to the cut position
        /// plane's normal, meaning the curve runs parallel to that plane. Returns null when none
        /// does.
        /// </summary>
        public static Tuple<Curve, FaceInfo> CenterFaceByPerpendcularFace(List<Tuple<Curve, FaceInfo>> cutFacesProfile, Plane cutPositionPlane)
        {
            return cutFacesProfile.Find(x => VectorUtils.IsVectorsPerpendicular(VectorUtils.GetVectorOfCurve(x.Item1), cutPositionPlane.Normal));
        }

        /// <summary>
        /// Groups the profile faces by normal and needs exactly two groups, at least one holding a
        /// single face. For example, with three faces where two share a normal, the lone face is
        /// the center. With two single-face groups, the face whose point 10000 along its N lies in
        /// front of the cut position plane wins. The matching profile is found by GUID, and null is
        /// returned otherwise.
        /// </summary>
        public static Tuple<Curve, FaceInfo> CenterFaceByGrouping(List<Tuple<Curve, FaceInfo>> cutFacesProfile, Plane cutPositionPlane)
        {
            var groupedFaces = CutInfo.GroupCutFacesByNormal(cutFacesProfile.Select(x => x.Item2).ToList());

            if (groupedFaces?.Count == 2 && groupedFaces.Any(x => x.Count == 1))
            {
                var cFace = groupedFaces.Find(x => x.Count == 1)?.FirstOrDefault();

                if (groupedFaces.All(x => x.Count == 1))
                {
                    cFace = groupedFaces.Find(x => PlaneUtils.IsPointInFrontOfPlaneByNormal(x[0].C + x[0].N * 10000d, cutPositionPlane, false, 0.017))?.FirstOrDefault();
                }

                if (cFace != null)
                {
                    return cutFacesProfile.Find(x => cFace.GUID == x.Item2.GUID);
                }
            }

            return null;
        }
    }
}
