/*
 * Turns the seat cuts found by a general parser into finished BTL seat cuts for a beam, and falls
 * back to other strategies when that parser gives too little. Calculate first asks the injected
 * general parser. Any cut whose rotation is square but whose bevel is not is replaced by one
 * rebuilt in CalculateAngledNotFullWidthSeatCut, and that same angled routine is used alone when
 * the general parser finds nothing. When profile cuts are enabled and faces remain unexplained, a
 * non-empty ProfileContourParser result takes precedence. The remaining cuts then get their angle,
 * length, depths, insertion points and distances filled in, and CalculateAdditionToLengthen
 * stretches cuts that lack one side face.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.BTL
{
    public class SeatCutParserBTL : ICutParser
    {
        /// <summary>
        /// Starndard parser for sheated cutes
        /// </summary>
        ICutParser _generalSeatCutParser;

        /// <summary>
        /// Conutour Sheat cut parser
        /// </summary>
        public ICutParser ProfileContourParser { get; set; }

        /// <summary>
        /// Set once by the constructor; enables the contour fallback in Calculate.
        /// </summary>
        bool _tryProfileCut = false;

        /// <summary>
        /// Creates a new instance of <see cref="SeatCutParserBTL"/>
        /// </summary>
        public SeatCutParserBTL(ICutParser generalSeatCutParser, bool tryProfileCut = false)
        {
            _generalSeatCutParser = generalSeatCutParser;
            _tryProfileCut = tryProfileCut;
        }


        /// <summary>
        /// Calculates the seat cuts
        /// </summary>
        public List<ICut> Calculate(IParsedElement beamM, BelveTra.GeometryAnalyzer.Models.CutInfo cut) 
        {
            // Any exception anywhere in this pipeline is swallowed and an empty list is returned,
            // so callers get a list from here rather than a throw.
            try
            {
                var seatCutList = _generalSeatCutParser.Calculate(beamM, cut);

                if (!seatCutList.IsNullOrEmptyIList())
                {
                    for (int i = 0; i < seatCutList.Count; i++)
                    {
                        if (seatCutList[i] is SeatCut sc)
                        {
                            // es is the angle of the centre face normal against the right side
                            // normal, measured on the left side plane. bevel is the angle of the
                            // cut position plane normal against the centre face normal, measured
                            // on the right side plane. Both default to a right angle when there is
                            // no centre face, which makes the test below fail and leaves the cut
                            // untouched.
                            var es = (sc.CenterFace != null) ?  sc.CenterFace.N.GetAngleOnPlane(beamM.BP.Right.Normal, sc.LeftSidePlane.Normal, false, false, false) : System.Math.PI / 2;
                            var bevel = (sc.CenterFace != null) ? sc.CutPositionPlane.Normal.GetAngleOnPlane(sc.CenterFace.N, beamM.BP.Right, false, true, false) : System.Math.PI / 2;

                            // A square rotation with a tilted bevel is replaced in the list by the
                            // angled rebuild; if that rebuild yields nothing, the original cut
                            // stays in place.
                            if (es.IsAngle90() && !bevel.IsAngle90())
                            {
                                seatCutList[i] = RecalculateForBevel(beamM, sc, cut);
                            }
                        }
                    }
                }


                // Fallback when the general parser gives nothing: the angled result is copied into
                // a new list and returned at once. This skips both the contour attempt and the
                // post-processing below, since those cuts already carry their computed values.
                if (seatCutList.IsNullOrEmptyIList())
                {
                    seatCutList = CalculateAngledNotFullWidthSeatCut(beamM, cut);

                    if (!seatCutList.IsNullOrEmptyIList())
                    {
                        List<ICut> seatCutListResult = new List<ICut>();
                        foreach (var item in seatCutList)
                        {
                            seatCutListResult.Add(item);
                        }
                        return seatCutListResult;
                    }
                }

                if (_tryProfileCut)
                {
                    // Counts how many of the cut's faces the parsed seat cuts already account for.
                    // For example, a cut with 5 faces whose seat cuts cover 3 leaves 2
                    // unexplained, so the contour parser is tried; covering 4 leaves 1, and it is
                    // not.
                    var seatCutListCount = seatCutList != null ? seatCutList.Sum(x => x.CutData.AllFaces.Count) : 0;
                    if (seatCutList.IsNullOrEmptyIList() || cut.AllFaces.Count - seatCutListCount > 1)
                    {
                        var seatCutListByContours = ProfileContourParser?.Calculate(beamM, cut);
                        if (!seatCutListByContours.IsNullOrEmptyIList())
                        {
                            // A non-empty contour result wins outright over the general seat cuts.
                            return seatCutListByContours;
                        }
                    }
                }

                if (!seatCutList.IsNullOrEmptyIList())
                {
                    List<ICut> seatCutListResult = new List<ICut>();

                    // Items that are not SeatCut are dropped from the result.
                    foreach (var item in seatCutList)
                    {
                        if (item is SeatCut sc)
                        {
                            // Cuts rebuilt by RecalculateForBevel already hold their final angles
                            // and distances, so they pass through unchanged.
                            if (sc.Recalculated)
                            {
                                seatCutListResult.Add(sc);
                                continue;
                            }

                            var dirAngle = sc.LeftSideCenterFaceCurve.GetVectorOfCurve();
                            // Angle is the direction of the left side curve measured against the
                            // left side normal on the centre face plane; without a centre face it
                            // falls back to a right angle.
                            sc.Angle = sc.CenterFace != null ? dirAngle.GetAngleOnPlane(beamM.BP.Left.Normal, sc.CenterFace.N, false, false, true) : System.Math.PI / 2;

                            // Scales the length by the sine of that angle: at a right angle it
                            // stays the same, and at 30 degrees a length of 200 becomes 100.
                            // Running this again on the same object would shrink the length again.
                            sc.CutLenght = sc.CutLenght * System.Math.Sin(sc.Angle);


                            var es = (sc.CenterFace != null) ? sc.CenterFace.N.GetAngleOnPlane(beamM.BP.Right.Normal, sc.LeftSidePlane.Normal, false, false, false) : System.Math.PI / 2;
                            sc.RotationAngle = es;

                            // Depth is taken from the depth point only when the general parser
                            // left it at zero.
                            if (DoubleUtilities.IsDoublesEqual(sc.CutDepth, 0) && sc.DepthPoint != null) sc.CutDepth = sc.DepthPoint.DistanceTo(sc.CutPositionPlane);

                            // For a rotated cut, the depth is measured again for each side, from
                            // the start point of each side curve to its projection on the cut
                            // position plane, so the left and opposite depths can differ.
                            if (!sc.RotationAngle.IsDoublesEqual(System.Math.PI / 2))
                            {
                                XYZ point = CurveUtils.GetEndPoint(sc.LeftSideCenterFaceCurve, 0);
                                sc.CutDepth = point.DistanceTo(ProjectionUtils.PointProjectionOnPlane(sc.CutPositionPlane, point));

                                XYZ pointop = CurveUtils.GetEndPoint(sc.RightSideCenterFaceCurve, 0);
                                sc.CutDepthOp = pointop.DistanceTo(ProjectionUtils.PointProjectionOnPlane(sc.CutPositionPlane, pointop));
                            }

                            // Insertion points start at the first endpoint of the side curves on
                            // the cut position, or of the plain side curves when those are null.
                            sc.InsertionPoint = CurveUtils.GetEndPoint(sc.LeftSideCenterFaceCurveOnCutPosition ?? sc.LeftSideCenterFaceCurve, 0);
                            sc.InsertionPointOp = CurveUtils.GetEndPoint(sc.RightSideCenterFaceCurveOnCutPosition ?? sc.RightSideCenterFaceCurve, 0);

                            #region ProjectInsertionPointsToCenterNormal

                            // Each insertion point is moved along the centre face normal until it
                            // meets the cut position plane; if the line misses the plane, the
                            // earlier point is kept.
                            if (sc.CenterFace != null)
                            {
                                #region Left
                                {
                                    var newline = sc.InsertionPoint.NewLine(sc.CenterFace.N, false);

                                    var planeResult = sc.CutPositionPlane.Intersect(newline, true);
                                    if (planeResult != null)
                                    {
                                        sc.InsertionPoint = planeResult;
                                    }
                                }
                                #endregion

                                #region Right
                                {
                                    var newline = sc.InsertionPointOp.NewLine(sc.CenterFace.N, false);

                                    var planeResult = sc.CutPositionPlane.Intersect(newline, true);
                                    if (planeResult != null)
                                    {
                                        sc.InsertionPointOp = planeResult;
                                    }
                                }
                                #endregion
                            }


                            #endregion


                            // These distances are measured from the beam's start reference plane,
                            // while DistanceFromEnd1 uses the end plane and prefers the plain
                            // right side curve.
                            sc.DistanceFromStart1 = sc.InsertionPoint.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                            sc.DistanceFromStartOp = sc.InsertionPointOp.DistanceFromStart(beamM.BP.StartPlaneForDistance);
                            sc.DistanceFromStartByCenter = sc.DepthPoint.DistanceFromStart(beamM.BP.StartPlaneForDistance);

                            sc.DistanceFromEnd1 = CurveUtils.GetEndPoint(sc.RightSideCenterFaceCurve ?? sc.RightSideCenterFaceCurveOnCutPosition, 0).DistanceFromStart(beamM.BP.EndPlaneForDistance);


                            // Lengthening applies only to a two-face cut with exactly one side
                            // face present; the length is then extended toward the beam side plane
                            // on the side that lacks a face.
                            if (sc.CutData != null &&
                                sc.CutData.CutFaces != null &&
                                sc.CutData.CutFaces.Count == 2 &&
                                sc.CenterFace != null &&
                                sc.LeftSideCenterFaceCurve != null &&
                                sc.RightSideCenterFaceCurve != null && ((sc.LeftFace != null && sc.RightFace == null) || (sc.LeftFace == null && sc.RightFace != null))
                                )
                            {
                                // On the left, the added length is subtracted from
                                // DistanceFromStart1; on the right, it is added to
                                // DistanceFromStartOp.
                                if (sc.LeftFace == null)
                                {
                                    var lefSidePlane = beamM.BP.Left;
                                    var dirToSide = sc.CenterFace.C.GetVector(sc.LeftSideCenterFaceCurve.MiddlePoint());
                                    var endCurve = sc.LeftSideCenterFaceCurve;

                                    var lengthetLength = CalculateAdditionToLengthen(dirToSide, lefSidePlane, endCurve);

                                    if (!lengthetLength.IsDoublesEqual(0))
                                    {
                                        sc.CutLenght += lengthetLength;
                                        sc.DistanceFromStart1 -= lengthetLength;
                                    }
                                }
                                else if (sc.RightFace == null)
                                {
                                    var rightSidePlane = beamM.BP.Right;
                                    var dirToSide = sc.CenterFace.C.GetVector(sc.RightSideCenterFaceCurve.MiddlePoint());
                                    var endCurve = sc.RightSideCenterFaceCurve;

                                    var lengthetLength = CalculateAdditionToLengthen(dirToSide, rightSidePlane, endCurve);

                                    if (!lengthetLength.IsDoublesEqual(0))
                                    {
                                        sc.CutLenght += lengthetLength;
                                        sc.DistanceFromStartOp +=  lengthetLength;
                                    }
                                }
                            }


                            seatCutListResult.Add(sc);
                        }

                    }

                    return seatCutListResult;
                }
            }
            catch { }

            return new List<ICut>();
        }



        /// <summary>
        /// Recalculates for bevel
        /// </summary>
        private SeatCut RecalculateForBevel(IParsedElement beamM, SeatCut sc, CutInfo cut)
        {
            // Returns the first angled cut, marked Recalculated so that the later loop in
            // Calculate keeps it as built. If the angled routine gives nothing or throws, the
            // original cut comes back unchanged.
            try
            {
                var seatCutListByAngle = CalculateAngledNotFullWidthSeatCut(beamM, cut);
                if (!seatCutListByAngle.IsNullOrEmptyIList())
                {
                    sc = seatCutListByAngle.FirstOrDefault() as SeatCut;
                    sc.Recalculated = true;
                }
            }
            catch (System.Exception ex) {System.Diagnostics.Debug.WriteLine(ex); }


            return sc;
        }


        /// <summary>
        /// Calculate how additionl leghts must be added for Start-Shoe
        /// </summary>
        private double CalculateAdditionToLengthen(XYZ dirToSide, Plane sidePlane, Curve endCurve)
        {
            // Checks both endpoints of the side curve against the beam side plane. Each endpoint
            // not in front of the plane contributes its distance to it along dirToSide, and the
            // larger of the two is returned. Example: one endpoint in front (0) and one 12 behind
            // gives 12. Zero means no extension, including when an exception occurs.
            double lengthetLength = 0;

            try
            {
                var endPoint1  = endCurve.EndPoint(0);
                var endPoint2 = endCurve.EndPoint(1);

                var ptvLeft1 = endPoint1.IsPointInFrontOfPlane(sidePlane);
                var ptvLeft2 = endPoint2.IsPointInFrontOfPlane(sidePlane);

                if (!ptvLeft1 || !ptvLeft2)
                {
                    double distance1 = 0;
                    double distance2 = 0;

                    if (!ptvLeft1) distance1 = endPoint1.DistanceTo(sidePlane, dirToSide);
                    if (!ptvLeft2) distance2 = endPoint2.DistanceTo(sidePlane, dirToSide);

                    if (!distance1.IsDoublesEqual(0) || !distance2.IsDoublesEqual(0))
                    {
                        lengthetLength = (distance1 > distance2) ? distance1 : distance2;
                    }
                }

            }
            catch { }


            return lengthetLength;
        }

        /// <summary>
        /// Calculates the seat cut for not full width angled cut 
        /// </summary>
        private List<ICut> CalculateAngledNotFullWidthSeatCut(IParsedElement beamM, BelveTra.GeometryAnalyzer.Models.CutInfo cutInfo)
        {
            // Builds at most one seat cut; an empty list means the faces do not fit the pattern, a
            // lookup failed, or the bevel is zero.
            List <ICut> cutList = new List<ICut>();

            try
            {
                // Accepts only 2 or 3 perpendicular connected faces, at least one of which is
                // parallel to the beam's left side in either direction.
                if (FaceInfo.CheckIfConnectedFacesArePerpendicular(cutInfo.CutFaces) && cutInfo.CutFaces.Any(cf => cf.N.AreEqualInAnyDirection(beamM.BP.Left)) && (cutInfo.CutFaces.Count == 2 || cutInfo.CutFaces.Count == 3))
                {
                    // Reorders the caller's face list in place, along the right side normal from
                    // the solid start, so the seat face found next is the first face in that order
                    // that is not parallel to the left side.
                    cutInfo.CutFaces = FaceInfo.OrderFacesByDirectionByFaceCenterCorrect(cutInfo.CutFaces, beamM.Start_P_by_Solids(), beamM.BP.Right.Normal);
                    FaceInfo setCutFace = cutInfo.CutFaces.Find(cf => !cf.N.AreEqualInAnyDirection(beamM.BP.Left));

                    if (setCutFace != null)
                    {
                        if (setCutFace.EdgesAllAsCurves.AreCurvesPerpendicular())
                        {
                            // The cut position plane is a beam side plane picked from the seat
                            // face normal, and the left and right side planes are then found
                            // relative to it; if any of these lookups fails, no cut is built.
                            var cutPositionPlane = beamM.BP.FindSidePlaneBySmallestAngleToDir(setCutFace.N, beamM.BP.Right.Normal);

                            if (cutPositionPlane != null)
                            {
                                var cutPosition = beamM.BP.FindPositionByNormal(cutPositionPlane.Normal);

                                if (cutPosition != Enums.CutPosition.Undefined)
                                {
                                    Plane pLeftSide = null;
                                    Plane pRightSide = null;

                                    beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref pLeftSide, ref pRightSide);

                                    if (pLeftSide != null && pRightSide != null)
                                    {
                                        // The seat face's distinct edge points are ordered along
                                        // the right normal, then projected onto a plane through
                                        // the first of them with the left normal, and sorted along
                                        // the right side normal. The last projected point becomes
                                        // both the insertion point and the depth point.
                                        var pointst = PointUtils.GetDistinctPoints(EdgeUtils.GetPoints(setCutFace.EdgesAll)).OrderPoints(beamM.BP.Right.Normal);

                                        Plane pt = pointst.FirstOrDefault().NewPlane(beamM.BP.Left.Normal);

                                        List<XYZ> pointsProj = PointExtensions.GetDistinctPoints(pt.Project(pointst)).ToList().SortPointsInDirection(pRightSide.Normal);

                                        // ptPlaneEnd passes through the last projected point
                                        // facing the right side, and ptPlaneFirst through the
                                        // first projected point facing the left side.
                                        Plane ptPlaneEnd = pointsProj.LastOrDefault().NewPlane(pRightSide.Normal);

                                        Plane ptPlaneFirst = pointsProj.FirstOrDefault().NewPlane(pLeftSide.Normal);

                                        // The two most distant points on the end plane, sorted
                                        // along the right normal, give pSL and pSR, whose spacing
                                        // is the cut length. Their projections on the first plane
                                        // give pLP and pLPo, so these four points outline the seat
                                        // face.
                                        var pointsProjO = PointUtils.GetDistinctPoints(ProjectionUtils.PointsProjectionOnPlane(ptPlaneEnd, pointst)).GetMostDistantTwoPoints();

                                        if (!pointsProjO.IsNullOrEmptyIList())
                                        {
                                            pointsProjO = pointsProjO.SortPointsInDirection(beamM.BP.Right.Normal);

                                            var pSL = pointsProjO[0];
                                            var pSR = pointsProjO[1];

                                            var pointsProjFirst = ProjectionUtils.PointsProjectionOnPlane(ptPlaneFirst, pointsProjO);
                                            var pLP = pointsProjFirst[0];
                                            var pLPo = pointsProjFirst[1];

                                            // The new cut holds only the seat face in its CutData.
                                            // The on-position side curves are built by casting
                                            // lines from each corner along the face normal
                                            // flattened onto the right side plane, and joining the
                                            // points where they hit the cut position plane.
                                            SeatCut sCut = new SeatCut(new CutInfo() { CutFaces = new List<FaceInfo>() { setCutFace } })
                                            {
                                                Type = Enums.CutType.SeatCut,
                                                Position = cutPosition,
                                                CutPositionPlane = cutPositionPlane,
                                                LeftSidePlane = pLeftSide,
                                                RightSidePlane = pRightSide,
                                                CenterFace = setCutFace,
                                                CutLenght = pSL.DistanceTo(pSR),
                                                TopSideCenterFaceCurve = pLP.NewLineBound(pLPo),
                                                BottomSideCenterFaceCurve = pSL.NewLineBound(pSR),
                                                InsertionPoint = pointsProj.LastOrDefault(),
                                                DistanceFromStart1 = pointsProj.LastOrDefault().DistanceFromStart(beamM.BP.StartPlaneForDistance),
                                                DistanceFromReferenceSide = pointsProj.LastOrDefault().DistanceTo(pRightSide, false),
                                                DepthPoint = pointsProj.LastOrDefault(),
                                                CutWidth = pLeftSide.GetDistanceBetweenPlanes(pRightSide),
                                                LeftSideCenterFaceCurve = pSL.NewLineBound(pLP),
                                                RightSideCenterFaceCurve = pSR.NewLineBound(pLPo),
                                                LeftSideCenterFaceCurveOnCutPosition = pSL.NewLineUnbound(setCutFace.N.GetVectorOnPlane(pRightSide)?.Normalize()).CurvePlaneIntersection(cutPositionPlane, true).NewLineBound(pLP.NewLineUnbound(setCutFace.N.GetVectorOnPlane(pRightSide)?.Normalize()).CurvePlaneIntersection(cutPositionPlane, true)),
                                                RightSideCenterFaceCurveOnCutPosition = pSR.NewLineUnbound(setCutFace.N.GetVectorOnPlane(pRightSide)?.Normalize()).CurvePlaneIntersection(cutPositionPlane, true).NewLineBound(pLPo.NewLineUnbound(setCutFace.N.GetVectorOnPlane(pRightSide)?.Normalize()).CurvePlaneIntersection(cutPositionPlane, true))
                                            };

                                            var dirAngle = sCut.LeftSideCenterFaceCurve.GetVectorOfCurve();

                                            sCut.Angle = sCut.CenterFace != null ? dirAngle.GetAngleOnPlane(beamM.BP.Left.Normal, sCut.CenterFace.N, false, false, true) : System.Math.PI / 2;

                                            var es = (sCut.CenterFace != null) ? sCut.CenterFace.N.GetAngleOnPlane(beamM.BP.Right.Normal, sCut.LeftSidePlane.Normal, false, false, false) : System.Math.PI / 2;
                                            sCut.RotationAngle = es;

                                            // The raw bevel is turned into a signed value: above
                                            // pi it becomes its complement to a full turn,
                                            // otherwise it is negated. For example, 3pi/2 gives
                                            // pi/2, while 1.0 gives -1.0.
                                            var bevel = cutPositionPlane.Normal.GetAngleOnPlane(sCut.CenterFace.N, beamM.BP.Right, false, true, false);

                                            sCut.CutDepth = sCut.InsertionPoint.DistanceTo(cutPositionPlane, false);

                                            if (bevel > System.Math.PI)
                                            {
                                                bevel = System.Math.PI * 2 - bevel;
                                            }
                                            else
                                            {
                                                bevel *= -1;
                                            }
                                            
                                            sCut.Bevel = bevel;

                                            // A cut whose bevel is zero is not returned.
                                            if (!sCut.Bevel.IsAngle0())
                                            {
                                                cutList.Add(sCut);
                                            }
                                        }

                                    }
                                }
                            }
                        }


                        
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is written to the debug output and the list is returned, still
                // empty, because the cut is added only as the last step.
                System.Diagnostics.Debug.WriteLine(ex);
            }

            return cutList;
        }
    }
}
