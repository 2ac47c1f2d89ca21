/*
 * Finds birdmouth notches among a cut's faces on a beam-like element. Calculate settles the cut
 * position and requires every cut face to stand at 90° to the left side plane. It orders the faces
 * along the right plane's normal from the element's start point, then greedily pairs faces that
 * share a straight edge and enclose at most π. Pairs that meet at 90°, and whose first face points
 * at most 90° from the location line, go to CalculateBirdCut. That method rebuilds the planes for
 * the same position and fills a BirdMouthSimple with vectors, depth, length, width and distance
 * from start. Every failure or exception ends in an empty list or null.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using BelveTra.Utilities.Extensions;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths
{
    /// <summary>
    /// Birdmouth parses cuts applied to rotated beams correctly
    /// </summary>
    public class BirdMouthCutGeneral : ICutParser
    {

        /// <summary>
        /// When true, Calculate lets CutInfo.CheckIfCutGoesThrough replace the cut's own Position
        /// before the side and end planes are chosen. When false, cut.Position is used unchanged.
        /// The position that results is also the one handed to CalculateBirdCut.
        /// </summary>
        public bool CorrectPosition = true;
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // The positions found from the cut faces on the host's solid data are only used
                // for the position correction below.
                var cutPositions = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);

                CutPosition currentCutPos = cut.Position;

                if (CorrectPosition)
                {
                    // currentCutPos is passed by ref and may be replaced, which is why the side
                    // and end planes are looked up only after this call.
                    CutInfo.CheckIfCutGoesThrough(cut, cutPositions, ref currentCutPos, false);
                }

                Plane leftSidePlane = null;
                Plane rightSidePlane = null;

                beamM.BP.FindLeftRightSidePlanesForCutPossition(currentCutPos, ref leftSidePlane, ref rightSidePlane);

                // The faces must be perpendicular to the left side plane, within IsDoublesEqual
                // tolerance, so that the notch runs across the beam from side to side. If the side
                // planes were not found, the null access throws and the catch returns an empty
                // list.
                if (cut.CutFaces.All(cf => cf.N.GetRealAngle(leftSidePlane.Normal).IsDoublesEqual(GeometryDataCalculation.HalfPi)))
                {
                    Document document = beamM.E.Document;

                    Plane endPlane = beamM.BP.GetBoundingPlaneByPosition(currentCutPos);

                    // Sorting by face centre along the right plane's normal, starting from the
                    // element's start point, fixes which face is seen first during pairing.
                    List<FaceInfo> orderedFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cut.CutFaces, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);

                    // Either every face must pass the clean-cut check with the 0.00985 tolerance,
                    // or there must be exactly two faces. Two-face cuts are therefore accepted
                    // without the check.
                    if (orderedFaces.All(f => CutInfo.CheckIfFacePlaneCutIsClean(f, orderedFaces, 0.00985)) ||
                    orderedFaces.Count == 2)
                    {

                        List<ConnectedFaces> connectedFaces = new List<ConnectedFaces>();

                        // GUIDs of faces already placed in a pair. Each face can belong to at most
                        // one pair, and a face is consumed only when its pair is accepted below.
                        List<string> analyzedGuids = new List<string>();

                        foreach (FaceInfo fi in orderedFaces)
                        {
                            if (!analyzedGuids.Any(x => x == fi.GUID))
                            {
                                // Candidates exclude the face itself and all faces already
                                // consumed, so earlier pairs in the sorted order take precedence.
                                FaceInfo connectedFace = FaceInfo.FindConnectedFace(fi, orderedFaces.FindAll(
                                    x => x.GUID != fi.GUID &&
                                    !analyzedGuids.Any(g => g == x.GUID)));
                                if (connectedFace != null)
                                {

                                    Edge connectionEdge = FaceInfo.GetConnectionEdge(fi, connectedFace);
                                    // Only pairs joined by a straight edge are considered. Curved
                                    // connection edges are skipped.
                                    if (connectionEdge != default(Edge) &&
                                        connectionEdge.AsCurve() is Line)
                                    {

                                        // The two faces are re-sorted by the same rule so that
                                        // FI1/V1 always refer to the face that comes first along
                                        // the right plane's normal.
                                        List<FaceInfo> faceOrderedByDirectionByFaceCenterCorrect =
                                            FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(
                                                new List<FaceInfo>() { fi, connectedFace }, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);

                                        XYZ v1 = null;
                                        XYZ v2 = null;

                                        FaceInfo.GetVectorsOnConnectedFaces(faceOrderedByDirectionByFaceCenterCorrect[0],
                                            faceOrderedByDirectionByFaceCenterCorrect[1],
                                            ref v1, ref v2, document.Application.ShortCurveTolerance);


                                        Plane basePlane = CutParsingHelperUtils.GetPlaneForAngle(beamM, currentCutPos);

                                        // The orientation is the normal to both face vectors. If
                                        // the vectors are parallel the cross product is zero, and
                                        // the pair is skipped by the check below.
                                        XYZ orientation = v1.GetCrossProduct(v2).Normalize();

                                        if (!PointUtils.IsTwoPointsEqualByDoubleComparison(orientation, new XYZ(0, 0, 0)))
                                        {


                                            XYZ connPoint = connectionEdge.AsCurve().GetMiddlePointOfCurve();

                                            // Because orientation is v1×v2, the counterclockwise
                                            // angle from v1 to v2 lies below π. Measuring the
                                            // other way, from v2 to v1, gives 2π minus that. For
                                            // example, a right angle of π/2 becomes 3π/2 and is
                                            // rejected by the π test below.
                                            double angle = v1.AngleOnPlaneTo(v2, orientation);

                                            if (!v1.isOnTheLeftByCrossProduct(orientation, faceOrderedByDirectionByFaceCenterCorrect[0].N))
                                                angle = v2.AngleOnPlaneTo(v1, orientation);

                                            // Only pairs with an included angle of at most π are
                                            // recorded. Both faces are then marked as consumed;
                                            // faces in rejected pairs stay available for later
                                            // pairing.
                                            if (angle.IsLessOrEqual(Math.PI))
                                            {
                                                connectedFaces.Add(new ConnectedFaces()
                                                {
                                                    FI1 = faceOrderedByDirectionByFaceCenterCorrect[0],
                                                    FI2 = faceOrderedByDirectionByFaceCenterCorrect[1],
                                                    V1 = v1,
                                                    V2 = v2,
                                                    V1ToV2Angle = angle
                                                });
                                                analyzedGuids.Add(fi.GUID);
                                                analyzedGuids.Add(connectedFace.GUID);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // With no pairs recorded, control falls through to the empty list at the
                        // end.
                        if (!connectedFaces.IsNullOrEmptyIList())
                        {
                            List<ICut> cuts = new List<ICut>();

                            foreach (var cf in connectedFaces)
                            {

                                // The first face's plane is intersected with the end plane, giving
                                // a line from which the face's direction across the beam is
                                // measured.
                                Line intersectionLine = cf.FI1.PlaneByCenter.PlanePlaneIntersection(endPlane);

                                if (intersectionLine != default(Line))
                                {
                                    // The foot of the perpendicular from the face centre onto that
                                    // line gives a vector between the line and the centre. Its
                                    // angle to the location line decides whether the face leans
                                    // toward the beam's direction.
                                    XYZ pt1 = ProjectionUtils.GetPointProjectedWith90Deg(intersectionLine, cf.FI1.C);
                                    if (pt1 != null)
                                    {
                                        XYZ v1 = pt1.GetVector(cf.FI1.C);
                                        double cutAngle = beamM.LoctionLineDirection().GetRealAngle(v1);

                                        // Both conditions must hold. For example, an included
                                        // angle of 100° is rejected even when cutAngle is 30°.
                                        // Pairs that fail leave no entry, so the returned list may
                                        // be empty.
                                        if (cutAngle.IsLessOrEqual(GeometryDataCalculation.HalfPi) &&
                                            cf.V1ToV2Angle.IsDoublesEqual(GeometryDataCalculation.HalfPi))
                                        {
                                            var cut1 = CalculateBirdCut(beamM, cf.FI1, cf.FI2, currentCutPos);
                                            if (cut1 != null)
                                            {
                                                cuts.Add(cut1);
                                            }

                                        }
                                    }
                                }
                            }
                            return cuts;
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
        /// Builds one birdmouth from two connected faces, recomputing the end and side planes from
        /// the given position. It returns null when any plane, edge, vector or intersection is
        /// missing, when the side inclination exceeds 90°, or when an exception is thrown.
        /// </summary>
        private BirdMouthSimple CalculateBirdCut(IParsedElement beamM, FaceInfo fi1, FaceInfo fi2, CutPosition currentCutPos)
        {
            try
            {
                Plane endPlane = beamM.BP.GetBoundingPlaneByPosition(currentCutPos);

                Plane leftSidePlane = null;
                Plane rightSidePlane = null;
                beamM.BP.FindLeftRightSidePlanesForCutPossition(currentCutPos, ref leftSidePlane, ref rightSidePlane);

                if (endPlane != null)
                {
                    Edge connectionEdge = FaceInfo.GetConnectionEdge(fi1, fi2);

                    if (connectionEdge != default(Edge))
                    {
                        Document document = beamM.E.Document;

                        XYZ v1 = null;
                        XYZ v2 = null;

                        FaceInfo.GetVectorsOnConnectedFaces(fi1, fi2, ref v1, ref v2, document.Application.ShortCurveTolerance);

                        if (v1 != null && v2 != null)
                        {
                            // Each face centre is extended 1000 units along its face vector as a
                            // bounded line. The points where these lines meet the end plane give
                            // v3 and v4, the vectors between the cut plane and each face centre.
                            Line lineRay1 = LineUtils.NewLineBound(fi1.C, fi1.C + v1 * 1000);
                            Line lineRay2 = LineUtils.NewLineBound(fi2.C, fi2.C + v2 * 1000);

                            XYZ intersectPoint1 = lineRay1.CurvePlaneIntersection(endPlane);
                            XYZ intersectPoint2 = lineRay2.CurvePlaneIntersection(endPlane);

                            if (intersectPoint1 != null && intersectPoint2 != null)
                            {
                                XYZ v3 = intersectPoint1.GetVector(fi1.C);
                                XYZ v4 = intersectPoint2.GetVector(fi2.C);

                                // A new CutInfo typed as BirdsMouth and holding just these two
                                // faces becomes the base data of the BirdMouthSimple.
                                CutInfo res = new CutInfo();
                                res.Type = CutType.BirdsMouth;
                                res.CutFaces = new List<FaceInfo>() { fi1, fi2 };

                                XYZ normal = fi1.N;

                                Line lineIntersectFirstFacePlanes = fi1.PlaneByCenter.PlanePlaneIntersection(endPlane);
                                if (lineIntersectFirstFacePlanes != default(Line))
                                {
                                    XYZ pt1 = ProjectionUtils.GetPointProjectedWith90Deg(lineIntersectFirstFacePlanes, fi1.C);
                                    if (pt1 != null)
                                    {
                                        XYZ v1fi1 = pt1.GetVector(fi1.C);

                                        // The side inclination is measured about the normal to the
                                        // face direction and the location line. The left test then
                                        // picks which way round to measure, in the same way as the
                                        // included angle in Calculate.
                                        XYZ orientationOfSideCut = v1fi1.GetCrossProduct(beamM.LoctionLineDirection()).Normalize();

                                        double inclination = v1fi1.AngleOnPlaneTo(beamM.LoctionLineDirection(), orientationOfSideCut);

                                        if (!v1fi1.isOnTheLeftByCrossProduct(orientationOfSideCut, fi1.N))
                                            inclination = beamM.LoctionLineDirection().AngleOnPlaneTo(v1fi1, orientationOfSideCut);

                                        // Only faces inclined by at most 90° to the location line
                                        // produce a birdmouth. Anything steeper returns null.
                                        if (inclination.IsLessOrEqual(GeometryDataCalculation.HalfPi))
                                        {

                                            var birdMouth = new BirdMouthSimple(res)
                                            {
                                                Position = currentCutPos,
                                                ConnectionCurve = connectionEdge.AsCurve(),
                                                StartFace = fi1,
                                                EndFace = fi2,
                                                LeftSidePlane = leftSidePlane,
                                                RightSidePlane = rightSidePlane,
                                                StartFaceVectorFromConnection = v1,
                                                EndFaceVectorFromConnection = v2,
                                                StartFaceVectorFromCutPlane = v3,
                                                EndFaceVectorFromCutPlane = v4,
                                            };

                                            XYZ curveMiddlePoint = connectionEdge.AsCurve().GetMiddlePointOfCurve();
                                            XYZ middlePointProjection = endPlane.PointProjectionOnPlane(curveMiddlePoint);
                                            // Depth is the distance from the connection edge's
                                            // midpoint to its projection on the end plane, which
                                            // is how far the notch's inner edge lies from that
                                            // end.
                                            birdMouth.DepthOfConnectionEdgeToCutPositionSide = curveMiddlePoint.DistanceTo(middlePointProjection);

                                            // The length helper receives the partially filled
                                            // birdmouth, so the faces, vectors and planes set
                                            // above must be assigned before this call.
                                            birdMouth.CutLenght = CutParsingHelperUtils.CalculateCutLenghtByLocationLine(beamM, birdMouth);

                                            XYZ intPlusYDir = connectionEdge.AsCurve().CurvePlaneIntersection(leftSidePlane, includeFacesOutSide: true);
                                            XYZ intPlusYDirNeg = connectionEdge.AsCurve().CurvePlaneIntersection(rightSidePlane, includeFacesOutSide: true);

                                            // Width is the distance between the points where the
                                            // connection edge's curve meets the left and the right
                                            // side planes. If either intersection is missing, the
                                            // call throws and the catch returns null.
                                            birdMouth.CutWidth = intPlusYDir.DistanceTo(intPlusYDirNeg);
                                            // The distance from start is measured from the
                                            // connection edge's midpoint, not from a face centre.
                                            birdMouth.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(curveMiddlePoint, beamM.BP.StartPlaneForDistance);

                                            return birdMouth;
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

            return null;
        }

    }
}
