/*
 * Recognizes a rectangular hole whose side walls are rotated in the beam and turns it into a
 * RectHoleCut with an insertion point, depth, width, length and rotation angle. Calculate screens
 * the cut: it needs a longitudinal position, exactly two face-normal groups (one single center
 * face plus a two-face group), optionally walls perpendicular to the position plane, and an
 * opposite bounding plane. It then projects the shared edges onto the position plane and passes
 * them, with the center face, to CalculateRectHoleCut. That method derives every measure from the
 * beam's bounding planes in beamM.BP. Calculate turns every failure or exception into an empty
 * list, while CalculateRectHoleCut signals failure with null.
 */
using System;
using System.Collections.Generic;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularHoleCuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry;


namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts
{
    public class GeneralRectRotatedHoleCutParser : ICutParser
    {
        /// <summary>
        /// Set once in the constructor; when true, Calculate rejects cuts whose two-face group is
        /// not perpendicular to the position plane.
        /// </summary>
        private readonly bool _checkPerpendicularityInRegardsOfPositionPlane;

        public GeneralRectRotatedHoleCutParser(bool checkPerpendicularityInRegardsOfPositionPlane)
        {
            _checkPerpendicularityInRegardsOfPositionPlane = checkPerpendicularityInRegardsOfPositionPlane;
        }

        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Only the four longitudinal sides are accepted; Left, Right and other positions
                // fall through to the empty list.
                if (cut.Position == CutPosition.FenceOpSide || cut.Position == CutPosition.FenceSide ||
                    cut.Position == CutPosition.TableSide || cut.Position == CutPosition.TopSide)
                {
                    // Exactly two normal groups are required, and the group with one face is taken
                    // as the center face. If no group has exactly one face, Find yields null, the
                    // access throws, and the catch returns an empty list.
                    List<List<FaceInfo>> facesByNormal = FaceInfo.GroupFacesByNormalsList(cut.CutFaces, false);
                    Plane posPlane = beamM.BP.GetBoundingPlaneByPosition(cut.Position);
                    if (facesByNormal.Count == 2 && facesByNormal.Find(x => x.Count == 1).Count == 1)
                    {
                        if (_checkPerpendicularityInRegardsOfPositionPlane
                            && !CutParsingHelperUtils.CheckIfFacesArePerpendicularToPositionPlane(
                                facesByNormal.Find(x => x.Count == 2), posPlane))
                        {
                            return new List<ICut>();
                        }

                        // The bounding plane facing opposite to the position plane must exist,
                        // because CalculateRectHoleCut intersects the center face with it to get
                        // the far end of the center line.
                        Plane posPlane1 = beamM.BP.FindPlaneByNormal(posPlane.Normal.Negate(), false);
                        if (posPlane1 != null)
                        {
                            // Edges shared by the main face and the cut faces form the opening
                            // outline; they are moved onto the position plane so all later
                            // measures are taken in that plane.
                            List<Edge> measEdges = BelveTra.GeometryAnalyzer.Models.FaceInfo.ExtractEagesOnFace(cut.MainFace, cut.CutFaces);
                            List<Curve> measCurvesOnPos = GeneralRectHoleCutParser.GetEdgesAsCurvesOnCutPositionPlane(measEdges.AsCurves(), posPlane);

                            if (!CollectionUtils.IsNullOrEmptyIList(measCurvesOnPos))
                            {
                                FaceInfo centerFace = facesByNormal.Find(x => x.Count == 1)[0];
                                ICut rectCut = CalculateRectHoleCut(beamM, cut, cut.Position, measCurvesOnPos,
                                    centerFace);
                                if (rectCut != null)
                                {
                                    return new List<ICut> { rectCut };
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
        /// Public and static so other parsers can reuse it. It has no catch of its own, so
        /// exceptions reach the caller, and it returns null whenever a side plane, the width or
        /// height curve, or a bevel plane cannot be found.
        /// </summary>
        public static ICut CalculateRectHoleCut(IParsedElement beamM, CutInfo cut, CutPosition cutPosition, List<Curve> openingCurvesOnCutPlane,
            FaceInfo centerFace)
        {
            Plane posPlane = beamM.BP.GetBoundingPlaneByPosition(cutPosition);
            Plane posPlane1 = beamM.BP.FindPlaneByNormal(posPlane.Normal.Negate(), false);
            Plane posPlane2 = null;
            Plane posPlane3 = null;
            // Fills posPlane2 and posPlane3 by ref with the side planes next to the position
            // plane; both are needed for sorting, the angle and the reference distance.
            beamM.BP.FindLeftRightSidePlanesForCutPossition(posPlane, ref posPlane2, ref posPlane3);
            if (posPlane2 != null && posPlane3 != null)
            {
                List<XYZ> allHoleCurvesPoints = CurveUtils.GetAllPointsOfCurves(openingCurvesOnCutPlane, true);
                // sort points by dinstance from Right plane first, so we will get top right point of opening curve loop)
                allHoleCurvesPoints = PointUtils.SortPointsByMultipleDirections(allHoleCurvesPoints, beamM.BP.Right.Normal,
                    posPlane2.Normal);
                // Keeps only the outline curves that end at the chosen corner point, within a
                // 0.0001 tolerance, so GetWHCurves can pick the two edges that meet there.
                List<Curve> pointCurvesNeededCoordinat =
                    CurveUtils.GetCurvesWithEndPoint(openingCurvesOnCutPlane, allHoleCurvesPoints.FirstOrDefault(),
                        0.0001);
                Curve hCurve = null;
                Curve wCurve = null;
                // Assigns the height and width curves through ref; if either stays null the method
                // returns null.
                CutParsingHelperUtils.GetWHCurves(pointCurvesNeededCoordinat, openingCurvesOnCutPlane, ref hCurve, ref wCurve);
                if (hCurve != null && wCurve != null)
                {
                    List<XYZ> lengthHistPoints = CurveUtils.GetEndPoints(hCurve);
                    // Re-sorts the height curve's end points and rebuilds it from them, so its
                    // direction is fixed by the bounding planes rather than by the curve's
                    // original orientation; LengthCurve, and any angle later read from it, depends
                    // on this.
                    lengthHistPoints = PointUtils.SortPointsByMultipleDirections(lengthHistPoints, posPlane2.Normal,
                        beamM.BP.Right.Normal);
                    hCurve = LineUtils.NewLineBound(lengthHistPoints[0], lengthHistPoints[1]);
                    // A long segment from the center face point along its normal. If it does not
                    // meet the Right bounding plane the end position is Right, otherwise Left, and
                    // endPlane follows that choice.
                    Line centerFaceOrientationLine = LineUtils.NewLineBound(centerFace.C, centerFace.C + centerFace.N * 100000);
                    CutPosition endCutPosition = (IntersectionUtils.CurvePlaneIntersection(centerFaceOrientationLine, beamM.BP.Right, false) == null) ? CutPosition.Right : CutPosition.Left ;
                    Plane endPlane = endCutPosition == CutPosition.Left ? beamM.BP.Left : beamM.BP.Right;
                    Plane centerFacePlane = centerFace.P;
                    XYZ wCurveCenter = CurveUtils.GetMiddlePointOfCurve(wCurve);// holeHeight is w in some families
                    // Intersecting the center face plane with the position plane and with the
                    // opposite plane, then projecting the width-curve midpoint onto each line,
                    // gives two points on the center face. The segment between them runs across
                    // the beam and carries the face's tilt.
                    Line centerFacePosPlaneIntersLine = IntersectionUtils.PlanePlaneIntersection(centerFacePlane, posPlane);
                    Line centerFacePosPlane1IntersLine = IntersectionUtils.PlanePlaneIntersection(centerFacePlane, posPlane1);
                    XYZ centerFacePointOnPosPlane =
                        ProjectionUtils.GetPointProjectedPerpendicular(centerFacePosPlaneIntersLine, wCurveCenter);
                    XYZ centerFacePointOnPosPlane1 =
                        ProjectionUtils.GetPointProjectedPerpendicular(centerFacePosPlane1IntersLine, wCurveCenter);

                    Line centerFaceCenterLineFromCutPosToOposit =
                        LineUtils.NewLineBound(centerFacePointOnPosPlane, centerFacePointOnPosPlane1);
                    XYZ centerFaceVectorOnPosPlane = centerFaceCenterLineFromCutPosToOposit.Direction;
                    double angle = AngleUtils.GetAngleOnPlane(centerFaceCenterLineFromCutPosToOposit.Direction,
                        posPlane1.Normal, posPlane3.Normal, false, false, false);
                    // Angles above π are wrapped by subtracting 2π, so the value lies in (-π, π]
                    // and its sign picks the branch below; for example 3π/2 becomes -π/2.
                    if (angle > Math.PI) angle = angle - Math.PI * 2;

                    XYZ centerFacePointOnPosPlane2 = ProjectionUtils.PointProjectionOnPlane(endPlane, centerFacePointOnPosPlane);
                    XYZ centerFacePointOnPosPlane3 = ProjectionUtils.PointProjectionOnPlane(endPlane, centerFacePointOnPosPlane1);
                    // Of the two center-line ends projected onto the end plane, the one farther
                    // from its source point is kept, then moved onto the position plane and on to
                    // the opposite plane as newRProjectionPoint.
                    XYZ pointToChooseLRPlane = (centerFacePointOnPosPlane2.DistanceTo(centerFacePointOnPosPlane) >
                                                centerFacePointOnPosPlane3.DistanceTo(centerFacePointOnPosPlane1))
                        ? centerFacePointOnPosPlane2
                        : centerFacePointOnPosPlane3;
                    pointToChooseLRPlane = ProjectionUtils.PointProjectionOnPlane(posPlane, pointToChooseLRPlane);
                    XYZ newRProjectionPoint = ProjectionUtils.PointProjectionOnPlane(posPlane1, pointToChooseLRPlane);
                    Plane newPlaneForL = null;
                    Plane measurePlaneForBevel = null;
                    // The two cases mirror each other. Left with angle ≥ 0 and Right with angle <
                    // 0 place the second length plane through pointToChooseLRPlane and the bevel
                    // plane through the point on its intersection with the opposite plane nearest
                    // newRProjectionPoint. The other two cases use newRProjectionPoint and the
                    // center line's far end directly.
                    if (endCutPosition == CutPosition.Left)
                    {
                        if (DoubleUtilities.IsMoreOrEqual(angle, 0))
                        {
                            newPlaneForL = PlaneUtils.NewPlane(centerFacePlane.Normal, pointToChooseLRPlane);
                            Line newIntersectionLine = IntersectionUtils.PlanePlaneIntersection(posPlane1, newPlaneForL);
                            measurePlaneForBevel = PlaneUtils.NewPlane(centerFaceVectorOnPosPlane,
                                ProjectionUtils.GetPointProjectedPerpendicular(newIntersectionLine, newRProjectionPoint));
                        }
                        else if (angle < 0)

                        {
                            newPlaneForL = PlaneUtils.NewPlane(centerFacePlane.Normal, newRProjectionPoint);
                            measurePlaneForBevel = PlaneUtils.NewPlane(centerFaceVectorOnPosPlane, centerFacePointOnPosPlane1);
                        }
                    }
                    else if (endCutPosition == CutPosition.Right)
                    {
                        if (DoubleUtilities.IsMoreOrEqual(angle, 0))
                        {
                            newPlaneForL = PlaneUtils.NewPlane(centerFacePlane.Normal, newRProjectionPoint);
                            measurePlaneForBevel = PlaneUtils.NewPlane(centerFaceVectorOnPosPlane, centerFacePointOnPosPlane1);
                        }
                        else if (angle < 0)
                        {
                            newPlaneForL = PlaneUtils.NewPlane(centerFacePlane.Normal, pointToChooseLRPlane);
                            Line newIntersectionLine = IntersectionUtils.PlanePlaneIntersection(posPlane1, newPlaneForL);
                            measurePlaneForBevel = PlaneUtils.NewPlane(centerFaceVectorOnPosPlane,
                                ProjectionUtils.GetPointProjectedPerpendicular(newIntersectionLine, newRProjectionPoint));
                        }
                    }

                    if (newPlaneForL != null && measurePlaneForBevel != null)
                    {
                        // Inside the bevel plane, the center face plane and the second length
                        // plane each give a line. Their points nearest the width-curve midpoint
                        // bound the hole length, and the midpoint of that segment becomes the
                        // insertion point.
                        Line newALineforL = IntersectionUtils.PlanePlaneIntersection(centerFacePlane, measurePlaneForBevel);
                        Line newALineforR = IntersectionUtils.PlanePlaneIntersection(newPlaneForL, measurePlaneForBevel);
                        XYZ newAPointforL = ProjectionUtils.GetPointProjectedPerpendicular(newALineforL, wCurveCenter);
                        XYZ newAPointforR = ProjectionUtils.GetPointProjectedPerpendicular(newALineforR, wCurveCenter);
                        Line newLine = LineUtils.NewLineBound(newAPointforL, newAPointforR);
                        XYZ midPoint = CurveUtils.GetMiddlePointOfCurve(newLine);

                        XYZ newInstPoint = midPoint;

                        if (newInstPoint != null)
                        {
                            // The insertion point is moved onto the position plane, while
                            // depthPoint keeps the unprojected midpoint, so CutDepth is the
                            // distance between that midpoint and its projection.
                            newInstPoint = ProjectionUtils.PointProjectionOnPlane(posPlane, newInstPoint);

                            XYZ refPointForHCurve = ProjectionUtils.PointProjectionOnPlane(posPlane3, newInstPoint);
                            XYZ depthPoint = CurveUtils.GetMiddlePointOfCurve(newLine);

                            RectHoleCut cutter = new RectHoleCut(cut);
                            cutter.OpeningLoopOnPositionPlane = openingCurvesOnCutPlane;

                            cutter.Type = CutType.RectangularHole;
                            cutter.InsertionPoint = newInstPoint;
                            cutter.DistanceFromStart1 =
                                CutParsingHelperUtils.DistanceFromStart(newInstPoint,
                                    beamM.BP.StartPlaneForDistance);
                            cutter.CutPositionPlane = posPlane;
                            cutter.LeftSidePlane = posPlane2;
                            cutter.RightSidePlane = posPlane3;
                            // Measured from the insertion point to its projection on the right
                            // side plane (posPlane3).
                            cutter.DistanceFromReferenceSide = newInstPoint.DistanceTo(refPointForHCurve);
                            cutter.CutDepth = newInstPoint.DistanceTo(depthPoint);
                            cutter.DepthPoint = depthPoint;
                            cutter.InsertionPoint = newInstPoint;
                            cutter.CutWidth = wCurve.ApproximateLength;
                            cutter.CutLenght =
                                newLine.ApproximateLength;
                            cutter.WidthCurve = wCurve;
                            cutter.LengthCurve = hCurve;
                            // Stores the wrapped angle from above, in (-π, π].
                            cutter.Rotation = angle;
                            cutter.EndCutPosition = endCutPosition;
                            cutter.CenterFaceCenterLineFromCutPosToOposit = centerFaceCenterLineFromCutPosToOposit;
                            return cutter;
                        }
                    }
                }
            }

            return null;
        }
    }
}
