/*
 * Turns a lap-type detail family instance that cuts a parsed beam into one SeatCut record
 * describing where the lap sits, which beam face it opens onto and how deep, wide and long it is.
 * Calculate first checks the cut info and, through IsLapElement, the cutting element. It then maps
 * the detail's connector location and direction vectors into the beam's transformed space, picks
 * the beam side plane the detail faces and its left and right neighbours, and reads size values
 * from CNC parameters. Any failed check or caught exception yields an empty list rather than an
 * error. IsLapElement is public and static and can be used on its own to classify an element.
 */
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts
{
    public class SeatCutByDetailParser : ICutParser
    {
        /// <summary>
        /// Parameter names are looked up on the instance first and then on its type; IsLapElement
        /// requires all three to exist, and Calculate reads their values.
        /// </summary>
        private const string _parameterCNCDepth = "CNC Depth";
        private const string _parameterCNCLength = "CNC Length";
        private const string _parameterCNCWidth = "CNC Width";
        /// <summary>
        /// Passed to GetDetailCommandName together with the element; the returned command name is
        /// lowercased and compared with _commandNameForLap.
        /// </summary>
        private const string _polyCommandName = "bririnex";
        private const string _commandNameForLap = "lap";

        /// <summary>
        /// Returns at most one cut. The list is empty when cutInfo is null, its type is not
        /// LapByDetail, or the cutting element is not a lap family instance. It is also empty when
        /// the insertion point is outside the beam, no facing side plane or neighbouring planes are
        /// found, or a size is not positive.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            try
            {
                var cutting = cutInfo?.CuttingElement as FamilyInstance;
                if (cutInfo != null &&
                    cutInfo.Type == CutType.LapByDetail &&
                    cutting != null &&
                    IsLapElement(cutting))
                {
                    var retVal = new List<ICut>();

                    // Every detail point and vector below goes through this transform, so they are
                    // expressed in the same space as the beam planes in element.BP.
                    var transform = Transform.Identity;
                    if (element.PV.AppliedTransform != Transform.Identity)
                    {
                        transform = element.PV.AppliedTransform;
                    }

                    var locPoint = cutting.GetLocationPointByConnector();
                    var insertionPoint = transform.OfPoint(locPoint);

                    // The insertion point must lie inside the beam body, allowing a tolerance of
                    // 0.017; otherwise no cut is produced.
                    if (insertionPoint != null &&
                        element.BP.IsPointInside(insertionPoint, true, 0.017))
                    {
                        var cuttinDir = transform.OfVector(cutting.GetDetailLenghtDirection());
                        var cuttingWidthDir = transform.OfVector(cutting.GetDetailWidthDirection());
                        var scaleTransform = cutting.GetTransform();
                        var cuttingNormal = transform.OfVector(scaleTransform.BasisZ);

                        var cutLength = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(cutInfo?.CuttingElement, _parameterCNCLength));
                        var cutWidth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(cutInfo?.CuttingElement, _parameterCNCWidth));

                        // Picks the beam side plane whose normal makes the smallest angle with the
                        // detail's local Z axis; that plane is treated as the face the lap is cut
                        // into.
                        var cuttingPlane = element.BP.FindSidePlaneBySmallestAngleToDir(cuttingNormal, element.BP.Right.Normal);
                        if (cuttingPlane != null)
                        {
                            var cutPosition = element.BP.FindPositionByNormal(cuttingPlane.Normal);
                            if (cutPosition != CutPosition.None)
                            {
                                Plane cuttingLeft = null, cuttingRight = null;
                                element.BP.FindLeftRightSidePlanesForCutPossition(cuttingPlane, ref cuttingLeft, ref cuttingRight);

                                if (cuttingLeft != null && cuttingRight != null)
                                {
                                    var intersection = insertionPoint;
                                    // Depth is normally the distance from the insertion point to
                                    // the chosen face, and the depth point is the insertion point
                                    // itself. If the detail sits on the face, for example a
                                    // distance of 0 with CNC Depth 0.1, the depth comes from the
                                    // parameter instead. The depth point is then moved 0.1 along
                                    // the detail normal.
                                    var depth = insertionPoint.DistanceTo(cuttingPlane);

                                    if (depth.IsDoublesEqual(0))
                                    {
                                        depth = ParameterUtilsAc.GetParameterValueAsDoubleNotNullable(ParameterUtilsAc.GetParameter_InstanceOrType(cutInfo?.CuttingElement, _parameterCNCDepth));
                                        intersection = insertionPoint + cuttingNormal * depth;
                                    }

                                    // A non-positive depth, width or length discards the cut
                                    // entirely.
                                    if (depth > 0 && cutWidth > 0 && cutLength > 0)
                                    {
                                        // DistanceFromReferenceSide is the perpendicular distance
                                        // from the insertion point to the right side plane,
                                        // measured through its projection onto that plane.
                                        var cuttingData = new SeatCut(cutInfo)
                                        {
                                            Type = CutType.LapByDetail,
                                            Position = cutPosition,
                                            CutPositionPlane = cuttingPlane,
                                            LeftSidePlane = cuttingLeft,
                                            RightSidePlane = cuttingRight,
                                            DepthPoint = intersection,
                                            CutWidth = cutWidth,
                                            CutLenght = cutLength,
                                            CutDepth = depth,
                                            InsertionPoint = insertionPoint,
                                            DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(insertionPoint, element.BP.StartPlaneForDistance),
                                            DistanceFromReferenceSide = insertionPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(cuttingRight, insertionPoint)),
                                            Angle = AngleUtils.GetAngleOnPlane(cuttinDir, cuttingLeft.Normal, cuttingPlane.Normal, false, false, true),
                                            Bevel = 0,
                                            AngleDir = cuttinDir
                                        };

                                        // Angles above π/2 are shifted down by a full turn, so
                                        // 3π/4 becomes −5π/4 while π/3 is kept.
                                        var initialRotation = AngleUtils.GetAngleOnPlane(element.BP.Right.Normal, cuttinDir, cuttingLeft.Normal, false, true, false);
                                        if (initialRotation > Math.PI * 0.5)
                                        { initialRotation -= Math.PI * 2; }
                                        cuttingData.RotationAngle = initialRotation;

                                        cuttingData.CenterFaceNormal = cuttingNormal;
                                        // A failure here only leaves CenterFaceCenterWidthCurve
                                        // unset; the cut is still added below.
                                        try
                                        {
                                            //Попробуем построить линию по грани детали так как вдоль ожидается вырез. Т.е. поперек детали
                                            var scanLine = insertionPoint.NewLine(cuttingWidthDir, false);
                                            // Intersects a line through the insertion point,
                                            // running along the detail width, with both side
                                            // planes to span the face between them.
                                            var pointIntersection1 = scanLine.CurvePlaneIntersection(cuttingLeft, true);
                                            var pointIntersection2 = scanLine.CurvePlaneIntersection(cuttingRight, true);

                                            //я увидел, что для некоторых вариантов детали вдоль и поперек поменяны местами. поэтому попробуем построить вдоль детали
                                            if (pointIntersection1 == null && pointIntersection2 == null)
                                            {
                                                scanLine = insertionPoint.NewLine(cuttinDir, false);
                                                pointIntersection1 = scanLine.CurvePlaneIntersection(cuttingLeft, true);
                                                pointIntersection2 = scanLine.CurvePlaneIntersection(cuttingRight, true);
                                            }
                                            // The length-direction retry runs only when both
                                            // intersections were missing, so a single hit along
                                            // the width leaves the curve unset.
                                            if (pointIntersection1 != null && pointIntersection2 != null)
                                            {
                                                cuttingData.CenterFaceCenterWidthCurve = pointIntersection1.NewLine(pointIntersection2, true);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        retVal.Add(cuttingData);
                                    }                                    
                                }
                            }
                        }
                    }

                    // May still be empty when any nested check above failed.
                    return retVal;
                }
            }
            catch
            {
            }

            // Reached when the initial lap checks fail or an exception was caught.
            return new List<ICut>();
        }

        /// <summary>
        /// Returns true only for a non-null element whose detail command name, lowercased, matches
        /// _commandNameForLap and that has all three CNC parameters. If the command name comes back
        /// null, ToLower throws, and the catch turns that into false.
        /// </summary>
        public static bool IsLapElement(Element e)
        {
            try
            {
                if (e != null)
                {
                    var retVal = CutsByDetailsHelperUtils.GetDetailCommandName(e, false, _polyCommandName).ToLower() == _commandNameForLap &&
                                 ParameterUtilsAc.GetParameter_InstanceOrType(e, _parameterCNCDepth) != null &&
                                 ParameterUtilsAc.GetParameter_InstanceOrType(e, _parameterCNCLength) != null &&
                                 ParameterUtilsAc.GetParameter_InstanceOrType(e, _parameterCNCWidth) != null;

                    return retVal;
                }
            }
            catch
            {
            }

            return false;
        }

    }
}
