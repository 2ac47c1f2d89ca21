/*
 * Builds a profile contour cut for BTLx from a CutInfo, measuring its position and distances from
 * a face next to the side plane rather than from the cut plane. Calculate wraps
 * CreateProfileContour and turns a null result or an exception into an empty list.
 * CreateProfileContour picks the side plane from the first cut face normal and takes the plane
 * pair around that side position. It projects the edges that GetCurvesOnPlane finds on the cut
 * plane and its opposite onto the first plane of that pair, keeps the deeper set, and derives
 * distances, the contour loop and a set of bounding planes from it. Unlike ProfileContourCutParser
 * it has no priority step, no connection or span check, and no along-side fallback.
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

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ProfileCutParsers
{
    public class ProfileContourCutParserBTL : ICutParser
    {
        /// <summary>
        /// with Btlx (this is only for Btlx)
        /// Important thing, the cut will give the front or back Side, 
        /// and if the real side is the Front, and we say Top then it will be not top
        /// because the front distance will not be just the cut distance, It will be the beam height,
        /// This we need to check 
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
        /// Returns null when no side position is found, a face plane or edge set is missing, or any
        /// step throws.
        /// </summary>
        public ProfileContourCut CreateProfileContour(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                CutPosition cutPos = cut.Position;
                Plane cutPosPlane = cut.HostSolidData.BP.GetBoundingPlaneByPosition(cutPos);

                CutPosition opCutPos = CutInfo.GetOpositePosition(cutPos);
                Plane cutPosOpPlane = cut.HostSolidData.BP.GetBoundingPlaneByPosition(opCutPos);

                // Same side-plane selection as ProfileContourCutParser, but fence-side cuts are
                // not treated separately.
                Plane sidePlane = cut.HostSolidData.BP.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(
                    cut.CutFaces[0].N, out CutPosition sideCutPos, new List<CutPosition> { cutPos, opCutPos, CutPosition.Right, CutPosition.Left } );

                if (sideCutPos != CutPosition.Unknown)
                {
                    Plane cutFacePos = null, cutFacePosOp = null;
                    // The first plane of this pair is the face all edges and points are projected
                    // onto; the second is only checked for null.
                    cut.HostSolidData.BP.FindLeftRightSidePlanesForCutPossition(sideCutPos, ref cutFacePos, ref cutFacePosOp);

                    if (cutFacePos != null && cutFacePosOp != null)
                    {
                        List<Curve> cutCurves = cutFacePos.Project(GetCurvesOnPlane(cut.CutFaces, cutPosPlane, beamM.Doc.Application.ShortCurveTolerance));
                        List<Curve> cutCurvesOp = cutFacePos.Project(GetCurvesOnPlane(cut.CutFaces, cutPosOpPlane, beamM.Doc.Application.ShortCurveTolerance));

                        // Only non-emptiness is required here.
                        if (!CollectionUtils.IsNullOrEmptyIList(cutCurves) && !CollectionUtils.IsNullOrEmptyIList(cutCurvesOp))
                        {
                            // cutPos is re-derived from the projection face normal, so Position,
                            // the orientation lookup and the bounding planes follow that face;
                            // cutPosPlane still holds the plane of the original position.
                            cutPos = cut.HostSolidData.BP.FindPositionByNormal(cutFacePos.Normal);
                            CutPosition opCutP = CutInfo.GetOpositePosition(cutPos);

                            List<XYZ> cutFacePoints = cutFacePos.Project(CurveUtils.GetAllPointsOfCurves(cutCurves, true));

                            double cutSideDepth = 0;
                            // Summed distances to the side plane decide which set is kept below.
                            cutFacePoints.ForEach(p => cutSideDepth += p.DistanceTo(sidePlane));

                            List<XYZ> cutFaceOpPoints = cutFacePos.Project(CurveUtils.GetAllPointsOfCurves(cutCurvesOp, true));

                            double cutSideOpDepth = 0;
                            cutFaceOpPoints.ForEach(p => cutSideOpDepth += p.DistanceTo(sidePlane));

                            // The larger sum wins and ties go to the cut side; sums 2.0 and 4.0
                            // keep cutFaceOpPoints and cutCurvesOp.
                            cutFacePoints = cutSideDepth.IsDoubleEqual(cutSideOpDepth) || cutSideDepth > cutSideOpDepth ? cutFacePoints : cutFaceOpPoints;
                            var curves = cutSideDepth.IsDoubleEqual(cutSideOpDepth) || cutSideDepth > cutSideOpDepth ? cutCurves : cutCurvesOp;

                            ProfileContourCut coutour = new ProfileContourCut();
                            coutour.CutData = cut;
                            coutour.Position = cutPos;
                            coutour.Type = CutType.ProfileCotour;
                            coutour.GoesThrough = CutInfo.CheckIfCutGoesThrough(cut, false);

                            cutFacePoints = cutFacePoints.OrderPoints(beamM.BP.StartPlaneForDistance.Normal.Negate());
                            coutour.DistanceFromStart1 = CutParsingHelperUtils.DistanceFromStart(cutFacePoints[0], beamM.BP.StartPlaneForDistance);

                            // If no start curve is found, the call below ends in the catch and
                            // null is returned.
                            Curve startCurve = curves.GetCurveByEndPointEqualToPoint(cutFacePoints[0]);

                            if (!startCurve.GetEndPoint(0).ArePointsEqual(cutFacePoints[0]))
                            {
                                startCurve = startCurve.CreateReversed();
                            }

                            // The loop is searched once, starting from a curve oriented to begin
                            // at the first ordered point.
                            coutour.ProfileCurves = CurvesAnalyzer.FindContourLoopAndReverse(startCurve, curves);
                            // Depth is taken between the plane of the original cut position and
                            // its opposite, not the re-derived cutPos.
                            coutour.CutDepth = cutPosPlane.DistanceTo(cutPosOpPlane);

                            // Re-ordering along the side normal makes the first point the one the
                            // reference-side distance is read from.
                            cutFacePoints = cutFacePoints.OrderPoints(sidePlane.Normal);
                            coutour.DistanceFromReferenceSide = cutFacePoints[0].DistanceTo(sidePlane);

                            coutour.XDistancePlane = beamM.BP.StartPlaneForDistance;
                            coutour.YDistancePlane = sidePlane;

                            //orientation of the contour Left - Right or Right - Left 
                            coutour.ToolSideOrientation = VectorDirection.Unknoun;
                            Plane left = null;
                            Plane right = null;
                            // Orientation uses the re-derived cutPos and becomes Positive only
                            // when its right plane's normal equals the side normal.
                            cut.HostSolidData.BP.FindLeftRightSidePlanesForCutPossition(cutPos, ref left, ref right);
                            if (right.Normal.AreEqual(sidePlane.Normal))
                            {
                                coutour.ToolSideOrientation = VectorDirection.Positive;
                            }
                            // Combines the beam's Left, Right and Top planes with the side plane
                            // and the host planes for the re-derived position and its opposite.
                            coutour.BP = new ValueObjects.BoundingPlanes(beamM.BP.Left, beamM.BP.Right, beamM.BP.Top,
                                                                    sidePlane, cut.HostSolidData.BP.GetBoundingPlaneByPosition(cutPos),
                                                                    cut.HostSolidData.BP.GetBoundingPlaneByPosition(opCutP));

                            return coutour;
                        }
                    }
                }
            }
            catch { }

            return null;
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
