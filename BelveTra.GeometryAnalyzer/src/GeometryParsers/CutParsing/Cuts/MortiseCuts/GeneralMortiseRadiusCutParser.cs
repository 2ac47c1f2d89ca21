/*
 * Turns a mortise with rounded corners into a single MortiseCut. It first follows the same path as
 * GeneralMortiseCutParser: position and type filter, side and opposite planes, an insertion point
 * from a closed loop of edges, a reference-side distance, and a depth found by a ray into the cut
 * faces. Corner radius and the length and width curves then come from one of two helpers. One
 * reads an even number of equal cylindrical corner faces. The other works on an all-straight
 * outline where the corners are cut off by four equal short edges. The cut is built only when both
 * curves were found; otherwise, or on any exception, an empty list is returned.
 */
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.CollectionExtensions;

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Document = Autodesk.Revit.DB.Document;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
  public class GeneralMortiseRadiusCutParser : ICutParser
  {
    public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
    {
      try
      {
        if (cut.Position.In(CutPosition.FenceOpSide, CutPosition.FenceSide, CutPosition.TableSide) ||
            cut.Position == CutPosition.TopSide)
        {
          Document document = beamM.E.Document;
          CutType cType = cut.DefinePosibleOpeningCutTypeByFaces();
          // Only the rounded-corner type is accepted. A plain mortise returns an empty list here
          // even though GeneralMortiseCutParser would parse it.
          if (cType == CutType.MortiseRadius)
          {
            var edges = FaceInfo.ExtractEagesOnFace(cut.MainFace, cut.CutFaces);

            var CutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);

            // The cut is parsed only if the faces of the opening's edges pass the perpendicularity
            // check against the position plane.
            if (edges.CheckIfFacesOfEdgesArePerpendicularToPositionPlane(cut.CutFaces, CutPositionPlane))
            {
              Plane LeftPlane = null;
              Plane RightPlane = null;

              beamM.BP.FindLeftRightSidePlanesForCutPossition(CutPositionPlane, ref LeftPlane, ref RightPlane);

              if (LeftPlane != null && RightPlane != null)
              {
                var cutCurves = EdgeUtils.GetEdgesAsCurves(edges);

                if (!cutCurves.IsNullOrEmptyIList())
                {
                  var RefPossitionOposite = CutPosition.None;
                  var OppositePlane = CutParsingHelperUtils.GetOpositePlane(beamM, cut.Position, ref RefPossitionOposite);

                  if (OppositePlane != null)
                  {

                    XYZ GeometricInsPoint = null;
                    // Without a closed loop on the main face there is no insertion point, and the
                    // method returns an empty list.
                    if (FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces))
                    {
                      GeometricInsPoint = EdgeUtils.GetPoints(edges).GetMeanPoint();
                    }

                    if (GeometricInsPoint != null)
                    {
                      var DistancePoint = ProjectionUtils.PointProjectionOnPlane(RightPlane, GeometricInsPoint);

                      if (DistancePoint != null)
                      {
                        var baseLine = LineUtils.MakeLineUnbound(beamM.LC_by_Solids as Line);
                        // The unprojected mean point is kept for DistanceFromReferenceSide, which
                        // is measured before projecting onto the position plane.
                        var UnprojectedInsPoint = GeometricInsPoint;

                        GeometricInsPoint = ProjectionUtils.PointProjectionOnPlane(CutPositionPlane, GeometricInsPoint);
                        // The ray runs 1000 units along the reversed position-plane normal from
                        // the projected insertion point.
                        XYZ refPoint = GeometricInsPoint + (CutPositionPlane.Normal.Negate() * 1000);
                        var refCurve = LineUtils.NewLine(GeometricInsPoint, refPoint, true);

                        // Depth defaults to the distance to the opposite plane. It is replaced by
                        // the first cut face that the ray meets in exactly one point.
                        XYZ DepthPoint = ProjectionUtils.PointProjectionOnPlane(OppositePlane, GeometricInsPoint);
                        double depth = GeometricInsPoint.DistanceTo(DepthPoint);

                        foreach (var faceInCut in cut.CutFaces)
                        {
                          try
                          {
                            // A face whose intersection throws is skipped, so later faces can
                            // still set the depth.
                            var intersecPts = refCurve.FindIntersectionMethod(faceInCut.F);
                            if (!intersecPts.IsNullOrEmptyIList() && intersecPts.Count == 1)
                            {
                              DepthPoint = intersecPts[0];
                              depth = GeometricInsPoint.DistanceTo(intersecPts[0]);
                              break;
                            }
                          }
                          catch
                          {
                          }
                        }

                        Curve lenghtCurve = null;
                        Curve widthCruve = null;
                        // A radius of 0 and null curves remain if neither helper applies or a
                        // helper finds nothing.
                        double cornerRadius = 0;

                        var carvedFaces = cut.CutFaces.Where(x => x.F is CylindricalFace).Select(x => x.F as CylindricalFace).ToList();

                        // An even, non-zero count of cylindrical faces means rounded corners. The
                        // else branch covers outlines made only of straight edges.
                        if (!carvedFaces.IsNullOrEmptyIList() && carvedFaces.Count % 2 == 0)
                        {
                          CalculateMortiseWHByCornerArcCurves(carvedFaces, GeometricInsPoint, cutCurves, out cornerRadius, out lenghtCurve, out widthCruve);
                        }
                        else if (cutCurves.All(x => x is Line))
                        {
                          CalculateMortiseWHByCurves(GeometricInsPoint, cutCurves, out cornerRadius, out lenghtCurve, out widthCruve);
                        }

                        if (lenghtCurve != null && widthCruve != null)
                        {
                          // The ends are re-sorted and rebuilt as a bound line so the length curve
                          // has a fixed start regardless of which helper produced it.
                          var lengthEnds = lenghtCurve.GetEndPoints();

                          lengthEnds = lengthEnds.SortPointsByMultipleDirections(LeftPlane.Normal, beamM.BP.Right.Normal);
                          lenghtCurve = LineUtils.NewLineBound(lengthEnds[0], lengthEnds[1]);

                          var mortiseCut = new MortiseCut(cut);
                          mortiseCut.Type = cType;
                          mortiseCut.InsertionPoint = GeometricInsPoint;
                          mortiseCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(GeometricInsPoint, beamM.BP.StartPlaneForDistance);
                          mortiseCut.CutPositionPlane = CutPositionPlane;
                          mortiseCut.LeftSidePlane = LeftPlane;
                          mortiseCut.RightSidePlane = RightPlane;
                          mortiseCut.DistanceFromReferenceSide = UnprojectedInsPoint.DistanceTo(DistancePoint);
                          mortiseCut.CutDepth = depth;
                          mortiseCut.InsertionPoint = GeometricInsPoint;
                          mortiseCut.DepthPoint = DepthPoint;
                          mortiseCut.CornerRadius = cornerRadius;
                          // Width and length are the lengths of the curves chosen by the helper,
                          // not values derived from the radius.
                          mortiseCut.CutWidth = widthCruve.ApproximateLength;
                          mortiseCut.CutLenght = lenghtCurve.ApproximateLength;
                          mortiseCut.LengthCurve = lenghtCurve;
                          mortiseCut.WidthCurve = widthCruve;
                          return new List<ICut>() { mortiseCut };
                        }
                      }
                    }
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
      return new List<ICut>();
    }
    /// <summary>
    /// Handles corners cut off by short straight edges. The shortest edges must number exactly four
    /// and be of equal length, one per corner. The radius comes from the first of them and the two
    /// edges joined to its ends. On any mismatch or exception, the radius stays 0 and both curves
    /// stay null.
    /// </summary>
    private void CalculateMortiseWHByCurves(XYZ centerPoint, List<Curve> curves, out double radius, out Curve lenghtCurve, out Curve widthCurve)
    {
      radius = 0;
      lenghtCurve = null;
      widthCurve = null;

      try
      {
        var minLenght = curves.Min(x => x.ApproximateLength);
        var minCulves = curves.FindAll(x => x.ApproximateLength.IsDoublesEqual(minLenght));

        if (minCulves.Count == 4)
        {
          var curve = curves.Find(x => x.ApproximateLength.IsDoublesEqual(minLenght));
          var connectedCurves = CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, curve);

          if (connectedCurves.Count == 2)
          {
            // The neighbours are cloned before being made unbound, so the curves in the list keep
            // their ends.
            var c1 = connectedCurves[0].Clone();
            c1.MakeUnbound();
            var c2 = connectedCurves[1].Clone();
            c2.MakeUnbound();

            // The extended neighbours meet at the sharp corner that the short edge replaces. With
            // no intersection, nothing is set.
            var iPt = c1.GetIntersectPointsReal(c2).FirstOrDefault();

            if (iPt != null)
            {
              // The two chord ends and that corner point must form a valid arc. The corner radius is
              // the fillet tangent to both sides, from the tangent length and the corner angle.
              var chordEnd0 = CurveUtils.GetEndPoint(curve, 0);
              var chordEnd1 = CurveUtils.GetEndPoint(curve, 1);
              var retArc = CurveUtils.NewArc(chordEnd0, chordEnd1, iPt);

              if (retArc != null)
              {
                // The angle is measured at the virtual corner between the directions to the two
                // chord ends.
                var cornerAngle = (chordEnd0 - iPt).AngleTo(chordEnd1 - iPt);
                // For a right-angled corner, tan(45°) is 1, so a corner point 0.05 from the chord
                // end gives a radius of 0.05.
                radius = iPt.DistanceTo(chordEnd0) * Math.Tan(cornerAngle / 2);
                // Length and width curves are chosen from the neighbouring edges by the shared
                // helper.
                CutParsingHelperUtils.GetWHCurves(connectedCurves, curves, ref lenghtCurve, ref widthCurve);
              }
            }
          }
        }

      }
      catch
      {
      }
    }

    /// <summary>
    /// Reads the corner radius from the cylindrical corner faces, each measured as the length of
    /// its radius vector. All of them must equal the first; otherwise the radius stays 0 and both
    /// curves stay null. It has no try block of its own, so an exception reaches the catch in
    /// Calculate and gives an empty list.
    /// </summary>
    private static void CalculateMortiseWHByCornerArcCurves(List<CylindricalFace> cylidricalFaces, XYZ centerPoint,
      List<Curve> curves, out double radius, out Curve lenghtCurve, out Curve widthCurve)
    {
        radius = 0;
        lenghtCurve = null;
        widthCurve = null;

        var vectorToArcFace = cylidricalFaces.Select(x => x.get_Radius(0)).ToList();
        List<double> radiuses = vectorToArcFace.Select(r => centerPoint.DistanceTo(centerPoint + r)).ToList();
        if (radiuses.All(r => r.IsDoublesEqual(radiuses[0])))
        {
          radius = radiuses[0];

          // Only the first arc among the edge curves is used. Its two neighbouring edges are
          // passed to the shared helper that picks the length and width curves.
          var mainArc = curves.Find(x => x is Arc) as Arc;
          var connectedCurves = CurveUtils.GetConnectedCurvesOnEndsOfCurve(curves, mainArc);

          if (connectedCurves.Count == 2)
          {
            CutParsingHelperUtils.GetWHCurves(connectedCurves, curves, ref lenghtCurve, ref widthCurve);
          }
        }
    }
  }
}
