/*
 * Turns a housing drawn as a detail family instance into a HousingCut for a parsed beam element.
 * Calculate accepts the cut only when the CutInfo is marked HousingByDetail and the cutting
 * element passes IsHousingElement. The detail's location point and its length, width and normal
 * directions are mapped through the element's applied transform. One of two branches is then
 * taken, depending on whether the detail normal is parallel to the beam's Right plane. Each branch
 * finds the beam planes the cut sits on before filling in the cut's dimensions, distances and
 * angles.
 */
namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts
{
    using Autodesk.Revit.DB;
    using System;
    using System.Collections.Generic;
    using GeometryAnalyzer.Enums;
    using GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using GeometryAnalyzer.GeometryParsers.Cuts;
    using GeometryAnalyzer.Models;
    using Geometry;
    using Geometry.Extensions;
    using ElementUtils;
    using GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
    using Utilities.GenericUtils;

    public class HousingCutByDetailParser : ICutParser
    {
        /// <summary>
        /// Returns at most one cut. The list is empty whenever a precondition or geometric lookup
        /// fails, and the catch at the end swallows any exception thrown on the way.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            try
            {
                var cuttingElement = cutInfo?.CuttingElement as FamilyInstance;
                if (cutInfo != null 
                    && cutInfo.Type == CutType.HousingByDetail
                    && cuttingElement != null
                    && IsHousingElement(cuttingElement))
                {
                    var resultCutts = new List<ICut>();
                    // Identity is kept unless the element carries its own applied transform, so
                    // every point and vector below is in the frame used by the beam planes in
                    // element.BP.
                    var transf = Transform.Identity;
                    if (element.PV.AppliedTransform != Transform.Identity)
                        transf = element.PV.AppliedTransform;

                    var loctionPoint = transf.OfPoint(cuttingElement.GetLocationPointByConnector());
                    if(loctionPoint != null)
                    {
                        var lenghtDir = transf.OfVector(cuttingElement.GetDetailLenghtDirection());
                        var widthDir = transf.OfVector(cuttingElement.GetDetailWidthDirection());
                        var normalPlaneDir = transf.OfVector(cuttingElement.GetDetailNormal());
                        // A zero normal gives no orientation to match against beam planes, so a
                        // detail whose normal is within 0.0001 of zero yields no cut.
                        if (normalPlaneDir != null
                           && !PointUtils.IsTwoPointsEqualByDoubleComparison(normalPlaneDir, XYZ.Zero, 0.0001))
                        {
                            // The three CNC values are nullable doubles. Comparisons such as
                            // cutDepth > 0 are false on null, while reading .Value on null throws
                            // and ends in the empty result.
                            var cutLenght = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();
                            var cutDepth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                            var cutWidth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable();
                            // In the side branch, the detail normal is parallel to the beam's
                            // Right plane in either orientation, so the position plane is found
                            // from the length direction rather than from the normal.
                            if (normalPlaneDir.AreEqualInAnyDirection(element.BP.Right, 0.0001))
                            {
                                var cutPossition = CutPosition.None;
                                // The plane whose normal opposes the length direction becomes the
                                // cut position plane, and cutPossition receives its side. The
                                // second lookup records in originSidePossition the side the detail
                                // normal points to.
                                var cutPositionPlane = element.BP.FindPlaneByNormal((-lenghtDir), ref cutPossition);
                                var originSidePossition = CutPosition.None;
                                var referevceSide = element.BP.FindPlaneByNormal(normalPlaneDir, ref originSidePossition);
                                if (cutPositionPlane != null
                                    && cutPossition != CutPosition.None)
                                {
                                    Plane leftSidePlane = null;
                                    Plane rightSidePlane = null;
                                    element.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftSidePlane, ref rightSidePlane);
                                    if(leftSidePlane != null && rightSidePlane != null)
                                    {
                                        // This steps from the location point against the normal by
                                        // CNC Depth, e.g. point (0,0,0), normal (0,1,0) and depth
                                        // 0.1 give (0,-0.1,0). The stored depth is this point's
                                        // distance to the position plane, not the raw parameter.
                                        var pointOnPlaneWithDepth = loctionPoint + (-normalPlaneDir) * cutDepth.Value;
                                        var cut = new HousingCut(cutInfo);
                                        cut.Type = CutType.HousingByDetail;
                                        cut.Position = cutPossition;
                                        cut.CutPositionPlane = cutPositionPlane;
                                        cut.LeftSidePlane = leftSidePlane;
                                        cut.RightSidePlane = rightSidePlane;
                                        cut.CutWidth = cutWidth.Value;
                                        cut.CutLenght = cutLenght.Value;
                                        cut.CutDepth = pointOnPlaneWithDepth.DistanceTo(cutPositionPlane, true);
                                        cut.InsertionPoint = loctionPoint;
                                        cut.DistanceFromStart1 = pointOnPlaneWithDepth.DistanceTo(element.BP.StartPlaneForDistance, true);
                                        cut.DistanceFromReferenceSide = loctionPoint.DistanceTo(rightSidePlane, true);
                                        cut.AngleDir = lenghtDir;
                                        // A side housing is always reported at a right angle, made
                                        // negative when the detail normal matched the Left plane.
                                        cut.Angle = Math.PI / 2;
                                        if (originSidePossition == CutPosition.Left)
                                            cut.Angle *= -1;
                                        // Bevel is the angle from the inward normal of the
                                        // position plane to the length direction, measured in the
                                        // reference side plane.
                                        cut.Bevel = cutPositionPlane.Normal.Negate().GetAngleOnPlane(lenghtDir, referevceSide, true, true, false);
                                        var rightAngle = AngleUtils.GetAngleOnPlane(element.BP.Right.Normal, lenghtDir, leftSidePlane.Normal, returnMin: true, return0if180: true);
                                        // This folds large rotations down: 3π/4 becomes 3π/4 − 2π
                                        // = −5π/4, while π/2 itself is kept.
                                        if (rightAngle > Math.PI / 2)
                                            rightAngle -= Math.PI * 2;
                                        cut.RotationAngle = rightAngle;
                                        resultCutts.Add(cut);
                                    }
                                }
                            }
                            else
                            {
                                // In the face branch, the reference side is the side plane with
                                // the smallest angle to the detail normal, with the Right normal
                                // passed to the lookup as a second direction.
                                var referenceSide = element.BP.FindSidePlaneBySmallestAngleToDir(normalPlaneDir, element.BP.Right.Normal);
                                if (normalPlaneDir.AreEqualInAnyDirection(element.BP.Right, 0.0001))
                                {
                                    referenceSide = element.BP.FindSidePlaneBySmallestAngleToDir(transf.OfVector(cuttingElement.FacingOrientation), element.BP.Right.Normal);
                                    loctionPoint = loctionPoint + transf.OfVector(cuttingElement.FacingOrientation) * (cutLenght.Value/2);
                                    var dep = cutLenght;
                                    cutLenght = cutDepth;
                                    cutDepth = dep;
                                    lenghtDir = normalPlaneDir;
                                }

                                if (referenceSide != null)
                                {
                                    // The position comes from the reference side's normal. None
                                    // means the plane matched none of the beam's known sides, and
                                    // no cut is made.
                                    var cutPosition = element.BP.FindPositionByNormal(referenceSide.Normal);
                                    if (cutPosition != CutPosition.None)
                                    {
                                        Plane leftSidePlane = null;
                                        Plane rightSidePlane = null;
                                        element.BP.FindLeftRightSidePlanesForCutPossition(referenceSide, ref leftSidePlane, ref rightSidePlane);
                                        if (leftSidePlane != null && rightSidePlane != null)
                                        {
                                            // All three dimensions must be positive. A zero or
                                            // null value adds nothing.
                                            if (cutDepth > 0
                                                && cutWidth > 0
                                                && cutLenght > 0)
                                            {
                                                var cut = new HousingCut(cutInfo);
                                                cut.Type = CutType.HousingByDetail;
                                                cut.Position = cutPosition;
                                                cut.CutWidth = cutWidth.Value;
                                                cut.CutLenght = cutLenght.Value;
                                                // Depth adds CNC Depth to the distance from the
                                                // location point to the reference side measured
                                                // along the detail normal. For example, a distance
                                                // of 0.02 and a depth of 0.05 give 0.07 when that
                                                // distance is positive.
                                                cut.CutDepth = cutDepth.Value + loctionPoint.DistanceTo(referenceSide, normalPlaneDir);
                                                cut.CutPositionPlane = referenceSide;
                                                cut.LeftSidePlane = leftSidePlane;
                                                cut.RightSidePlane = rightSidePlane;
                                                cut.InsertionPoint = loctionPoint;
                                                cut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(loctionPoint, element.BP.StartPlaneForDistance);
                                                // The reference-side distance runs from the location
                                                // point to its projection onto the right side plane.
                                                cut.DistanceFromReferenceSide = loctionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightSidePlane, loctionPoint));
                                                // The angle runs between the length direction and
                                                // the left side normal, measured in the reference
                                                // side plane. Bevel is fixed at zero for face
                                                // housings.
                                                cut.Angle = AngleUtils.GetAngleOnPlane(lenghtDir, leftSidePlane.Normal, referenceSide.Normal);
                                                cut.Bevel = 0;
                                                // Same folding as the side branch: values above π/2
                                                // have 2π subtracted.
                                                var rightAngle = AngleUtils.GetAngleOnPlane(element.BP.Right.Normal, lenghtDir, leftSidePlane.Normal, return0if180: true);
                                                if (rightAngle > Math.PI / 2)
                                                    rightAngle -= Math.PI * 2;
                                                cut.RotationAngle = rightAngle;
                                                resultCutts.Add(cut);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    return resultCutts;
                }
            }
            catch { }

            return new List<ICut>();
        }

        /// <summary>
        /// True only for a non-null element whose lower-cased detail command name equals housing
        /// and which has all three CNC parameters on the instance or its type. Any exception, such
        /// as calling ToLower on a null name, makes it false.
        /// </summary>
        public static bool IsHousingElement(Element e)
        {
            try
            {
                if(e != null)
                {
                    var isdetailsEnough = e.GetDetailCommandName(false, "bririnex").ToLower() == "housing"
                        && e.GetParameter_InstanceOrType("CNC Depth") != null
                        && e.GetParameter_InstanceOrType("CNC Length") != null
                        && e.GetParameter_InstanceOrType("CNC Width") != null;
                    return isdetailsEnough;
                }
            }
            catch { }

            return false;
        }
    }
}
