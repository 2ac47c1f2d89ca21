/*
 * Turns a Revit family instance that cuts a parsed beam into one dovetail mortise cut. Calculate
 * first checks that the cutting element is a dovetail or dovetail-rectangle mortise detail, then
 * passes it to CreateDovtailTenonFromElement and wraps any result in a list. That method takes the
 * beam side nearest the detail's connector point as the machined side. It then picks a flanking
 * side plane from the detail's length direction, projects the point onto that plane, and fills
 * distances, angle and CNC parameter values. Any unmet geometric condition or exception gives an
 * empty list or null.
 */
using BelveTra.ElementExtentions;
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

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
  public class DovtailMortiseByDetailCutParserBTL : ICutParser
  {
    private DocumentContainer _docH;
    public DovtailMortiseByDetailCutParserBTL(DocumentContainer docH)
    {
      _docH = docH;
    }

    public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
    {
      try
      {
        // Both mortise variants are accepted here, and the element is cast to FamilyInstance for
        // the checks.
        if (cut != null &&
          cut.CuttingElement != null &&
         (
           DovtailMortiseByDetailCutParser.IsDovtailMortiseElement(cut.CuttingElement as FamilyInstance) ||
          DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(cut.CuttingElement as FamilyInstance)
         ))
        {
          List<ICut> result = new List<ICut>();
          // The returned list holds zero or one cut, depending on whether creation succeeds.
          var tenon = CreateDovtailTenonFromElement(beam, cut.CuttingElement as FamilyInstance);
          if (tenon != null)
          {
            result.Add(tenon);
          }
          return result;
        }
      }
      catch { }
      // This is reached on a rejected element or a swallowed exception, so callers get an empty
      // list and never null.
      return new List<ICut>();
    }

    public DovetailMortise CreateDovtailTenonFromElement(IParsedElement beamM, FamilyInstance tenon)
    {
      try
      {
        if (beamM != null &&
         tenon != null)
        {
          XYZ locPoint = CutsByDetailsHelperUtils.GetLocationPointByConnector(tenon);
          if (locPoint != null)
          {
            XYZ dir = CutsByDetailsHelperUtils.GetDetailLenghtDirection(tenon);

            // The rectangle variant reverses the length direction before any plane lookup, so the
            // side-plane search and the projection below use the flipped direction.
            if (DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(tenon))
            {
              dir = dir.Negate();
            }

            XYZ widthDir = CutsByDetailsHelperUtils.GetDetailWidthDirection(tenon);

            // The beam plane nearest the connector point is the face the cut is on, and its normal
            // decides the cut position.
            var cutPosPlane = beamM.BP.FindNearestPlaneToPoint(locPoint);
            if (cutPosPlane != null)
            {
              var cutPossition = beamM.BP.FindPositionByNormal(cutPosPlane.Normal);
              var splPlanePosition = CutPosition.None;
              // The search uses the reversed length direction, and splPlanePosition receives the
              // position of the plane it finds.
              var sPlane = beamM.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(dir.Negate(), out splPlanePosition);
              // The side plane must be found and must differ from the machined face; otherwise
              // nothing is produced.
              if (splPlanePosition != CutPosition.None && cutPossition != splPlanePosition && sPlane != null)
              {
                Plane leftmost = null;
                Plane rightmost = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPosPlane, ref leftmost, ref rightmost);
                // The side plane has to coincide with one of the two planes flanking the machined
                // face, and that match later decides the reference edge.
                if (leftmost != null && rightmost != null &&
                  (sPlane.Normal.IsTwoPointsEqualByDoubleComparison(leftmost.Normal) ||
                  sPlane.Normal.IsTwoPointsEqualByDoubleComparison(rightmost.Normal)))
                {
                  double length = tenon.GetParameter_InstanceOrType("CNC Length").GetParameterValueAsDoubleNotNullable();

                  // The unbounded line through the connector point along dir is intersected with
                  // the side plane, so the distances below are measured from the point on that
                  // face.
                  var ltp = IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineUnbound(locPoint, dir), sPlane, true);
                  locPoint = ltp;

                  DovetailMortise dovetailTenon = new DovetailMortise();
                  if (DovtailRectangleMortiseByDetailCutParser.IsDovtailRectangleMortiseElement(tenon))
                  {
                    dovetailTenon.Shape = TenonShape.Square;
                  }
                  dovetailTenon.DistanceFromStart1 = locPoint.DistanceTo(beamM.BP.StartPlaneForDistance, false);
                  // The reference-side distance is always measured to the right-hand flanking
                  // plane, whichever edge matched.
                  dovetailTenon.DistanceFromReferenceSide = locPoint.DistanceTo(rightmost, false);
                  dovetailTenon.Position = cutPossition;
                  dovetailTenon.CutLength = length;
                  dovetailTenon.Angle = dir.GetAngleOnPlane(leftmost.Normal, cutPosPlane);
                  // Angles above 90° are replaced by 180° minus the angle, and an angle of zero is
                  // changed to 90°. These are the only two adjustments made.
                  if (dovetailTenon.Angle.IsMoreAndNotEqual(System.Math.PI / 2))
                  {
                    // For example, an angle of 2.0944 rad (120°) becomes 1.0472 rad (60°).
                    dovetailTenon.Angle = System.Math.PI - dovetailTenon.Angle;
                  }
                  if (dovetailTenon.Angle.IsDoublesEqual(0))
                  {
                    dovetailTenon.Angle = System.Math.PI / 2;
                  }
                  // Rotation is fixed at π/2 and not read from the element.
                  dovetailTenon.Rotation = System.Math.PI / 2;
                  dovetailTenon.CutWidth = tenon.GetParameter_InstanceOrType("CNC Width").GetParameterValueAsDoubleNotNullable();
                  dovetailTenon.Cone = tenon.GetParameter_InstanceOrType("CNC Cone").GetParameterValueAsDoubleNotNullable();
                  dovetailTenon.CutDepth = tenon.GetParameter_InstanceOrType("CNC Depth").GetParameterValueAsDoubleNotNullable();
                  dovetailTenon.MiddlePlane = tenon.GetParameter_InstanceOrType("CNC Center run").GetParameterValueAsDoubleNotNullable();
                  dovetailTenon.SplinterFree = tenon.GetParameter_InstanceOrType("CNC Splinter free").GetParameterValueString();
                  dovetailTenon.AddDepth = tenon.GetParameter_InstanceOrType("CNC Add. depth").GetParameterValueAsDoubleNotNullable();
                  // Edge1 when the side plane matches the left flanking plane; otherwise the check
                  // above guarantees it matched the right one, giving Edge2.
                  dovetailTenon.ReferenceEdge = sPlane.Normal.IsTwoPointsEqualByDoubleComparison(leftmost.Normal) ? ReferenceEnumerationType.Edge1 : ReferenceEnumerationType.Edge2;
                  return dovetailTenon;
                }
              }
            }
          }
        }
      }
      catch { }
      return null;
    }
  }
}
