/*
 * Turns one cut lying along a beam side into a single MachineOperation, or into an empty list when
 * a geometric check fails or anything throws. It finds the plane at the cut's position, the
 * opposite plane and two side planes, and accepts the cut only if the cut plane meets all three of
 * p, lside and rside in lines parallel to BP's Right normal. It then picks the side the cut opens
 * to, derives a tilt angle from a face corner, and measures insertion point, depth and cross
 * distances against the beam planes.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.AlongSideCutParsers
{
    public class AlongSideCutParserWUP : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Only the four side positions are handled; any other position, or a missing main
                // face, falls through to the empty list at the end.
                if (cut != null && cut.MainFace != null)
                    if (cut.Position == Enums.CutPosition.FenceSide ||
                        cut.Position == Enums.CutPosition.FenceOpSide ||
                        cut.Position == Enums.CutPosition.TableSide ||
                        cut.Position == Enums.CutPosition.TopSide)
                    {
                        Autodesk.Revit.DB.Plane p = beamM.BP.GetBoundingPlaneByPosition(cut.Position);
                        if (p != null)
                        {
                            // p2 is the plane whose normal is the reverse of p's, and CrossMeas1
                            // is later measured to it.
                            Autodesk.Revit.DB.Plane p2 = beamM.BP.FindPlaneByNormal(p.Normal.Negate(), false);
                            if (p2 != null)
                            {
                                AlongSideCutParser.GetSidePlanes(beamM, cut, p, out Plane lside, out Plane rside);
                                if (lside != null && rside != null)
                                {
                                    var doc = beamM.E.Document;
                                    var vckPos = beamM.BP.Right.Normal;
                                    var cutF = cut.MainFace.PlaneByCenter;

                                    var planeCut = IntersectionUtils.PlanePlaneIntersection(p, cutF);
                                    var planeL = IntersectionUtils.PlanePlaneIntersection(lside, cutF);
                                    var planeR = IntersectionUtils.PlanePlaneIntersection(rside, cutF);

                                    // All three intersection lines must run parallel, in either
                                    // sense, to BP's Right normal, which means the cut plane
                                    // contains that direction; a cut plane slanting away from it
                                    // is rejected.
                                    if (planeL != null && VectorUtils.IsVectorsEqualAnySide(planeL.Direction, vckPos) &&
                                        planeR != null && VectorUtils.IsVectorsEqualAnySide(planeR.Direction, vckPos) &&
                                        planeCut != null && VectorUtils.IsVectorsEqualAnySide(planeCut.Direction, vckPos))
                                    {
                                        var isCleanCutFace = CutInfo.IsCleanCutFace(cut.MainFace, beamM.BP, beamM.Faces);
                                        // isLeft comes from the face normal, reversed when the
                                        // main face is not a clean cut face, tested against p's
                                        // normal and BP's Left normal; it picks eqN, the side
                                        // normal used to order the face's edge points.
                                        var noraml = isCleanCutFace ? cutF.Normal : cutF.Normal.Negate();
                                        var isLeft = noraml.isOnTheLeftByCrossProduct(p.Normal, beamM.BP.Left.Normal);
                                        var eqN = isLeft ? lside.Normal : rside.Normal;

                                        List<XYZ> ptsSorted = cut.MainFace.F.GetPointsOfFaceEadges();
                                        ptsSorted = ptsSorted.SortPointsInDirection(eqN);
                                        var ptFirst = ptsSorted.FirstOrDefault();

                                        var pl = isLeft ? planeL : planeR;
                                        // d0 runs from the foot of the perpendicular on the chosen
                                        // side's intersection line to ptFirst, so it lies in the
                                        // cut plane across the beam; it is reversed for a
                                        // non-clean face, like the normal above.
                                        var pFirstProjectedWith90deg = pl.GetPointProjectedWith90Deg(ptFirst);
                                        var d0 = VectorUtils.GetVector(pFirstProjectedWith90deg, ptFirst);
                                        if (!isCleanCutFace)
                                            d0 = d0.Negate();

                                        // AngleOnPlaneTo returns 0 to 2π about BP's Left normal,
                                        // from the calling vector to its argument; clean left and
                                        // non-clean right measure from d0 to p's normal, the other
                                        // two cases the other way round.
                                        var angl = .0;
                                        if (isLeft)
                                        {
                                            if (isCleanCutFace)
                                                angl = d0.AngleOnPlaneTo(p.Normal, beamM.BP.Left.Normal);
                                            else
                                                angl = p.Normal.AngleOnPlaneTo(d0, beamM.BP.Left.Normal);
                                        }
                                        else
                                        {
                                            if (isCleanCutFace)
                                                angl = p.Normal.AngleOnPlaneTo(d0, beamM.BP.Left.Normal);
                                            else
                                                angl = d0.AngleOnPlaneTo(p.Normal, beamM.BP.Left.Normal);
                                        }
                                        // The measured angle becomes its complement, negated for a
                                        // non-clean face: a measured π/6 gives π/3, or −π/3 when
                                        // not clean.
                                        angl = Math.PI / 2 - angl;
                                        if (!isCleanCutFace)
                                            angl *= -1;

                                        // Re-sorting along p's normal picks an extreme corner;
                                        // projected onto BP's Left plane it is pInsert, and DepthV
                                        // is pInsert's distance to p.
                                        ptsSorted = ptsSorted.SortPointsInDirection(p.Normal);
                                        var pInsert = beamM.BP.Left.PointProjectionOnPlane(ptsSorted.First());
                                        var depthP = p.PointProjectionOnPlane(pInsert);

                                        MachineOperation operation = new MachineOperation(cut);
                                        operation.CutFaceSide = isLeft ? PositionSide.Left : PositionSide.Right;
                                        operation.DepthV = pInsert.DistanceTo(depthP);
                                        // A clean face inserts at ptFirst projected onto the Left
                                        // plane and measures both cross distances from ptFirst;
                                        // otherwise it inserts at the last corner of the p-normal
                                        // ordering and measures from that insertion point.
                                        // CrossMeas1 goes to p2, CrossMeas2 to rside.
                                        if (isCleanCutFace)
                                        {
                                            operation.InsertionPoint = beamM.BP.Left.PointProjectionOnPlane(ptFirst);
                                            operation.CrossMeas1 = ptFirst.DistanceTo(p2.PointProjectionOnPlane(ptFirst));
                                            operation.CrossMeas2 = ptFirst.DistanceTo(rside.PointProjectionOnPlane(ptFirst));


                                        }
                                        else
                                        {
                                            operation.InsertionPoint = beamM.BP.Left.PointProjectionOnPlane(ptsSorted.Last());
                                            operation.CrossMeas1 = operation.InsertionPoint.DistanceTo(p2.PointProjectionOnPlane(operation.InsertionPoint));
                                            operation.CrossMeas2 = operation.InsertionPoint.DistanceTo(rside.PointProjectionOnPlane(operation.InsertionPoint));
                                        }

                                        // Both branches map alike: the left side keeps angl and
                                        // the right side takes π − angl, so π/3 becomes 2π/3 and
                                        // −π/3 becomes 4π/3.
                                        if (isCleanCutFace)
                                            operation.Angle = isLeft ? angl : Math.PI - angl;
                                        else
                                            operation.Angle = isLeft ? angl : Math.PI - angl;

                                        // Order is 1 for a clean left or non-clean right cut, and
                                        // 2 otherwise.
                                        if (isCleanCutFace)
                                            operation.Order = isLeft ? 1 : 2;
                                        else
                                            operation.Order = isLeft ? 2 : 1;

                                        operation.DistanceFromEnd1 = operation.InsertionPoint.DistanceTo(beamM.BP.Right.PointProjectionOnPlane(ptFirst));

                                        return new List<ICut>() { operation };
                                    }
                                }
                            }
                        }
                    }
            }
            catch { }
            // Failed checks and caught exceptions both end here, so callers get an empty list
            // instead of an error.
            return new List<ICut>();
        }
    }
}
