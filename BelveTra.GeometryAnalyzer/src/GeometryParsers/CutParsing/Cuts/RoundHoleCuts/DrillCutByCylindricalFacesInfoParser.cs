/*
 * Turns a round-hole cut made of cylindrical faces into a single DrillCut that carries an
 * insertion point, depth, angle, bevel, cross measurements and radius. Calculate first checks the
 * cut type and position, then picks the boundary plane for that position and two measurement
 * planes. It intersects the first cylinder's axis with the boundary plane. When all faces are
 * cylindrical and exactly one arc-bounded face is joined to every one of them, it switches to that
 * face's normal, centre and nearest side plane instead. Every failed check or caught exception
 * yields an empty list.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts
{
    public class DrillCutByCylindricalFacesInfoParser
        : ICutParser
    {
        /// <summary>
        /// Returns either one DrillCut or an empty list. It may overwrite cut.Position when an end
        /// face is found, so the caller's CutInfo is changed.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Only RoundHole cuts on the six listed positions are handled; any other type or
                // position goes straight to the empty result.
                if (cut.Type == CutType.RoundHole &&
                    (cut.Position == CutPosition.FenceOpSide
                    || cut.Position == CutPosition.FenceSide
                    || cut.Position == CutPosition.TableSide
                    || cut.Position == CutPosition.TopSide
                    || cut.Position == CutPosition.Left
                    || cut.Position == CutPosition.Right))

                {
                    // Find Boundary Plane
                    Plane bPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);

                    // Check If Faces Are Parellel To Boundaing Plane
                    if (!CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(cut.CutFaces, bPlane)
                        && (cut.Position == CutPosition.Left || cut.Position == CutPosition.Right))
                    {
                        // The perpendicularity test only rejects Left and Right cuts; for the
                        // other four positions its result is ignored.
                        return new List<ICut>();
                    }

                    // Get Plane For Calculating Distance From Side
                    Plane alignMentPlane = null;

                    // Get Plane For Calculating Distance From Side For Left Particularly
                    Plane fencePlane = CutParsingHelperUtils.GetPlaneForOpeningCenterDistanceFromSide(beamM, cut.Position, ref alignMentPlane);

                    // For Left And Right Cut
                    if (cut.Position == CutPosition.Left
                        || cut.Position == CutPosition.Right)
                    {
                        // We Will Treat Left Cuts As Fence Cut
                        // Beacause Hole Is Perpendicular To Left Right From Measurement And Results
                        // Are Perpendicular Too
                        fencePlane = beamM.BP.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                        // For Left and Right, the FenceOpSide plane feeds CrossMeas1 and the
                        // TopSide plane feeds CrossMeas2, replacing whatever the helper chose.
                        alignMentPlane = beamM.BP.GetBoundingPlaneByPosition(CutPosition.TopSide);
                    }

                    // A missing fence plane means no distance can be measured, so the method falls
                    // through to an empty list.
                    if (fencePlane != null)
                    {
                        // Get Directions Of Center Line
                        XYZ dir = (cut.CutFaces[0].F as CylindricalFace).Axis;

                        // Get Origin Of Center Line
                        XYZ ptOr = (cut.CutFaces[0].F as CylindricalFace).Origin;


                        // Fix For Dwg Based Drawings:
                        // Cylindrical Face Origin Are Not On Right Plane
                        XYZ intersection = LineUtils.NewLineUnbound(ptOr, dir).CurvePlaneIntersection(bPlane, true);

                        // If All Faces Are Cylindricalfaces
                        // Get All Hfaces
                        // Find Only These Faces
                        // Which Have Only Arcs As Edges
                        // And Which Are Connected To Cut Faces
                        // Get Opening Face From These
                        if (cut.CutFaces.All(fi => fi.F is CylindricalFace))
                        {
                            // Candidates are beam faces whose edges are all arcs and which are
                            // joined to every cut face.
                            List<FaceInfo> hfaces = beamM.Faces.FindAll(f =>
                            f.EdgesAllAsCurves.All(e => e is Arc)
                            && cut.CutFaces.All(cf => cf.JoinedFaces.Any(jf => jf.JoinedFace.GUID == f.GUID)));

                            // The axis is replaced only when exactly one such face exists; zero or
                            // several candidates keep the cylinder's own axis and origin.
                            if (!hfaces.IsNullOrEmptyIList()
                                && hfaces.Count == 1)
                            {
                                Plane newRefPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(hfaces[0].N, beamM.BP.Right.Normal);
                                // If Plane Is Not NUll
                                if (newRefPlane != null)
                                {
                                    bPlane = newRefPlane;
                                    // Writes the new position back into the shared CutInfo. The
                                    // Left/Right tests below and CutData see it, while fencePlane
                                    // and alignMentPlane keep the choice made from the old
                                    // position.
                                    cut.Position = beamM.BP.FindPositionByNormal(bPlane.Normal);
                                    dir = hfaces[0].N;
                                    ptOr = hfaces[0].C;
                                    // The intersection is recomputed from the face centre along
                                    // the face normal, against the newly chosen side plane.
                                    intersection = LineUtils.NewLineUnbound(ptOr, dir).CurvePlaneIntersection(bPlane, true);
                                }
                            }
                        }

                        // The intersection is null when the line never meets the plane, for
                        // example when the axis is parallel to it; no cut is then produced.
                        if (intersection != null)
                        {
                            // Depth To Be Shown
                            double depthToDrill = intersection.DistanceTo(ptOr);

                            // Depth is the distance from the axis origin, or the face centre, to
                            // the hit point. A depth at or under the document's short-curve
                            // tolerance means the origin already lies on the plane, and the hole
                            // is dropped.
                            if(depthToDrill > beamM.E.Document.Application.ShortCurveTolerance)
                            {
                                // Get Cross Point Of Intersection On Plane
                                XYZ crossPoint1 = fencePlane.PointProjectionOnPlane(intersection);

                                // Get Cross Point On Surface At Side
                                XYZ crossPoint2 = alignMentPlane.PointProjectionOnPlane(intersection);

                                // Exclude Any Point
                                // Which Is Not Projectable On Plane
                                // Due To Error

                                if (crossPoint1 != null)
                                {
                                    // Only crossPoint1 has to exist here; crossPoint2 is read only
                                    // for Left and Right cuts.
                                    DrillCut result = new DrillCut() { CutData = cut };

                                    // Setting Angle From Cut
                                    if (cut.Position == CutPosition.Left)
                                    {
                                        // Left and Right holes get a fixed angle of plus or minus
                                        // 90 degrees instead of one measured from the axis.
                                        result.Angle = Math.PI / 2;
                                    }
                                    else if (cut.Position == CutPosition.Right)
                                    {
                                        result.Angle = -Math.PI / 2;
                                    }

                                    // Find Angle And Bevel In Fence Side Drill

                                    if (cut.Position != CutPosition.Left &&
                                        cut.Position != CutPosition.Right)
                                    {

                                        // Find Side Planes
                                        Plane sideLeft = null;
                                        Plane sideRight = null;
                                        // Fills sideLeft and sideRight by reference from the
                                        // position plane. If either stays null, Angle and Bevel
                                        // keep their defaults.
                                        beamM.BP.FindLeftRightSidePlanesForCutPossition(bPlane, ref sideLeft, ref sideRight);

                                        if (sideLeft != null && sideRight != null)
                                        {
                                            // Get Vector On Side Plane
                                            XYZ vecOnPlaneLeft = dir.GetVectorOnPlane(sideRight)?.Normalize();
                                            // The axis is projected onto sideRight and normalized.
                                            // The angle is skipped when the projection is null or
                                            // shorter than 0.0001, as happens when the axis is
                                            // perpendicular to that plane.
                                            if (vecOnPlaneLeft != null
                                                && !vecOnPlaneLeft.IsTwoPointsEqualByDoubleComparison(XYZ.Zero, 0.0001))
                                                result.Angle = AngleUtils.GetAngleOnPlane(
                                                    bPlane.Normal,
                                                    vecOnPlaneLeft,
                                                    sideRight.Normal,
                                                    false, false, false);


                                            // Get Vector On Plane From Cut To Right
                                            XYZ vecOnPlaneRight = dir.GetVectorOnPlane(beamM.BP.Right)?.Normalize();
                                            // Bevel follows the same pattern, projecting the axis
                                            // onto the beam's Right plane and measuring around
                                            // that plane's normal.
                                            if (vecOnPlaneRight != null && !vecOnPlaneRight.IsTwoPointsEqualByDoubleComparison(XYZ.Zero, 0.0001))
                                                result.Bevel = AngleUtils.GetAngleOnPlane(bPlane.Normal, vecOnPlaneRight, beamM.BP.Right.Normal, false, false, false);
                                        }
                                    }

                                    result.Type = cut.Type;

                                    // Intersection
                                    result.InsertionPoint = intersection;
                                    // Distance From Orign
                                    result.DistanceFromStart1 = intersection.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                                    // Cut Position Plane
                                    result.CutPositionPlane = bPlane;

                                    // Measurements
                                    result.crossMeasPlane1 = fencePlane;
                                    result.crossMeasPlane2 = alignMentPlane;
                                    // CrossMeas1 is the perpendicular distance from the hit point
                                    // to the fence plane. A hit 0.25 units from that plane gives
                                    // 0.25.
                                    result.CrossMeas1 = intersection.DistanceTo(crossPoint1);
                                    // The second cross measurement is kept only for Left and Right
                                    // holes; every other position reports 0.
                                    result.CrossMeas2 = cut.Position == CutPosition.Left || cut.Position == CutPosition.Right
                                        ? intersection.DistanceTo(crossPoint2) : 0d;
                                    result.Depth = depthToDrill;
                                    result.InsertionPoint = intersection;
                                    // DepthPoint is set to the entry point as well, so depth is
                                    // carried only by the Depth value.
                                    result.DepthPoint = intersection;
                                    result.Radius = FaceUtils.GetCylindricalFaceRadius(
                                        cut.CutFaces[0].F as CylindricalFace);
                                    // The radius comes from the first cylindrical face only; a
                                    // radius of 0.04 gives a diameter of 0.08.
                                    result.Diameter = result.Radius * 2;

                                    return new List<ICut>() { result };
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            // Reached for every rejected case and after any swallowed exception.
            return new List<ICut>();
        }
    }
}
