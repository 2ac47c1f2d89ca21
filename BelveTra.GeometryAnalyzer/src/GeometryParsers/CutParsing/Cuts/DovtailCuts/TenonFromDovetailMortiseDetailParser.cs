/*
 * Reads a dovetail mortise detail, as recognised by DovtailMortiseByDetailCutParser, and builds
 * the matching TenonFromDovetailMortiseDetail cut on the beam it cuts. Calculate picks the
 * orientation from the cut side and delegates to CreateDovtailTenonFromElement. That method finds
 * the beam face nearest the reversed length direction, projects the connector onto it and sizes
 * the tenon from the CNC parameters. IsPossibleDovtailMortiseTenonCuts applies the same element
 * check plus a cut type test. Failures yield an empty list, null or false.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts
{
    public class TenonFromDovetailMortiseDetailParser : ICutParser
    {
        /// <summary>
        /// A null cut and a null tenon from the builder both lead to an empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try {
                List<ICut> cuts = new List<ICut>();

                if (cut.CuttingElement != null && MortiseCuts.DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(cut.CuttingElement as FamilyInstance)) {
                    TenonFromDovetailMortiseDetail tenon = CreateDovtailTenonFromElement(beam, cut.CuttingElement as FamilyInstance, cut.Position == CutPosition.Left ? VectorDirection.Right : VectorDirection.Left);
                    if (tenon != null) {
                        cuts.Add(tenon);
                    }
                }

                return cuts;
            }
            catch {}

            return new List<ICut>();
        }

        public static TenonFromDovetailMortiseDetail CreateDovtailTenonFromElement(IParsedElement beamM, FamilyInstance tenon, VectorDirection orientation)
        {
            try {


                if (beamM != null && tenon != null) {
                    XYZ tenonLocationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);

                    if (tenonLocationPoint != null) {
                        XYZ tenonLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                        XYZ tenonWidthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);
                        XYZ tenonNormal = CutsByDetailsHelperUtils.GetDetailNormal(tenon);

                        CutPosition position = CutPosition.None;
                        // position is set by the lookup and stays None when no face qualifies,
                        // which ends the build with null.
                        Plane facingPlane = beamM.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(tenonLenghtDirection.Negate(), out position);

                        if (position != CutPosition.None && facingPlane != null) {
                            Plane sideOne = null;
                            Plane sideTwo = null;
                            beamM.BP.FindLeftRightSidePlanesForCutPossition(facingPlane, ref sideOne, ref sideTwo);
                            
                            if (sideOne != null && sideTwo != null) {
                                double length = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Length"));
                                double depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Depth"));

                                XYZ projectionPoint = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(tenonLocationPoint, tenonLenghtDirection), facingPlane, true);

                                // From the point where the length line meets the facing plane, the
                                // midpoint lies half a length in and the far end a full length in:
                                // for a length of 0.3, these are 0.15 and 0.3 along the length
                                // direction.
                                tenonLocationPoint = projectionPoint + (tenonLenghtDirection * (length / 2));
                                XYZ pointOpositeOne = projectionPoint + (tenonLenghtDirection * length);

                                // The face across from the facing plane, found by its reversed
                                // normal, is the plane that Offset is measured to from the far
                                // end.
                                Plane sideBeamDir = beamM.BP.FindPlaneByNormal(facingPlane.Normal.Negate(), false);

                                TenonFromDovetailMortiseDetail tenonDetail = new TenonFromDovetailMortiseDetail() {Orientation = orientation};
                                tenonDetail.Point = tenonLocationPoint;
                                // PointOposite lies one depth along the detail normal from the
                                // midpoint.
                                tenonDetail.PointOposite = tenonLocationPoint + (tenonNormal * depth);

                                // The distance from the start is a plain point-to-plane distance
                                // taken from the midpoint.
                                tenonDetail.DistanceFromStart1 = tenonLocationPoint.DistanceTo(beamM.BP.StartPlaneForDistance);

                                tenonDetail.Angle = Math.PI / 2;

                                // The tenon's position is the opposite of the facing plane's
                                // position.
                                tenonDetail.Position = CutInfo.GetOpositePosition(position);
                                tenonDetail.CutLength = length;

                                tenonDetail.Offset = pointOpositeOne.DistanceTo(sideBeamDir);

                                tenonDetail.Rotation = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Rotation"));
                                tenonDetail.Width =    ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Width"));
                                tenonDetail.Cone =     ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Cone"));
                                tenonDetail.Depth =    depth;

                                // CrossMeas is the perpendicular distance from the midpoint to the
                                // second side plane.
                                tenonDetail.CrossMeas = tenonLocationPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(sideTwo, tenonLocationPoint));
                                tenonDetail.MiddlePlane = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Center run"));

                                return tenonDetail;
                            }
                        }
                    }
                }
            }
            catch {}
            return null;

        }


        /// <summary>
        /// True only for a recognised dovetail mortise element on a cut already typed
        /// DovetailMortiseTenon; a null cut or any exception gives false.
        /// </summary>
        public static bool IsPossibleDovtailMortiseTenonCuts(IParsedElement beam, CutInfo cut)
        {
            try {
                return (cut != null && cut.CuttingElement != null && MortiseCuts.DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(cut.CuttingElement as FamilyInstance) && 
                        cut.Type == CutType.DovetailMortiseTenon);
            }
            catch {}
            return false; 

        }
    }
}
