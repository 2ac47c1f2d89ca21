/*
 * Recognises a one-sided hip or valley birdsmouth from two planar cut faces on a beam and turns it
 * into a single BirdMouthHipValley cut. CalculateInitialInfo checks the face pair against the
 * beam's bounding planes and picks a position plane, an angle plane, a main face and a bevel
 * angle, or returns null. Calculate then measures the lowest point of the main face's edges on the
 * angle plane to get the distance from start, ridge height, orientation, right angle and purlin
 * depth. Any rejected geometry or thrown exception ends in an empty list, so callers always get a
 * list back.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.BirdMouths.HipValleyBirdMouth
{
    /// <summary>
    /// Cut parser for a one-sided hip or valley birdsmouth; it keeps no state between calls.
    /// </summary>
    public class HipValleyOneSideBirdMouthCutHundegger : ICutParser
    {
        /// <summary>
        /// Returns one cut when every geometric check passes, otherwise an empty list.
        /// CalculateInitialInfo may overwrite cut.Position as a side effect, and that value is then
        /// copied into the result.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Null here means the face pair was not recognised, and the method falls through
                // to the empty list.
                var initialInfo = CalculateInitialInfo(beamM, cut);
                if (initialInfo != null)
                {
                    // Beam plane facing opposite the angle plane; its edges on the main face give
                    // the side of the notch used for the purlin depth.
                    var planeToFindForOrientation = beamM.BP.FindPlaneByNormal(initialInfo.AnglePlane.Normal.Negate());

                    // Angle from the main face normal to the position-plane normal, measured on
                    // the angle plane; it decides the joint orientation below.
                    var angF = initialInfo.MainFI.N.AngleOnPlaneTo(initialInfo.PositionPlane.Normal,
                        initialInfo.AnglePlane.Normal);

                    var fi = initialInfo.MainFI;

                    var edgesWithPlaneAngleOnWorkingFace = fi.ExtractEagesOnPlane(initialInfo.AnglePlane);
                    var edgesWithPlaneSideOnWorkingFace = fi.ExtractEagesOnPlane(planeToFindForOrientation);

                    // Both edge sets must exist on the main face, otherwise no cut is produced.
                    if (!edgesWithPlaneAngleOnWorkingFace.IsNullOrEmptyIList() &&
                        !edgesWithPlaneSideOnWorkingFace.IsNullOrEmptyIList())
                    {
                        var pointsWithPlaneAngleOnWorkingFace =
                            edgesWithPlaneAngleOnWorkingFace.GetEdgesAsCurves().GetPointsOfCurves();

                        if (!pointsWithPlaneAngleOnWorkingFace.IsNullOrEmptyIList())
                        {
                            // After sorting along the negated position-plane normal, the last
                            // point is taken as the lowest point of the notch.
                            pointsWithPlaneAngleOnWorkingFace =
                                pointsWithPlaneAngleOnWorkingFace.SortPointsInDirection(
                                    initialInfo.PositionPlane.Normal.Negate());
                            XYZ pointWithMinimumHeight = pointsWithPlaneAngleOnWorkingFace.Last();
                            // Nudges the point 0.001 model units toward the beam's right side
                            // before any measuring.
                            pointWithMinimumHeight += 0.001 * beamM.BP.Right.Normal;

                            VectorDirection orientationOfJoints = VectorDirection.Right;

                            // Example: angF = 1.2 rad gives Left, while 2.0 rad or exactly π/2
                            // keeps Right.
                            if (angF < PI / 2.0)
                                orientationOfJoints = VectorDirection.Left;

                            if (pointWithMinimumHeight != null)
                            {
                                double distance = CutParsingHelperUtils.DistanceFromStart(pointWithMinimumHeight, beamM.BP.StartPlaneForDistance);
                                // Perpendicular distance from the low point to the position plane,
                                // since the point is measured against its own projection onto that
                                // plane.
                                double heightOfCut =
                                    pointWithMinimumHeight.DistanceTo(
                                        initialInfo.PositionPlane.PointProjectionOnPlane(pointWithMinimumHeight));

                                // Extends the connection line by 1,000,000 units each way so that
                                // the plane intersections are found even when they lie beyond the
                                // original segment.
                                var unBoundConnLine = initialInfo.ConnectionLine.LengthenLine(1000000, 1000000);
                                var pointVonAnglePlane = unBoundConnLine.CurvePlaneIntersection(initialInfo.AnglePlane);
                                var pointVonPositionPlane = unBoundConnLine.CurvePlaneIntersection(planeToFindForOrientation);
                                // Vector from where the connection line meets the angle plane to
                                // where it meets the opposite plane.
                                var twoPointsAsVector = pointVonAnglePlane.GetVector(pointVonPositionPlane);

                                var type = CutType.HipRafterBirdsmouth;

                                // Angle from the beam's right normal to that vector, measured on
                                // the main face plane.
                                var angRight = beamM.BP.Right.Normal.AngleOnPlaneTo(twoPointsAsVector, fi.N);

                                // An angle of exactly π/2 within tolerance is neither hip nor
                                // valley, so no cut is returned.
                                if (!angRight.IsDoublesEqual(PI / 2.0))
                                {
                                    // Example: angRight = 2.0 rad marks a valley, and the angle is
                                    // then remeasured from the vector to the negated right normal;
                                    // 1.2 rad stays a hip with the angle unchanged.
                                    if (angRight > PI / 2.0)
                                    {
                                        type = CutType.ValleyRafterBirdsmouth;
                                        angRight = twoPointsAsVector.AngleOnPlaneTo(beamM.BP.Right.Normal.Negate(), fi.N);
                                    }

                                    var bmCut = new BirdMouthHipValley(cut);

                                    bmCut.OneSided = true;
                                    bmCut.Orientation = orientationOfJoints;
                                    bmCut.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(pointWithMinimumHeight, beamM.BP.StartPlaneForDistance);
                                    bmCut.Type = type;
                                    bmCut.Position = cut.Position;
                                    bmCut.Bevel = initialInfo.BevelAngle;
                                    bmCut.AngleRight = angRight;
                                    // A one-sided cut is given no centre offset from the right
                                    // side.
                                    bmCut.CutCenterDistanceFromRightSide = 0;
                                    bmCut.RidgeHeight = heightOfCut;

                                    var pointsWithPlaneAngleOnWorkingFaceSortedV3 =
                                        edgesWithPlaneAngleOnWorkingFace.GetPoints().SortPointsInDirection(beamM.BP.Right.Normal);
                                    var pointsWithPlaneSideOnWorkingFaceSortedV3 =
                                        edgesWithPlaneSideOnWorkingFace.GetPoints().SortPointsInDirection(beamM.BP.Right.Normal);

                                    // Builds an unbounded line through the side-edge point
                                    // farthest from the low point, running parallel to the
                                    // connection line.
                                    var line = edgesWithPlaneSideOnWorkingFace.GetPoints().GetMostDistantPoint(pointWithMinimumHeight).
                                        NewLineUnbound(initialInfo.ConnectionLine.GetVectorOfCurve());

                                    // Purlin depth is the perpendicular distance from the low
                                    // point to that line.
                                    bmCut.PurlinRight = pointWithMinimumHeight.DistanceTo(line
                                        .GetPointProjectedWith90Deg(pointWithMinimumHeight));

                                    // A one-sided notch has a single depth, so the left value
                                    // copies the right one.
                                    bmCut.PurlinLeft = bmCut.PurlinRight;

                                    return new List<ICut>()
                                    {
                                        bmCut
                                    };
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            // Reached when any check fails or any exception is swallowed above.
            return new List<ICut>();
        }

        /// <summary>
        /// Validates the two cut faces and derives the planes, vectors and bevel that Calculate
        /// needs. It returns null unless every nested condition holds.
        /// </summary>
        internal static OneSidedBirdInitialInfo CalculateInitialInfo(IParsedElement beam, CutInfo cut)
        {
            OneSidedBirdInitialInfo initialInfo = null;

            // Only exactly two planar faces are handled.
            if (cut.CutFaces.All(f => f.F is PlanarFace) && cut.CutFaces.Count == 2)
            {
                var connectionEdge = FaceInfo.GetConnectionEdge(cut.CutFaces[0], cut.CutFaces[1]);

                if (connectionEdge != null && connectionEdge.AsCurve() is Line)
                {
                    var connectionLine = connectionEdge.AsCurve() as Line;
                    var projEdgeOnLeft = connectionEdge.AsCurve().CurveProjectionOnPlane(beam.BP.Left);

                    // Rejects a connection line that is parallel, in either direction, to any
                    // side-plane normal within 0.0001.
                    if (!beam.BP.SidePlanes.Any(x => x.Normal.IsVectorsEqualAnySideByPointCompare(connectionLine.GetVectorOfCurve(), 0.0001)))
                    {
                        // The line is made effectively unbounded for the face and plane
                        // intersection tests below.
                        var connectionEdgeUnbound = connectionLine.LengthenLine(1000000, 1000000);

                        // пересекает ли линия какие либо грани
                        if (!CutParsingHelperUtils.IsLineIntersectingAnyFaceNotOnEdge(connectionEdgeUnbound, beam.Faces))
                        {
                            // определения плоскости импоста
                            var intersectigPlanesByConnectioEdge = beam.BP.FindIntersectingPlanes(connectionEdgeUnbound, true, true);

                            // плоскости должны быть параллельно друг другу
                            if (intersectigPlanesByConnectioEdge.Count == 2 && intersectigPlanesByConnectioEdge[0].Item2.Normal.IsTwoPointsEqualByDoubleComparison(intersectigPlanesByConnectioEdge[1].Item2.Normal.Negate(), 0.0001))
                            {
                                // условие ищет какую плоскость ставить по углу среза, для этого ищем вектора перпендикулярные
                                // FaceInfo.GetConnectionEdge и перпендикулярные угловым плоскостям
                                FaceInfo fiL = cut.CutFaces[0];
                                FaceInfo fiR = cut.CutFaces[1];

                                XYZ vonCopFliL = null;
                                XYZ vonCopFliR = null;

                                // Fills both vectors by ref, using the document's short-curve
                                // tolerance.
                                FaceInfo.GetVectorsOnConnectedFaces(fiL, fiR, ref vonCopFliL, ref vonCopFliR, beam.E.Document.Application.ShortCurveTolerance);

                                // Rays 1,000,000 units long from each face centre, along its
                                // normal and along its in-face vector, show which beam planes each
                                // face points toward.
                                var lin1 = LineUtils.NewLineBound(cut.CutFaces[0].C, cut.CutFaces[0].C + cut.CutFaces[0].N * 1000000);
                                var lin2 = LineUtils.NewLineBound(cut.CutFaces[1].C, cut.CutFaces[1].C + cut.CutFaces[1].N * 1000000);
                                var lin3 = LineUtils.NewLineBound(cut.CutFaces[0].C, cut.CutFaces[0].C + vonCopFliL * 1000000);
                                var lin4 = LineUtils.NewLineBound(cut.CutFaces[1].C, cut.CutFaces[1].C + vonCopFliR * 1000000);

                                var iL1 = beam.BP.FindIntersectingPlanes(lin1, true, true);
                                var iL2 = beam.BP.FindIntersectingPlanes(lin2, true, true);

                                iL1.AddRange(beam.BP.FindIntersectingPlanes(lin3, true, true));
                                iL2.AddRange(beam.BP.FindIntersectingPlanes(lin4, true, true));

                                var iL1V = beam.BP.FindIntersectingPlanes(lin3, true, true);
                                var iL2V = beam.BP.FindIntersectingPlanes(lin4, true, true);
                                if (iL1.Count > 0 && iL2.Count > 0)
                                {
                                    // Left and Right positions are dropped, so the position plane
                                    // can only come from the other positions.
                                    iL1.RemoveAll(x => x.Item1 == CutPosition.Left || x.Item1 == CutPosition.Right);
                                    iL2.RemoveAll(x => x.Item1 == CutPosition.Left || x.Item1 == CutPosition.Right);

                                    // Keeps the first hit per position, so a plane struck by both
                                    // rays of one face counts once.
                                    iL1 = iL1.GroupBy<Tuple<CutPosition, Plane, XYZ>, CutPosition>(p => p.Item1).Select(g => g.First()).ToList();
                                    iL2 = iL2.GroupBy<Tuple<CutPosition, Plane, XYZ>, CutPosition>(p => p.Item1).Select(g => g.First()).ToList();

                                    // Planes crossed by the connection line itself cannot be the
                                    // position plane.
                                    iL1.RemoveAll(x => intersectigPlanesByConnectioEdge.Any(y => y.Item1 == x.Item1));
                                    iL2.RemoveAll(x => intersectigPlanesByConnectioEdge.Any(y => y.Item1 == x.Item1));

                                    // The position plane must be the one plane hit by both faces;
                                    // zero or several matches give null.
                                    var common = iL1.FindAll(x => iL2.Find(y => y.Item1 == x.Item1) != null);
                                    if (common.Count == 1)
                                    {
                                        // The common plane's normal must match a side plane of the
                                        // beam.
                                        if (beam.BP.SidePlanes.Any(x => common[0].Item2.Normal.IsTwoPointsEqual(x.Normal)))
                                        {

                                            var plane1 = common[0].Item2;
                                            // The angle plane is the beam plane at 90° to the
                                            // position plane, chosen with respect to the right
                                            // plane.
                                            var plane2 = beam.BP.FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(plane1);

                                            var von1Fli = vonCopFliL.GetVectorOnPlane(plane2);
                                            var von1Fri = vonCopFliR.GetVectorOnPlane(plane2);
                                            var vn1 = plane1.Normal;
                                            var vn2 = plane2.Normal;

                                            // When the helper reports true, the raw vectors are
                                            // swapped as well, so they stay paired with the
                                            // reordered faces and projected vectors.
                                            if (CutsRecognizeUtils.GetAndDefineLeftRightSides(vn1, vn2, ref fiL, ref fiR, ref von1Fli, ref von1Fri))
                                            {
                                                PointUtils.SwapPoints(ref vonCopFliL, ref vonCopFliR);
                                            }

                                            var angF = von1Fli.AngleOnPlaneTo(von1Fri, vn2);

                                            // The projected face vectors must be perpendicular on
                                            // the angle plane, otherwise null is returned.
                                            if (angF.IsDoublesEqual(PI / 2.0))
                                            {
                                                // At least one raw vector must equal its projection,
                                                // meaning it already lies in the angle plane.
                                                if (vonCopFliL.IsTwoPointsEqual(von1Fli) || vonCopFliR.IsTwoPointsEqual(von1Fri))
                                                {
                                                    XYZ vecR = vonCopFliL.IsTwoPointsEqual(von1Fli) ? von1Fli : von1Fri;
                                                    // The main face is the one whose normal equals the
                                                    // chosen in-plane vector; otherwise the right face
                                                    // is used.
                                                    FaceInfo mainFi = fiL.N.IsTwoPointsEqual(vecR) ? fiL : fiR;

                                                    XYZ v1 = vn1;
                                                    XYZ v2 = vecR;

                                                    var result = CutsRecognizeUtils.GetAndDefineLeftRightVectors(vn1, vn2, ref v1, ref v2);

                                                    // Bevel is the angle on the angle plane between the
                                                    // position-plane normal and the in-plane vector,
                                                    // taken after the helper has possibly reordered
                                                    // them.
                                                    var angBevel = AngleUtils.GetAngleOnPlane(v1, v2, vn2);

                                                    // Accepts only a bevel strictly between 0 and π/2
                                                    // with tolerance, for example 0.6 rad; 0 or π/2
                                                    // gives null.
                                                    if (angBevel < PI / 2.0 && !angBevel.IsDoublesEqual(PI / 2.0) && !angBevel.IsDoublesEqual(0))
                                                    {
                                                        // Writes the recognised position back into the
                                                        // shared CutInfo before returning.
                                                        cut.Position = common[0].Item1;

                                                        initialInfo = new OneSidedBirdInitialInfo()
                                                        {
                                                            MainFI = mainFi,
                                                            FL = fiL,
                                                            FR = fiR,
                                                            ConnectionLine = connectionLine,
                                                            VonFL = vonCopFliL,
                                                            VonFR = vonCopFliR,
                                                            VonFLP = von1Fli,
                                                            VonFRP = von1Fri,
                                                            VForBevel = vonCopFliL.IsTwoPointsEqual(von1Fli) ? von1Fli : von1Fri,
                                                            PositionPlane = plane1,
                                                            AnglePlane = plane2,
                                                            BevelAngle = angBevel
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
            // Null unless every check above passed.
            return initialInfo;
        }
    }
}
