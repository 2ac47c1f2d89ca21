/*
 * Recognises a hip or valley rafter birdsmouth in a beam's cut and turns it into a single
 * BirdMouthHipValley with its Hundegger-style parameters. Calculate narrows the cut faces to one
 * main face perpendicular to the beam's side planes plus a connected pair of sloped faces. It then
 * checks that their edges meet at one corner and measures bevel, angles, ridge height and purlin
 * distances from that corner. Any failed check or exception restores the original face list on the
 * CutInfo and yields an empty list. BirdMouthHipValleyPossible reuses Calculate as a yes/no test.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth
{
    /// <summary>
    /// Stateless parser, so a fresh instance can be created per call, as BirdMouthHipValleyPossible
    /// does.
    /// </summary>
    public class HipValleyBirdMouthCutHundegger : ICutParser
    {
        /// <summary>
        /// Returns a list holding exactly one BirdMouthHipValley when every geometric check passes,
        /// otherwise an empty list; on success cut.CutFaces is left without the extra perpendicular
        /// faces removed below.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            // A new list over the same FaceInfo objects, kept so the face list can be put back
            // after the in-place RemoveAll further down.
            List<FaceInfo> copyCutFaces = cut.CutFaces.Select(x => x).ToList();
            try
            {
                // Only 3, 5 or 6 faces are accepted, e.g. 3 faces give one main face plus the two
                // sloped faces the later count check needs.
                if (cut.CutFaces.Count == 3 || cut.CutFaces.Count == 5 || cut.CutFaces.Count == 6)
                {
                    List<CutPosition> cutPositions = cut.HostSolidData.BF.FindCutPositions(cut.CutFaces);
                    CutPosition cutPossition = cut.Position;
                    // May replace cutPossition through ref, so every later plane lookup uses the
                    // adjusted position rather than cut.Position.
                    CutInfo.CheckIfCutGoesThrough(cut, cutPositions, ref cutPossition, true);
                    Plane planeOnFaceZero = null;
                    Plane planeOnFaceOne = null;
                    // Both side planes must be found; planeOnFaceOne is later measured as the
                    // right side and planeOnFaceZero defines the plane the bevel is measured in.
                    beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPossition, ref planeOnFaceZero, ref planeOnFaceOne);
                    if (planeOnFaceZero != null && planeOnFaceOne != null)
                    {
                        // Candidate main faces are those whose normal is at 90 degrees to the
                        // side-plane normal (within IsDoublesEqual's comparison), i.e. faces
                        // standing square to the beam sides.
                        List<FaceInfo> mainFaces = cut.CutFaces.FindAll(cf => AngleUtils.GetRealAngle(cf.N, planeOnFaceZero.Normal).IsDoublesEqual(Math.PI / 2));
                        if (!mainFaces.IsNullOrEmptyIList())
                        {
                            // The largest-area candidate becomes the main face; ties keep the
                            // first found.
                            FaceInfo mainFace = mainFaces.OrderByDescending(x => x.F.Area).FirstOrDefault();
                            if (mainFace != null)
                            {
                                if (mainFaces.Count > 0)
                                {
                                    // Every other perpendicular candidate is dropped from
                                    // cut.CutFaces itself, so they are not counted among the
                                    // sloped faces below.
                                    mainFaces.RemoveAll(x => x.GUID == mainFace.GUID);
                                    cut.CutFaces.RemoveAll(x => mainFaces.Any(f => f.GUID == x.GUID));
                                }
                                // The main face must have edges on both side planes, meaning it
                                // runs across the full beam width.
                                List<Edge> edgesOnPlaneZ = mainFace.ExtractEagesOnPlane(planeOnFaceZero);
                                List<Edge> edgesOnPlaneO = mainFace.ExtractEagesOnPlane(planeOnFaceOne);
                                if (!edgesOnPlaneZ.IsNullOrEmptyIList() && !edgesOnPlaneO.IsNullOrEmptyIList())
                                {
                                    Plane boundingPlane = beamM.BP.GetBoundingPlaneByPosition(cutPossition);
                                    if (boundingPlane != null)
                                    {
                                        Document revitDocument = beamM.E.Document;
                                        // Angle between the main face normal and the
                                        // bounding-plane normal, measured about the side-plane
                                        // normal; e.g. 0.52 rad (30 degrees) passes the next
                                        // check, while 1.75 rad (100 degrees) rejects the cut.
                                        double bevel = mainFace.N.AngleOnPlaneTo(boundingPlane.Normal, planeOnFaceZero.Normal);
                                        if (bevel < (Math.PI / 2))
                                        {
                                            List<FaceInfo> otherFaces = cut.CutFaces.FindAll(cf => (cf.GUID != mainFace.GUID));
                                            // Remaining faces are ordered by their centres along
                                            // the beam's right normal from the solid start point,
                                            // so indexes 0 and 1 are the first two across the
                                            // width.
                                            otherFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(otherFaces, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal, null);
                                            // Only 2 or 4 sloped faces are accepted, and the first
                                            // two must share an edge; with 4 faces the last two
                                            // are ignored.
                                            if ((otherFaces.Count == 2 || otherFaces.Count == 4) && FaceInfo.IsConnectedToFace(otherFaces[0], otherFaces[1]))
                                            {
                                                FaceInfo face1 = otherFaces[0];
                                                FaceInfo face2 = otherFaces[1];
                                                XYZ leftNormal = null;
                                                XYZ rightNormal = null;
                                                // Swaps face1 and face2 through ref as needed so
                                                // face1 is the left face, and returns each face's
                                                // normal; a null normal ends parsing.
                                                FaceInfo.GetAndDefineLeftRightFaceAndVector(boundingPlane.Normal, beamM.BP.Left.Normal, ref face1, ref face2, ref leftNormal, ref rightNormal, revitDocument.Application.ShortCurveTolerance);
                                                if (leftNormal != null && rightNormal != null)
                                                {
                                                    // The shared edge of the two sloped faces is the hip
                                                    // or valley line whose end point becomes the
                                                    // reference point.
                                                    Edge edgeConnection = FaceInfo.GetConnectionEdge(face1, face2);
                                                    if (edgeConnection != null)
                                                    {
                                                        // Each sloped face must meet the main face along a
                                                        // straight edge; these two lines are also the
                                                        // directions of the purlin lines built later.
                                                        Edge edge1 = FaceInfo.GetConnectionEdge(face1, mainFace);
                                                        Edge edge2 = FaceInfo.GetConnectionEdge(face2, mainFace);
                                                        if (edge1 != null && edge1.AsCurve() is Line && edge2 != null && edge2.AsCurve() is Line)
                                                        {
                                                            // The two straight edges must meet in one point,
                                                            // compared with a 0.0001 tolerance.
                                                            XYZ connectionPoint = Geometry.CurveUtils.GetConnectionPoint(edge1.AsCurve(), edge2.AsCurve(), 0.0001);
                                                            if (connectionPoint != null)
                                                            {
                                                                List<XYZ> pointsOnEdge = Geometry.CurveUtils.GetCurvePointsAll(edgeConnection.AsCurve());
                                                                if (!pointsOnEdge.IsNullOrEmptyIList())
                                                                {
                                                                    // After sorting along the negated bounding normal,
                                                                    // the last point is taken as the end of the hip or
                                                                    // valley line.
                                                                    pointsOnEdge = Geometry.PointUtils.SortPointsInDirection(pointsOnEdge, boundingPlane.Normal.Negate());
                                                                    XYZ edgePointMiddle = pointsOnEdge.Last();
                                                                    // The line between the sloped faces must end exactly
                                                                    // where their edges with the main face meet,
                                                                    // otherwise the faces do not form a single corner.
                                                                    if (Geometry.PointUtils.IsTwoPointsEqualByDoubleComparison(edgePointMiddle, connectionPoint, 0.0001))
                                                                    {
                                                                        // Main-face edge points on each side plane, sorted
                                                                        // across the beam, used for the valley purlin lines.
                                                                        List<XYZ> edgePointsFirstSorted = Geometry.PointUtils.SortPointsInDirection(EdgeUtils.GetPoints(edgesOnPlaneZ), beamM.BP.Right.Normal);
                                                                        List<XYZ> edgePointsSecondSorted = Geometry.PointUtils.SortPointsInDirection(EdgeUtils.GetPoints(edgesOnPlaneO), beamM.BP.Right.Normal);
                                                                        if (!edgePointsFirstSorted.IsNullOrEmptyIList() && !edgePointsSecondSorted.IsNullOrEmptyIList())
                                                                        {
                                                                            // Perpendicular distance from the corner to the
                                                                            // bounding plane.
                                                                            double ridgeHeight = edgePointMiddle.DistanceTo(ProjectionUtils.PointProjectionOnPlane(boundingPlane, edgePointMiddle));
                                                                            // Distance from the corner to the right side plane,
                                                                            // i.e. how far the cut centre sits from that side.
                                                                            double cutCenterDistanceFromRightSide = edgePointMiddle.DistanceTo(ProjectionUtils.PointProjectionOnPlane(planeOnFaceOne, edgePointMiddle));
                                                                            CutType cutType = CutType.HipRafterBirdsmouth;
                                                                            // If turning from the right normal to the left
                                                                            // normal about the bounding normal exceeds PI, the
                                                                            // faces open the other way and the cut is a valley;
                                                                            // e.g. 3.49 rad (200 degrees) gives valley, 2.79 rad
                                                                            // (160 degrees) stays hip.
                                                                            if (rightNormal.AngleOnPlaneTo(leftNormal, boundingPlane.Normal) > Math.PI)
                                                                            {
                                                                                cutType = CutType.ValleyRafterBirdsmouth;
                                                                            }
                                                                            // Left angle is measured in the main face plane from
                                                                            // the beam's right normal to the left face normal.
                                                                            double angleLeft = beamM.BP.Right.Normal.AngleOnPlaneTo(leftNormal, mainFace.N);
                                                                            if (cutType == CutType.ValleyRafterBirdsmouth)
                                                                            {
                                                                                // For a valley the left normal is reversed and the
                                                                                // measuring order swapped so the angle is taken from
                                                                                // the opposite side.
                                                                                angleLeft = leftNormal.Negate().AngleOnPlaneTo(beamM.BP.Right.Normal, mainFace.N);
                                                                            }
                                                                            // Right angle mirrors the left one: from the right
                                                                            // face normal to the beam's right normal, reversed
                                                                            // and swapped for a valley.
                                                                            double angleRight = rightNormal.AngleOnPlaneTo(beamM.BP.Right.Normal, mainFace.N);
                                                                            if (cutType == CutType.ValleyRafterBirdsmouth)
                                                                            {
                                                                                angleRight = beamM.BP.Right.Normal.AngleOnPlaneTo(rightNormal.Negate(), mainFace.N);
                                                                            }
                                                                            BirdMouthHipValley birdMouthHipValley = new BirdMouthHipValley(cut);
                                                                            // Distance of the corner point from the beam's start
                                                                            // plane used for distances.
                                                                            birdMouthHipValley.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(edgePointMiddle, beamM.BP.StartPlaneForDistance);
                                                                            birdMouthHipValley.Type = cutType;
                                                                            birdMouthHipValley.Position = cutPossition;
                                                                            birdMouthHipValley.Bevel = bevel;
                                                                            birdMouthHipValley.AngleLeft = angleLeft;
                                                                            birdMouthHipValley.AngleRight = angleRight;
                                                                            birdMouthHipValley.CutCenterDistanceFromRightSide = cutCenterDistanceFromRightSide;
                                                                            birdMouthHipValley.RidgeHeight = ridgeHeight;

                                                                            Line startLineLeft = null;
                                                                            Line startLineRight = null;
                                                                            // Each start line passes through a point on the main
                                                                            // face and runs along the edge between that sloped
                                                                            // face and the main face.
                                                                            if (cutType == CutType.ValleyRafterBirdsmouth)
                                                                            {
                                                                                // For a valley each line starts at the last of that
                                                                                // side's edge points in the right-normal direction.
                                                                                startLineLeft = LineUtils.NewLineUnbound(edgePointsFirstSorted.Last(), VectorUtils.GetVectorOfCurve(edge1.AsCurve()));
                                                                                startLineRight = LineUtils.NewLineUnbound(edgePointsSecondSorted.Last(), VectorUtils.GetVectorOfCurve(edge2.AsCurve()));
                                                                            }
                                                                            else
                                                                            {
                                                                                // For a hip the main face edges are cut by a plane
                                                                                // parallel to the side plane through the corner, and
                                                                                // the last intersection point across the beam
                                                                                // anchors both lines.
                                                                                List<XYZ> points = Geometry.PointUtils.SortPointsInDirection(IntersectionUtils.CurvePlaneIntersection(mainFace.EdgesAll.Select(x => x.AsCurve()).ToList(), PlaneUtils.NewPlane(planeOnFaceZero.Normal, edgePointMiddle), true), beamM.BP.Right.Normal);
                                                                                startLineLeft = LineUtils.NewLineUnbound(points.Last(), VectorUtils.GetVectorOfCurve(edge1.AsCurve()));
                                                                                startLineRight = LineUtils.NewLineUnbound(points.Last(), VectorUtils.GetVectorOfCurve(edge2.AsCurve()));
                                                                            }
                                                                            if (startLineLeft != null && startLineRight != null)
                                                                            {
                                                                                // Purlin values are the perpendicular distances from
                                                                                // the corner point to each start line.
                                                                                birdMouthHipValley.PurlinLeft = edgePointMiddle.DistanceTo(ProjectionUtils.GetPointProjectedWith90Deg(startLineLeft, edgePointMiddle));
                                                                                birdMouthHipValley.PurlinRight = edgePointMiddle.DistanceTo(ProjectionUtils.GetPointProjectedWith90Deg(startLineRight, edgePointMiddle));
                                                                                return new List<ICut>()
                                                                                {
                                                                                    birdMouthHipValley,
                                                                                };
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
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Reached on every failed check or caught exception, so the CutInfo leaves with its
            // original face list.
            cut.CutFaces = copyCutFaces;
            return new List<ICut>();
        }

        /// <summary>
        /// Runs the full Calculate and reports whether it produced a cut; when it does,
        /// cut.CutFaces keeps the reduced face list Calculate left behind.
        /// </summary>
        public static bool BirdMouthHipValleyPossible(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                HipValleyBirdMouthCutHundegger birdMouthHipValleyParser = new HipValleyBirdMouthCutHundegger();
                return !birdMouthHipValleyParser.Calculate(beamM, cut).IsNullOrEmptyIList();
            }
            catch
            {

            }
            // Any exception thrown while building or running the parser counts as not possible.
            return false;
        }
    }
}
