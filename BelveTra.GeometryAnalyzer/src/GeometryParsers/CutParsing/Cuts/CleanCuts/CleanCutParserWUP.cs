/*
 * Computes a single clean cut, a MachineOperation, for a beam end in the WUP parameter form. Like
 * the Hundegger variant, it takes the angle and bevel from the first cut face, but it adds no
 * degree-range check. It intersects the face with TableSide, TopSide, Top and FenceSideOp. From
 * these it gets insertion points on the near side and the opposite side, each on both the fence
 * side and the top side. From those points it measures distances from start, depths to Front and
 * Back, and widths to Bottom. It also measures a cut angle against the right side.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts
{
    public class CleanCutParserWUP : ICutParser
    {
        /// <summary>
        /// Calculates a CleanCut based on wup parameters.
        /// </summary>
        /// <param name="beamM"></param>
        /// <param name="cut"></param>
        /// <returns></returns>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                if (cut != null)
                {
                    var co = new MachineOperation(cut)
                    {
                        Angle = Math.PI / 2,
                        Bevel = Math.PI / 2
                    };
                    if (!CollectionUtils.IsNullOrEmptyIList(cut.CutFaces))
                    {
                        var fnormal = cut.CutFaces[0].N;
                        // A left cut reverses the face normal. The plane built from it is the same
                        // geometric plane, but the angle and the plane orientation follow the
                        // flipped normal.
                        if (cut.Position == CutPosition.Left)
                        {
                            fnormal = fnormal.Negate();
                        }
                        co.Angle = AngleUtils.RecalculateAngle(
                            beamM.BP.Bottom.Normal.AngleOnPlaneTo(
                                fnormal, beamM.PV.Front));
                        var facePlane = PlaneUtils.NewPlane(fnormal, cut.CutFaces[0].F.GetNotTransformedOrigin());
                        var fencePlane = beamM.BP.TableSide;
                        // The line where the face meets the fence (TableSide) plane, and on the
                        // next lines where it meets TopSide. If either intersection is missing,
                        // the result is null.
                        var intLine_faceSideF_X_orientationPlane = IntersectionUtils.PlanePlaneIntersection(facePlane, fencePlane);
                        if (intLine_faceSideF_X_orientationPlane == null) return null;
                        var sideplane = beamM.BP.TopSide;
                        var intLine_faceSideF_X_TopSide = IntersectionUtils.PlanePlaneIntersection(facePlane, sideplane);
                        if (intLine_faceSideF_X_TopSide == null) return null;
                        var faceCenter = cut.CutFaces[0].F.GetFaceCenter();
                        // The cutting plane's normal runs along the face/fence line, so the plane
                        // is perpendicular to both the face and the fence plane. The bevel is
                        // measured inside it.
                        var cuttingPlane = PlaneUtils.NewPlane(intLine_faceSideF_X_orientationPlane.Direction, faceCenter);
                        var intesectionLineFaceOne_XCuttingPlane = IntersectionUtils.PlanePlaneIntersection(cuttingPlane, facePlane);
                        var lineDirectionNormalized = intesectionLineFaceOne_XCuttingPlane.Direction.Normalize();
                        var intesectionLineSide_XCuttingPlane = IntersectionUtils.PlanePlaneIntersection(cuttingPlane, fencePlane);
                        var lineDirectionNormalized2 = intesectionLineSide_XCuttingPlane.Direction.Normalize();
                        // The face direction is turned toward the front of BP.Front, tested with a
                        // point 1e6 away. The fence-side direction is used as computed.
                        var direction2 = faceCenter + lineDirectionNormalized * 1e6;
                        if (!PlaneUtils.IsPointInFrontOfPlaneByNormal(direction2, beamM.BP.Front, false, 0.017))
                        {
                            lineDirectionNormalized = lineDirectionNormalized.Negate();
                        }
                        co.Bevel = AngleUtils.RecalculateAngle(lineDirectionNormalized.AngleOnPlaneTo(lineDirectionNormalized2, cuttingPlane.Normal));
                        if (cut.Position == CutPosition.Left)
                        {
                            co.DistanceFromStart1 = beamM.L_by_Solids;
                        }
                        var topPlane = beamM.BP.Top;
                        // The face must also meet Top and FenceSideOp. The resulting lines bound
                        // the cut at the top, on the near side and on the opposite side.
                        var topIntersectionLine = IntersectionUtils.PlanePlaneIntersection(facePlane, topPlane);
                        if (topIntersectionLine == null) return null;
                        var backPlan = beamM.BP.FenceSideOp;
                        var backPlanIntersectionLine = IntersectionUtils.PlanePlaneIntersection(facePlane, backPlan);
                        if (backPlanIntersectionLine == null) return null;
                        // InsertionPoint lies on face, fence and top lines. InsertionPointTopSide
                        // lies on face, TopSide and top lines. The distance from start is measured
                        // from the top-side point.
                        co.InsertionPoint = intLine_faceSideF_X_orientationPlane.GetLinesIntersectionPoint(topIntersectionLine);
                        co.InsertionPointTopSide = intLine_faceSideF_X_TopSide.GetLinesIntersectionPoint(topIntersectionLine);
                        co.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(co.InsertionPointTopSide, beamM.BP.StartPlaneForDistance);

                        // The same two face lines, intersected with the FenceSideOp line instead,
                        // give the opposite-side points.
                        co.InsertionPointOnOpositeSide = intLine_faceSideF_X_orientationPlane.GetLinesIntersectionPoint(backPlanIntersectionLine);
                        co.InsertionPointOnOpositeSideTopSide = intLine_faceSideF_X_TopSide.GetLinesIntersectionPoint(backPlanIntersectionLine);
                        co.DistanceFromStartOnOposideSide = CutParsingHelperUtils.DistanceFromStart(co.InsertionPointOnOpositeSideTopSide, beamM.BP.StartPlaneForDistance);

                        var direction = intLine_faceSideF_X_orientationPlane.Direction;
                        // A point 10 units along the fence line tests its orientation. The
                        // direction is reversed unless that point lies in front of the top plane.
                        var p = co.InsertionPoint + intLine_faceSideF_X_orientationPlane.Direction * 10;
                        if (!PlaneUtils.IsPointInFrontOfPlaneByNormal(p, topPlane, false, 0.017))
                        {
                            direction = direction.Negate();
                        }
                        // Measured from the oriented fence-line direction to BP.Right's normal,
                        // around the fence plane's normal, with no RecalculateAngle step.
                        co.CutAngleInRespectToRightSide = direction.AngleOnPlaneTo(beamM.BP.Right.Normal, fencePlane.Normal);
                        // Near-side depth is measured to BP.Front and opposite-side depth to
                        // BP.Back. Both widths are measured to BP.Bottom.
                        co.CutDepth = co.InsertionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(beamM.BP.Front, co.InsertionPoint));
                        co.DepthByOppositeSide = co.InsertionPointOnOpositeSide.DistanceTo(ProjectionUtils.PointProjectionOnPlane(beamM.BP.Back, co.InsertionPointOnOpositeSide));
                        co.CutWidth = co.InsertionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(beamM.BP.Bottom, co.InsertionPoint));
                        co.CutWidthByOppositeSide = co.InsertionPointOnOpositeSide.DistanceTo(ProjectionUtils.PointProjectionOnPlane(beamM.BP.Bottom, co.InsertionPointOnOpositeSide));
                    }
                    else
                    {
                        if (cut.Position == CutPosition.Left)
                        {
                            co.DistanceFromStart1 = 0.0;
                        }
                        else
                        {
                            co.DistanceFromStart1 = beamM.LC_by_Solids.ApproximateLength;
                        }
                    }
                    co.Type = CutType.Cut;
                    var cuts = new List<ICut>()
                    {
                        co
                    };
                    return cuts;
                }
            }
            catch
            {
            }
            return new List<ICut>();
        }
        /// <summary>
        /// Returns the point where two face lines cross: one where the face meets
        /// sidePlane90toFencePlane, the other where it meets fencePlane (held in topPlane). It
        /// returns null when either intersection is missing or an exception occurs.
        /// </summary>
        XYZ CalculateInserionBy3Planes(Plane facePlane, Plane fencePlane, Plane sidePlane90toFencePlane)
        {
            XYZ result = null;
            try
            {
                var intLine_faceSideF_X_orientationPlane = IntersectionUtils.PlanePlaneIntersection(facePlane, sidePlane90toFencePlane);
                if (intLine_faceSideF_X_orientationPlane != null)
                {
                    var topPlane = IntersectionUtils.PlanePlaneIntersection(facePlane, fencePlane);
                    if (topPlane != null)
                    {
                        result = intLine_faceSideF_X_orientationPlane.GetLinesIntersectionPoint(topPlane);
                    }
                }
            }
            catch { }
            return result;
        }
    }
}
