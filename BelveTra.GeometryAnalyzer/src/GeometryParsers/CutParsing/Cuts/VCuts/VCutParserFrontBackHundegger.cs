/*
 * Recognises a V cut made of two planar faces meeting in a straight edge and describes it as a
 * VCutOperation with orientation, reference side, distances, two angles and two bevels. Calculate
 * and the static IsPossibleVCutOnEnd share the same opening tests: exactly two planar faces, and a
 * linear connecting edge whose projection onto the left plane lies along some side-plane normal.
 * Calculate then decides whether the cut lies nearer the left or right side, chooses a fence or
 * table reference, orders the faces and measures everything where the edge crosses a chosen plane.
 * IsPossibleVCutOnEnd instead orders the faces left and right and tests the angle between their
 * normals. Failures and exceptions end in an empty list or false.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.UnitUtilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.VCuts
{
    public class VCutParserFrontBackHundegger
        : ICutParser
    {
        #region Public Methods

        /// <summary>
        /// Produces at most one VCutOperation. It reorders cut.CutFaces in place as a side effect.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                #region _Info
                /*
                 * Expected Cut Part:
                 * 
                 * +-------------+----------+------------
                 * |        V    |          |
                 * |        #    |          |
                 * |        #    |          |
                 * |        #    |          |
                 * |       #     |        Fence (Op) Side
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |   
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       #     |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |     #       |          |  
                 * |     #       |          |
                 * |     #       |          |
              ---+-----#-<<<<---->|-----#-<<-|------------ Edge Connecting
                +-----#-------------#------>>-+------------  H Faces
                |   #               # |        |
                |  #                  |        |
                | #                   |        |
                |#                    |        |
          ======|================>>>>>>===========-------- Table
                                                          Side
           */
                #endregion
                //Check If All Faces Are Planar Faces
                if (cut.CutFaces.All(f => f.F is PlanarFace) && cut.CutFaces.Count == 2)
                {
                    // Get Faces
                    FaceInfo f1 = cut.CutFaces[0];
                    FaceInfo f2 = cut.CutFaces[1];
                    // Get Connection Edge
                    Edge edgeConnecting = FaceInfo.GetConnectionEdge(f1, f2);

                    // Check If Connection Edge Is Line
                    if (edgeConnecting != null && edgeConnecting.AsCurve() is Line)
                    {
                        // Check If It Is Perpendicular To Left Side

                        // Project Curve On Left Plane
                        Curve projected = edgeConnecting.AsCurve().CurveProjectionOnPlane(beamM.BP.Left);
                        if (projected != null)
                        {
                            // The projected edge must be parallel, in either sense, to a
                            // side-plane normal; otherwise the faces are not treated as a V cut.
                            if (beamM.BP.SidePlanes.Any(x => x.Normal.IsVectorsEqualAnySide(projected.GetVectorOfCurve())))
                            {
                                XYZ edgeVec = projected.GetVectorOfCurve();
                                // Get Plane To Which Connecting Edge Is Perpendicular
                                CutPosition cutPosition = CutPosition.None;
                                // cutPosition is filled by reference with the position of the
                                // plane whose normal matches the edge direction.
                                Plane plane = beamM.BP.FindPlaneByNormal(edgeVec, ref cutPosition);
                                if (plane != null && cutPosition != CutPosition.None)
                                {
                                    // Get Direction For Location Line
                                    XYZ normalDir = BeamParsers.ParsedBeamExtentionMethods.LoctionLineDirection(beamM);

                                    // Create Lines
                                    Line l1 = LineUtils.NewLine(f1.C, f1.C + (normalDir * 1000000), true);
                                    // Two very long lines leave f1's centre in opposite senses
                                    // along the location line, so whichever sense leads toward a
                                    // side plane produces a hit.
                                    Line l2 = LineUtils.NewLine(f1.C, f1.C + (normalDir.Negate() * 1000000), true);

                                    // Find Point On Left Side
                                    XYZ pointOnCurve1_1 = l1.CurvePlaneIntersection(beamM.BP.Left, false);
                                    XYZ pointOnCurve1_2 = l2.CurvePlaneIntersection(beamM.BP.Left, false);
                                    // The hit from the forward line is preferred; the backward
                                    // line's hit is used only when the first is null.
                                    XYZ pointOnCurve1 = pointOnCurve1_1 == null ? pointOnCurve1_2 : pointOnCurve1_1;

                                    // Find Point On Right Side
                                    XYZ pointOnRight1_1 = l1.CurvePlaneIntersection(beamM.BP.Right, false);
                                    XYZ pointOnRight1_2 = l2.CurvePlaneIntersection(beamM.BP.Right, false);
                                    XYZ pointOnRight1 = pointOnRight1_1 == null ? pointOnRight1_2 : pointOnRight1_1;

                                    if (pointOnCurve1 != null && pointOnRight1 != null)
                                    {
                                        // The cut belongs to whichever side plane lies closer to
                                        // f1's centre, and ties go Right. For example, 0.3 to the
                                        // left plane and 1.2 to the right gives Left.
                                        CutPosition pos = pointOnCurve1.DistanceTo(f1.C) < pointOnRight1.DistanceTo(f1.C)
                                           ? CutPosition.Left
                                           : CutPosition.Right;

                                        Plane sidePlane = beamM.BP.GetBoundingPlaneByPosition(pos);

                                        //
                                        // Find Reference Plane
                                        //
                                        // Reference Plane Will Be Fence Side For Cuts
                                        // Perpendicular To Fence Sides, Otherwise Table Side
                                        // To Maintain Consistency Toward Reference Plane From
                                        // The Different Cuts
                                        CutPosition referencePosition = cutPosition == CutPosition.FenceOpSide || cutPosition == CutPosition.FenceSide
                                            ? CutPosition.FenceSide
                                            : CutPosition.TableSide;

                                        // Position Of Plane Crossed By Connecting Edge
                                        CutPosition crossPosition = referencePosition == CutPosition.TableSide
                                            ? CutPosition.TopSide
                                            : CutPosition.FenceOpSide;

                                        // Edges matching FenceOpSide or FenceSide use FenceSide as
                                        // reference and FenceOpSide as the crossed plane. All
                                        // other positions use TableSide as reference and TopSide
                                        // as the crossed plane.
                                        Plane referencePlane = beamM.BP.GetBoundingPlaneByPosition(referencePosition);

                                        // Finding Second Reference plane
                                        Plane secondReferencePlane = beamM.BP.FindPlaneByNormal(referencePlane.Normal.Negate());

                                        // Finding Crossed Plane And Its Opposite
                                        Plane crossPlane = beamM.BP.GetBoundingPlaneByPosition(crossPosition);
                                        // The plane facing away from the crossed plane is found by
                                        // its negated normal; it is used later for the bevel axis.
                                        Plane oppositeCrossPlane = beamM.BP.FindPlaneByNormal(crossPlane.Normal.Negate());

                                        // Faces Coninues Altering Normal Constantly
                                        // We Can Find Left Side By Smallest Vector
                                        if (referencePlane != null && crossPlane != null)
                                        {

                                            // Order Faces By Vector
                                            cut.CutFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                                                cut.CutFaces, beamM.Start_P_by_Solids(), referencePlane.Normal);

                                            // Get Faces
                                            FaceInfo cutFace1 = cut.CutFaces[0];
                                            // After ordering by face-centre direction from the
                                            // beam start along the reference normal, index 0 is
                                            // the first face in that direction.
                                            FaceInfo cutFace2 = cut.CutFaces[1];

                                            // Get Vectors On Connected Faces
                                            XYZ faceVec1 = null;
                                            XYZ faceVec2 = null;
                                            // faceVec1 and faceVec2 are filled by reference, using
                                            // the document's short-curve tolerance.
                                            FaceInfo.GetVectorsOnConnectedFaces(cutFace1, cutFace2, ref faceVec1, ref faceVec2, beamM.E.Document.Application.ShortCurveTolerance);

                                            //
                                            // For Hundegger Machine Each Cut
                                            // Will Have 2 Angle And 2 Bevel
                                            //
                                            VCutOperation result = new VCutOperation(cut);

                                            // Orientation follows the nearer side found above:
                                            // Left runs left to right, and anything else runs
                                            // right to left.
                                            result.Orientation = pos == CutPosition.Left
                                            ? VectorDirection.FromLeftToRight :
                                                VectorDirection.FromRghtToLeft;

                                            // ReferenceSide1 is always FenceSide or TableSide,
                                            // matching the plane used for the centre distance
                                            // below.
                                            result.ReferenceSide1 = referencePosition;

                                            // Intersection
                                            XYZ intersection = edgeConnecting.AsCurve().CurvePlaneIntersection(crossPlane, true);
                                            // A null crossing with the crossed plane ends the
                                            // method with an empty list.
                                            if(intersection != null)
                                            {
                                                result.DistanceFromStart1 = intersection.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                                                // Centre distance is the perpendicular distance from
                                                // the crossing point to the reference plane.
                                                result.CutCenterDistanceFromRightSide = intersection.DistanceTo(referencePlane.PointProjectionOnPlane(intersection));

                                                // Longen Edge Line Curve
                                                Line longenedLine = (edgeConnecting.AsCurve() as Line).LengthenLineToPoint(intersection);
                                                // The connecting edge is extended so that it reaches
                                                // the crossing point before a direction is taken
                                                // from there.
                                                if(longenedLine != null)
                                                {
                                                    // Get Directional Point On Table Cut Surface
                                                    XYZ v = longenedLine.GetVectorFromPoint(intersection, true);
                                                    if (v != null)
                                                    {
                                                        if (pos == CutPosition.Left)
                                                        {
                                                            // For Left cuts, both angles are measured from the
                                                            // inward side normal to the edge direction, rotating
                                                            // about the reference normal.
                                                            result.Angle1 = sidePlane.Normal.Negate().AngleOnPlaneTo(v, referencePlane.Normal);

                                                            // Angle2 uses the same expression as Angle1, so the
                                                            // two values are equal.
                                                            result.Angle2 = sidePlane.Normal.Negate().AngleOnPlaneTo(v, referencePlane.Normal);
                                                        }
                                                        else
                                                        {
                                                            // For Right cuts the edge direction and the rotation
                                                            // axis are negated, which mirrors the measurement
                                                            // taken on the Left branch.
                                                            result.Angle1 = sidePlane.Normal.AngleOnPlaneTo(v.Negate(), referencePlane.Normal.Negate());

                                                            result.Angle2 = sidePlane.Normal.AngleOnPlaneTo(v.Negate(), referencePlane.Normal.Negate());
                                                        }

                                                        // Find Normal Towards Cut Direction
                                                        XYZ intersection2 = edgeConnecting.AsCurve().CurvePlaneIntersection(oppositeCrossPlane, true);
                                                        Line normal = (edgeConnecting.AsCurve() as Line).LengthenLineToPoint(intersection2);
                                                        // The edge is extended to the opposite plane, and
                                                        // the negated direction from that point becomes v2,
                                                        // the axis about which the bevels are measured.
                                                        XYZ v2 = normal.GetVectorFromPoint(intersection2, true).Negate();
                                                        Plane plane2 = PlaneUtils.NewPlane(v2, intersection2);

                                                        if(pos == CutPosition.Left)
                                                        {
                                                            // Bevel1 runs from the first face vector to the side
                                                            // normal and Bevel2 from the side normal to the
                                                            // second face vector, so both are measured against
                                                            // the same side.
                                                            result.Bevel1 = faceVec1.AngleOnPlaneTo(sidePlane.Normal, v2);

                                                            result.Bevel2 = sidePlane.Normal.AngleOnPlaneTo(faceVec2, v2);

                                                        }
                                                        else
                                                        {
                                                            // The Right branch negates the face vectors, the
                                                            // side normal and the axis, giving the mirrored form
                                                            // of the Left bevels.
                                                            result.Bevel1 = faceVec1.Negate().AngleOnPlaneTo(sidePlane.Normal.Negate(), v2.Negate());

                                                            result.Bevel2 = sidePlane.Normal.Negate().AngleOnPlaneTo(faceVec2.Negate(), v2.Negate());

                                                        }

                                                        result.Type = CutType.VCut;

                                                        // The single operation is returned with its type
                                                        // forced to VCut.
                                                        return new List<ICut>() { result };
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
            // Reached for every rejected case and after any swallowed exception.
            return new List<ICut>();
        }

        /// <summary>
        /// Repeats Calculate's opening tests on bare bounding planes and faces, then reports
        /// whether a V cut is possible for the given position.
        /// </summary>
        public static bool IsPossibleVCutOnEnd(BoundingPlanes bp, List<FaceInfo> cutFaces, CutPosition position)
        {
            try
            {
                #region _Info
                /*
                 * Expected Cut Part:
                 * 
                 * +-------------+----------+------------
                 * |        V    |          |
                 * |        #    |          |
                 * |        #    |          |
                 * |        #    |          |
                 * |       #     |        Fence (Op) Side
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |   
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       ^     |          |
                 * |       #     |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |      #      |          |
                 * |     #       |          |  
                 * |     #       |          |
                 * |     #       |          |
              ---+-----#-<<<<---->|-----#-<<-|------------ Edge Connecting
                +-----#-------------#------>>-+------------  H Faces
                |   #               # |        |
                |  #                  |        |
                | #                   |        |
                |#                    |        |
          ======|================>>>>>>===========-------- Table
                                                          Side
           */
                #endregion
                //Check If All Faces Are Planar Faces
                if (cutFaces.All(f => f.F is PlanarFace) && cutFaces.Count == 2)
                {
                    // Get Faces
                    FaceInfo f1 = cutFaces[0];
                    FaceInfo f2 = cutFaces[1];
                    // Get Connection Edge
                    Edge edgeConnecting = FaceInfo.GetConnectionEdge(f1, f2);

                    // Check If Connection Edge Is Line
                    if (edgeConnecting != null && edgeConnecting.AsCurve() is Line)
                    {
                        // Check If It Is Perpendicular To Left Side

                        // Project Curve On Left Plane
                        Curve projected = edgeConnecting.AsCurve().CurveProjectionOnPlane(bp.Left);
                        if (projected != null)
                        {
                            if (bp.SidePlanes.Any(x => x.Normal.IsVectorsEqualAnySide(projected.GetVectorOfCurve())))
                            {
                                XYZ edgeVec = projected.GetVectorOfCurve();
                                // Plane To Which Connecting Edge Is Perpendicular
                                CutPosition cutPosition = CutPosition.None;
                                // cutPosition is filled by reference; the bounding plane for the
                                // requested position is looked up next, and its normal drives the
                                // face ordering.
                                Plane plane = bp.FindPlaneByNormal(edgeVec, ref cutPosition);
                                // Boundaing Plane Of The expected Position
                                Plane boundaingPlane = bp.GetBoundingPlaneByPosition(position);

                                // Without a plane that matches the edge direction, the method ends
                                // with false.
                                if (plane != null && cutPosition != CutPosition.None)
                                {
                                    // Order Faces In Order Of Left And Right Faces Normal
                                    FaceInfo f11 = f1;
                                    FaceInfo f22 = f2;
                                    XYZ vecFaceN1 = null;
                                    XYZ vecFaceN2 = null;
                                    // Swaps f11 and f22 as needed and sets their normal vectors by
                                    // reference, using the edge plane normal and the requested
                                    // position's normal.
                                    FaceInfo.GetAndDefineLeftRightFaceAndVector(plane.Normal, boundaingPlane.Normal, ref f11, ref f22, ref vecFaceN1, ref vecFaceN2);
                                    // The angle from the first normal to the second is taken about
                                    // the edge plane normal. A value of 1.2 radians gives true,
                                    // while 4.0 radians gives false.
                                    double angle = vecFaceN1.AngleOnPlaneTo(vecFaceN2, plane.Normal);

                                    // For Backcut True Cut Will be Opening On Top Or Bottom
                                    // Facing Towards Fence And Feather Facing Towards Fence
                                    return angle < Math.PI;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            // Returned for any failed test and after any swallowed exception.
            return false;
        }


        #endregion
    }
}
