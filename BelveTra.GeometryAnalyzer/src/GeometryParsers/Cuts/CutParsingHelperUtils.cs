/*
 * Static helpers for cut parsing on a Revit beam: they map a cut's position to side numbers,
 * bounding planes and bounding faces, measure distances, lengths and depths from cut face points,
 * and test lines cast from faces for hits on other faces. Most mapping methods branch on the four
 * long-side positions FenceOpSide, FenceSide, TableSide and TopSide, and only some also handle
 * Left and Right. Measurements gather points from FaceInfo lists, order them with
 * XYZ_ByDirectionComparer and project them onto planes or onto the location line. The geometric
 * methods catch exceptions and return a fallback value (0, null, false or true), so such a value
 * can mean either a real result or a failure. RemoveCleanCutsWhitchInterferenceWithTenons changes
 * the beam's Cuts list in place.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.Utilities.CollectionUtils;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.Cuts
{
    public static class CutParsingHelperUtils
    {
        /// <summary>
        /// Maps a cut position to a side number: TopSide 1, FenceOpSide 2, TableSide 3, FenceSide
        /// 4. Left gives 5 and Right gives 6 only when includeLeftRightPositions is true; every
        /// other case gives -1, so callers must check for -1.
        /// </summary>
        public static int GetRederenceSide(CutPosition position, bool includeLeftRightPositions = false)
        {
            if (position == CutPosition.FenceOpSide)
                return 2;
            else if (position == CutPosition.FenceSide)
                return 4;
            else if (position == CutPosition.TableSide)
                return 3;
            else if (position == CutPosition.TopSide)
                return 1;
            else if (includeLeftRightPositions)
            {
                // Reached only when the flag is set and the position is none of the four long
                // sides.
                if (position == CutPosition.Left)
                    return 5;
                else if (position == CutPosition.Right)
                    return 6;
                else
                    return -1;
            }
            else
                return -1;
        }

        /// <summary>
        /// Signed-or-unsigned behaviour comes from PlaneUtils with the fixed 1 and -1 arguments;
        /// any exception from it is turned into 0, which cannot be told apart from a point lying on
        /// the start plane.
        /// </summary>
        public static double DistanceFromStart(this Autodesk.Revit.DB.XYZ p, Autodesk.Revit.DB.Plane startPlane)
        {
            try
            {
                return PlaneUtils.GetDistanceToPlaneWithRegardOfPlaneNormal(p, startPlane, 1, -1);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Finds where the curve meets the beam, trying the Top plane first and the Back plane only
        /// when Top gives no point, then measures that point from the start plane through the XYZ
        /// overload above.
        /// </summary>
        public static double DistanceFromStart(Autodesk.Revit.DB.Curve curve, BoundingPlanes bp)
        {
            try
            {
                Autodesk.Revit.DB.XYZ fenceIntersection = IntersectionUtils.CurvePlaneIntersection(curve, bp.Top, true);
                // The Back fallback runs only on a null result; an exception from the Top
                // intersection skips it and goes straight to the 0 return.
                if (fenceIntersection == null)
                    fenceIntersection = IntersectionUtils.CurvePlaneIntersection(curve, bp.Back, true);

                if (fenceIntersection != null)
                    return DistanceFromStart(fenceIntersection, bp.StartPlaneForDistance);
            }
            catch
            {
            }
            // Reached when neither plane is hit or anything throws; the result is then 0, the same
            // as a true zero distance.
            return 0;
        }

        /// <summary>
        /// Same Top-then-Back intersection search as DistanceFromStart, but the distance is taken
        /// to the Left bounding plane and the hit point is handed back through the ref parameter.
        /// </summary>
        public static double DistanceFromStartWithRef(Autodesk.Revit.DB.Curve curve, BoundingPlanes bp, ref Autodesk.Revit.DB.XYZ fenceIntersection)
        {
            try
            {
                // The ref value is overwritten here before anything else, so the caller's earlier
                // value is lost even when no intersection is found and 0 is returned.
                fenceIntersection = IntersectionUtils.CurvePlaneIntersection(curve, bp.Top, true);
                if (fenceIntersection == null)
                    fenceIntersection = IntersectionUtils.CurvePlaneIntersection(curve, bp.Back, true);

                // The distance from a point to its own projection on a plane is the unsigned
                // perpendicular distance, so points on either side of Left give a positive value;
                // for example a point 2.5 units off the plane gives 2.5.
                if (fenceIntersection != null)
                    return fenceIntersection.DistanceTo(ProjectionUtils.PointProjectionOnPlane(bp.Left, fenceIntersection));
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// True when every loop edge whose owning cut face is found has a face normal at a right
        /// angle to the position plane's normal. An empty edge list gives true.
        /// </summary>
        public static bool CheckIfFacesOfEdgesArePerpendicularToPositionPlane(this List<Autodesk.Revit.DB.Edge> loopEdges, List<FaceInfo> cutFaces, Autodesk.Revit.DB.Plane cutPositionPlane)
        {
            try
            {
                foreach (var edge in loopEdges)
                {
                    // Edges with no matching face, or a face whose F is null, are skipped and do
                    // not make the test fail.
                    FaceInfo fi = FaceInfo.FindFaceByEdge(cutFaces, edge);
                    if (fi != null && fi.F != null)
                    {
                        try
                        {
                            // An exception while measuring one edge's angle is swallowed, so that
                            // edge counts as passing and the loop moves on.
                            var angle = AngleUtils.GetRealAngle(cutPositionPlane.Normal, fi.N);
                            if (!Utilities.DoubleUtilities.IsDoublesEqual(angle, Math.PI / 2))
                                return false;
                        }
                        catch
                        {
                        }
                    }
                }
                // An exception outside the per-edge try lands in the outer catch and the method
                // reports false.
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Same right-angle test as above, run over whole faces through
        /// CheckIfFaceIsPerpendicularToPositionPlane; null faces and faces with a null F are
        /// skipped, and an empty list gives true.
        /// </summary>
        public static bool CheckIfFacesArePerpendicularToPositionPlane(List<FaceInfo> cutFaces, Autodesk.Revit.DB.Plane cutPositionPlane)
        {
            try
            {
                foreach (FaceInfo fi in cutFaces)
                {
                    if (fi != null && fi.F != null)
                        if (!CheckIfFaceIsPerpendicularToPositionPlane(fi, cutPositionPlane))
                            return false;
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// A face is accepted when the angle between the plane normal and its normal N equals π/2
        /// within the tolerance of DoubleUtilities.IsDoublesEqual. A null face, a null F or an
        /// exception in the angle calculation all count as perpendicular.
        /// </summary>
        public static bool CheckIfFaceIsPerpendicularToPositionPlane(FaceInfo f, Autodesk.Revit.DB.Plane cutPositionPlane)
        {
            try
            {
                if (f != null && f.F != null)
                {
                    try
                    {
                        var angle = AngleUtils.GetRealAngle(cutPositionPlane.Normal, f.N);
                        if (!Utilities.DoubleUtilities.IsDoublesEqual(angle, Math.PI / 2))
                            return false;
                    }
                    catch
                    {
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Picks the two bounding planes on either side of the given long side: the returned one
        /// for measuring an opening's center and the other through crossMeas2Plane. For Left, Right
        /// or any other position both come back null.
        /// </summary>
        public static Autodesk.Revit.DB.Plane GetPlaneForOpeningCenterDistanceFromSide(IParsedElement beamData, CutPosition position, ref Autodesk.Revit.DB.Plane crossMeas2Plane)
        {
            Autodesk.Revit.DB.Plane referencePlane = null;
            // Cleared first so that a position outside the four branches never leaves a stale
            // plane in the caller's variable.
            crossMeas2Plane = null;
            if (position == CutPosition.FenceOpSide)
            {
                referencePlane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.TableSide);
                crossMeas2Plane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.TopSide);
            }
            else if (position == CutPosition.FenceSide)
            {
                referencePlane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.TopSide);
                crossMeas2Plane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.TableSide);
            }
            else if (position == CutPosition.TableSide)
            {
                // For TableSide and TopSide the pair is the reverse of the one GetCutSidePlanes
                // uses, so the two methods must not be treated as interchangeable.
                referencePlane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.FenceSide);
                crossMeas2Plane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
            }
            else if (position == CutPosition.TopSide)
            {
                referencePlane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                crossMeas2Plane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.FenceSide);
            }
            // When the bounding planes follow the left-side convention the two planes trade
            // places, so for FenceOpSide the reference becomes the TopSide plane and
            // crossMeas2Plane the TableSide plane.
            if (referencePlane != null && crossMeas2Plane != null && beamData.BP.LeftRightPlanesByLeftSidePosition)
                Utilities.GenericUtils.SwapUtills.Swap(ref referencePlane, ref crossMeas2Plane);

            return referencePlane;
        }

        /// <summary>
        /// Length of a cut measured along the beam: all cut face points are ordered along the
        /// location line direction, and the first and last are dropped at right angles onto the
        /// unbounded location line. The distance between those two foot points is the length; for
        /// example, feet 2 and 7 units from the line origin give 5.
        /// </summary>
        public static double CalculateCutLenghtByLocationLine(this IParsedElement beamData, ICut cut)
        {
            double lenght = 0;
            try
            {
                List<XYZ> points = FaceInfo.CollectAllCutFacesPoints(cut.CutData.CutFaces);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(points))
                {
                    XYZ_ByDirectionComparer xyzComparer = new XYZ_ByDirectionComparer(beamData.LoctionLineDirection());
                    points.Sort(xyzComparer);

                    // If LC_by_Solids is not a Line, the cast yields null, the call throws, and
                    // the catch leaves the length at 0.
                    var lL = (beamData.LC_by_Solids as Line).MakeLineUnbound();

                    XYZ p1 = ProjectionUtils.GetPointProjectedWith90Deg(lL, points.First());
                    XYZ p2 = ProjectionUtils.GetPointProjectedWith90Deg(lL, points.Last());

                    lenght = p1.DistanceTo(p2);
                }
            }
            catch
            {
            }
            return lenght;
        }

        /// <summary>
        /// Depth of a cut below a bounding plane: the face points are ordered along the plane
        /// normal, the first one is taken as the deepest and written to the ref, and the depth is
        /// its perpendicular distance to the plane.
        /// </summary>
        public static double CalculateDepth(this List<FaceInfo> cutFaces, Autodesk.Revit.DB.Plane cutBoundingPlane, ref XYZ deepestPoint)
        {
            double depth = 0;
            try
            {
                List<XYZ> points = FaceInfo.CollectAllCutFacesPoints(cutFaces);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(points))
                {
                    XYZ_ByDirectionComparer xyzComparer = new XYZ_ByDirectionComparer(cutBoundingPlane.Normal);
                    // Which end counts as deepest depends on the comparer's order along the
                    // normal; reversing the normal makes the other extreme point come first.
                    points.Sort(xyzComparer);
                    deepestPoint = points.First();

                    // The depth is unsigned; a point 3 units from the plane on either side gives
                    // 3. With no points the depth stays 0 and the ref keeps its earlier value.
                    depth = deepestPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(cutBoundingPlane, deepestPoint));
                }
            }
            catch
            {
            }

            return depth;
        }

        /// <summary>
        /// For a lap cut on one long side, returns the bounding plane used for distances and writes
        /// its position to the ref. The pairs match the face mapping in
        /// FindEdgesOnBoundigFacesByPosition (FenceOpSide with Bottom, FenceSide with Top,
        /// TableSide with Back, TopSide with Front).
        /// </summary>
        public static Autodesk.Revit.DB.Plane GetPlaneForLapCutForDistanceCalculation(IParsedElement BeamData, CutPosition position, ref CutPosition boundingPlanePosition)
        {
            if (position == CutPosition.FenceOpSide)
            {
                boundingPlanePosition = CutPosition.TableSide;
                return BeamData.BP.Back;
            }
            else if (position == CutPosition.FenceSide)
            {
                boundingPlanePosition = CutPosition.TopSide;
                return BeamData.BP.Front;
            }
            else if (position == CutPosition.TableSide)
            {
                boundingPlanePosition = CutPosition.FenceSide;
                return BeamData.BP.Top;
            }
            else if (position == CutPosition.TopSide)
            {
                boundingPlanePosition = CutPosition.FenceOpSide;
                return BeamData.BP.Bottom;
            }
            // Left, Right and other positions return null and leave the ref unchanged.
            return null;
        }
        /// <summary>
        /// Returns the bounding plane on the far side of the beam from the given position and
        /// writes that plane's position to the ref; for example FenceOpSide gives the Top plane
        /// with FenceSide. This method also covers Left and Right, which map to each other.
        /// </summary>
        public static Autodesk.Revit.DB.Plane GetOpositePlane(IParsedElement BeamData, CutPosition position, ref CutPosition boundingPlaneForDistanceOpositePosition)
        {
            if (position == CutPosition.FenceOpSide)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.FenceSide;
                return BeamData.BP.Top;
            }
            else if (position == CutPosition.FenceSide)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.FenceOpSide;
                return BeamData.BP.Bottom;
            }
            else if (position == CutPosition.TableSide)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.TopSide;
                return BeamData.BP.Front;
            }
            else if (position == CutPosition.TopSide)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.TableSide;
                return BeamData.BP.Back;
            }

            else if (position == CutPosition.Left)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.Right;
                return BeamData.BP.Right;
            }
            else if (position == CutPosition.Right)
            {
                boundingPlaneForDistanceOpositePosition = CutPosition.Left;
                return BeamData.BP.Left;
            }
            return null;
        }

        /// <summary>
        /// Both fence sides share the Front plane and both table and top sides share the Bottom
        /// plane; Left, Right and other positions give null.
        /// </summary>
        public static Autodesk.Revit.DB.Plane GetPlaneForAngle(IParsedElement beamM, CutPosition position)
        {
            if (position == CutPosition.FenceOpSide || position == CutPosition.FenceSide)
            {
                return beamM.BP.Front;
            }
            else if (position == CutPosition.TableSide || position == CutPosition.TopSide)
            {
                return beamM.BP.Bottom;
            }
            return null;
        }

        /// <summary>
        /// Writes the bounding planes of the two sides next to a long side; for any other position
        /// both refs are left exactly as the caller passed them.
        /// </summary>
        public static void GetCutSidePlanes(CutPosition currentCutPos, BoundingPlanes bp, ref Autodesk.Revit.DB.Plane cutSide1Plane, ref Autodesk.Revit.DB.Plane cutSide2Plane)
        {
            if (currentCutPos == CutPosition.FenceOpSide)
            {
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.TableSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.TopSide);
            }
            else if (currentCutPos == CutPosition.FenceSide)
            {
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.TopSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.TableSide);
            }
            else if (currentCutPos == CutPosition.TableSide)
            {
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceSide);
            }
            else if (currentCutPos == CutPosition.TopSide)
            {
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
            }
        }

        /// <summary>
        /// For a long side, collects the cut face edges that lie on the bounding faces of the two
        /// neighbouring sides and writes those sides' planes. The pairs and their order are the
        /// same as in GetCutSidePlanes; other positions leave all four refs unchanged.
        /// </summary>
        public static void GetCutSideEdges(BoundingFaces bf, BoundingPlanes bp, CutPosition currentCutPos, List<CutPosition> cutSides, List<FaceInfo> cutFaces, ref List<Autodesk.Revit.DB.Edge> cutSide1Edges, ref List<Autodesk.Revit.DB.Edge> cutSide2Edges, ref Autodesk.Revit.DB.Plane cutSide1Plane, ref Autodesk.Revit.DB.Plane cutSide2Plane)
        {
            if (currentCutPos == CutPosition.FenceOpSide)
            {
                cutSide1Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.TableSide, cutFaces);
                cutSide2Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.TopSide, cutFaces);
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.TableSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.TopSide);
            }
            else if (currentCutPos == CutPosition.FenceSide)
            {
                cutSide1Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.TopSide, cutFaces);
                cutSide2Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.TableSide, cutFaces);
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.TopSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.TableSide);
            }
            else if (currentCutPos == CutPosition.TableSide)
            {
                cutSide1Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.FenceOpSide, cutFaces);
                cutSide2Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.FenceSide, cutFaces);
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceSide);
            }
            else if (currentCutPos == CutPosition.TopSide)
            {
                cutSide1Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.FenceSide, cutFaces);
                cutSide2Edges = FindEdgesOnBoundigFacesByPosition(bf, CutPosition.FenceOpSide, cutFaces);
                cutSide1Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceSide);
                cutSide2Plane = bp.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
            }
        }

        /// <summary>
        /// Casts a line from the face center, moved by the optional transform, 1,000,000 units
        /// along dir, and reports whether it hits any other face, with faces matched by GUID.
        /// </summary>
        public static bool IsUnboundLineFromFaceCenterIntersecting(this FaceInfo fi, XYZ dir, List<FaceInfo> faces, Transform centerPointTransform = null)
        {
            try
            {
                // A null transform means the identity, so the raw center is used.
                XYZ pointCenter = (centerPointTransform ?? Transform.Identity).OfPoint(fi.C);
                Autodesk.Revit.DB.Line lineCenter = LineUtils.NewLine(pointCenter, pointCenter + dir * 1000000, true);

                foreach (var fiOther in faces)
                {
                    if (fiOther.GUID != fi.GUID)
                    {
                        var otherIntersectionsCenter = IntersectionUtils.FindIntersectionMethod(lineCenter, fiOther.F);
                        // A hit counts only if some intersection is neither the start point nor on
                        // this face (tolerance 0.0001) and some intersection is off every edge of
                        // the other face (tolerance 0.001). The two Any checks are separate, so
                        // different points may satisfy each.
                        if ((!(Utilities.CollectionUtils.IsNullOrEmptyIList(otherIntersectionsCenter)) && otherIntersectionsCenter.Any(x => !PointUtils.IsTwoPointsEqualByDoubleComparison(x, pointCenter, 0.0001) && !PointUtils.IsPointOnFaceByPointDoubleCompare(fi.F, x, 0.0001)))
                            && otherIntersectionsCenter.Any(x => !fiOther.EdgesAll.Any(e => CurveUtils.IsOnCurve(e.AsCurve(), x, 0.001))))
                            return true;
                    }
                }

                return false;
            }
            catch
            {
            }
            // Any exception during the test makes the method report an intersection.
            return true;
        }

        /// <summary>
        /// Checks an already built line against every face in the list with no self-exclusion; a
        /// face hit only on its edges (tolerance 0.001) is ignored. An exception reports true.
        /// </summary>
        public static bool IsIntersectingFaces(Autodesk.Revit.DB.Line hitTestLine, List<FaceInfo> faces)
        {
            try
            {
                List<XYZ> otherIntersections = null;
                foreach (var fiOther in faces)
                {
                    otherIntersections = IntersectionUtils.FindIntersectionMethod(hitTestLine, fiOther.F);
                    if ((!(Utilities.CollectionUtils.IsNullOrEmptyIList(otherIntersections)) && otherIntersections.Any(x => !fiOther.EdgesAll.Any(e => CurveUtils.IsOnCurve(e.AsCurve(), x, 0.001)))))
                        return true;
                }

                return false;
            }
            catch
            {
            }
            return true;
        }
        /// <summary>
        /// Same test as the center version, but lines are cast from each distinct vertex of the
        /// face's edges as well as from the center. The first hit from any start point returns
        /// true.
        /// </summary>
        public static bool IsUnboundLineFromFaceEdgesIntersecting(this FaceInfo fi, XYZ dir, List<FaceInfo> faces, Transform centerPointTransform = null)
        {
            try
            {
                List<XYZ> points = fi.EdgesAll.GetPoints().GetDistinctPoints().ToList();
                // The transform is applied only to the center point; the edge vertices are used as
                // they are.
                points.Add((centerPointTransform ?? Transform.Identity).OfPoint(fi.C));
                foreach (var point in points)
                {
                    Autodesk.Revit.DB.Line lineCenter = LineUtils.NewLine(point, point + dir * 1000000, true);

                    foreach (var fiOther in faces)
                    {
                        if (fiOther.GUID != fi.GUID)
                        {
                            var otherIntersections = IntersectionUtils.FindIntersectionMethod(lineCenter, fiOther.F);
                            if ((!(Utilities.CollectionUtils.IsNullOrEmptyIList(otherIntersections)) && otherIntersections.Any(x => !PointUtils.IsTwoPointsEqualByDoubleComparison(x, point, 0.0001) && !PointUtils.IsPointOnFaceByPointDoubleCompare(fi.F, x, 0.0001)))
                                && otherIntersections.Any(x => !fiOther.EdgesAll.Any(e => CurveUtils.IsOnCurve(e.AsCurve(), x, 0.001))))
                                return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Casts from the untransformed center and, unlike the unbounded variant, does not discard
        /// hits at the start point or on the face itself. Only hits lying on the other face's edges
        /// are ignored.
        /// </summary>
        public static bool IsLenghtenedLineFromFaceCenterIntersecting(this FaceInfo fi, XYZ dir, List<FaceInfo> faces)
        {
            try
            {
                Autodesk.Revit.DB.Line lineCenter = LineUtils.NewLine(fi.C, fi.C + dir * 1000000, true);

                foreach (var fiOther in faces)
                {
                    if (fiOther.GUID != fi.GUID)
                    {
                        var otherIntersectionsCenter = IntersectionUtils.FindIntersectionMethod(lineCenter, fiOther.F);
                        if ((!(Utilities.CollectionUtils.IsNullOrEmptyIList(otherIntersectionsCenter)) && otherIntersectionsCenter.Any(x => !fiOther.EdgesAll.Any(e => CurveUtils.IsOnCurve(e.AsCurve(), x, 0.001)))))
                            return true;
                    }
                }

                return false;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Maps a position to the matching group of bounding faces: FenceOpSide to BottomFaces,
        /// FenceSide to TopFaces, TableSide to BackFaces, TopSide to FrontFaces, and Left and Right
        /// to their own faces. Other positions give null rather than an empty list.
        /// </summary>
        public static List<Autodesk.Revit.DB.Edge> FindEdgesOnBoundigFacesByPosition(BoundingFaces bf, CutPosition position, List<FaceInfo> faces)
        {
            if (position == CutPosition.FenceOpSide)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.BottomFaces, faces);
            }
            else if (position == CutPosition.FenceSide)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.TopFaces, faces);
            }
            else if (position == CutPosition.TableSide)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.BackFaces, faces);
            }
            else if (position == CutPosition.TopSide)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.FrontFaces, faces);
            }
            else if (position == CutPosition.Left)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.LeftFaces, faces);
            }
            else if (position == CutPosition.Right)
            {
                return FindEdgesWhichAreConnectedToFaces(bf.RightFaces, faces);
            }
            return null;
        }

        /// <summary>
        /// Returns every edge of the given faces that equals an edge of any bounding face. Each
        /// face is scanned on its own, so an edge shared by two of the faces can appear twice.
        /// </summary>
        public static List<Autodesk.Revit.DB.Edge> FindEdgesWhichAreConnectedToFaces(List<FaceInfo> boundingFaces, List<FaceInfo> faces)
        {
            List<Autodesk.Revit.DB.Edge> list = new List<Autodesk.Revit.DB.Edge>();
            try
            {
                foreach (FaceInfo fi in faces)
                {
                    // Compares each edge against every edge of every bounding face, so the cost
                    // grows with the product of the edge counts.
                    List<Autodesk.Revit.DB.Edge> tempList = fi.EdgesAll.FindAll(e => boundingFaces.Any(bF => bF.EdgesAll.Any(me => e.IsEqual(me))));
                    if (!Utilities.CollectionUtils.IsNullOrEmptyIList(tempList))
                    {
                        list.AddRange(tempList);
                    }
                }
            }
            catch
            {
            }
            // If an exception occurs, the edges gathered before it are still returned.
            return list;
        }

        /// <summary>
        /// Same test as IsIntersectingFaces but accepts any Curve, not only a Line; an exception
        /// reports true.
        /// </summary>
        public static bool IsLineIntersectingAnyFaceNotOnEdge(Curve hitTestLine, List<FaceInfo> faces)
        {
            try
            {
                List<XYZ> otherIntersections = null;
                foreach (var fiOther in faces)
                {
                    otherIntersections = IntersectionUtils.FindIntersectionMethod(hitTestLine, fiOther.F);
                    if ((!(Utilities.CollectionUtils.IsNullOrEmptyIList(otherIntersections)) && otherIntersections.Any(x => !fiOther.EdgesAll.Any(e => CurveUtils.IsOnCurve(e.AsCurve(), x, 0.001)))))
                        return true;
                }

                return false;
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Passes every point of the beam's uncut outline lines, together with the two directions
        /// and the layer plane normal, to PointUtils.FindPoint, which chooses the corner.
        /// </summary>
        public static XYZ FindCorner(IParsedElement beamModel, XYZ leftToRightDir, XYZ bottomToTopDir, Autodesk.Revit.DB.Plane layerPlane)
        {
            return PointUtils.FindPoint(CurveUtils.GetPointsOfCurves(beamModel.BP.BeamUncutedLines, false, false, false, false), leftToRightDir, bottomToTopDir, layerPlane.Normal);
        }

        /// <summary>
        /// Finds where a line from the insertion point, going 1000 units against the cut plane
        /// normal, first meets a cut face. If no face gives a single hit, the point is projected
        /// onto the opposite plane and goesThrough stays true.
        /// </summary>
        public static XYZ CalculateDepthPoint(XYZ insertionPoint, Autodesk.Revit.DB.Plane cutPositionPlane, Autodesk.Revit.DB.Plane opositeCutPositionPlane, List<FaceInfo> cutFaces, ref bool goesThrough)
        {
            XYZ cutPositionPlaneReversedPoint = insertionPoint + cutPositionPlane.Normal.Negate() * 1000;
            Autodesk.Revit.DB.Line linePerpendicularToCutPlane = LineUtils.NewLine(insertionPoint, cutPositionPlaneReversedPoint, true);

            XYZ depthPoint = ProjectionUtils.PointProjectionOnPlane(opositeCutPositionPlane, insertionPoint);

            // goesThrough starts true and becomes false only when some face returns exactly one
            // intersection.
            goesThrough = true;
            foreach (var f in cutFaces)
            {
                try
                {
                    List<XYZ> p = IntersectionUtils.FindIntersectionMethod(linePerpendicularToCutPlane, f.F);
                    // Faces with no hit or with two or more hits are skipped. The first qualifying
                    // face in list order wins, so reordering cutFaces can change the result.
                    if (!Utilities.CollectionUtils.IsNullOrEmptyIList(p) && p.Count == 1)
                    {
                        depthPoint = p[0];
                        goesThrough = false;
                        break;
                    }
                }
                catch
                {
                }
            }

            return depthPoint;
        }

        /// <summary>
        /// Needs at least two curves in possibleWHCurves. For each of the first two it finds the
        /// farthest parallel Line in curves, ignoring curves equal to either one, and joins the
        /// midpoints of each pair. The longer joining line becomes the length center and the
        /// shorter the width center.
        /// </summary>
        public static void GetWHCurves(this List<Curve> possibleWHCurves, List<Curve> curves, ref Curve lenghtCurveCenter, ref Curve widthCurveCenter)
        {
            Curve first = possibleWHCurves[0];
            Curve second = possibleWHCurves[1];
            // The parallel tolerance is 0.01 and the equality tolerance is 0.0001; ordering by
            // distance descending makes FirstOrDefault pick the farthest parallel line, or null
            // when none qualifies.
            Curve theLongOne = curves.FindAll(x => x is Autodesk.Revit.DB.Line && !x.IsCurvesEqualAnyDirection(first, 0.0001) && !x.IsCurvesEqualAnyDirection(second, 0.0001) && x.AreParallel(first, 0.01)).OrderByDescending(x => x.DistanceToParallelCurve(first))?.FirstOrDefault();
            Curve theShortOne = curves.FindAll(x => x is Autodesk.Revit.DB.Line && !x.IsCurvesEqualAnyDirection(first, 0.0001) && !x.IsCurvesEqualAnyDirection(second, 0.0001) && x.AreParallel(second, 0.01)).OrderByDescending(x => x.DistanceToParallelCurve(second))?.FirstOrDefault();
            // If either partner is missing, both refs are left unchanged.
            if (theLongOne != null && theShortOne != null)
            {
                XYZ p1 = first.GetMiddlePointOfCurve();
                XYZ p2 = theLongOne.GetMiddlePointOfCurve();
                double d1 = p1.DistanceTo(p2);
                XYZ p11 = second.GetMiddlePointOfCurve();
                XYZ p12 = theShortOne.GetMiddlePointOfCurve();
                double d2 = p11.DistanceTo(p12);
                // A tie gives the same result as d1 > d2, so equal distances keep the first
                // curve's pair as the length; for example d1 = 4 and d2 = 2 also make the first
                // pair the length.
                if (Utilities.DoubleUtilities.IsDoublesEqual(d1, d2))
                {
                    lenghtCurveCenter = p1.NewLineBound(p2);
                    widthCurveCenter = p11.NewLineBound(p12);
                }
                else if (d1 > d2)
                {
                    lenghtCurveCenter = p1.NewLineBound(p2);
                    widthCurveCenter = p11.NewLineBound(p12);
                }
                else
                {
                    lenghtCurveCenter = p11.NewLineBound(p12);
                    widthCurveCenter = p1.NewLineBound(p2);
                }
            }
        }

        /// <summary>
        /// Intersects every edge of the face with the plane and joins the two points farthest apart
        /// into a bounded line. It returns null when there is no intersection, when the two ends
        /// coincide within 0.0001, or when an exception occurs.
        /// </summary>
        public static Autodesk.Revit.DB.Line FindFacePlaneIntersectionCurveByEdges(FaceInfo cutFace, Autodesk.Revit.DB.Plane profileReadPlane)
        {
            try
            {
                var edges = cutFace.EdgesAll.GetEdgesAsCurves();
                var intersections = edges.CurvePlaneIntersection(profileReadPlane, false);
                if (!Utilities.CollectionUtils.IsNullOrEmptyIList(intersections))
                {
                    var ends = intersections.GetMostDistantTwoPoints();
                    if (!Utilities.CollectionUtils.IsNullOrEmptyIList(ends) && !ends[0].IsTwoPointsEqualByDoubleComparison(ends[1], 0.0001))
                        return LineUtils.NewLineBound(ends[0], ends[1]);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Housing counts as an opening only when it has exactly four cut faces; the hole, opening,
        /// mortise, drill and profile-opening types always count, and every other type, or an
        /// exception, gives false.
        /// </summary>
        public static bool IsOpeningCut(this ICut cut)
        {
            try
            {
                var type = cut.Type;
                switch (type)
                {
                    case CutType.Housing when cut.CutData.CutFaces.Count == 4: return true;
                    case CutType.RoundHole:
                    case CutType.RectangularHole:
                    case CutType.RoundOpening:
                    case CutType.RectangularOpening:
                    case CutType.Mortise:
                    case CutType.MortiseRadius:
                    case CutType.DovetailMortise:
                    case CutType.DrillByDetail:
                    case CutType.ProfileOpening: return true;
                }
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Removes cuts that meet dovetail tenons. Candidates are checked against Left for start
        /// tenons and against Right for end tenons. A cut is removed when any of its faces lies in
        /// a plane through a tenon's Point or PointOposite.
        /// </summary>
        public static void RemoveCleanCutsWhitchInterferenceWithTenons(IParsedBeamWithCuts analyzedBeam, ref bool detailCutsOnStart, ref bool detailCutsOnEnd)
        {
            List<ICut> startTenons = analyzedBeam.Cuts.FindAll(x => x is IDovetailTenonBaseCut && (x as IDovetailTenonBaseCut).Orientation == VectorDirection.Start);
            List<ICut> endTenons = analyzedBeam.Cuts.FindAll(x => x is IDovetailTenonBaseCut && (x as IDovetailTenonBaseCut).Orientation == VectorDirection.End);

            if (!Utilities.CollectionUtils.IsNullOrEmptyIList(startTenons))
            {
                // The flags are only ever set to true, so when no tenons are found the caller's
                // starting values stay as they were.
                detailCutsOnStart = true;
                analyzedBeam.Cuts.RemoveAll(x => IsCandidateForInterferenceWithDovetailTennon(x, CutPosition.Left) && startTenons.Any(st => x.CutData.AllFaces.Any(f => IsOnFace(f, st as IDovetailTenonBaseCut))));
            }

            if (!Utilities.CollectionUtils.IsNullOrEmptyIList(endTenons))
            {
                detailCutsOnEnd = true;
                // The start pass runs first, so a cut already removed there is no longer seen by
                // the end pass.
                analyzedBeam.Cuts.RemoveAll(x => IsCandidateForInterferenceWithDovetailTennon(x, CutPosition.Right) && endTenons.Any(et => x.CutData.AllFaces.Any(f => IsOnFace(f, et as IDovetailTenonBaseCut))));
            }
        }

        /// <summary>
        /// The face plane P must contain either tenon point within 0.0001; the face's extent is not
        /// checked.
        /// </summary>
        private static bool IsOnFace(FaceInfo fi, IDovetailTenonBaseCut dovetailCut)
        {
            return fi.P.IsOnPlane(dovetailCut.Point, 0.0001) || fi.P.IsOnPlane(dovetailCut.PointOposite, 0.0001);
        }

        private static bool IsCandidateForInterferenceWithDovetailTennon(ICut cut, CutPosition position)
        {
            try
            {
                // && binds tighter than ||, so this reads as a Cut-type cut at the given position,
                // or any cut with exactly one face. The one-face case ignores the position and the
                // type.
                return cut.Type == CutType.Cut && (cut as MachineOperation).Position == position || cut.CutData.AllFaces.Count == 1;
            }
            catch (Exception)
            { }
            return false;
        }
    }
}
