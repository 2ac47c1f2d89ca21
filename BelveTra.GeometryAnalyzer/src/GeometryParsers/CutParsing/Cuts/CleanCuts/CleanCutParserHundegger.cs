/*
 * Computes a single clean cut, a MachineOperation, for a beam end in the Hundegger parameter form.
 * Angle and bevel both start at π/2. When the cut has faces, only the first face is used. The
 * angle is measured between BP.Bottom's normal and the face normal on the plane PV.Front. The
 * bevel is measured inside a plane perpendicular to both the face and the TableSide plane. The
 * insertion point is where the face meets TableSide and Top, and depth and width follow from
 * distances to Front and Bottom. Without faces, only the distance from start is set, from the cut
 * position.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.CleanCuts
{
    public class CleanCutParserHundegger : ICutParser
    {
        /// <summary>
        /// Calculates a CleanCut based on hundegger parameters.
        /// </summary>
        /// <param name="cut"></param>
        /// <returns></returns>
        public List<ICut> Calculate(IParsedElement parsedElement, CutInfo cut)
        {
            try
            {
                if (cut != null)
                {
                    // These π/2 defaults remain when the cut has no faces.
                    var co = new MachineOperation(cut)
                    {
                        Angle = Math.PI / 2,
                        Bevel = Math.PI / 2
                    };
                    if (!CollectionUtils.IsNullOrEmptyIList(cut.CutFaces))
                    {
                        // Only the first cut face is used. Any further faces are ignored.
                        var fnormal = cut.CutFaces[0].N;
                        double gr_fnornam_angle_to_bp_bottom = -1;
                        if (cut.Position == CutPosition.Left)
                        {
                            co.Angle = AngleUtils.RecalculateAngle(
                                parsedElement.BP.Bottom.Normal.AngleOnPlaneTo(
                                    fnormal, parsedElement.PV.Front));
                            // The degree value serves only for the range check below. co.Angle
                            // itself stays in the API's angle units.
                            gr_fnornam_angle_to_bp_bottom = MyUnit.ConvertToDecimalDegreesFromApiWithRounding(co.Angle, parsedElement.E.Document, true, true);
                        }
                        else
                        {
                            co.Angle = AngleUtils.RecalculateAngle(
                                parsedElement.BP.Bottom.Normal.AngleOnPlaneTo(
                                    fnormal, parsedElement.PV.Front));
                            gr_fnornam_angle_to_bp_bottom = MyUnit.ConvertToDecimalDegreesFromApiWithRounding(co.Angle, parsedElement.E.Document, true, true);
                        }
                        // Rejects near-flat faces. For example, an angle of 90° passes, while 2°
                        // or 175° returns null.
                        if (gr_fnornam_angle_to_bp_bottom < 3 || gr_fnornam_angle_to_bp_bottom > 170)
                        {
                            return null;
                        }
                        // The face plane is built from the first face's normal and its
                        // untransformed origin.
                        var facePlane = PlaneUtils.NewPlane(cut.CutFaces[0].N, cut.CutFaces[0].F.GetNotTransformedOrigin());
                        var sidePlane = parsedElement.BP.TableSide;
                        // The line where the face meets the TableSide plane. Using its direction
                        // as a normal in the next step makes the cutting plane perpendicular to
                        // both the face and the side plane.
                        var lineIntersectBeamSideFaceWithFaceByImaginaryCuttingPlane = IntersectionUtils.PlanePlaneIntersection(facePlane, sidePlane);
                        if (lineIntersectBeamSideFaceWithFaceByImaginaryCuttingPlane == null) return null;
                        var faceCenter = cut.CutFaces[0].F.GetFaceCenter();
                        var cuttingPlane = PlaneUtils.NewPlane(lineIntersectBeamSideFaceWithFaceByImaginaryCuttingPlane.Direction, faceCenter);
                        // The cutting plane's intersections with the face and with the side give
                        // two directions inside it. The bevel is the angle between them.
                        var intesectionLineFaceOneByCuttingPlane = IntersectionUtils.PlanePlaneIntersection(cuttingPlane, facePlane);
                        var lineDirectionNormalized = intesectionLineFaceOneByCuttingPlane.Direction.Normalize();
                        var intesectionLineSideByCuttingPlane = IntersectionUtils.PlanePlaneIntersection(cuttingPlane, sidePlane);
                        var lineDirectionNormalized2 = intesectionLineSideByCuttingPlane.Direction.Normalize();
                        // The points 1e6 along each direction are used only to test which side of
                        // a plane they land on.
                        var direction1 = faceCenter + lineDirectionNormalized2 * 1e6;
                        var direction2 = faceCenter + lineDirectionNormalized * 1e6;
                        // Turns the face direction so it points in front of BP.Front, within a
                        // 0.017 tolerance.
                        if (!PlaneUtils.IsPointInFrontOfPlaneByNormal(direction2, parsedElement.BP.Front, false, 0.017))
                        {
                            lineDirectionNormalized = lineDirectionNormalized.Negate();
                        }
                        // Only right-side cuts orient the side direction, using BP.Left.
                        if (cut.Position == CutPosition.Right)
                        {
                            if (!PlaneUtils.IsPointInFrontOfPlaneByNormal(direction1, parsedElement.BP.Left, false, 0.017))
                            {
                                lineDirectionNormalized2 = lineDirectionNormalized2.Negate();
                            }
                        }
                        // The angle is measured around cuttingPlane.Normal and then passed through
                        // RecalculateAngle.
                        co.Bevel = AngleUtils.RecalculateAngle(lineDirectionNormalized.AngleOnPlaneTo(lineDirectionNormalized2, cuttingPlane.Normal));
                        if (cut.Position == CutPosition.Left)
                        {
                            co.DistanceFromStart1 = parsedElement.L_by_Solids;
                        }
                        var topPlane = parsedElement.BP.Top;
                        var topIntersectionLine = IntersectionUtils.PlanePlaneIntersection(facePlane, topPlane);
                        if (topIntersectionLine == null) return null;
                        // Intersects the face/side line with the face/top line, giving the point
                        // where the face meets both TableSide and Top.
                        co.InsertionPoint = lineIntersectBeamSideFaceWithFaceByImaginaryCuttingPlane.GetLinesIntersectionPoint(topIntersectionLine);
                        co.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(co.InsertionPoint, parsedElement.BP.StartPlaneForDistance);
                        // Depth is the perpendicular distance from the insertion point to
                        // BP.Front. Width is the distance to BP.Bottom.
                        co.CutDepth = co.InsertionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.Front, co.InsertionPoint));
                        co.CutWidth = co.InsertionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(parsedElement.BP.Bottom, co.InsertionPoint));
                    }
                    else
                    {
                        // Without faces, a left cut sits at distance 0 and any other cut at the
                        // approximate length of LC_by_Solids.
                        if (cut.Position == CutPosition.Left)
                        {
                            co.DistanceFromStart1 = 0.0;
                        }
                        else
                        {
                            co.DistanceFromStart1 = parsedElement.LC_by_Solids.ApproximateLength;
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
            catch (Exception)
            {
            }
            return new List<ICut>();
        }
    }
}
