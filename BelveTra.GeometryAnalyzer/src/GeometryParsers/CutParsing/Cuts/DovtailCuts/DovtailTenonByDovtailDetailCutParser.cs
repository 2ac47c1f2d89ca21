/*
 * Recognises family instances whose detail command name is "dovetail tenon" and converts one into
 * a DovetailTenon cut on a beam. Calculate derives the orientation from the cut side and delegates
 * to CreateDovtailTenonFromElement. That method finds the beam face that the tenon's length
 * direction faces and its two side planes, then reads the CNC parameters to fill in the position,
 * angles, bevel, offset and sizes. FindDovtailTenons and IsPossibleDovtailTenonCuts reuse the same
 * name check, and OpositeSideLocationPoint gives the point one depth across the detail. Every
 * method catches exceptions and returns an empty list, null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts
{
    // Dovetail cut
    public class DovtailTenonByDovtailDetailCutParser : ICutParser
    {
        /// <summary>
        /// A null cut throws on cut.CuttingElement and ends in the catch, so the caller gets an
        /// empty list. A recognised element that cannot be built into a tenon also gives an empty
        /// list, because a null tenon is not added.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try {
                List<ICut> cuts = new List<ICut>();

                if (cut.CuttingElement != null && IsDovtailTenonsElement(cut.CuttingElement as FamilyInstance)) {
                    DovetailTenon tenon = CreateDovtailTenonFromElement(beam, cut.CuttingElement as FamilyInstance, cut.Position == CutPosition.Left ? VectorDirection.Right : VectorDirection.Left);
                    if (tenon != null) {
                        cuts.Add(tenon);
                    }
                }

                return cuts;
            }
            catch {}

            return new List<ICut>();
        }

        /// <summary>
        /// Returns null when the beam or element is null, the connector point is missing, CNC
        /// Length is zero, no facing plane or position is found, either side plane is missing, or
        /// anything throws.
        /// </summary>
        public static DovetailTenon CreateDovtailTenonFromElement(IParsedElement beamM, FamilyInstance tenon, VectorDirection orientation)
        {
            try {
                if (beamM != null && tenon != null) {
                    XYZ tenonLocationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);

                    double tenonLength = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(tenon, "CNC Length"));
                    if ((tenonLocationPoint != null) && !DoubleUtilities.IsDoublesEqual(0d, tenonLength)) {
                        XYZ tenonLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);
                        XYZ tenonWidthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);

                        // The reference point is the connector moved forward by half the length:
                        // 0.15 along the length direction for a length of 0.3.
                        XYZ locationPointOffset = tenonLocationPoint + (tenonLenghtDirection * tenonLength / 2);

                        // Find facing plane
                        Plane facingPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(tenonLenghtDirection, orientation == VectorDirection.Right ? beamM.BP.Left.Normal : beamM.BP.Right.Normal);
                        if (facingPlane != null) {
                            CutPosition mortisePosition = beamM.BP.FindPositionByNormal(facingPlane.Normal);

                            if (mortisePosition != CutPosition.None) {

                                Plane sideOne = null;
                                Plane sideTwo = null;
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(facingPlane, ref sideOne, ref sideTwo);
                                
                                if (sideOne != null && sideTwo != null) {
                                    // This plane is used only to measure the bevel below.
                                    Plane beamOppositePlane = beamM.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(facingPlane);

                                    DovetailTenon dt = new DovetailTenon() { Orientation = orientation};

                                    dt.Point = locationPointOffset;
                                    dt.PointOposite = OpositeSideLocationPoint(tenon);
                                    dt.Length = tenonLength;
                                    // The bounded segment from the connector to the reference
                                    // point is intersected with the facing plane. Offset is the
                                    // distance from the reference point to that hit, and the hit
                                    // itself is measured from the beam start.
                                    XYZ projectedLocationPoint = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(tenonLocationPoint, locationPointOffset), facingPlane, true);

                                    dt.Offset = locationPointOffset.DistanceTo(projectedLocationPoint);
                                    dt.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(projectedLocationPoint, beamM.BP.StartPlaneForDistance);

                                    dt.Angle = Math.PI / 2;

                                    // Bevel
                                    if (orientation == VectorDirection.Right) {
                                        // The Left branch swaps or negates the operands used by
                                        // the Right branch in both AngleUtils.GetAngleOnPlane
                                        // calls.
                                        dt.Angle = AngleUtils.GetAngleOnPlane(tenonLenghtDirection.Negate(), beamM.BP.Right.Normal, sideTwo.Normal);
                                        dt.Bevel = AngleUtils.GetAngleOnPlane(beamOppositePlane.Normal, tenonWidthDirection, tenonLenghtDirection);
                                    }
                                    else {
                                        dt.Angle = AngleUtils.GetAngleOnPlane(beamM.BP.Left.Normal.Negate(), tenonLenghtDirection, sideTwo.Normal);
                                        dt.Bevel = AngleUtils.GetAngleOnPlane(tenonWidthDirection, beamOppositePlane.Normal.Negate(), tenonLenghtDirection);
                                    }

                                    // A bevel above a quarter turn is shifted down by a full turn:
                                    // 5.9 rad becomes 5.9 − 6.283 ≈ −0.38, so an angle just short
                                    // of a full turn becomes a small negative one.
                                    if (dt.Bevel > (Math.PI / 2)) {
                                        dt.Bevel = dt.Bevel - (Math.PI * 2);
                                    }
                                    // END Bevel

                                    dt.Position = mortisePosition;
                                    // Rotation, width, cone, depth and the middle plane, read from
                                    // CNC Center run, are copied from the element's parameters
                                    // with no arithmetic applied.
                                    dt.Rotation =      ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, 
                                                                                                                     "CNC Rotation"));

                                    dt.Width =         ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, 
                                                                                                                     "CNC Width"));

                                    dt.Cone =          ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, 
                                                                                                                     "CNC Cone"));

                                    dt.Depth =         ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, 
                                                                                                                     "CNC Depth"));

                                    // CrossMeas is measured from the raw connector point, not the
                                    // shifted reference point, to its projection on the second
                                    // side plane.
                                    dt.CrossMeas = tenonLocationPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(sideTwo, tenonLocationPoint));
                                    dt.MiddlePlane =   ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(
                                                                        ParameterUtilsAc.GetParameter_InstanceOrType(tenon, 
                                                                                                                     "CNC Center run"));

                                    return dt;
                                }
                            }
                        }
                    }
                }
            }
            catch {}
            return null;
        }

        /// <summary>
        /// True only when the cutting element passes the name check and the cut is already typed
        /// DovetailTenon; any exception gives false.
        /// </summary>
        public static bool IsPossibleDovtailTenonCuts(IParsedElement beam, CutInfo cut)
        {
            try {
                return (cut != null && cut.CuttingElement != null && IsDovtailTenonsElement(cut.CuttingElement as FamilyInstance) && 
                        cut.Type == CutType.DovetailTenon);
            }
            catch {}
            return false; 

        }

        /// <summary>
        /// Keeps the dovetail tenon instances from the list and drops any whose location point lies
        /// within 0.0001 of one already kept, so the first of several coincident instances wins. A
        /// null or empty input gives an empty list.
        /// </summary>
        public static List<FamilyInstance> FindDovtailTenons(List<Element> elements)
        {
            List<FamilyInstance> cuttingElements = new List<FamilyInstance>();
            if (!CollectionUtils.IsNullOrEmptyIList(elements)) {
                foreach (var e in elements) {
                    if (IsDovtailTenonsElement(e as FamilyInstance) && 
                        !cuttingElements.Any(c => PointUtils.IsTwoPointsEqualByDoubleComparison(LocationUtils.GetLocationPointPoint(c), LocationUtils.GetLocationPointPoint(e), 0.0001))) {
                        
                        cuttingElements.Add(e as FamilyInstance); 
                    }
                }
            }
             
            return cuttingElements;
        }

        /// <summary>
        /// The detail's command name is lowercased and compared exactly with the lowercase entries,
        /// so any capitalisation of the element's name matches. A null element or any exception
        /// gives false.
        /// </summary>
        public static bool IsDovtailTenonsElement(FamilyInstance e)
        {
            try {
                if (e != null) {
                    List<string> availableModels = new List<string>() {
                        "dovetail tenon"
                    };

                    return availableModels.Any(c => c == CutsByDetailsHelperUtils.GetDetailCommandName(e, false, "bririnex").ToLower());
                }
            }
            catch {}
            return false;
        }

        /// <summary>
        /// Moves the connector point by CNC Depth along the normalised cross product of the width
        /// and length directions. Returns null when there is no connector point, the depth is zero,
        /// the cross product is null, or anything throws.
        /// </summary>
        public static XYZ OpositeSideLocationPoint(FamilyInstance element)
        {
            try {
                XYZ newPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(element);
                if (newPoint != null) {
                    double parameterValue = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(element, "CNC Depth"));

                    if (!DoubleUtilities.IsDoublesEqual(parameterValue, 0d))
                    {
                        XYZ dir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(element);
                        XYZ dir1 = CutsByDetailsHelperUtils.GetDetailWidthDirection(element);
                        XYZ normal = VectorUtils.GetCrossProduct(dir1, dir)?.Normalize();

                        if (normal != null) {
                            return newPoint + (normal * parameterValue);
                        }
                    }
                }
            }
            catch {}

            return null;
        }
    }
}
