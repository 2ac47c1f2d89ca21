/*
 * Turns a rectangle dovetail mortise detail that cuts a beam into three cuts on that beam: a
 * square Tenon plus two SeatCuts whose bevels follow the detail's cone angle. Calculate reads the
 * detail's connector point and its length, width and normal directions, then picks the beam face
 * whose normal matches the length direction and the two side planes beside that face. The tenon is
 * placed from the connector point projected onto that face. Two cone lines, turned by plus and
 * minus the cone angle, are clipped between that face and the face across from it to size the seat
 * cuts. Any exception discards everything and yields an empty list.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts
{
    public class DovtailRectangleTenonByDetailCutParser : ICutParser
    {
        /// <summary>
        /// Returns an empty list whenever a precondition fails: a null cut or element, a cutting
        /// element not recognised as a rectangle dovetail mortise, no connector point, no face
        /// matching the length direction, or a missing side plane.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            List<ICut> cuts = new List<ICut>();
            try {
                if (cut != null && cut.CuttingElement != null && DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(cut.CuttingElement as FamilyInstance)) {

                    FamilyInstance detail = cut.CuttingElement as FamilyInstance;
                    if (beamM != null && detail != null) {
                        XYZ locationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(detail);
                        if (locationPoint != null) {
                            XYZ detailLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(detail);
                            XYZ detailWidthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(detail);

                            // Only this plane's normal is used, as the rotation axis for the cone
                            // lines further down.
                            Plane plane = cut.Position == CutPosition.Left ? beamM.BP.Left : beamM.BP.Right;

                            CutPosition positionBeamDir = CutPosition.None;
                            // positionBeamDir is filled by the lookup and stays None when no beam
                            // face has a normal matching the detail length direction; the check
                            // below then skips all cut creation.
                            Plane facePlane = beamM.BP.FindPlaneByNormal(detailLenghtDirection, ref positionBeamDir);

                            if (positionBeamDir != CutPosition.None && facePlane != null) {
                                Plane sideOneBeamDir = null;
                                Plane sideTwoBeamDir = null;
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(facePlane, ref sideOneBeamDir, ref sideTwoBeamDir);

                                if (sideOneBeamDir != null && sideTwoBeamDir != null) {

                                    double CNCOffset = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Offset")); // и отступ 
                                    double tenonWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Width"));
                                    // The tenon width includes the CNC offset: a CNC Width of 0.10
                                    // and a CNC Offset of 0.01 give 0.11, and this combined width
                                    // also sets the spacing of the two cone lines.
                                    double width = tenonWidth + CNCOffset;
                                    double depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Depth"));
                                    double lenght = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Length"));

                                    // Point for tenon
                                    XYZ locationPointProject = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(locationPoint, detailLenghtDirection), facePlane, true);
                                    // The unbounded line through the connector along the length
                                    // direction meets the face at locationPointProject. Stepping
                                    // back half the length, 0.2 for a length of 0.4, gives the
                                    // tenon's reference point, while locationPointProject is kept
                                    // for the cone lines.
                                    locationPoint = locationPointProject + (detailLenghtDirection.Negate() * (lenght / 2));
                                    // The point one full depth away along the detail normal is the
                                    // one measured from the beam start plane.
                                    XYZ pointOposite = locationPoint + (CutsByDetailsHelperUtils.GetDetailNormal(detail) * depth);

                                    Tenon tenon = new Tenon();
                                    tenon.Position = positionBeamDir;
                                    tenon.Angle = Math.PI / 2d;
                                    tenon.Bevel = 0;
                                    tenon.Depth = depth;
                                    tenon.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(pointOposite, beamM.BP.StartPlaneForDistance);
                                    tenon.Length = lenght;
                                    tenon.Width = width;
                                    // CrossMeas is the perpendicular distance from the reference
                                    // point to the second side plane, found by projecting the
                                    // point onto that plane.
                                    tenon.CrossMeas = locationPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(sideTwoBeamDir, locationPoint));
                                    tenon.Shape = TenonShape.Square;
                                    // Orientation is mirrored against the cut side: a Left cut
                                    // gives Right, and any other position gives Left.
                                    tenon.Orientation = cut.Position == CutPosition.Left ? VectorDirection.Right : VectorDirection.Left;

                                    cuts.Add(tenon);

                                    // Create Cones
                                    double cone = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(detail, "CNC Cone"));

                                    // Turning by cone and by 2π − cone is an equal and opposite
                                    // rotation about the plane normal: a cone of 0.2 rad gives 0.2
                                    // and 6.083, that is +0.2 and −0.2.
                                    Transform rotationOne = Transform.CreateRotation(plane.Normal, cone);
                                    Transform rotationTwo = Transform.CreateRotation(plane.Normal, ((2 * Math.PI) - cone));

                                    // For a Right cut the two rotations are swapped, so line one
                                    // and line two trade the sign of their tilt compared with a
                                    // Left cut.
                                    if (cut.Position == CutPosition.Right) {
                                        rotationOne = Transform.CreateRotation(plane.Normal, ((2 * Math.PI) - cone));
                                        rotationTwo = Transform.CreateRotation(plane.Normal, cone);
                                    }

                                    XYZ beamDirOne = rotationOne.OfVector(detailLenghtDirection);
                                    XYZ beamDirTwo = rotationTwo.OfVector(detailLenghtDirection);

                                    // Each cone line starts half the combined width from the face
                                    // point, one along each side plane's normal.
                                    XYZ lineStartOne = locationPointProject + (sideOneBeamDir.Normal * (width / 2));
                                    XYZ lineStartTwo = locationPointProject + (sideTwoBeamDir.Normal * (width / 2));

                                    // The plane whose normal is the reverse of the face normal is
                                    // the beam face across from the tenon face.
                                    Plane sideBeamDir = beamM.BP.FindPlaneByNormal(facePlane.Normal.Negate(), false);

                                    Line lineOne = LineUtils.NewLineUnbound(lineStartOne, beamDirOne);

                                    XYZ projectedOne = IntersectionUtils.CurvePlaneIntersection(lineOne, sideBeamDir, true);
                                    XYZ intersectionOne = IntersectionUtils.CurvePlaneIntersection(lineOne, facePlane, true);

                                    // Each cone line is reduced to the segment between its hits on
                                    // that opposite face and on the tenon face.
                                    lineOne = LineUtils.NewLineBound(projectedOne, intersectionOne);

                                    // Second line
                                    Line lineTwo = LineUtils.NewLineUnbound(lineStartTwo, beamDirTwo);

                                    XYZ projectedTwo = IntersectionUtils.CurvePlaneIntersection(lineTwo, sideBeamDir, true);
                                    XYZ intersectionTwo = IntersectionUtils.CurvePlaneIntersection(lineTwo, facePlane, true);

                                    lineTwo = LineUtils.NewLineBound(projectedTwo, intersectionTwo);

                                    // Create Cone one
                                    XYZ detailNormal = CutsByDetailsHelperUtils.GetDetailNormal(detail);
                                    // Both lines are sampled at their far ends, on the face opposite
                                    // the tenon face, each raised by half the depth; this pairing
                                    // feeds the opposite seat cuts below.
                                    XYZ locationPointLineOne = projectedOne + (detailNormal * depth / 2);
                                    XYZ locationPointLineTwo = projectedTwo + (detailNormal * depth / 2);

                                    SeatCut seatOne = new SeatCut(null);

                                    seatOne.Type = CutType.SeatCut;
                                    seatOne.Position = beamM.BP.FindPositionByNormal(sideTwoBeamDir.Normal);
                                    seatOne.Angle = Math.PI / 2;
                                    // The two seat cuts carry bevels of −cone and +cone and use
                                    // the depth as their cut length. Each cut's depth is the
                                    // distance from its sampled point to the side plane it is
                                    // positioned on.
                                    seatOne.Bevel = -cone;
                                    seatOne.CutDepth = PointExtensions.DistanceTo(locationPointLineTwo, sideTwoBeamDir);
                                    seatOne.CutLenght = depth;
                                    // Here the distance from the start is a plain point-to-plane
                                    // distance, whereas the tenon's goes through
                                    // CutParsingHelperUtils.DistanceFromStart.
                                    seatOne.DistanceFromStart1 = PointExtensions.DistanceTo(locationPointLineTwo, beamM.BP.StartPlaneForDistance);

                                    cuts.Add(seatOne);

                                    // Create Cone two

                                    SeatCut seatTwo = new SeatCut(null);
                                    seatTwo.Type = CutType.SeatCut;
                                    seatTwo.Position = beamM.BP.FindPositionByNormal(sideOneBeamDir.Normal);
                                    seatTwo.Angle = Math.PI / 2;
                                    seatTwo.Bevel = cone;
                                    seatTwo.CutDepth = PointExtensions.DistanceTo(locationPointLineOne, sideOneBeamDir);
                                    seatTwo.CutLenght = depth;
                                    seatTwo.DistanceFromStart1 = PointExtensions.DistanceTo(locationPointLineOne, beamM.BP.StartPlaneForDistance);

                                    cuts.Add(seatTwo);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // A failure replaces the result with an empty list even after the tenon or a seat
                // cut was added, so no partial set is returned.
                cuts = new List<ICut>();
            }
            return cuts;
        }
    }
}
