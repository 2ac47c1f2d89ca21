/*
 * Converts a "mortise shoulder" detail family instance into housing cuts on a parsed beam.
 * Calculate reads CNC angle, length, width, depth and rotation from the cutting element and
 * requires the last four to be nonzero. It also requires the connector point to lie within the
 * beam. It chooses the machined side from the detail normal and finds its flanking planes, then
 * builds a first housing centred on the connector point. A second housing is placed from a
 * back-wall point offset by depth and rotation. IsMortiseShoulderElement supplies the family-name
 * test used as a precondition.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseShoulderCuts
{
  public class MortiseShoulderCutByDetailParser : ICutParser
  {
    public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
    {
      List<ICut> result = new List<ICut>();
      try
      {
        FamilyInstance cuttingElement = cutInfo?.CuttingElement as FamilyInstance;
        // The cut must be of type MortiseShoulder, have cut faces, and come from a family instance
        // whose command name matches.
        if (cutInfo != null &&
            !cutInfo.CutFaces.IsNullOrEmptyIList() &&
            cutInfo.Type == CutType.MortiseShoulder &&
            cuttingElement != null &&
            IsMortiseShoulderElement(cuttingElement))
        {
          //Parameters
          double angle = (cutInfo?.CuttingElement).GetParameter_InstanceOrType("CNC Angle").GetParameterValueAsDoubleNotNullable();
          double cncLength = (cutInfo?.CuttingElement).GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();
          double cncWidth = (cutInfo?.CuttingElement).GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable();
          double cncDepth = (cutInfo?.CuttingElement).GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
          double cncRotation = (cutInfo?.CuttingElement).GetParameter_InstanceOrType("CNC Rotation").GetParameterValueAsDoubleNotNullable();

          // A zero rotation is rejected, so the back-wall offset computed next is nonzero; for
          // example, depth 0.1 and rotation 0.5236 (30°) give 0.1 × tan 30° ≈ 0.0577.
          if (!DoubleUtilities.IsDoublesEqual(cncLength, 0) &&
              !DoubleUtilities.IsDoublesEqual(cncWidth, 0) &&
              !DoubleUtilities.IsDoublesEqual(cncDepth, 0) &&
              !DoubleUtilities.IsDoublesEqual(cncRotation, 0))
          {
            //Parameters
            double housingBackWallDist =
              cncDepth * System.Math.Tan(System.Math.Abs(cncRotation));

            //Position
            XYZ locPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(cuttingElement);

            // The connector point must be inside the beam within a tolerance of 0.017; otherwise
            // the result stays empty.
            if (locPoint != null && element.BP.IsPointInside(locPoint, true, 0.017))
            {
              XYZ lengthDirection = CutsByDetailsHelperUtils.GetDetailLenghtDirection(cuttingElement);
              // An angle equal to π reverses the length direction, which moves p1 and the
              // back-wall point to the other end.
              if (DoubleUtilities.IsDoublesEqual(angle, System.Math.PI))
              {
                lengthDirection = lengthDirection.Negate();
              }
              XYZ widthDirection = CutsByDetailsHelperUtils.GetDetailWidthDirection(cuttingElement);
              XYZ normalDirection = CutsByDetailsHelperUtils.GetDetailNormal(cuttingElement);
              // The side whose direction is closest to the detail normal, judged with the right
              // plane's normal as reference, becomes the machined face.
              Plane cutPossitionplane = element.BP.FindSidePlaneBySmallestAngleToDir(normalDirection, element.BP.Right.Normal);
              if (cutPossitionplane != null)
              {
                CutPosition cutPossition = element.BP.FindPositionByNormal(cutPossitionplane.Normal);
                if (cutPossition != CutPosition.None)
                {
                  Plane cutLeftDirPlane = null, cutRightDirPlane = null;
                  element.BP.FindLeftRightSidePlanesForCutPossition(cutPossitionplane, ref cutLeftDirPlane, ref cutRightDirPlane);
                  if (cutLeftDirPlane != null && cutRightDirPlane != null)
                  {
                    //Housing
                    var p1 = locPoint + lengthDirection * (cncLength / 2);
                    var p2 = locPoint + lengthDirection.Negate() * (cncLength / 2);
                    // Both ends are sorted with respect to the right plane's normal, and the first
                    // is taken as start, so the angle below does not depend on the detail's
                    // direction sign.
                    var ptsOrdered = new List<XYZ> { p1, p2 }.OrderPoints(element.BP.Right.Normal);
                    var housingStartPos = ptsOrdered[0];
                    var housingEndPos = ptsOrdered[1];
                    HousingCut housingCut = new HousingCut(cutInfo);
                    housingCut.Type = CutType.Housing;
                    housingCut.Position = cutPossition;
                    housingCut.CutPositionPlane = cutPossitionplane;
                    housingCut.LeftSidePlane = cutLeftDirPlane;
                    housingCut.RightSidePlane = cutRightDirPlane;
                    housingCut.CutLenght = cncLength;
                    housingCut.InsertionPoint = locPoint;
                    housingCut.DepthPoint = locPoint;
                    housingCut.CutWidth = cncWidth;
                    // The insertion and depth point are the connector point itself, and the depth
                    // is its distance to the machined face.
                    housingCut.CutDepth = locPoint.DistanceTo(cutPossitionplane);
                    housingCut.DistanceFromStart1 = locPoint.DistanceTo(element.BP.StartPlaneForDistance);
                    housingCut.DistanceFromReferenceSide = locPoint.DistanceTo(cutRightDirPlane);
                    housingCut.Angle = housingStartPos.GetVector(housingEndPos).GetAngleOnPlane(cutLeftDirPlane.Normal, cutPossitionplane.Normal, false);
                    housingCut.Bevel = 0;
                    var rotationAngle = element.BP.Right.Normal.GetAngleOnPlane(housingStartPos.GetVector(housingEndPos), cutLeftDirPlane.Normal, false, true);
                    // The angle is shifted into a range ending at π/2; for example, 4.7124 rad
                    // (3π/2) becomes −1.5708 rad (−π/2).
                    if (rotationAngle > System.Math.PI / 2) rotationAngle = rotationAngle - System.Math.PI * 2;
                    housingCut.RotationAngle = rotationAngle;
                    result.Add(housingCut);

                    //Depth
                    XYZ depthEnd = locPoint + lengthDirection * (cncLength / 2 + housingBackWallDist) + normalDirection * cncDepth;
                    // depthEnd lies beyond half the length by the back-wall offset and a full
                    // depth along the normal, so this vector runs from the front end p1 to the
                    // back wall's bottom.
                    XYZ backToFrontVector = p1.GetVector(depthEnd);
                    // Rotating that vector 90° about the width direction gives a perpendicular in
                    // the length–normal plane, which is used to build a line from p1.
                    Transform transform = Transform.CreateRotation(widthDirection, System.Math.PI / 2);
                    var widthVector = transform.OfVector(backToFrontVector);
                    var adBackFrontLine = p1.NewLine(widthVector);
                    // The plane through the connector point, perpendicular to the length
                    // direction, is cut by that line to find where the second housing is centred
                    // from.
                    var intersect = PlaneUtils.NewPlane(lengthDirection, locPoint).Intersect(adBackFrontLine);
                    var locPointToIntersectVector = p1.GetVector(intersect);
                    // The second cut's insertion point lies half the length from p1 towards the
                    // intersection (GetVector gives the unit vector).
                    var centerEnd = p1 + locPointToIntersectVector * (cncLength / 2);

                    // The second housing shares side, planes, length, width and angle with the
                    // first, and differs only in position, depth, distances and rotation.
                    HousingCut depthCut = new HousingCut(cutInfo);
                    depthCut.Type = CutType.Housing;
                    depthCut.Position = cutPossition;
                    depthCut.CutPositionPlane = cutPossitionplane;
                    depthCut.LeftSidePlane = cutLeftDirPlane;
                    depthCut.RightSidePlane = cutRightDirPlane;
                    depthCut.CutLenght = cncLength;
                    depthCut.InsertionPoint = centerEnd;
                    depthCut.DepthPoint = centerEnd;
                    depthCut.CutWidth = cncWidth;
                    depthCut.CutDepth = centerEnd.DistanceTo(cutPossitionplane);
                    depthCut.DistanceFromStart1 = centerEnd.DistanceTo(element.BP.StartPlaneForDistance);
                    depthCut.DistanceFromReferenceSide = centerEnd.DistanceTo(cutRightDirPlane);
                    depthCut.Angle = housingCut.Angle;
                    depthCut.Bevel = 0;
                    // Its rotation is measured from the machined face's normal to the
                    // back-to-front vector, with the same shift of angles above π/2.
                    var rotationAngleDepth = cutPossitionplane.Normal.GetAngleOnPlane(backToFrontVector, cutLeftDirPlane.Normal, false, true);
                    if (rotationAngleDepth > System.Math.PI / 2) rotationAngleDepth = rotationAngleDepth - System.Math.PI * 2;
                    depthCut.RotationAngle = rotationAngleDepth;
                    result.Add(depthCut);
                  }
                }
              }
            }
          }
        }
      }
      catch { }
      // If an exception occurs after the first housing was added, the list still holds that one
      // cut.
      return result;
    }

    /// <summary>
    /// The detail command name is lowercased and matched exactly, so the test ignores case; a null
    /// element or any exception gives false.
    /// </summary>
    public static bool IsMortiseShoulderElement(Element e)
    {
      try
      {
        if (e != null)
        {
          var familyName = CutsByDetailsHelperUtils.GetDetailCommandName(e).ToLower();
          return familyName == "mortise shoulder";
        }
      }
      catch { }
      return false;
    }
  }
}
