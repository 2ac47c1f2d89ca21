/*
 * Turns a cut described by CutInfo into a profile contour cut, or into an along-side cut when a
 * single face sits flush with the side plane. Calculate wraps CreateProfileContour and turns a
 * null result or an exception into an empty list. CreateProfileContour first normalises the cut
 * position with DefineCutSideByPriority. It then gathers the cut-face edges lying on the cut plane
 * and on its opposite plane through GetCurvesOnPlane, keeps the deeper of the two edge sets, and
 * reads distances, depth and the ordered contour loop from it. The along-side parser given to the
 * constructor is the only state kept between calls.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.Enums;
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

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers
{
    public class ProfileContourCutParser : ICutParser
    {
        /// <summary>
        /// Receives a new CutInfo typed AlongSideCut when one face lies flush with the side plane;
        /// only the first cut it returns is used.
        /// </summary>
        private ICutParser _alongsideCutParser;

        public ProfileContourCutParser(ICutParser alongsideCutParser) { _alongsideCutParser = alongsideCutParser; }

        /// <summary>
        /// Returns a list holding at most one cut; any exception gives an empty list.
        /// </summary>
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                var result = new List<ICut>();
                var profileContour = CreateProfileContour(beam, cut);

                if (profileContour != null)
                    result.Add(profileContour);
                return result;
            }
            catch { }
            return new List<ICut>();
        }
        
        /// <summary>
        /// Returns null when a plane, side position or edge set is missing, when the two edge sets
        /// differ in span, when no curve ends at the first ordered point, or when any step throws.
        /// </summary>
        public ICut CreateProfileContour(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                CutPosition cutPos = cut.Position;
                CutPosition opCutPos = CutInfo.GetOpositePosition(cutPos);

                //make sure it finds the orders in a right way, Top until TableSide
                cutPos = DefineCutSideByPriority(cutPos, opCutPos);
                // The opposite is recomputed because the priority step may have replaced cutPos.
                opCutPos = CutInfo.GetOpositePosition(cutPos);

                Plane cutPosPlane = cut.HostSolidData.BP.GetBoundingPlaneByPosition(cutPos);
                Plane cutPosOpPlane = cut.HostSolidData.BP.GetBoundingPlaneByPosition(opCutPos);

                Plane leftRef = null, rightRef = null;
                // leftRef is used below to flatten points for the span comparison; rightRef is
                // what DistanceFromReferenceSide is measured to.
                beamM.BP.FindLeftRightSidePlanesForCutPossition(cutPosPlane, ref leftRef, ref rightRef);

                CutPosition sideCutPos;
                Plane sidePlane;
                // For fence-side cuts the priority step has already moved cutPos to TableSide, so
                // the original fence position becomes the side plane.
                if (cut.Position == CutPosition.FenceSide || cut.Position == CutPosition.FenceOpSide)
                {
                    sideCutPos = cut.Position;
                    sidePlane = cut.HostSolidData.BP.GetBoundingPlaneByPosition(cut.Position);
                }
                else
                {
                    // Otherwise the side plane is chosen by smallest angle to the first cut face
                    // normal, with the cut position, its opposite, Right and Left passed as the
                    // position list; an Unknown result makes the check below fail and the method
                    // returns null.
                    sidePlane = cut.HostSolidData.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(
                        cut.CutFaces[0].N, out sideCutPos, new List<CutPosition> { cutPos, opCutPos, CutPosition.Right, CutPosition.Left });
                }

                if (sideCutPos != CutPosition.Unknown && cutPosPlane != null && cutPosOpPlane != null)
                {
                    // Both edge sets are projected onto the cut plane, so the opposite edges can
                    // be compared with the cut-side edges in one plane.
                    List<Curve> cutCurves = cutPosPlane.Project(GetCurvesOnPlane(cut.CutFaces, cutPosPlane, beamM.Doc.Application.ShortCurveTolerance));
                    List<Curve> cutCurvesOp = cutPosPlane.Project(GetCurvesOnPlane(cut.CutFaces, cutPosOpPlane, beamM.Doc.Application.ShortCurveTolerance));

                    // Each set must be a non-empty, connected chain, or no contour is produced.
                    if (!CollectionUtils.IsNullOrEmptyIList(cutCurves) && cutCurves.AreConnected()
                        && !CollectionUtils.IsNullOrEmptyIList(cutCurvesOp) && cutCurvesOp.AreConnected())
                    {
                        List<XYZ> cutPoints = cutPosPlane.Project(CurveUtils.GetAllPointsOfCurves(cutCurves, true));
                        List<XYZ> cutPointsOp = cutPosPlane.Project(CurveUtils.GetAllPointsOfCurves(cutCurvesOp, true));

                        // Points are flattened onto leftRef and ordered along the negated
                        // start-plane normal, so that the first and last entries of each set can
                        // be compared.
                        List<XYZ> cutFacePoints = leftRef.Project(cutPoints);
                        List<XYZ> cutFaceOpPoints = leftRef.Project(cutPointsOp);

                        cutFacePoints = cutFacePoints.OrderPoints(beamM.BP.StartPlaneForDistance.Normal.Negate());
                        cutFaceOpPoints = cutFaceOpPoints.OrderPoints(beamM.BP.StartPlaneForDistance.Normal.Negate());

                        // The contour is only built when the first-to-last distances of both sets
                        // agree within the fixed tolerance; if they differ by more, null is
                        // returned.
                        if (cutFacePoints[0].DistanceTo(cutFacePoints.LastOrDefault()).IsDoublesEqual(cutFaceOpPoints[0].DistanceTo(cutFaceOpPoints.LastOrDefault()), 0.016404199475065617))
                        {
                            double cutSideDepth = 0, cutSideOpDepth = 0;
                            // Each depth is the sum of the point distances to the side plane, so a
                            // set lying wholly in that plane sums to zero.
                            cutPoints.ForEach(p => cutSideDepth += p.DistanceTo(sidePlane));
                            cutPointsOp.ForEach(p => cutSideOpDepth += p.DistanceTo(sidePlane));

                            // A single face whose normal is at 90 degrees to the beam's Left
                            // normal but not to the cut plane normal, with one edge set lying in
                            // the side plane, is handed to the along-side parser; if that gives
                            // nothing, parsing continues as a contour.
                            if (cut.CutFaces.Count == 1
                                && cut.CutFaces[0].N.GetSmallestAngle(beamM.BP.Left.Normal).IsAngle90() && !cut.CutFaces[0].N.GetSmallestAngle(cutPosPlane.Normal).IsAngle90()
                                && (cutSideDepth.IsDoubleEqual(0) || cutSideOpDepth.IsDoubleEqual(0)))
                            {
                                CutInfo cutSide = new CutInfo
                                {
                                    MainFace = cut.CutFaces[0],
                                    Position = sideCutPos,
                                    CutFaces = new List<FaceInfo> { cut.CutFaces[0] },
                                    Type = CutType.AlongSideCut
                                };
                                var res = _alongsideCutParser.Calculate(beamM, cutSide);

                                if (!CollectionUtils.IsNullOrEmptyIList(res))
                                {
                                    return res[0];
                                }
                            }

                            // The set with the larger summed distance is kept, ties going to the
                            // cut side; sums 3.0 and 1.5 keep cutPoints and cutCurves. These are
                            // the cut-plane projections, not the leftRef ones.
                            cutFacePoints = cutSideDepth.IsDoubleEqual(cutSideOpDepth) || cutSideDepth > cutSideOpDepth ? cutPoints : cutPointsOp;
                            var curves = cutSideDepth.IsDoubleEqual(cutSideOpDepth) || cutSideDepth > cutSideOpDepth ? cutCurves : cutCurvesOp;

                            ProfileContourCut coutour = new ProfileContourCut();
                            coutour.CutData = cut;
                            coutour.Position = cutPos;
                            coutour.Type = CutType.ProfileCotour;
                            coutour.GoesThrough = CutInfo.CheckIfCutGoesThrough(cut, false);

                            // Depth comes from the two bounding planes, not from the edges.
                            coutour.CutDepth = cutPosPlane.DistanceTo(cutPosOpPlane);

                            cutFacePoints = cutFacePoints.OrderPoints(beamM.BP.StartPlaneForDistance.Normal.Negate());
                            // After this ordering the first point is the origin for both the start
                            // distance and the reference-side distance.
                            coutour.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(cutFacePoints[0], beamM.BP.StartPlaneForDistance);
                            coutour.DistanceFromReferenceSide = cutFacePoints[0].DistanceTo(rightRef);

                            // The loop must begin at the first ordered point; without such a curve
                            // null is returned.
                            Curve startCurve = curves.GetCurveByEndPointEqualToPoint(cutFacePoints[0]);

                            if (startCurve != null)
                            {
                                List<Curve> profileCurves = CurvesAnalyzer.FindContourLoopAndReverse(startCurve, curves);

                                // If the loop has fewer curves than the set, the start curve is
                                // oriented to begin at the first point and the loop is searched
                                // again; that second result is kept whatever its length.
                                if (profileCurves.Count != curves.Count)
                                {
                                    if (!startCurve.GetEndPoint(0).ArePointsEqual(cutFacePoints[0]))
                                    {
                                        startCurve = startCurve.CreateReversed();
                                    }

                                    coutour.ProfileCurves = CurvesAnalyzer.FindContourLoopAndReverse(startCurve, curves);
                                }
                                else
                                {
                                    coutour.ProfileCurves = profileCurves;
                                }

                                // X is measured from the beam start plane, Y from the side plane
                                // and Z from the cut plane.
                                coutour.XDistancePlane = beamM.BP.StartPlaneForDistance;
                                coutour.YDistancePlane = sidePlane;
                                coutour.ZDistancePlane = cutPosPlane;

                                //orientation of the contour Left - Right or Right - Left 
                                coutour.ToolSideOrientation = VectorDirection.Unknoun;
                                Plane left = null;
                                Plane right = null;
                                // Orientation becomes Positive only when the host's right plane
                                // for this cut plane has the same normal as the side plane;
                                // otherwise it stays Unknoun.
                                cut.HostSolidData.BP.FindLeftRightSidePlanesForCutPossition(cutPosPlane, ref left, ref right);
                                if (right.Normal.AreEqual(sidePlane.Normal))
                                {
                                    coutour.ToolSideOrientation = VectorDirection.Positive;
                                }

                                return coutour;
                            }
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Maps TopSide with a TableSide opposite, and either fence side, to TableSide; every other
        /// position passes through unchanged.
        /// </summary>
        private CutPosition DefineCutSideByPriority(CutPosition currentCutPos, CutPosition currentCutPosOp)
        {
            var cutPos = currentCutPos;
            if (currentCutPos == CutPosition.TopSide && currentCutPosOp == CutPosition.TableSide)
            {
                cutPos = currentCutPosOp;
            }
            else if (currentCutPos == CutPosition.FenceSide || currentCutPos == CutPosition.FenceOpSide)
            {
                cutPos = CutPosition.TableSide;
            }

            return cutPos;
        }

        /// <summary>
        /// Collects every edge of every cut face that lies on the plane within the tolerance; if an
        /// exception occurs, the curves found before it are returned.
        /// </summary>
        private List<Curve> GetCurvesOnPlane(List<FaceInfo> cutFaces, Plane plane, double tolerance)
        {
            List<Curve> result = new List<Curve>();

            try
            {
                foreach (var cutFace in cutFaces)
                {
                    foreach (var curve in cutFace.EdgesAllAsCurves)
                    {
                        if (plane.IsOnPlane(curve, tolerance))
                        {
                            result.Add(curve);
                        }
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
