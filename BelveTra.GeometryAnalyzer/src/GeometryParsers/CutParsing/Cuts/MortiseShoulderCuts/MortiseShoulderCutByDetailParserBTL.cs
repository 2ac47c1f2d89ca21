/*
 * Turns a mortise-shoulder family instance that cuts a parsed element into HousingCut records
 * typed PocketBTL. It reads the instance's CNC Angle, Length, Width, Depth and Rotation
 * parameters, along with its connector-based location and directions. Both public methods apply
 * the same gate and build the same first pocket: the location must lie inside element.BP, a side
 * plane is chosen by smallest angle to the detail normal, left and right side planes are resolved
 * for it, and one corner of the rectangle sets the insertion point, depth and distances. Calculate
 * then adds one extra pocket for each remaining cut face that the pocket's edge line crosses,
 * while CalculateWithTiltedFacePocket adds a second pocket shifted by the depth and rotation. Any
 * exception inside either method is caught, and the cuts collected up to that point are returned.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementExtentions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseShoulderCuts
{
    /// <summary>
    /// Implements ICutParser. Each call builds a fresh list, so the instance carries nothing
    /// between calls except the container given to the constructor.
    /// </summary>
    public class MortiseShoulderCutByDetailParserBTL : GeometryParsers.Cuts.ICutParser
    {
        DocumentContainer _docH;
        public MortiseShoulderCutByDetailParserBTL(DocumentContainer docH)
        {
            _docH = docH;
        }
        /// <summary>
        /// Returns an empty list in any of these cases: cutInfo is null; it has no cut faces; it is
        /// not of type MortiseShoulder; its cutting element is not a FamilyInstance accepted by
        /// MortiseShoulderCutByDetailParser.IsMortiseShoulderElement; or a later lookup gives null
        /// or an Unknown position. Otherwise the first item is the main pocket, and any further
        /// items are checker pockets, one per remaining face.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            List<ICut> oCuts = new List<ICut>();

            try
            {
                if (cutInfo != null && !cutInfo.CutFaces.IsNullOrEmptyIList()
                     && cutInfo.Type == Enums.CutType.MortiseShoulder
                     && cutInfo?.CuttingElement is FamilyInstance oCuttingFamilyInstance
                     && MortiseShoulderCutByDetailParser.IsMortiseShoulderElement(oCuttingFamilyInstance))
                {
                    // The ?? 0 only applies when cutInfo is null, which the gate above already
                    // rules out, so the values come straight from
                    // GetParameterValueAsDoubleNotNullable. CNC Angle need not be non-zero,
                    // because it is only compared with pi below.
                    double dAngle = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Angle").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dLenght = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dWidth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dDepth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dRotation = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Rotation").GetParameterValueAsDoubleNotNullable() ?? 0;
                    // Length, width, depth and rotation must all differ from zero under
                    // IsDoublesEqual, so a detail whose CNC Rotation is 0 produces no cuts at all.
                    if (!dLenght.IsDoublesEqual(0)
                        && !dWidth.IsDoublesEqual(0)
                        && !dDepth.IsDoublesEqual(0)
                        && !dRotation.IsDoublesEqual(0))
                    {
                        double dTan = dDepth * Math.Tan(Math.Abs(dRotation));
                        double dLPlusTan = dLenght + dTan;
                        // The location comes from the detail's connector. Cutting continues only
                        // when that point exists and IsPointInside accepts it for element.BP.
                        XYZ ocLocationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(oCuttingFamilyInstance);
                        if (ocLocationPoint != null && element.BP.IsPointInside(ocLocationPoint))
                        {
                            XYZ ocTransfLenght = CutsByDetailsHelperUtils.GetDetailLenghtDirection(oCuttingFamilyInstance);
                            // A CNC Angle equal to pi, within the IsDoublesEqual tolerance,
                            // reverses the length direction, so Angle and the corners below are
                            // measured against the flipped axis. Any other angle leaves the
                            // direction as the detail reports it.
                            if (dAngle.IsDoublesEqual(Math.PI))
                            {
                                ocTransfLenght = ocTransfLenght.Negate();
                            }
                            XYZ ocTransfWidth = CutsByDetailsHelperUtils.GetDetailWidthDirection(oCuttingFamilyInstance);
                            XYZ ocTransfNorm = CutsByDetailsHelperUtils.GetDetailNormal(oCuttingFamilyInstance);
                            // The side plane whose normal makes the smallest angle with the detail
                            // normal becomes the cut position plane. Right.Normal is passed to
                            // FindSidePlaneBySmallestAngleToDir as the second direction.
                            Plane oCutPositionPlane = element.BP.FindSidePlaneBySmallestAngleToDir(ocTransfNorm, element.BP.Right.Normal);
                            if (oCutPositionPlane != null)
                            {
                                // The position enum is derived from the chosen plane's normal, and
                                // a result of Unknown ends the parse with no cuts.
                                var oCutPosition = element.BP.FindPositionByNormal(oCutPositionPlane.Normal);
                                if (oCutPosition != Enums.CutPosition.Unknown)
                                {
                                    Plane ocLeftSidePlane = null;
                                    Plane ocRightSidePlane = null;
                                    // Both side planes are filled through ref arguments and both
                                    // must be found: the left one orders corners, and the right
                                    // one gives the reference-side distance and the rotation for
                                    // the checker pockets.
                                    element.BP.FindLeftRightSidePlanesForCutPossition(oCutPositionPlane, ref ocLeftSidePlane, ref ocRightSidePlane);
                                    if (ocLeftSidePlane != null && ocRightSidePlane != null)
                                    {
                                        XYZ ocP1a, ocP1b, ocP1, ocP2;

                                        // Builds a rectangle centred on the location point. For a
                                        // length of 200 and a width of 60, ocP1a and ocP1b lie 100
                                        // to either side along the length direction, and each gets
                                        // two corners 30 to either side along the width direction.
                                        ocP1a = ocLocationPoint + ocTransfLenght * (dLenght / 2);
                                        ocP1b = ocLocationPoint + ocTransfLenght.Negate() * (dLenght / 2);
                                        XYZ ocP11 = ocP1a + ocTransfWidth.Negate() * (dWidth / 2);
                                        XYZ ocP12 = ocP1a + ocTransfWidth * (dWidth / 2);
                                        // From each end's pair of corners, only the first after
                                        // OrderPoints along the left side plane normal is kept,
                                        // which picks the corner on the same side at both ends.
                                        List<XYZ> ocPP1 = new List<XYZ>() { ocP11, ocP12 }.OrderPoints(ocLeftSidePlane.Normal);
                                        XYZ ocP21 = ocP1b + ocTransfWidth.Negate() * (dWidth / 2);
                                        XYZ ocP22 = ocP1b + ocTransfWidth * (dWidth / 2);
                                        List<XYZ> ocPP2 = new List<XYZ>() { ocP21, ocP22 }.OrderPoints(ocLeftSidePlane.Normal);
                                        ocP1 = ocPP1[0];
                                        ocP2 = ocPP2[0];
                                        // The two kept corners are reordered along Right.Normal,
                                        // so ocP1 comes first in that direction and becomes the
                                        // reference corner, and ocP2 is the other end of the same
                                        // edge.
                                        List<XYZ> ocP4 = new List<XYZ>() { ocP1, ocP2 };
                                        ocP4 = ocP4.OrderPoints(element.BP.Right.Normal);
                                        ocP1 = ocP4[0];
                                        ocP2 = ocP4[1];
                                        // Main pocket: length and width are taken directly from
                                        // the parameters, while depth and both distances are
                                        // measured from ocP1 to the position plane, the start
                                        // plane and the right side plane.
                                        var oCDP = new HousingCut(cutInfo);
                                        oCDP.Type = Enums.CutType.PocketBTL;
                                        oCDP.Position = oCutPosition;
                                        oCDP.CutPositionPlane = oCutPositionPlane;
                                        oCDP.LeftSidePlane = ocLeftSidePlane;
                                        oCDP.RightSidePlane = ocRightSidePlane;
                                        oCDP.CutLenght = dLenght ;
                                        oCDP.InsertionPoint = ocP1;
                                        oCDP.DepthPoint = ocP1;
                                        oCDP.CutWidth = dWidth;
                                        oCDP.CutDepth = ocP1.DistanceTo(oCutPositionPlane);
                                        oCDP.DistanceFromStart1 = ocP1.DistanceTo(element.BP.StartPlaneForDistance);
                                        oCDP.DistanceFromReferenceSide = ocP1.DistanceTo(ocRightSidePlane);
                                        // Angle runs from Right.Normal to the length direction,
                                        // measured on the position plane. Any value above pi/2 is
                                        // shifted down by 2π; for example, 3π/2 ≈ 4.712 becomes
                                        // −π/2 ≈ −1.571.
                                        oCDP.Angle = element.BP.Right.Normal.GetAngleOnPlane(ocTransfLenght, oCutPositionPlane.Normal);
                                        if (oCDP.Angle > Math.PI / 2)
                                        {
                                            oCDP.Angle -= 2 * Math.PI;
                                        }
                                        oCDP.Bevel = 0;

                                        // RotationAngle runs from Right.Normal to the edge vector
                                        // ocP1→ocP2, measured on the left side plane. The same
                                        // shift by 2π is applied to values above pi/2.
                                        var ocCalculatedRotation = AngleUtils.GetAngleOnPlane(element.BP.Right.Normal, ocP1.GetVector(ocP2), ocLeftSidePlane.Normal, false, true, false);
                                        if (ocCalculatedRotation > Math.PI / 2)
                                        {
                                            ocCalculatedRotation -= 2 * Math.PI;
                                        }
                                        oCDP.RotationAngle = ocCalculatedRotation;

                                        // The main pocket is added before the checker loop, so it
                                        // stays in the result even if the loop throws later.
                                        oCuts.Add(oCDP);

                                        //Calculate BotChecker
                                        List<FaceInfo> oOtherFaces = cutInfo.CutFaces.FindAll(fi => !fi.P.IsOnPlane(ocLocationPoint, 0.0001) && !CutParsingHelperUtils.CheckIfFaceIsPerpendicularToPositionPlane(fi, oCutPositionPlane));
                                        // Only cut faces whose fi.P fails IsOnPlane at the
                                        // location point, within 0.0001, and that are not
                                        // perpendicular to the position plane reach this point. If
                                        // none remain, only the main pocket is returned.
                                        if (!oOtherFaces.IsNullOrEmptyIList())
                                        {
                                            FaceInfo oStartFace = cutInfo.CutFaces.Find(fi => fi.P.IsOnPlane(ocLocationPoint, 0.0001));
                                            // The edge line through ocP1 and ocP2 is made unbound
                                            // so that it can meet face planes lying beyond the two
                                            // corners.
                                            var ocRay = ocP1.NewLine(ocP2, true);
                                            ocRay.MakeUnbound();

                                            foreach (FaceInfo ofCheckFace in oOtherFaces)
                                            {
                                                // For each face, the edge line meets fi.P at
                                                // ocCheckIntersecting, and a line from there along
                                                // the face normal meets the position plane at
                                                // ocCutPositionPointOnCheckFace. If a call here
                                                // throws, the catch ends the method with the cuts
                                                // added so far.
                                                XYZ ocCheckIntersecting = ocRay.Intersect(ofCheckFace.P, true);
                                                XYZ ocCutPositionPointOnCheckFace = ocCheckIntersecting.NewLine(ofCheckFace.P.Normal, false).Intersect(oCutPositionPlane, true);
                                                // The two points are reordered along Right.Normal,
                                                // so the checker's insertion point is whichever of
                                                // them comes first in that direction.
                                                List<XYZ> ocOrderedPoints = new List<XYZ>() { ocCheckIntersecting, ocCutPositionPointOnCheckFace }.OrderPoints(element.BP.Right.Normal);
                                                ocCheckIntersecting = ocOrderedPoints[0];
                                                ocCutPositionPointOnCheckFace = ocOrderedPoints[1];

                                                Curve ocCurveForEnd = ocCheckIntersecting.NewLine(ocCutPositionPointOnCheckFace, true);
                                                // The segment between the two points is lengthened
                                                // by 100 at each end. Its first end is used unless
                                                // IsPointInFrontOfPlane reports it in front of the
                                                // position plane, in which case the second end is
                                                // used.
                                                ocCurveForEnd = ocCurveForEnd.LenthenCurve(100, 100);
                                                var ocEndPoint = ocCurveForEnd.EndPoint(0);
                                                if (ocEndPoint.IsPointInFrontOfPlane(oCutPositionPlane, false))
                                                {
                                                    ocEndPoint = ocCurveForEnd.EndPoint(1);
                                                }
                                                // That end is dropped onto the position plane and
                                                // then projected perpendicular onto the now unbound
                                                // line. ocNvec runs from that foot point to the
                                                // plane point and sets the checker's rotation.
                                                var ocEndPointOnPosPlane = ocEndPoint.GetOnPlane(oCutPositionPlane);
                                                ocCurveForEnd.MakeUnbound();
                                                var ocStartPoint = ProjectionUtils.GetPointProjectedPerpendicular(ocCurveForEnd, ocEndPointOnPosPlane);

                                                var ocNvec = ocStartPoint.GetVector(ocEndPointOnPosPlane);

                                                // Each checker shares its position, planes, width
                                                // and Angle with the main pocket. Its length is the
                                                // distance between the two ordered points, and its
                                                // depth and distances are measured from
                                                // ocCheckIntersecting.
                                                var oCDP_BotChecker = new HousingCut(cutInfo);
                                                oCDP_BotChecker.Type = Enums.CutType.PocketBTL;
                                                oCDP_BotChecker.Position = oCutPosition;
                                                oCDP_BotChecker.CutPositionPlane = oCutPositionPlane;
                                                oCDP_BotChecker.LeftSidePlane = ocLeftSidePlane;
                                                oCDP_BotChecker.RightSidePlane = ocRightSidePlane;
                                                oCDP_BotChecker.CutLenght = ocCheckIntersecting.DistanceTo(ocCutPositionPointOnCheckFace);
                                                oCDP_BotChecker.InsertionPoint = ocCheckIntersecting;
                                                oCDP_BotChecker.DepthPoint = ocCheckIntersecting;
                                                oCDP_BotChecker.CutWidth = dWidth;
                                                oCDP_BotChecker.CutDepth = ocCheckIntersecting.DistanceTo(oCutPositionPlane);
                                                oCDP_BotChecker.DistanceFromStart1 = ocCheckIntersecting.DistanceTo(element.BP.StartPlaneForDistance);
                                                oCDP_BotChecker.DistanceFromReferenceSide = ocCheckIntersecting.DistanceTo(ocRightSidePlane);
                                                oCDP_BotChecker.Angle = oCDP.Angle;
                                                oCDP.Bevel = 0;
                                                // The checker's rotation is the angle between ocNvec
                                                // and the position plane normal, measured on the
                                                // right side plane, with the same shift by 2π above
                                                // pi/2.
                                                var ocCalculatedRotation1 = ocNvec.GetAngleOnPlane(oCutPositionPlane.Normal, ocRightSidePlane.Normal);
                                                if (ocCalculatedRotation1 > Math.PI / 2)
                                                {
                                                    ocCalculatedRotation1 -= 2 * Math.PI;
                                                }

                                                oCDP_BotChecker.RotationAngle = ocCalculatedRotation1;
                                                // One checker pocket is appended per remaining face,
                                                // in the order FindAll returned the faces.
                                                oCuts.Add(oCDP_BotChecker);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {

            }



            // This return is also reached after a caught exception, and it hands back whatever was
            // added before the exception.
            return oCuts;
        }

        /// <summary>
        /// Uses the same gate, parameters and main pocket as Calculate, except that the corners are
        /// picked along Right.Normal instead of the left side plane normal. Instead of per-face
        /// checkers, it adds a second pocket for the tilted face, so a call that passes every check
        /// without an exception returns two cuts.
        /// </summary>
        public List<ICut> CalculateWithTiltedFacePocket(IParsedElement element, CutInfo cutInfo)
        {
            List<ICut> oCuts = new List<ICut>();

            try
            {
                if (cutInfo != null && !cutInfo.CutFaces.IsNullOrEmptyIList()
                     && cutInfo.Type == Enums.CutType.MortiseShoulder
                     && cutInfo?.CuttingElement is FamilyInstance oCuttingFamilyInstance
                     && MortiseShoulderCutByDetailParser.IsMortiseShoulderElement(oCuttingFamilyInstance))
                {
                    double dAngle = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Angle").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dLenght = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dWidth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dDepth = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable() ?? 0;
                    double dRotation = cutInfo?.CuttingElement.GetParameter_InstanceOrType("CNC Rotation").GetParameterValueAsDoubleNotNullable() ?? 0;
                    if (!dLenght.IsDoublesEqual(0)
                        && !dWidth.IsDoublesEqual(0)
                        && !dDepth.IsDoublesEqual(0)
                        && !dRotation.IsDoublesEqual(0))
                    {
                        // dTan is the extra run of the tilted face at full depth. For example,
                        // depth 40 and CNC Rotation 0.5 rad give 40 × tan(0.5) ≈ 40 × 0.546 ≈
                        // 21.85, and because the absolute value is used, a negative rotation gives
                        // the same offset.
                        double dTan = dDepth * Math.Tan(Math.Abs(dRotation));
                        double dLPlusTan = dLenght + dTan;
                        XYZ ocLocationPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(oCuttingFamilyInstance);
                        if (ocLocationPoint != null && element.BP.IsPointInside(ocLocationPoint))
                        {
                            XYZ ocTransfLenght = CutsByDetailsHelperUtils.GetDetailLenghtDirection(oCuttingFamilyInstance);
                            if (dAngle.IsDoublesEqual(Math.PI))
                            {
                                ocTransfLenght = ocTransfLenght.Negate();
                            }
                            XYZ ocTransfWidth = CutsByDetailsHelperUtils.GetDetailWidthDirection(oCuttingFamilyInstance);
                            XYZ ocTransfNorm = CutsByDetailsHelperUtils.GetDetailNormal(oCuttingFamilyInstance);
                            Plane oCutPositionPlane = element.BP.FindSidePlaneBySmallestAngleToDir(ocTransfNorm, element.BP.Right.Normal);
                            if (oCutPositionPlane != null)
                            {
                                var oCutPosition = element.BP.FindPositionByNormal(oCutPositionPlane.Normal);
                                if (oCutPosition != Enums.CutPosition.Unknown)
                                {
                                    Plane ocLeftSidePlane = null;
                                    Plane ocRightSidePlane = null;
                                    element.BP.FindLeftRightSidePlanesForCutPossition(oCutPositionPlane, ref ocLeftSidePlane, ref ocRightSidePlane);
                                    if (ocLeftSidePlane != null && ocRightSidePlane != null)
                                    {
                                        XYZ ocP1a, ocP1b, ocP1, ocP2;

                                        ocP1a = ocLocationPoint + ocTransfLenght * (dLenght / 2);
                                        ocP1b = ocLocationPoint + ocTransfLenght.Negate() * (dLenght / 2);
                                        XYZ ocP11 = ocP1a + ocTransfWidth.Negate() * (dWidth / 2);
                                        XYZ ocP12 = ocP1a + ocTransfWidth * (dWidth / 2);
                                        // Here the corner at each end is picked along
                                        // Right.Normal. ocP1 and ocP2 keep these picks, and
                                        // ocOrderedP1 and ocOrderedP2 hold the same two corners
                                        // re-sorted.
                                        List<XYZ> ocPP1 = new List<XYZ>() { ocP11, ocP12 }.OrderPoints(element.BP.Right.Normal);
                                        XYZ ocP21 = ocP1b + ocTransfWidth.Negate() * (dWidth / 2);
                                        XYZ ocP22 = ocP1b + ocTransfWidth * (dWidth / 2);
                                        List<XYZ> ocPP2 = new List<XYZ>() { ocP21, ocP22 }.OrderPoints(element.BP.Right.Normal);
                                        ocP1 = ocPP1[0];
                                        ocP2 = ocPP2[0];
                                        List<XYZ> ocP4 = new List<XYZ>() { ocP1, ocP2 };
                                        ocP4 = ocP4.OrderPoints(element.BP.Right.Normal);
                                        XYZ ocOrderedP1 = ocP4[0];
                                        XYZ ocOrderedP2 = ocP4[1];
                                        var oCDP = new HousingCut(cutInfo);
                                        oCDP.Type = Enums.CutType.PocketBTL;
                                        oCDP.Position = oCutPosition;
                                        oCDP.CutPositionPlane = oCutPositionPlane;
                                        oCDP.LeftSidePlane = ocLeftSidePlane;
                                        oCDP.RightSidePlane = ocRightSidePlane;
                                        oCDP.CutLenght = dLenght;
                                        oCDP.InsertionPoint = ocOrderedP1;
                                        oCDP.DepthPoint = ocOrderedP1;
                                        oCDP.CutWidth = dWidth;
                                        oCDP.CutDepth = ocOrderedP1.DistanceTo(oCutPositionPlane);
                                        oCDP.DistanceFromStart1 = ocOrderedP1.DistanceTo(element.BP.StartPlaneForDistance);
                                        oCDP.DistanceFromReferenceSide = ocOrderedP1.DistanceTo(ocRightSidePlane);
                                        oCDP.Angle = element.BP.Right.Normal.GetAngleOnPlane(ocTransfLenght, oCutPositionPlane.Normal);
                                        if (oCDP.Angle > Math.PI / 2)
                                        {
                                            oCDP.Angle -= 2 * Math.PI;
                                        }
                                        oCDP.Bevel = 0;

                                        var ocCalculatedRotation = AngleUtils.GetAngleOnPlane(element.BP.Right.Normal, ocOrderedP1.GetVector(ocOrderedP2), ocLeftSidePlane.Normal, false, true, false);
                                        if (ocCalculatedRotation > Math.PI / 2)
                                        {
                                            ocCalculatedRotation -= 2 * Math.PI;
                                        }
                                        oCDP.RotationAngle = ocCalculatedRotation;

                                        oCuts.Add(oCDP);


                                        //create second
                                        XYZ ocP1B = ocLocationPoint + ocTransfLenght * (dLenght / 2 + dTan) + ocTransfNorm * dDepth;
                                        XYZ ocP1two = ocLocationPoint + ocTransfLenght.Negate() * (dLenght / 2) + ocTransfNorm * dDepth;
                                        // ocP1B is the far end of the tilted face: it lies half
                                        // the length plus dTan along the length direction and the
                                        // full depth along the detail normal. For example, length
                                        // 200, depth 40 and dTan 21.85 put it 121.85 and 40 from
                                        // the location point. ocV runs from the corner ocP1 to
                                        // ocP1B.
                                        XYZ ocV = ocP1.GetVector(ocP1B);
                                        // ocV is turned a quarter turn about the width direction.
                                        // A ray from ocP1 along the turned vector is then
                                        // intersected with the plane that PlaneUtils.NewPlane
                                        // builds from the length direction and the location point.
                                        var ocTransform = Transform.CreateRotation(ocTransfWidth, Math.PI / 2);
                                        var ocRotateV = ocTransform.OfVector(ocV);
                                        Curve ocRay = ocP1.NewLine(ocRotateV, false);
                                        var ocInt = PlaneUtils.NewPlane(ocTransfLenght, ocLocationPoint).Intersect(ocRay, true);

                                        // The second insertion point moves ocP1 along the vector
                                        // to that intersection, scaled by half the length. If the
                                        // ray cannot meet the plane and a call throws, only the
                                        // first pocket is returned.
                                        var ocInterV = ocP1.GetVector(ocInt);

                                        var ocInterP = ocP1 + ocInterV * (dLenght / 2);

                                        // The second pocket reuses the first pocket's planes,
                                        // width, length and Angle. Its depth and distances are
                                        // measured from ocInterP.
                                        var oCDP2 = new HousingCut(cutInfo);
                                        oCDP2.Type = Enums.CutType.PocketBTL;
                                        oCDP2.Position = oCutPosition;
                                        oCDP2.CutPositionPlane = oCutPositionPlane;
                                        oCDP2.LeftSidePlane = ocLeftSidePlane;
                                        oCDP2.RightSidePlane = ocRightSidePlane;
                                        oCDP2.CutLenght = dLenght;
                                        oCDP2.InsertionPoint = ocInterP;
                                        oCDP2.DepthPoint = ocInterP;
                                        oCDP2.CutWidth = dWidth;
                                        oCDP2.CutDepth = ocInterP.DistanceTo(oCutPositionPlane);
                                        oCDP2.DistanceFromStart1 = ocInterP.DistanceTo(element.BP.StartPlaneForDistance);
                                        oCDP2.DistanceFromReferenceSide = ocInterP.DistanceTo(ocRightSidePlane);
                                        oCDP2.Angle = oCDP.Angle;
                                        oCDP2.Bevel = 0;

                                        // Its rotation is the angle from the position plane normal
                                        // to ocV, measured on the left side plane, so it follows
                                        // the tilt toward ocP1B rather than the edge between the
                                        // corners. The same shift by 2π above pi/2 applies.
                                        var ocCalculatedRotation1 = oCutPositionPlane.Normal.GetAngleOnPlane(ocV, ocLeftSidePlane.Normal, false, true, false);
                                        if (ocCalculatedRotation1 > Math.PI / 2)
                                        {
                                            ocCalculatedRotation1 -= 2 * Math.PI;
                                        }
                                        oCDP2.RotationAngle = ocCalculatedRotation1;


                                        oCuts.Add(oCDP2);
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
            // Holds zero, one or two cuts, depending on where the checks stopped or whether an
            // exception was caught.
            return oCuts;
        }
    }
}
