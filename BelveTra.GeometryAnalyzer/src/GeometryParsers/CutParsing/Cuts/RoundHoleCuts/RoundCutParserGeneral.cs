/*
 * Recognises round openings and holes on a beam's four long sides from the cylindrical faces of a
 * cut. Calculate keeps only cuts classified as round openings, either by face types or by a
 * geometric test, whose faces are perpendicular to the position plane. It then groups cylindrical
 * faces by origin and size and makes one DrillCut per group. Each cut records where the cylinder
 * axis meets the position plane, its cross distances to the side planes, its radius, and a depth
 * that reaches the opposite side unless a group face closes the hole. A failure inside one group
 * skips only that group; a failure elsewhere returns the cuts gathered so far.
 */
using BelveTra.Geometry;
using BelveTra.ElementExtentions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using BelveTra.Utilities;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts
{
    public class RoundCutParserGeneral : ICutParser
    {
        /// <summary>
        /// Never returns null; a null cut throws inside the try block and yields an empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamData, CutInfo cut)
        {
            var roundCuts = new List<ICut>();
            try
            {
                // Only the four long sides are handled; any other position returns an empty list.
                if (cut.Position == CutPosition.FenceOpSide ||
                    cut.Position == CutPosition.FenceSide ||
                    cut.Position == CutPosition.TableSide ||
                    cut.Position == CutPosition.TopSide)
                {
                    // Face-based classification comes first. The geometric test runs only when it
                    // gives Unknown, and any result other than RoundOpening exits.
                    var requres = CutInfo.DefinePosibleOpeningCutTypeByFaces(cut);
                    if (requres == CutType.Unknown)
                    {
                        if (CutsRecognizeUtils.IsPosibleRoundOpening(beamData, cut))
                        {
                            requres = CutType.RoundOpening;
                        }
                    }
                    if (requres == CutType.RoundOpening)
                    {
                        var firstCutPlane = beamData.BP.GetBoundingPlaneByPosition(cut.Position);

                        // Cylinders tilted against the position plane are rejected here, so depth
                        // can be measured along the plane normal.
                        var checkByPlane = CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(cut.CutFaces, firstCutPlane);
                        if (checkByPlane)
                        {
                            var oppositePosition = CutPosition.None;
                            // The opposite side gives the default, through-the-beam depth.
                            var oppositeSide = CutParsingHelperUtils.GetOpositePlane(beamData, cut.Position, ref oppositePosition);
                            if (oppositeSide != null)
                            {
                                Plane distanceOppositePlane = null;
                                // The second plane is returned by reference for CrossMeas2. Only
                                // the first plane is checked for null.
                                var distancePlane = CutParsingHelperUtils.GetPlaneForOpeningCenterDistanceFromSide(beamData, cut.Position, ref distanceOppositePlane);
                                if (distancePlane != null)
                                {
                                    // Each group stands for one hole. A group without a
                                    // CylindricalFace throws and is skipped by the inner catch.
                                    var cylFaceGroups = FaceInfo.GroupCylindricalFacesByOriginAndSize(cut.CutFaces);
                                    foreach (var cylFaceGroup in cylFaceGroups)
                                    {
                                        try
                                        {
                                            var cylFace = cylFaceGroup.Find(x => x.F is CylindricalFace).F as CylindricalFace;
                                            // The cylinder axis is made unbound so it meets the
                                            // position plane even when the cylinder origin lies
                                            // elsewhere along the axis.
                                            var insPoint = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(cylFace.Origin, cylFace.Axis), firstCutPlane, true);
                                            if (insPoint != null)
                                            {
                                                insPoint = ProjectionUtils.PointProjectionOnPlane(firstCutPlane, insPoint);
                                                var projPointOnDistancePlane = ProjectionUtils.PointProjectionOnPlane(distancePlane, insPoint);
                                                var projPointOnOppositePlane = ProjectionUtils.PointProjectionOnPlane(distanceOppositePlane, insPoint);
                                                if (projPointOnDistancePlane != null)
                                                {
                                                    var projCylL = LineUtils.MakeLineUnbound(beamData.LC_by_Solids as Line);
                                                    // The foot of the perpendicular on the beam's
                                                    // unbound centerline is used only for
                                                    // DistanceFromStart.
                                                    var projPoint = ProjectionUtils.GetPointProjectedWith90Deg(projCylL, insPoint);
                                                    if (projPoint != null)
                                                    {
                                                        // A probe 1000 units long runs from the entry point
                                                        // along the negated plane normal, to find a closing
                                                        // face inside the group.
                                                        var bottomPoint = insPoint + (firstCutPlane.Normal.Negate() * 1000);
                                                        var bottomLine = LineUtils.NewLine(insPoint, bottomPoint, true);
                                                        // By default the depth reaches the opposite side.
                                                        // For example, an entry point 0.4 from the opposite
                                                        // plane gives a depth of 0.4 as a RoundOpening.
                                                        XYZ deptPoint = ProjectionUtils.PointProjectionOnPlane(oppositeSide, insPoint);
                                                        double depth = insPoint.DistanceTo(deptPoint);
                                                        bool parallelFaceFound = true;
                                                        foreach (var item in cylFaceGroup)
                                                        {
                                                            try
                                                            {
                                                                // The first group face that the probe meets exactly
                                                                // once is taken as the hole bottom, and that
                                                                // shortens the depth.
                                                                var ints = IntersectionUtils.FindIntersectionMethod(bottomLine, item.F);
                                                                if (!CollectionUtils.IsNullOrEmptyIList(ints))
                                                                    if (ints.Count == 1)
                                                                    {
                                                                        deptPoint = ints[0];
                                                                        depth = insPoint.DistanceTo(ints[0]);
                                                                        parallelFaceFound = false;
                                                                        break;
                                                                    }
                                                            }
                                                            catch
                                                            {
                                                            }
                                                        }

                                                        var drillC = new DrillCut { CutData = cut };
                                                        drillC.Type = requres;
                                                        drillC.InsertionPoint = projPoint;
                                                        drillC.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(projPoint, beamData.BP.StartPlaneForDistance);
                                                        drillC.CutPositionPlane = firstCutPlane;
                                                        drillC.crossMeasPlane1 = distancePlane;
                                                        drillC.crossMeasPlane2 = distanceOppositePlane;
                                                        drillC.CrossMeas1 = insPoint.DistanceTo(projPointOnDistancePlane);
                                                        drillC.CrossMeas2 = insPoint.DistanceTo(projPointOnOppositePlane);
                                                        drillC.Depth = depth;
                                                        // The final insertion point is the entry point on
                                                        // the position plane.
                                                        drillC.InsertionPoint = insPoint;
                                                        drillC.DepthPoint = deptPoint;
                                                        // A bottom face turns the through opening into a
                                                        // blind RoundHole.
                                                        if (!parallelFaceFound)
                                                            drillC.Type = CutType.RoundHole;

                                                        // The radius is the length of the radius vector. For
                                                        // example, a length of 0.05 gives a diameter of 0.1.
                                                        var radiusVector = cylFace.get_Radius(0);
                                                        drillC.Radius = insPoint.DistanceTo(insPoint + radiusVector);
                                                        drillC.Diameter = drillC.Radius * 2;
                                                        roundCuts.Add(drillC);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return roundCuts;
        }
    }
}
