/*
 * Turns cylindrical cut faces into DrillCut records, one per group of cylinders with the same
 * origin and size, for the four longitudinal sides and for Left and Right. A cut must be
 * classified as a round opening, directly or through CutsRecognizeUtils, and its faces must be
 * perpendicular to the position plane. Each group's hole center is where its axis meets the
 * position plane. Its depth runs to the opposite bounding plane unless a line into the material
 * hits one of the group's faces exactly once, which makes it a blind RoundHole. The result list is
 * declared outside the try, so an exception partway returns the drills already added.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.Geometry;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Utilities;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts
{
    public class RoundCutParserHundeggerWithLeftRight : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beamData, CutInfo cut)
        {
            List<ICut> result = new List<ICut>();
            try
            {
                if (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide ||
                    cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide
                    || cut.Position == CutPosition.Left || cut.Position == CutPosition.Right
                    )
                {
                    Document doc = beamData.E.Document;
                    // The face-based classification is tried first; only an Unknown result falls
                    // back to the broader round-opening test. Any other recognized type produces
                    // no drills.
                    CutType type = CutInfo.DefinePosibleOpeningCutTypeByFaces(cut);
                    if (type == CutType.Unknown)
                    {
                        if (CutsRecognizeUtils.IsPosibleRoundOpening(beamData, cut))
                        {
                            type = CutType.RoundOpening;
                        }
                    }
                    if (type == CutType.RoundOpening)
                    {
                        Plane posPlane = beamData.BP.GetBoundingPlaneByPosition(cut.Position);
                        if (CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(cut.CutFaces, posPlane))
                        {
                            CutPosition opositePlanePosition = CutPosition.None;
                            // The bounding plane opposite the cut side, reported through
                            // opositePlanePosition, supplies the default through-depth.
                            Plane crossMeasPlane2 = CutParsingHelperUtils.GetOpositePlane(beamData, cut.Position, ref opositePlanePosition);
                            if (crossMeasPlane2 != null)
                            {
                                Plane measurePlane = null;
                                // The helper returns the first cross-measure plane and sets
                                // measurePlane by ref. For Left and Right both are replaced with
                                // the FenceOpSide and TopSide planes, so those holes are measured
                                // from two longitudinal faces.
                                Plane crossMeasPlane1 = CutParsingHelperUtils.GetPlaneForOpeningCenterDistanceFromSide(beamData, cut.Position, ref measurePlane);
                                if (cut.Position == CutPosition.Left || cut.Position == CutPosition.Right)
                                {
                                    crossMeasPlane1 = beamData.BP.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                                    measurePlane = beamData.BP.GetBoundingPlaneByPosition(CutPosition.TopSide);
                                }
                                if (crossMeasPlane1 != null)
                                {
                                    // Cylinders sharing origin and size form one hole, so a hole
                                    // split into several cylindrical faces still yields a single
                                    // drill.
                                    List<List<FaceInfo>> cylinderFacesGroups = FaceInfo.GroupCylindricalFacesByOriginAndSize(cut.CutFaces);
                                    foreach (List<FaceInfo> faceGroup in cylinderFacesGroups)
                                    {

                                        CylindricalFace groupCil = faceGroup[0].F as CylindricalFace;
                                        // The cylinder axis is made unbounded so it reaches the
                                        // position plane even when the face itself stops short of
                                        // it; a null intersection skips the group.
                                        XYZ center = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(groupCil.Origin, groupCil.Axis), posPlane, true);
                                        if (center != null)
                                        {
                                            // get point in position plane
                                            center = ProjectionUtils.PointProjectionOnPlane(posPlane, center);
                                            XYZ crossMeas1Point = ProjectionUtils.PointProjectionOnPlane(crossMeasPlane1, center);
                                            XYZ crossMeas2Point = ProjectionUtils.PointProjectionOnPlane(measurePlane, center);
                                            
                                            if (crossMeas1Point != null)
                                            {
                                                // The beam center line is also made unbounded before
                                                // the perpendicular projection. The resulting point
                                                // is used only for DistanceFromStart1, because
                                                // InsertionPoint is overwritten with center further
                                                // down.
                                                Line centernLine = LineUtils.MakeLineUnbound((beamData.LC_by_Solids as Line));
                                                XYZ insertionPoint = ProjectionUtils.GetPointProjectedWith90Deg(centernLine, center);
                                                if (insertionPoint != null)
                                                {
                                                    // A line from the center against the position-plane
                                                    // normal, into the beam, is used to probe the
                                                    // group's faces for a bottom.
                                                    XYZ depthPoint1 = center + posPlane.Normal.Negate() * 1000;
                                                    Line posFlipNormalLine = LineUtils.NewLine(center, depthPoint1, true);
                                                    XYZ depthPoint2 = ProjectionUtils.PointProjectionOnPlane(crossMeasPlane2, center);
                                                    // Default depth is the distance from the center to
                                                    // the opposite plane, as for a through hole.
                                                    double depth = center.DistanceTo(depthPoint2);
                                                    bool checkDepthPoint = true;
                                                    // The first face with exactly one intersection sets
                                                    // the depth to that point and ends the search. Faces
                                                    // that throw, or return zero or several hits, are
                                                    // skipped and leave the through-depth in place.
                                                    foreach (FaceInfo face in faceGroup)
                                                    {
                                                        try
                                                        {
                                                            List<XYZ> intersPoints = IntersectionUtils.FindIntersectionMethod(posFlipNormalLine, face.F);
                                                            if (!CollectionUtils.IsNullOrEmptyIList(intersPoints) && intersPoints.Count == 1)
                                                            {
                                                                depthPoint2 = intersPoints[0];
                                                                depth = center.DistanceTo(intersPoints[0]);
                                                                checkDepthPoint = false;
                                                                break;
                                                            }
                                                        }
                                                        catch
                                                        {

                                                        }
                                                    }

                                                    DrillCut drillCut = new DrillCut();
                                                    drillCut.CutData = cut;

                                                    // Left and Right holes get a fixed angle of +π/2 and
                                                    // -π/2. Other positions do not assign Angle here.
                                                    if (cut.Position == CutPosition.Left)
                                                    {
                                                        drillCut.Angle = Math.PI * 0.5;
                                                    }
                                                    else if (cut.Position == CutPosition.Right)
                                                    {
                                                        drillCut.Angle = -Math.PI * 0.5;
                                                    }


                                                    drillCut.Type = type;
                                                    drillCut.InsertionPoint = insertionPoint;
                                                    drillCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPoint, beamData.BP.StartPlaneForDistance);
                                                    drillCut.CutPositionPlane = posPlane;
                                                    drillCut.crossMeasPlane1 = crossMeasPlane1;
                                                    drillCut.crossMeasPlane2 = measurePlane;
                                                    drillCut.CrossMeas1 = center.DistanceTo(crossMeas1Point);
                                                    // The second cross measure is only meaningful for
                                                    // Left and Right, where measurePlane is the TopSide
                                                    // plane; other positions store 0.
                                                    drillCut.CrossMeas2 = (cut.Position == CutPosition.Left || cut.Position == CutPosition.Right) ? center.DistanceTo(crossMeas2Point) : 0;
                                                    drillCut.Depth = depth;
                                                    drillCut.InsertionPoint = center;
                                                    drillCut.DepthPoint = depthPoint2;

                                                    // A bottom found by the probe marks a blind hole, so
                                                    // the type changes from RoundOpening to RoundHole.
                                                    if (!checkDepthPoint)
                                                    {
                                                        drillCut.Type = CutType.RoundHole;
                                                    }

                                                    // get_Radius(0) returns a vector, and its length
                                                    // gives the radius. For example, a radius vector of
                                                    // (0, 0.05, 0) gives a Radius of 0.05 and a Diameter
                                                    // of 0.1.
                                                    XYZ radiusPVector = (faceGroup[0].F as CylindricalFace).get_Radius(0);
                                                    drillCut.Radius = center.DistanceTo(center + radiusPVector);// scalar radius
                                                    drillCut.Diameter = drillCut.Radius * 2;

                                                    result.Add(drillCut);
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

            return result;
        }
    }
}
