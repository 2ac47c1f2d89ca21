/*
 * Both parsers turn a cut made of exactly two planar faces on a parsed beam into at most one
 * VCutOperation, and return an empty list when any check fails or an exception is thrown. Each one
 * finds the straight edge shared by the faces and projects it onto BP.Left. It then requires that
 * projection to run along a side plane normal and takes the bounding plane with that normal as the
 * first reference side. VCutParserFrontBackWup then measures from the side planes that flank that
 * reference plane, using corner points and an angle taken along the unbound edge.
 * VCutParserFrontBackBTLX instead works with the top and fence sides and with whichever of BP.Left
 * or BP.Right lies nearer the first face along the location line; it reorders cut.CutFaces in
 * place before measuring where the edge meets those planes.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using static BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.ParsedBeamExtentionMethods;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts
{
    public class VCutParserFrontBackWup : ICutParser
    {
        /// <summary>
        /// Returns a one-element list holding the VCutOperation, or an empty list from the end of
        /// the method when any nested check fails.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                if (cut.CutFaces.All(f => f.F is Autodesk.Revit.DB.PlanarFace) && cut.CutFaces.Count == 2)
                {
                    var edge = FaceInfo.GetConnectionEdge(cut.CutFaces[0], cut.CutFaces[1]);
                    if (edge != null && edge.AsCurve() is Autodesk.Revit.DB.Line)
                    {
                        var projected = ProjectionUtils.CurveProjectionOnPlane(edge.AsCurve(), beamM.BP.Left);
                        // The edge, flattened onto BP.Left, must be parallel to some side plane
                        // normal in either direction; if not, this parser does not handle the cut.
                        if (projected != null && beamM.BP.SidePlanes.Any(x => VectorUtils.IsVectorsEqualAnySide(x.Normal, VectorUtils.GetVectorOfCurve(projected))))
                        {
                            var connectionVector = VectorUtils.GetVectorOfCurve(projected);
                            var referenceSide1 = CutPosition.None;
                            // The ref argument receives the position of the plane whose normal
                            // matches the edge direction; both the plane and a position other than
                            // None are required.
                            var refP = beamM.BP.FindPlaneByNormal(connectionVector, ref referenceSide1);
                            if (refP != null && referenceSide1 != CutPosition.None)
                            {
                                // FenceOpSide is folded onto FenceSide and TableSide onto TopSide,
                                // so any of these four ends up as fence or top; other positions
                                // pass through unchanged.
                                if (referenceSide1 == CutPosition.FenceOpSide) referenceSide1 = CutPosition.FenceSide;
                                else if (referenceSide1 == CutPosition.TableSide) referenceSide1 = CutPosition.TopSide;

                                // The plane is fetched again because the position may have just
                                // changed, so refP must follow the new side.
                                refP = beamM.BP.GetBoundingPlaneByPosition(referenceSide1);

                                Autodesk.Revit.DB.Plane leftReferencePlane = null;
                                Autodesk.Revit.DB.Plane rightReferencePlane = null;

                                // Both flanking planes are filled through ref arguments and must
                                // be found, or the method falls through to the empty result.
                                beamM.BP.FindLeftRightSidePlanesForCutPossition(refP, ref leftReferencePlane, ref rightReferencePlane);
                                if (leftReferencePlane != null && rightReferencePlane != null)
                                {
                                    var refPosition1 = beamM.BP.FindPositionByNormal(leftReferencePlane.Normal);
                                    var refPosition2 = beamM.BP.FindPositionByNormal(rightReferencePlane.Normal);

                                    // The order decides which face is paired with the left plane
                                    // (face1) and which with the right plane (face2) in every
                                    // intersection below.
                                    var normals = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, leftReferencePlane.Origin, rightReferencePlane.Normal);

                                    var face1 = normals[0];
                                    var face2 = normals[1];

                                    Autodesk.Revit.DB.XYZ midOfFace = CurveUtils.GetMiddlePointOfCurve(edge.AsCurve());

                                    // If the two side planes are parallel and the edge midpoint
                                    // lies between them, these two distances add up to crossMeas2;
                                    // for example 0.1 + 0.3 = 0.4.
                                    var cutCenterDistanceFromLeftSide = midOfFace.DistanceTo(ProjectionUtils.PointProjectionOnPlane(leftReferencePlane, midOfFace));
                                    var cutCenterDistanceFromRightSide = midOfFace.DistanceTo(ProjectionUtils.PointProjectionOnPlane(rightReferencePlane, midOfFace));

                                    var crossMeas1 = 0d;
                                    // The cross measure starts at the left plane (0) and ends at
                                    // the width between the two side planes.
                                    var crossMeas2 = PlaneUtils.GetDistanceBetweenPlanes(leftReferencePlane, rightReferencePlane);

                                    // lineL and refLineL both lie in face1's plane, so their
                                    // crossing (sPoint below) is the corner shared by face1, the
                                    // left plane and refP; the same holds for face2 on the right.
                                    var lineL = IntersectionUtils.PlanePlaneIntersection(leftReferencePlane, face1.P);
                                    var lineR = IntersectionUtils.PlanePlaneIntersection(rightReferencePlane, face2.P);

                                    var refLineL = IntersectionUtils.PlanePlaneIntersection(refP, face1.P);
                                    var refLineR = IntersectionUtils.PlanePlaneIntersection(refP, face2.P);

                                    // Lp and La are where face1's trace on refP crosses the right
                                    // and left planes; the vector from Lp to La gives Bevel1, and
                                    // Rp to Ra gives Bevel2 the same way for face2.
                                    var Lp = IntersectionUtils.CurvePlaneIntersection(refLineL, rightReferencePlane, true);
                                    var La = IntersectionUtils.CurvePlaneIntersection(refLineL, leftReferencePlane, true);
                                    var Rp = IntersectionUtils.CurvePlaneIntersection(refLineR, leftReferencePlane, true);
                                    var Ra = IntersectionUtils.CurvePlaneIntersection(refLineR, rightReferencePlane, true);

                                    // The face opposite refP supplies the normal around which both
                                    // bevels are measured.
                                    Autodesk.Revit.DB.Plane oppositePlane = beamM.BP.FindPlaneByNormal(refP.Normal.Negate(), false);

                                    var bevel1 = AngleUtils.GetAngleOnPlane(VectorUtils.GetVector(Lp, La), leftReferencePlane.Normal, oppositePlane.Normal, false, false, false);

                                    var bevel2 = AngleUtils.GetAngleOnPlane(rightReferencePlane.Normal, VectorUtils.GetVector(Rp, Ra), oppositePlane.Normal, false, false, false);


                                    var sPoint = IntersectionUtils.GetLinesIntersectionPoint(lineL, refLineL);
                                    var distanceFromStart1 = sPoint.DistanceFromStart(beamM.BP.StartPlaneForDistance);

                                    var ePoint = IntersectionUtils.GetLinesIntersectionPoint(lineR, refLineR);
                                    var distanceFromStart2 = ePoint.DistanceFromStart(beamM.BP.StartPlaneForDistance);

                                    // The edge line is made unbound so that it can meet refP and
                                    // the opposite plane even when they lie beyond the edge's
                                    // ends.
                                    var EE = (edge.AsCurve() as Autodesk.Revit.DB.Line);
                                    EE.MakeUnbound();
                                    var EPoint1 = IntersectionUtils.CurvePlaneIntersection(EE, refP, true);
                                    var EPoint2 = IntersectionUtils.CurvePlaneIntersection(EE, oppositePlane, true);
                                    var conVector = VectorUtils.GetVector(EPoint1, EPoint2);
                                    // The edge's direction from refP to the opposite plane is
                                    // measured against BP.Left's normal on the plane of the right
                                    // side normal.
                                    var angle = AngleUtils.GetAngleOnPlane(beamM.BP.Left.Normal, conVector, rightReferencePlane.Normal, false, false, false);
                                    // Angle1 and Angle2 are supplementary: with angle = 60° (π/3),
                                    // Angle1 = 120° (2π/3). Both values are in radians.
                                    var supplementaryAngle = System.Math.PI - angle;

                                    // Angle1 receives the supplement and Angle2 the measured
                                    // angle, while the reference sides are the positions of the
                                    // two flanking planes.
                                    var operation = new VCutOperation(cut);
                                    operation.DistanceFromStart1 = distanceFromStart1;
                                    operation.DistanceFromStart2 = distanceFromStart2;
                                    operation.Angle1 = supplementaryAngle;
                                    operation.Angle2 = angle;
                                    operation.Bevel1 = bevel1;
                                    operation.Bevel2 = bevel2;
                                    operation.CrossMeas1 = crossMeas1;
                                    operation.CrossMeas2 = crossMeas2;
                                    operation.CutCenterDistanceFromLeftSide = cutCenterDistanceFromLeftSide;
                                    operation.CutCenterDistanceFromRightSide = cutCenterDistanceFromRightSide;
                                    operation.ReferenceSide1 = refPosition1;
                                    operation.ReferenceSide2 = refPosition2;
                                    operation.Type = Enums.CutType.VCut;

                                    return new List<ICut> { operation };
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            // Both an unmet condition and an exception caught above end here with an empty list.
            return new List<ICut>();
        }
    }

    public class VCutParserFrontBackBTLX : ICutParser
    {
        /// <summary>
        /// Returns a one-element list with the VCutOperation, or an empty list when a check fails
        /// or an exception is thrown.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                if (cut.CutFaces.All(f => f.F is Autodesk.Revit.DB.PlanarFace) && cut.CutFaces.Count == 2)
                {
                    var face1 = cut.CutFaces[0];
                    var face2 = cut.CutFaces[1];

                    var edge = FaceInfo.GetConnectionEdge(face1, face2);
                    if (edge != null && edge.AsCurve() is Autodesk.Revit.DB.Line)
                    {
                        var projected = ProjectionUtils.CurveProjectionOnPlane(edge.AsCurve(), beamM.BP.Left);
                        if (projected != null && beamM.BP.SidePlanes.Any(x => VectorUtils.IsVectorsEqualAnySide(x.Normal, VectorUtils.GetVectorOfCurve(projected))))
                        {
                            var connectionVector = VectorUtils.GetVectorOfCurve(projected);
                            var referenceSide1 = CutPosition.None;
                            var refP = beamM.BP.FindPlaneByNormal(connectionVector, ref referenceSide1);
                            if (refP != null && referenceSide1 != CutPosition.None)
                            {
                                // The location line direction is used only to find which of
                                // BP.Left and BP.Right lies nearer the first face's center.
                                var direction = beamM.LoctionLineDirection();

                                // Two long lines run from face1's center, one forward and one
                                // backward along the location line, so that at least one can reach
                                // each plane whichever side it lies on.
                                var LPoint = LineUtils.NewLine(face1.C, face1.C + direction * 1e6, true);
                                var LneP = LineUtils.NewLine(face1.C, face1.C + direction.Negate() * 1e6, true);
                                var leftMeet = IntersectionUtils.CurvePlaneIntersection(LPoint, beamM.BP.Left, false);
                                var RightMeet = IntersectionUtils.CurvePlaneIntersection(LneP, beamM.BP.Left, false);
                                var leftMeet1 = IntersectionUtils.CurvePlaneIntersection(LPoint, beamM.BP.Right, false);
                                var RightMeet1 = IntersectionUtils.CurvePlaneIntersection(LneP, beamM.BP.Right, false);

                                // The forward hit is taken first and the backward hit is the
                                // fallback; the two lines point in opposite directions, so usually
                                // only one of them meets a given plane.
                                var PPoint1 =  leftMeet ?? RightMeet;
                                var PPoint2 =  leftMeet1 ?? RightMeet1;

                                if (PPoint1 != null && PPoint2 != null)
                                {
                                    // Example: a face center 0.2 from the Left hit and 3.0 from
                                    // the Right hit gives Left, which later sets Orientation to
                                    // Start.
                                    var referenceSide2 = PPoint1.DistanceTo(face1.C) < PPoint2.DistanceTo(face1.C) ? CutPosition.Left : CutPosition.Right;
                                    var RefSide2 = beamM.BP.GetBoundingPlaneByPosition(referenceSide2);

                                    // A fence-type first reference maps to top as the left
                                    // reference, and any other maps to fence; for example
                                    // TableSide gives left FenceSide and right TopSide.
                                    var leftReferenceSide = (referenceSide1 == CutPosition.FenceOpSide || referenceSide1 == CutPosition.FenceSide) ? CutPosition.TopSide : CutPosition.FenceSide;
                                    // rightReferenceSide is the other of top and fence, so it never
                                    // matches leftReferenceSide.
                                    var rightReferenceSide = (leftReferenceSide == CutPosition.FenceSide) ? CutPosition.TopSide : CutPosition.FenceSide;

                                    var leftReference = beamM.BP.GetBoundingPlaneByPosition(leftReferenceSide);

                                    var rightReference = beamM.BP.GetBoundingPlaneByPosition(rightReferenceSide);
                                    // The face opposite the right reference is where the edge's
                                    // second intersection point (rPoint2) is taken below.
                                    var oppositeToRight = beamM.BP.FindPlaneByNormal(rightReference.Normal.Negate(), false);

                                    if (leftReference != null && rightReference != null)
                                    {
                                        // The reordered list is written back into cut, so the
                                        // caller's CutInfo holds the new order and the operation
                                        // is built from it afterwards.
                                        cut.CutFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, beamM.Start_P_by_Solids(), leftReference.Normal);

                                        var face1SFace = cut.CutFaces[0];
                                        var face2SFace = cut.CutFaces[1];

                                        Autodesk.Revit.DB.XYZ vertical1 = null;
                                        Autodesk.Revit.DB.XYZ vertical2 = null;
                                        // Both vectors are filled through ref arguments, using the
                                        // Revit application's short curve tolerance, and are used
                                        // only for the bevels.
                                        FaceInfo.GetVectorsOnConnectedFaces(face1SFace, face2SFace, ref vertical1, ref vertical2, beamM.E.Document.Application.ShortCurveTolerance);

                                        var operation = new VCutOperation(cut);
                                        operation.Orientation = (referenceSide2 == CutPosition.Left) ? VectorDirection.Start : VectorDirection.End;
                                        // The right reference side is recorded as ReferenceSide1,
                                        // not the side found from the edge direction.
                                        operation.ReferenceSide1 = rightReferenceSide;

                                        // The start distance and the angles are taken where the
                                        // edge meets the right reference plane; with no such
                                        // point, no cut is returned.
                                        var rPoint1 = IntersectionUtils.CurvePlaneIntersection(edge.AsCurve(), rightReference, true);
                                        if (rPoint1 != null)
                                        {
                                            operation.DistanceFromStart1 = rPoint1.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                                            // This value is the distance from rPoint1 to its
                                            // projection on the left reference plane.
                                            operation.CutCenterDistanceFromRightSide = rPoint1.DistanceTo(ProjectionUtils.PointProjectionOnPlane(leftReference, rPoint1));

                                            // The edge is lengthened to reach rPoint1, and its
                                            // direction is then taken from that point.
                                            var eLine = (edge.AsCurve() as Autodesk.Revit.DB.Line).LengthenLineToPoint(rPoint1);
                                            if (eLine != null)
                                            {
                                                var eVector = eLine.GetVectorFromPoint(rPoint1, true);
                                                if (eVector != null)
                                                {
                                                    // Angle1 and Angle2 both get the same angle,
                                                    // measured from the inverted RefSide2 normal to the
                                                    // edge direction on the left reference plane.
                                                    operation.Angle1 = RefSide2.Normal.Negate().AngleOnPlaneTo(eVector, leftReference.Normal);
                                                    operation.Angle2 = RefSide2.Normal.Negate().AngleOnPlaneTo(eVector, leftReference.Normal);

                                                    var rPoint2 = IntersectionUtils.CurvePlaneIntersection(edge.AsCurve(), oppositeToRight, true);
                                                    var eLine2 = (edge.AsCurve() as Autodesk.Revit.DB.Line).LengthenLineToPoint(rPoint2);

                                                    // The axis for both bevels is the edge direction
                                                    // taken from where it meets the face opposite the
                                                    // right reference, then inverted.
                                                    var stableVector = eLine2.GetVectorFromPoint(rPoint2, true).Negate();

                                                    // Bevel1 runs from vertical1 to the RefSide2 normal,
                                                    // and Bevel2 runs from that normal to vertical2,
                                                    // both around the same axis.
                                                    operation.Bevel1 = vertical1.AngleOnPlaneTo(RefSide2.Normal, stableVector);
                                                    operation.Bevel2 = RefSide2.Normal.AngleOnPlaneTo(vertical2, stableVector);

                                                    operation.Type = Enums.CutType.VCut;

                                                    return new List<ICut> { operation };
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

            // Both an unmet condition and an exception caught above end here with an empty list.
            return new List<ICut>();
        }
    }
}
