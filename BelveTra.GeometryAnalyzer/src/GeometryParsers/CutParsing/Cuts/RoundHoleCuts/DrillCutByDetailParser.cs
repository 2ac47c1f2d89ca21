/*
 * Turns a drilling family instance into a DrillCut for a parsed element, and also finds and builds
 * such cuts from detail families. Calculate accepts a CutInfo only if its cutting element passes
 * IsDrillElement. It maps the detail's connector point and negated normal through the element's
 * applied transform and picks the bounding side plane nearest to that direction. It then fills
 * depth, diameter, countersink and cross measurements from that plane and from the detail's
 * parameters, with DrillDepth and DrillDiameter supplying parameter fallbacks.
 * ExtractDrillDetailsCuts produces the CutInfo entries from a host's subcomponents, while
 * InitializeByDetail builds a DrillCut from the detail alone, without any element transform.
 * Exceptions are swallowed throughout and become an empty list, null or a partly filled object.
 */
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RoundHoleCuts
{
    /// <summary>
    /// Holds no state; every value comes from the arguments, so one instance can serve any number
    /// of elements.
    /// </summary>
    public class DrillCutByDetailParser : ICutParser
    {
        /// <summary>
        /// Returns at most one DrillCut. The list is empty when the cut is null, not DrillByDetail,
        /// not a recognised drill, outside the element, lacks a side plane or position, has zero
        /// diameter or depth, or when any step throws.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cut)
        {
            try
            {
                var drillDetailInstance = cut?.CuttingElement as FamilyInstance;
                // The CutType check alone is not enough: the detail must also carry one of the
                // parameter sets that IsDrillElement looks for.
                if (cut != null && cut.Type == CutType.DrillByDetail && drillDetailInstance != null && IsDrillElement(drillDetailInstance))
                {
                    var result = new List<ICut>();
                    // Identity stays in place unless the element carries an applied transform.
                    // Points and vectors from the detail go through it so they share the
                    // coordinates of element.BP.
                    var transformM = Transform.Identity;
                    if (element.PV.AppliedTransform != Transform.Identity)
                        transformM = element.PV.AppliedTransform;

                    // The insertion point is taken from the detail's connector rather than from
                    // its location.
                    var drillInsPoint = transformM.OfPoint(CutsByDetailsHelperUtils.GetLocationPointByConnector(drillDetailInstance));
                    if (drillInsPoint != null)
                    {
                        // The drill is accepted if its point lies inside the element's bounding
                        // planes or if it is nested in the element's family instance, so a nested
                        // detail whose point falls outside is still kept.
                        if (element.BP.IsPointInside(drillInsPoint) ||
                            SubComponentsUtils.IsSubcomponent((element.E as FamilyInstance), drillDetailInstance))
                        {
                            // The drill advances against the detail normal, so the normal is
                            // negated here.
                            var drillDir = transformM.OfVector(CutsByDetailsHelperUtils.GetDetailNormal(drillDetailInstance).Negate());
                            if (drillDir != null)
                            {
                                // A zero direction cannot select a side plane, so parsing stops
                                // here.
                                if (!PointUtils.IsTwoPointsEqualByDoubleComparison(drillDir, XYZ.Zero))
                                {
                                    // The drill is matched to a side by the inverse of its
                                    // direction: the side plane whose normal makes the smallest
                                    // angle with it is chosen, with the Right plane normal passed
                                    // as an extra argument.
                                    var drillCutPlaneNormal = drillDir.Negate();

                                    var drillSidePlane = element.BP.FindSidePlaneBySmallestAngleToDir(drillCutPlaneNormal, element.BP.Right.Normal);
                                    if (drillSidePlane != null)
                                    {
                                        var drillPosition = element.BP.FindPositionByNormal(drillSidePlane.Normal);

                                        // A side with no position classification ends parsing with
                                        // an empty list.
                                        if (drillPosition != CutPosition.None)
                                        {
                                            //найдем плоскости для измерения расстояний
                                            Plane crossMeasPlane1 = null;
                                            Plane crossMeasPlane2 = null;
                                            // Both flanking planes of the chosen side must be
                                            // found, or no cut is produced.
                                            element.BP.FindLeftRightSidePlanesForCutPossition(drillSidePlane, ref crossMeasPlane1, ref crossMeasPlane2);

                                            if (crossMeasPlane1 != null && crossMeasPlane2 != null)
                                            {
                                                var drillC = new DrillCut();
                                                drillC.Type = CutType.DrillByDetail;
                                                drillC.Position = drillPosition;
                                                drillC.CutPositionPlane = drillSidePlane;
                                                drillC.crossMeasPlane1 = crossMeasPlane2;
                                                drillC.InsertionPoint = drillInsPoint;
                                                // A zero parameter depth falls back to the full
                                                // thickness between the drill side and the opposite
                                                // plane. For example, faces 0.3 apart give a depth
                                                // of 0.3.
                                                drillC.Depth = DrillDepth(drillDetailInstance);
                                                if (DoubleUtilities.IsDoublesEqual(drillC.Depth, 0))
                                                {
                                                    Plane drillOpossitePlane = element.BP.FindPlaneByNormal(drillSidePlane.Normal.Negate(), false);
                                                    drillC.Depth = drillSidePlane.DistanceTo(drillOpossitePlane);
                                                }

                                                // The sink depth is read as a visible string in
                                                // document units and converted to internal length.
                                                // Both capitalisations of the parameter name are
                                                // tried.
                                                drillC.CountersinkDepth = MyUnit.ConvertLengthToApiFromVisibleStringValue(
                                                    ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetailInstance, new List<string> { "CNC Sink hole Depth", "CNC Sink Hole Depth" })),
                                                    element.E.Document);

                                                // Countersink type and diameter are filled only when
                                                // a non-zero sink depth exists. CountersinkDepthType
                                                // keeps the raw parameter string.
                                                if (!DoubleUtilities.IsDoublesEqual(drillC.CountersinkDepth, 0))
                                                {
                                                    drillC.CountersinkDepthType = ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetailInstance, new List<string> { "CNC Sink hole Depth", "CNC Sink Hole Depth" }));
                                                    drillC.CountersinkDiam = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetailInstance, new List<string> { "CNC countersink diameter", "CNC Countersink Diameter" }));
                                                }

                                                drillC.SplinterFree = ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetailInstance, "CNC Splinter-Free"));

                                                drillC.Diameter = DrillDiameter(drillDetailInstance);

                                                // The longitudinal position is measured from the
                                                // element's start plane for distances.
                                                drillC.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(drillInsPoint, element.BP.StartPlaneForDistance);
                                                // By default only one cross measure is kept: the
                                                // perpendicular distance from the entry point to
                                                // crossMeasPlane2, with CrossMeas2 set to zero.
                                                drillC.CrossMeas1 = drillInsPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(crossMeasPlane2, drillInsPoint));
                                                drillC.CrossMeas2 = 0;
                                                // For Left and Right drills, both measures are
                                                // replaced by the distances to the FenceOpSide and
                                                // TopSide planes. If either plane is missing, the
                                                // defaults stay.
                                                if (drillPosition == CutPosition.Left || drillPosition == CutPosition.Right)
                                                {
                                                    var planeLeft = element.BP.GetBoundingPlaneByPosition(CutPosition.FenceOpSide);
                                                    var planeRight = element.BP.GetBoundingPlaneByPosition(CutPosition.TopSide);
                                                    if (planeLeft != null && planeRight != null)
                                                    {
                                                        XYZ projLeft = ProjectionUtils.PointProjectionOnPlane(planeLeft, drillInsPoint);
                                                        XYZ projRigth = ProjectionUtils.PointProjectionOnPlane(planeRight, drillInsPoint);
                                                        drillC.CrossMeas1 = drillInsPoint.DistanceTo(projLeft);
                                                        drillC.CrossMeas2 = drillInsPoint.DistanceTo(projRigth);
                                                    }
                                                }

                                                // Angle and Bevel are computed only for positions
                                                // other than Left and Right, so for those two they
                                                // keep their defaults.
                                                if (drillPosition != CutPosition.Left && drillPosition != CutPosition.Right)
                                                {
                                                    //Find drill angle to crossMeas plane
                                                    var drillDirProj = VectorUtils.GetVectorOnPlane(drillCutPlaneNormal, crossMeasPlane2)?.Normalize();
                                                    if (drillDirProj != null)
                                                        if (!PointUtils.IsTwoPointsEqualByDoubleComparison(drillDirProj, XYZ.Zero))
                                                        {
                                                            // The angle is measured within crossMeasPlane2,
                                                            // between the side normal and the drill direction
                                                            // projected onto that plane. A drill perpendicular
                                                            // to that plane projects to zero and leaves Angle
                                                            // unset.
                                                            drillC.Angle = AngleUtils.GetAngleOnPlane(drillSidePlane.Normal, drillDirProj, crossMeasPlane2.Normal, false, false, false);
                                                        }

                                                    //Find drill bevel angle (upper and lower surfaces side inclination).
                                                    var drillDirProjToRight = VectorUtils.GetVectorOnPlane(drillCutPlaneNormal, element.BP.Right)?.Normalize();
                                                    if (drillDirProjToRight != null)
                                                        if (!PointUtils.IsTwoPointsEqualByDoubleComparison(drillDirProjToRight, XYZ.Zero))
                                                        {
                                                            // The bevel is the same measurement taken in the
                                                            // element's Right plane.
                                                            drillC.Bevel = AngleUtils.GetAngleOnPlane(drillSidePlane.Normal, drillDirProjToRight, element.BP.Right.Normal, false, false, false);
                                                        }
                                                }
                                                // A cut with zero diameter or zero depth is dropped,
                                                // leaving the list empty.
                                                if (!DoubleExtensionMethods.IsDoubleEqual(drillC.Diameter, 0) && !DoubleExtensionMethods.IsDoubleEqual(drillC.Depth, 0))
                                                {
                                                    result.Add(drillC);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return result;
                }
            }
            catch
            {
            }
            return new List<ICut>();
        }

        /// <summary>
        /// Tries "CNC drill diameter", then "Hole Diameter", then twice "Hole Radius"; a zero at
        /// each step passes to the next. For example, a Hole Radius of 0.025 alone yields 0.05.
        /// </summary>
        public static double DrillDiameter(Element drillDetail)
        {
            double diam = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC drill diameter", "CNC Drill Diameter"}));
            if (diam.IsDoubleEqual(0))
            {
                diam = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, "Hole Diameter"));
                if (diam.IsDoubleEqual(0))
                    diam = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, "Hole Radius")) * 2;
            }
            return diam;
        }

        /// <summary>
        /// Tries "CNC Depth", then "Cut Depth". A zero result lets Calculate use the full-thickness
        /// fallback.
        /// </summary>
        public static double DrillDepth(Element drillDetail)
        {
            double depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC Depth", "CNC depth" }));
            if (depth.IsDoubleEqual(0))
            {
                depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "Cut Depth", "Cut depth" }));
            }
            return depth;
        }

        /// <summary>
        /// as String
        /// </summary>
        /// <param name="drillDetail"></param>
        /// <returns></returns>
        public static string DrillDepthAsString(Element drillDetail)
        {
            // Same order as DrillDepth, but as text: a null or whitespace CNC value falls back to
            // "Cut Depth".
            string depth = ParameterUtilsAc.GetParameterValueAsStringNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC Depth", "CNC depth" }));
            if (string.IsNullOrWhiteSpace(depth))
            {
                depth = ParameterUtilsAc.GetParameterValueAsStringNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "Cut Depth", "Cut depth" }));
            }
            return depth;
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no subcomponents, none is a drill,
        /// or an exception occurs, so callers must check for null. Only CuttingElement and Type are
        /// filled.
        /// </summary>
        public static List<CutInfo> ExtractDrillDetailsCuts(FamilyInstance hostDetail)
        {
            try
            {
                var compnents = SubComponentsUtils.GetSubComponents(hostDetail);
                if (!CollectionUtils.IsNullOrEmptyIList(compnents))
                {
                    // Subcomponents that are not FamilyInstance become null in the cast and are
                    // rejected, because IsDrillElementWithCommand and IsDrillElementWithoutCommand
                    // both return false for null.
                    var drillCuts = compnents.FindAll(x => IsDrillElement(x as FamilyInstance));

                    if (!CollectionUtils.IsNullOrEmptyIList(drillCuts))
                    {
                        var result = new List<CutInfo>();
                        foreach (var drillCut in drillCuts)
                        {
                            result.Add(new CutInfo
                            {
                                CuttingElement = drillCut,
                                Type = CutType.DrillByDetail
                            });
                        }

                        return result;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Either recognition route is enough: a detail with the drilling command, or a plain hole
        /// detail.
        /// </summary>
        public static bool IsDrillElement(Element e)
        {
            return IsDrillElementWithCommand(e) || IsDrillElementWithoutCommand(e);
        }

        private static bool IsDrillElementWithCommand(Element e)
        {
            try
            {
                if (e != null)
                {
                    // Compares the command name case-insensitively. It checks only that the "CNC
                    // Depth" parameter and a CNC drill diameter parameter exist, not their values.
                    // Here "CNC Depth" is matched in one spelling only, unlike DrillDepth.
                    return (CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower()) == "drilling" &&
                            ParameterUtilsAc.GetParameter_InstanceOrType(e, "CNC Depth") != null &&
                            ParameterUtilsAc.GetParameter_InstanceOrType(e, new List<string> { "CNC drill diameter", "CNC Drill Diameter" }) != null;
                }
            }
            catch
            {
            }
            return false;
        }

        private static bool IsDrillElementWithoutCommand(Element e)
        {
            try
            {
                if (e != null)
                {
                    // Recognises details without a command by the presence of both a hole radius
                    // and a cut depth parameter, whatever their values.
                    return ParameterUtilsAc.GetParameter_InstanceOrType(e, new List<string> { "Hole Radius", "Hole radius" }) != null &&
                            ParameterUtilsAc.GetParameter_InstanceOrType(e, new List<string> { "Cut Depth", "Cut depth" }) != null;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Works in the detail's own coordinates, with no element or transform. Returns null when
        /// the connector point or normal is missing or an exception occurs before construction.
        /// </summary>
        public static DrillCut InitializeByDetail(FamilyInstance drillDetail)
        {
            DrillCut result = null;
            try
            {
                var insPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(drillDetail);
                if (insPoint != null)
                {
                    var depthDir = CutsByDetailsHelperUtils.GetDetailNormal(drillDetail);
                    if (depthDir != null)
                    {
                        result = new DrillCut();
                        result.Type = CutType.DrillByDetail;
                        result.InsertionPoint = insPoint;
                        result.DepthDirection = depthDir.Negate();
                        result.Depth = DrillDepth(drillDetail);
                        // A non-zero depth gives a bounded axis. For example, point (0,0,0),
                        // direction (0,0,-1) and depth 0.5 end at (0,0,-0.5). A zero depth builds
                        // the axis from the point and direction instead.
                        if (!DoubleExtensionMethods.IsDoubleEqual(result.Depth, 0))
                        {
                            var pdepth = insPoint + result.DepthDirection * result.Depth;
                            result.Axis = PointExtensions.NewLine(insPoint, pdepth);
                        }
                        else
                        {
                            result.Axis = PointExtensions.NewLine(insPoint, result.DepthDirection, false);
                        }
                        result.Diameter = DrillDiameter(drillDetail);

                        result.CountersinkDepth = MyUnit.ConvertLengthToApiFromVisibleStringValue(
                            ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC Sink hole Depth", "CNC Sink Hole Depth" })), 
                            drillDetail.Document);

                        // As in Calculate, countersink type and diameter are filled only for a
                        // non-zero sink depth.
                        if (!DoubleUtilities.IsDoublesEqual(result.CountersinkDepth, 0))
                        {
                            result.CountersinkDepthType = ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC Sink hole Depth", "CNC Sink Hole Depth" }));
                            result.CountersinkDiam = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, new List<string> { "CNC countersink diameter", "CNC Countersink Diameter" }));
                        }

                        result.SplinterFree = ParameterUtilsAc.GetParameterValueString(ParameterUtilsAc.GetParameter_InstanceOrType(drillDetail, "CNC Splinter-Free"));
                    }
                }
            }
            catch (Exception)
            {
            }
            // An exception after construction still returns the partly filled object.
            return result;
        }
    }
}
