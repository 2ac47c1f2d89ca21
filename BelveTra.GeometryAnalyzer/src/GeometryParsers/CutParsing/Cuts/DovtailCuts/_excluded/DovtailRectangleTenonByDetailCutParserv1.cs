/*
 * Turns a dovetail rectangle mortise detail that cuts a parsed beam into machining cuts: one
 * square tenon and two seat cuts for the dovetail's slanted flanks. Calculate reads the detail's
 * connector location, its length and width directions and its CNC parameters. It then finds the
 * beam face whose normal matches the length direction, plus that face's left and right neighbours,
 * and builds the flank lines by rotating the length direction by the CNC Cone angle each way.
 * GetDirection gives the offset used to place the seat cuts, and OpositeSideLocationPoint gives
 * the point the tenon's distance-from-start is measured at.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.DovtailCuts._excluded
{
    /// <summary>
    /// Implements ICutParser and holds no fields, so each Calculate call depends only on its
    /// arguments.
    /// </summary>
    public class DovtailRectangleTenonByDetailCutParserv1: ICutParser
    {
        #region Implementation of ICutParser
        /// <summary>
        /// Returns the tenon, then the right-plane seat cut, then the left-plane seat cut. It
        /// returns an empty list when cut, its cutting element or beamM is null, when the element
        /// fails the mortise-detail test, when no location point or matching face is found, or when
        /// any step throws.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            List<ICut> retVal = new List<ICut>();
            try
            {
                if (cut != null && cut.CuttingElement != null)
                {
                    // Recognition reuses the static element test from the dovetail rectangle
                    // mortise parser.
                    if (DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(cut.CuttingElement as FamilyInstance))
                    {
                        FamilyInstance element = cut.CuttingElement as FamilyInstance;
                        if (beamM != null && element != null)
                        {
                            var currentLocationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(element); 
                            if (currentLocationPoint != null)
                            {
                                var dovtailLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(element);
                                var dovtailWidthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(element);
                                // cutLenghtPlane is used only for its normal, which is the
                                // rotation axis for the two flank directions below.
                                var cutLenghtPlane = cut.Position == CutPosition.Left ? beamM.BP.Left : beamM.BP.Right;
                                // Computed before the face lookup and may be null; it feeds only
                                // the tenon's distance from start.
                                var oppositeSideLocationPoint = OpositeSideLocationPoint(element);
                                var side = CutPosition.None;
                                // side receives the position of the beam face whose normal matches
                                // the detail's length direction; None means no face matched and no
                                // cuts are produced.
                                Plane cutWidthPlane = beamM.BP.FindPlaneByNormal(dovtailLenghtDirection, out side);
                                if (side != CutPosition.None && cutWidthPlane != null)
                                {
                                    Plane leftPlaneForWidthSide = null;
                                    Plane rightPlaneForWidthSide = null;
                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(cutWidthPlane, ref leftPlaneForWidthSide, ref rightPlaneForWidthSide);
                                    if (leftPlaneForWidthSide != null&& rightPlaneForWidthSide != null)
                                    {
                                        var cncOffset = element.GetParameter_InstanceOrType("CNC Offset").GetParameterValueAsDoubleNotNullable();
                                        var offsetTop = element.GetParameter_InstanceOrType("Offset_Top").GetParameterValueAsDoubleNotNullable();
                                        var widthMax = element.GetParameter_InstanceOrType("Width Max").GetParameterValueAsDoubleNotNullable();
                                        // Two widths come from Width Max: the tenon width
                                        // subtracts Offset_Top once, while the flank spacing
                                        // subtracts CNC Offset on both sides. For example, Width
                                        // Max 0.5, Offset_Top 0.1 and CNC Offset 0.05 give 0.4 for
                                        // each.
                                        var realwidthMax = widthMax - offsetTop;
                                        var realwidthMin = widthMax - cncOffset * 2;
                                        var dovetailLenght = element.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                                        var dovetailWidth = element.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();
                                        // Projects the connector location along the length
                                        // direction onto the matched face, so the offsets that
                                        // follow are measured from that face.
                                        var startPoint = LineUtils.NewLineUnbound(currentLocationPoint, dovtailLenghtDirection).CurvePlaneIntersection(cutWidthPlane);
                                        // currentLocationPoint becomes the tenon centre, half the
                                        // CNC Length back from the face, and startPointRight sits
                                        // a full CNC Length back. For example, CNC Length 0.3 puts
                                        // them 0.15 and 0.3 from the face.
                                        currentLocationPoint = startPoint + dovtailLenghtDirection.Negate() * (dovetailWidth / 2);
                                        var sideAteRightSide = element.GetParameter_InstanceOrType("CNC Cone").GetParameterValueAsDoubleNotNullable();
                                        var startPointRight = currentLocationPoint + dovtailLenghtDirection.Negate() * (dovetailWidth / 2);
                                        // The rotations turn the length direction by CNC Cone and
                                        // by 2π minus CNC Cone about the same axis: equal angles
                                        // in opposite senses, which give the two splayed flanks.
                                        var rotateAngleRightSide = Transform.CreateRotation(cutLenghtPlane.Normal, sideAteRightSide);
                                        var rotateAngleLeftSide = Transform.CreateRotation(cutLenghtPlane.Normal, (Math.PI * 2) - sideAteRightSide);
                                        // Flank start points sit half of realwidthMin out from the
                                        // centre line, toward the left and right neighbour faces.
                                        var leftSidePoint = startPointRight + leftPlaneForWidthSide.Normal * (realwidthMin / 2);
                                        var rigthSidePoint = startPointRight + rightPlaneForWidthSide.Normal * (realwidthMin / 2);
                                        var dovetailLengthDirectionRight = rotateAngleRightSide.OfVector(dovtailLenghtDirection);
                                        var dovetailLengthDirectionLeft = rotateAngleLeftSide.OfVector(dovtailLenghtDirection);
                                        // The face opposite the matched face; the flank lines meet
                                        // it at the points that set each seat cut's depth.
                                        var backSidePlane = beamM.BP.FindPlaneByNormal(cutWidthPlane.Normal.Negate());
                                        //left point
                                        var leftSideLine = LineUtils.NewLineUnbound(leftSidePoint, dovetailLengthDirectionRight);
                                        // Each flank line is intersected with the back face for
                                        // the seat depth and with the matched face for its far
                                        // end. The bounded line from start point to that end is
                                        // used only for its midpoint.
                                        var leftPoint = leftSideLine.CurvePlaneIntersection(backSidePlane);
                                        var leftPointextended = leftSideLine.CurvePlaneIntersection(cutWidthPlane);
                                        leftSideLine = LineUtils.NewLineBound(leftSidePoint, leftPointextended);
                                        //right point
                                        var rightSideLine = LineUtils.NewLineUnbound(rigthSidePoint, dovetailLengthDirectionLeft);
                                        var rightPoint = rightSideLine.CurvePlaneIntersection(backSidePlane);
                                        var rightPointextended = rightSideLine.CurvePlaneIntersection(cutWidthPlane);
                                        rightSideLine = LineUtils.NewLineBound(rigthSidePoint, rightPointextended);
                                        var tenonCut = new Tenon();
                                        //common
                                        tenonCut.Position = side;
                                        tenonCut.Angle = Math.PI / 2;
                                        tenonCut.Bevel = 0;
                                        tenonCut.Depth = dovetailLenght;
                                        // Distance from start is measured at the point CNC Depth
                                        // along the detail normal, not at the connector location.
                                        tenonCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(oppositeSideLocationPoint, beamM.BP.StartPlaneForDistance);
                                        tenonCut.Length = dovetailWidth;
                                        tenonCut.Width = realwidthMax;
                                        // CrossMeas is the perpendicular distance from the tenon
                                        // centre to the right neighbour face.
                                        tenonCut.CrossMeas = currentLocationPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightPlaneForWidthSide, currentLocationPoint));
                                        tenonCut.Shape =  TenonShape.Square;
                                        // Orientation is the reverse of the cut's Position: a Left
                                        // cut yields Right, and any other position yields Left.
                                        tenonCut.Orientation = cut.Position == CutPosition.Left ? VectorDirection.Right: VectorDirection.Left;
                                        retVal.Add(tenonCut);
                                        //bottom seatCut
                                        XYZ normal = GetDirection(element);
                                        XYZ leftPointMiddle = leftSideLine.GetMiddlePointOfCurve() + normal * (dovetailLenght / 2);
                                        XYZ rightPointMiddle = rightSideLine.GetMiddlePointOfCurve() + normal * (dovetailLenght / 2);
                                        // The two seat cuts mirror each other. The bevel is minus
                                        // the cone angle on the right-plane side and plus it on
                                        // the left, and each depth is the distance from that
                                        // flank's back-face point to its own side face.
                                        var seat1InnerSeatCut = new SeatCut()
                                        {
                                            Type = CutType.SeatCut,
                                            Position = beamM.BP.FindPositionByNormal(rightPlaneForWidthSide.Normal),
                                            Angle = Math.PI / 2,
                                            Bevel = -sideAteRightSide,
                                            CutDepth = rightPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightPlaneForWidthSide, rightPoint)),
                                            CutLenght = dovetailLenght,
                                            DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(rightPointMiddle, beamM.BP.StartPlaneForDistance),
                                        };
                                        retVal.Add(seat1InnerSeatCut);
                                        //top seatCut
                                        var seat2InnerSeatCut = new SeatCut()
                                        {
                                            Type = CutType.SeatCut,
                                            Position = beamM.BP.FindPositionByNormal(leftPlaneForWidthSide.Normal),
                                            Angle = Math.PI / 2,
                                            Bevel = sideAteRightSide,
                                            CutDepth = leftPoint.DistanceTo(ProjectionUtils.PointProjectionOnPlane(leftPlaneForWidthSide, leftPoint)),
                                            CutLenght = dovetailLenght,
                                            DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(leftPointMiddle, beamM.BP.StartPlaneForDistance),
                                        };
                                        retVal.Add(seat2InnerSeatCut);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch 
            {
                // Any exception discards the cuts already added, so callers get either the full
                // set of three or nothing.
                retVal = new List<ICut>();
            }

            return retVal;
        }
        #endregion

        #region Static metods
        /// <summary>
        /// Returns the detail's unit normal as the normalized cross product of its length and width
        /// directions, or null if reading or combining them throws.
        /// </summary>
        public static XYZ GetDirection(FamilyInstance element)
        {
            XYZ normal;

            try
            {
                var rectangleDetailLenghtDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(element);
                var rectangleDetailWidthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(element);
                // The operand order fixes the normal's sense; swapping length and width would flip
                // it and shift the seat-cut points to the other side of the flank midpoints.
                normal = rectangleDetailLenghtDirection.GetCrossProduct(rectangleDetailWidthDirection)?.Normalize();
                return normal;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Returns the connector location moved CNC Depth along the detail normal. It returns null
        /// when there is no location point, when the depth counts as zero by IsDoublesEqual, or
        /// when anything throws.
        /// </summary>
        public static XYZ OpositeSideLocationPoint(FamilyInstance element)
        {
            try
            {
                var locationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(element);
                if(locationPoint != null)
                {
                    double depth = element.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                    if (!depth.IsDoublesEqual(0))
                    {
                        return locationPoint + CutsByDetailsHelperUtils.GetDetailNormal(element) * depth;
                    }
                }
            }
            catch { }

            return null;
        }
        #endregion
    }
}
