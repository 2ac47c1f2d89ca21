/*
 * Turns a detected mortise opening on the side or top face of a beam into a single MortiseCut. The
 * result carries the insertion point, depth, corner radius, width, length and the bounding planes.
 * Calculate filters by cut position and by the type derived from the cut faces. It sends plain
 * mortises to CalculateMortise and rounded-corner ones to GeneralMortiseRadiusCutParser.
 * CalculateMortise runs a chain of geometric checks, and any failed check or thrown exception ends
 * in an empty list. Width and corner radius come from two equal cylindrical end faces, and length
 * from the distance between their axes plus one radius at each end.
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
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.CollectionExtensions;

using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.MortiseCuts
{
  public class GeneralMortiseCutParser : ICutParser
  {
    /// <summary>
    /// Returns at most one cut. Any other position or type, or an exception in either branch, gives
    /// an empty list.
    /// </summary>
    public List<ICut> Calculate(IParsedElement BeamData, CutInfo cut)
    {
      try
      {
        if (cut.Position.In(CutPosition.FenceOpSide, CutPosition.FenceSide, CutPosition.TableSide) ||
            cut.Position == CutPosition.TopSide)
        {
          Document document = BeamData.E.Document;
          // The type is derived from the cut's faces, not taken from the caller.
          CutType cType = cut.DefinePosibleOpeningCutTypeByFaces();
          if (cType == CutType.Mortise)
          {
            return CalculateMortise(BeamData, cut);
          }
          else if (cType == CutType.MortiseRadius)
          {
            // Rounded-corner mortises are handled by the radius parser, which repeats the same
            // position and type checks itself.
            var filter = new GeneralMortiseRadiusCutParser();
            return filter.Calculate(BeamData, cut);
          }
        }
      }
      catch
      {
      }
      return new List<ICut>();
    }
    /// <summary>
    /// Repeats the position and type checks so it can be called on its own without going through
    /// Calculate.
    /// </summary>
    public List<ICut> CalculateMortise(IParsedElement beamM, CutInfo cut)
    {
      try
      {
        if (cut.Position.In(CutPosition.FenceOpSide, CutPosition.FenceSide, CutPosition.TableSide) ||
            cut.Position == CutPosition.TopSide)
        {
          var doc = beamM.E.Document;
          CutType cType = cut.DefinePosibleOpeningCutTypeByFaces();
          if (cType == CutType.Mortise)
          {
            // Only the edges where the cut faces meet the main face are used; they outline the
            // opening and later give the insertion point.
            var edges = FaceInfo.ExtractEagesOnFace(cut.MainFace, cut.CutFaces);

            // The position plane is the beam bounding plane on the side the cut is on.
            var CutPositionPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);

            if (edges.CheckIfFacesOfEdgesArePerpendicularToPositionPlane(cut.CutFaces, CutPositionPlane))
            {
              Plane LeftPlane = null;
              Plane RightPlane = null;

              // Both side planes are filled through ref. If either stays null the cut is not
              // built.
              beamM.BP.FindLeftRightSidePlanesForCutPossition(CutPositionPlane, ref LeftPlane, ref RightPlane);

              if (LeftPlane != null && RightPlane != null)
              {
                var cutCurves = EdgeUtils.GetEdgesAsCurves(edges);

                if (!cutCurves.IsNullOrEmptyIList())
                {
                  var RefPossitionOposite = CutPosition.None;
                  // The opposite bounding plane gives the fallback depth when no cut face is hit
                  // below the opening.
                  var OppositePlane = CutParsingHelperUtils.GetOpositePlane(beamM, cut.Position, ref RefPossitionOposite);

                  if (OppositePlane != null)
                  {

                    XYZ GeometricInsPoint = null;
                    // An insertion point is only produced for a closed loop of edges on the main
                    // face. Otherwise it stays null and the method returns an empty list.
                    if (FaceInfo.IsClosedLoopOnMainFace(cut.MainFace, cut.CutFaces))
                    {
                      GeometricInsPoint = EdgeUtils.GetPoints(edges).GetMeanPoint();
                    }

                    if (GeometricInsPoint != null)
                    {
                      // DistanceFromReferenceSide is measured from the unprojected mean point to
                      // this projection onto the right side plane.
                      var DistancePoint = ProjectionUtils.PointProjectionOnPlane(RightPlane, GeometricInsPoint);

                      if (DistancePoint != null)
                      {
                        var baseLine = LineUtils.MakeLineUnbound(beamM.LC_by_Solids as Line);
                        var UnprojectedInsPoint = GeometricInsPoint;

                        // From here on the insertion point lies on the position plane, so depth
                        // and the length and width curves are measured from the beam surface.
                        GeometricInsPoint = ProjectionUtils.PointProjectionOnPlane(CutPositionPlane, GeometricInsPoint);
                        // The ray runs 1000 units along the reversed position-plane normal,
                        // starting at the insertion point.
                        XYZ refPoint = GeometricInsPoint + (CutPositionPlane.Normal.Negate() * 1000);
                        var refCurve = LineUtils.NewLine(GeometricInsPoint, refPoint, true);

                        // Default depth is the full distance to the opposite plane.
                        XYZ DepthPoint = ProjectionUtils.PointProjectionOnPlane(OppositePlane, GeometricInsPoint);
                        double depth = GeometricInsPoint.DistanceTo(DepthPoint);

                        // The first cut face that the ray meets in exactly one point sets the
                        // depth. A face that throws is skipped so the remaining faces are still
                        // tried.
                        foreach (var faceInCut in cut.CutFaces)
                        {
                          try
                          {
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

                        // The cylindrical faces are the rounded ends of the mortise. Exactly two
                        // are needed here.
                        var carvedFaces = cut.CutFaces.Where(x => x.F is CylindricalFace).Select(x => x.F as CylindricalFace).ToList();
                        if (!carvedFaces.IsNullOrEmptyIList() && carvedFaces.Count == 2)
                        {
                          var rad1 = carvedFaces[0].get_Radius(0);
                          var rad2 = carvedFaces[1].get_Radius(0);

                          // get_Radius(0) returns a vector, so this distance is its length. For a
                          // radius vector (0, 0.1, 0) the result is 0.1.
                          var dist1 = GeometricInsPoint.DistanceTo(GeometricInsPoint + rad1);
                          var dist2 = GeometricInsPoint.DistanceTo(GeometricInsPoint + rad2);

                          // The two end radii must match. A slot with different end radii yields
                          // no cut.
                          if (DoubleUtilities.IsDoublesEqual(dist1, dist2))
                          {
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
                            // The width is the diameter of the rounded ends, so a radius of 0.1
                            // gives a width of 0.2.
                            mortiseCut.CornerRadius = dist1;
                            mortiseCut.CutWidth = dist1 * 2;

                            // The cylinder axis origins, flattened onto the position plane, are
                            // the centres of the two rounded ends.
                            var pt1 = ProjectionUtils.PointProjectionOnPlane(CutPositionPlane, carvedFaces[0].GetNotTransformedOrigin());
                            var pt2 = ProjectionUtils.PointProjectionOnPlane(CutPositionPlane, carvedFaces[1].GetNotTransformedOrigin());

                            var lengthEnds = new List<XYZ>() { pt1, pt2 };
                            // Sorting by the left-side normal and then the beam right normal fixes
                            // which end the length curve starts at.
                            lengthEnds = lengthEnds.SortPointsByMultipleDirections(LeftPlane.Normal, beamM.BP.Right.Normal);

                            mortiseCut.LengthCurve = LineUtils.NewLineBound(lengthEnds[0], lengthEnds[1]);

                            // Extending by one radius at each end turns the centre-to-centre line
                            // into the full slot length. Centres 0.6 apart with a radius of 0.1
                            // give 0.8.
                            mortiseCut.LengthCurve = mortiseCut.LengthCurve.LenthenCurve(dist1, dist1);
                            mortiseCut.CutLenght = mortiseCut.LengthCurve.ApproximateLength;

                            // A quarter turn about the position-plane normal at the insertion
                            // point gives the in-plane direction across the slot.
                            var tornsForm = Transform.CreateRotationAtPoint(CutPositionPlane.Normal, Math.PI / 2, GeometricInsPoint);

                            var lengthWidthLine = tornsForm.GetLineTransformed(mortiseCut.LengthCurve.Clone() as Line);

                            var vecOfLine = VectorUtils.GetVectorOfCurve(lengthWidthLine);

                            // The width curve is centred on the insertion point and spans one
                            // radius each way, so its length equals CutWidth.
                            mortiseCut.WidthCurve = LineUtils.NewLineBound(GeometricInsPoint + (vecOfLine * dist1), GeometricInsPoint + (vecOfLine.Negate() * dist1));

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
      }
      catch
      {
      }

      return new List<ICut>();
    }
  }
}
