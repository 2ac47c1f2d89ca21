/*
 * Turns a cut on one of the four long sides of a beam into an along-side machine operation, and
 * later merges pairs of such operations. Calculate takes the bounding plane for the cut's
 * position, the plane opposite it and the two cross side planes from GetSidePlanes. When the cut
 * face meets all three along the beam's right direction, it measures depth, angle and distances
 * from one edge point of the face; when only the side planes give such lines, it falls back to an
 * operation spanning both side planes. GroupAlongSideCuts works on the finished cut list and folds
 * two touching along-side cuts on the same position into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Structure;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers
{
    public class AlongSideCutParser : ICutParser
    {
        /// <summary>
        /// this method has to run after calculating other cuts especially RipCuts and AngleCuts, BirdMouthCuts and Birds Nose, 
        /// because it may change some cuts.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            // Any exception from the geometry helpers is swallowed and the method returns an empty
            // list, so a failed cut yields no operation instead of stopping the parse.
            try
            {
                // Only the four side positions are handled; a null cut, a cut without a main face
                // or any other position goes straight to the empty result.
                if (cut != null && cut.MainFace != null && (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide ||
                          cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide))
                {
                    var cutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);
                    if (cutPositionPlane != null)
                    {
                        // The plane on the far side of the beam, found by the reversed normal of
                        // the position plane; CrossMeas2 is measured to it.
                        var endPlane = beamM.BP.FindPlaneByNormal(cutPositionPlane.Normal.Negate(), false);
                        if (endPlane != null)
                        {
                            // GetSidePlanes returns the two cross planes ordered by the
                            // cross-product side test, so left and right below follow that
                            // ordering.
                            GetSidePlanes(beamM, cut, cutPositionPlane, out Plane lsp, out Plane rsp);
                            if (lsp != null && rsp != null)
                            {
                                var doc = beamM.E.Document;
                                var beamRightDir = beamM.BP.Right.Normal;

                                var cutMainFacePlane = cut.MainFace.PlaneByCenter;

                                // The cut face is treated as running along the beam only when its
                                // intersection lines with the position plane and with both side
                                // planes are parallel, in either sense, to the beam's right
                                // normal.
                                var line1 = IntersectionUtils.PlanePlaneIntersection(cutPositionPlane, cutMainFacePlane);

                                var line2 = IntersectionUtils.PlanePlaneIntersection(lsp, cutMainFacePlane);
                                var line3 = IntersectionUtils.PlanePlaneIntersection(rsp, cutMainFacePlane);

                                if (line2 != null && VectorUtils.IsVectorsEqualAnySide(line2.Direction, beamRightDir) && 
                                    line3 != null && VectorUtils.IsVectorsEqualAnySide(line3.Direction, beamRightDir) && 
                                    line1 != null && VectorUtils.IsVectorsEqualAnySide(line1.Direction, beamRightDir))
                                {

                                    bool isCutCleanFace = CutInfo.IsCleanCutFace(cut.MainFace, beamM.BP, beamM.Faces);

                                    // n is the face normal for a clean cut face and its reverse
                                    // otherwise; the side test, the sign of depthDir and the sign
                                    // of the angle all depend on this choice.
                                    var n = isCutCleanFace ? cutMainFacePlane.Normal : cutMainFacePlane.Normal.Negate();

                                    // Picks the side plane the cut lies against: the left one when
                                    // the cross-product test of n and the position normal about
                                    // the beam's left normal says left, otherwise the right one.
                                    var isOnLeft = VectorUtils.isOnTheLeftByCrossProduct(n, cutPositionPlane.Normal, beamM.BP.Left.Normal);
                                    XYZ direction1 = isOnLeft ? lsp.Normal : rsp.Normal;
                                    var points = cut.MainFace.F.GetPointsOfFaceEadges();

                                    // Edge points are ordered along the chosen side normal, and
                                    // the first one becomes the depth point for every measurement
                                    // below.
                                    points = points.SortPointsInDirection(direction1);
                                    var firstPoint = points.FirstOrDefault();

                                    if (firstPoint != null)
                                    {
                                        var depthLine = isOnLeft ? line2 : line3;
                                        // depthDir runs from the perpendicular foot of the first
                                        // point on the side-plane line to the point itself, so it
                                        // lies in the cut face at right angles to that line.
                                        XYZ i = depthLine.GetPointProjectedWith90Deg(firstPoint);
                                        XYZ depthDir = VectorUtils.GetVector(i, firstPoint);

                                        if (!isCutCleanFace) depthDir = depthDir.Negate();

                                        double angle = 0;

                                        // The operand order of AngleOnPlaneTo swaps between left
                                        // and right and between clean and unclean faces, so the
                                        // rotation about the left normal is measured in a matching
                                        // sense for each case.
                                        if (isOnLeft)
                                        {
                                            if (isCutCleanFace) angle = depthDir.AngleOnPlaneTo(cutPositionPlane.Normal, beamM.BP.Left.Normal);
                                            else angle = cutPositionPlane.Normal.AngleOnPlaneTo(depthDir, beamM.BP.Left.Normal);
                                        }
                                        else
                                        {
                                            if (isCutCleanFace) angle = cutPositionPlane.Normal.AngleOnPlaneTo(depthDir, beamM.BP.Left.Normal);
                                            else angle = depthDir.AngleOnPlaneTo(cutPositionPlane.Normal, beamM.BP.Left.Normal);
                                        }

                                        // The angle becomes its complement and is then negated for
                                        // an unclean face; for example a measured 60 degrees gives
                                        // 30 degrees, or -30 degrees on an unclean face.
                                        angle = AngleUtils.PI_Div_2 - angle;

                                        if (!isCutCleanFace) angle *= -1;

                                        var res = new MachineOperation(cut);

                                        res.Type = CutType.AlongSideCut;
                                        res.CutFaceSide = isOnLeft ? PositionSide.Left : PositionSide.Right;
                                        res.DepthPoint = firstPoint;
                                        // CutDepth is measured to rsp even when the cut lies on
                                        // the left side, DepthV to the position plane and
                                        // CrossMeas2 to the opposite plane.
                                        res.CutDepth = firstPoint.DistanceTo(rsp.PointProjectionOnPlane(firstPoint));
                                        res.DepthV = firstPoint.DistanceTo(cutPositionPlane.PointProjectionOnPlane(firstPoint));
                                        res.CrossMeas2 = firstPoint.DistanceTo(endPlane.PointProjectionOnPlane(firstPoint));
                                        res.Angle = angle;
                                        // The same cut parsed as a longitudinal rip cut is
                                        // attached as an alternative, or null when that parser
                                        // returns nothing.
                                        res.AlternativeCut = LongitudinalRipCutBtlParser.CalculateForOneFace(beamM, cut)?.FirstOrDefault();
                                        return new List<ICut>() { res };
                                    }
                                }
                                else if (cutPositionPlane.Normal.AreEqual(cutPositionPlane.Normal) && line2 != null && VectorUtils.IsVectorsEqualAnySide(line2.Direction, beamRightDir) &&
                                    line3 != null && VectorUtils.IsVectorsEqualAnySide(line3.Direction, beamRightDir))
                                {
                                    Plane pLeft = null;
                                    Plane pRight = null;
                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref pLeft, ref pRight);
                                    if(pLeft != null && pRight != null)
                                    {
                                        // This rewrites the position on the shared CutInfo in
                                        // place, so any later reader of this CutInfo sees the side
                                        // found from pLeft.
                                        cut.Position = beamM.BP.FindPositionByNormal(pLeft.Normal);
                                        var res = new MachineOperation(cut);

                                        res.Type = CutType.AlongSideCut;
                                        // The fallback has no depth point, zero depth and zero
                                        // cross measure, the gap between the two side planes as
                                        // DepthV, and the angle from the position normal to
                                        // pLeft's normal.
                                        res.CutFaceSide = PositionSide.Right;
                                        res.DepthPoint = null;
                                        res.CutDepth = 0;
                                        res.DepthV = pLeft.DistanceTo(pRight);
                                        res.CrossMeas2 = 0;
                                        res.Angle = cutPositionPlane.Normal.AngleOnPlaneTo(pLeft.Normal, beamM.BP.Left.Normal);

                                        return new List<ICut>() { res };
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            
            return new List<ICut>();
        }

        /// <summary>
        /// Fetches the two cross planes for the position and swaps them when the test does not put
        /// lsp on the left of the position plane; if either comes back null, no swap is done.
        /// </summary>
        public static void GetSidePlanes(IParsedElement beamM, CutInfo cut, Plane cutPositionPlane, out Plane lsp, out Plane rsp)
        {
            lsp = null;
            rsp = null;
            beamM.BP.GetCrossMessPlanes(cut.Position, ref lsp, ref rsp);

            if (lsp != null && rsp != null)
            {
                bool isOnLeft = VectorUtils.isOnTheLeftByCrossProduct(lsp.Normal, cutPositionPlane.Normal, beamM.BP.Left.Normal);
                if (!isOnLeft)
                {
                    var l = lsp;
                    lsp = rsp;
                    rsp = l;
                }
            }
        }


        /// <summary>
        /// Must run once all cuts are in analyzedBeam.Cuts, because it edits that list in place.
        /// Only positions with exactly two along-side cuts are merged, so groups of three or more
        /// stay as they are.
        /// </summary>
        public static void GroupAlongSideCuts(IParsedBeamWithCuts analyzedBeam)
        {
            try
            {
                // Cast throws if any cut typed AlongSideCut is not a MachineOperation, and the
                // outer catch then turns that into no merging at all.
                var alongSideCutsInModel = analyzedBeam.Cuts.FindAll(x => x.Type == CutType.AlongSideCut).Cast<MachineOperation>().ToList();
                if(!alongSideCutsInModel.IsNullOrEmptyIList() && alongSideCutsInModel.Count > 1)
                {
                    var groupsByPositions = alongSideCutsInModel.GroupBy(x => x.CutData.Position);
                    if (groupsByPositions.Any(x => x.Count() > 1))
                    {
                        foreach (var g in groupsByPositions)
                        {
                            if (g.Count() == 2)
                            {
                                var faces1 = g.ElementAt(0).CutData.CutFaces;
                                var faces2 = g.ElementAt(1).CutData.CutFaces;

                                //if any faces of both cuts are connected, so made it one cut;
                                if (faces1.Any(c1 => faces2.Any(c2 => FaceInfo.IsConnectedToFace(c1, c2))))
                                {
                                    // The second cut leaves the list and is kept only as
                                    // CombinedCut of the first; the first is removed and added
                                    // again, so the merged cut ends up last in the list.
                                    analyzedBeam.Cuts.Remove(g.ElementAt(0));
                                    analyzedBeam.Cuts.Remove(g.ElementAt(1));
                                    var mergedCut = g.ElementAt(0);
                                    mergedCut.CombinedCut = g.ElementAt(1);
                                    analyzedBeam.Cuts.Add(mergedCut);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
