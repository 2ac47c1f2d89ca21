/*
 * Builds Housing records, one per qualifying planar face of a cut, by the same plane search and
 * corner projections as the PocketBTL parser above but anchored at the centre of the face's
 * corners. Calculate filters the faces and gathers the lists from CalculateHousingForFace; an
 * exception in that loop empties the whole result. For each face, length, width and direction are
 * first taken from projected extreme corners. When the face's edges allow it, they are then
 * replaced by the lengths of two edges meeting at a sorted first corner.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Repository;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts
{
    public class HousingCutByOneFaceParserHundeger : ICutParser
    {
        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> iCutsO = new List<ICut>();
                // Unlike the BTL parser, curved edges are not rejected here; the face must still
                // not be cylindrical, must pass the edge-intersection test against the beam faces,
                // and must have edge directions at 0 or 90 degrees.
                foreach (FaceInfo fi in cut.CutFaces)
                    if (!(fi.F is CylindricalFace) &&
                        !fi.IsUnboundLineFromFaceEdgesIntersecting(fi.N, beam.Faces) &&
                        CurveUtils.AreCurveDirectionWithAngle0or90(fi.EdgesAllAsCurves))
                    {
                        List<HousingCut> ICutsF = CalculateHousingForFace(beam, fi);
                        if (CollectionUtils.IsNullOrEmptyIList(ICutsF))
                            continue;
                        iCutsO.AddRange(ICutsF);
                    }
                return iCutsO;
            }
            catch { }
            return new List<ICut>();
        }

        private List<HousingCut> CalculateHousingForFace(IParsedElement beamM, FaceInfo fi)
        {
            var res = new List<HousingCut>();
            // The side plane closest in angle to the face normal fixes Position; without that
            // plane, a Position, or both neighbour side planes, the face produces nothing.
            var plPos = beamM.BP.FindSidePlaneBySmallestAngleToDir(fi.N, beamM.BP.Right.Normal);
            if (plPos != null)
            {
                var position = beamM.BP.FindPositionByNormal(plPos.Normal);
                if (position != CutPosition.None)
                {
                    //find left and right plane to calculate data for Housing
                    Plane lSide = null;
                    Plane rSide = null;
                    beamM.BP.FindLeftRightSidePlanesForCutPossition(plPos, ref lSide, ref rSide);
                    if (lSide != null && rSide != null)
                    {
                        //get points of 2 most distant points of projected to right face
                        //then order it
                        List<XYZ> lOrd = fi.EdgesAll
                            .GetPoints()
                            .GetDistinctPoints()
                            .Project(rSide)
                            .GetMostDistantTwoPoints()
                            .ToList();

                        // p1 and p2 are the two farthest corners as seen on the right side plane,
                        // ordered along BP's Right normal; their spacing and direction give the
                        // first CutLenght and AngleDir, and lOrd[1] needs two points.
                        if (!CollectionUtils.IsNullOrEmptyIList(lOrd))
                        {
                            lOrd = lOrd.OrderPoints(beamM.BP.Right.Normal);

                            XYZ p1 = lOrd[0];
                            XYZ p2 = lOrd[1];

                            //project points to left face
                            //points are ordered with length from start 
                            List<XYZ> pLeft = lSide.PointsProjectionOnPlane(lOrd);
                            XYZ p1_Proj = pLeft[0];
                            XYZ p2_Proj = pLeft[1];

                            //find middle point
                            //this point we will use with plane side to find right distance
                            XYZ pMiddle_Cut = fi.EdgesAll
                                .GetPoints()
                                .GetDistinctPoints()
                                .GetMiddlePoint();

                            //take the two most distant points in the start plane and project them on the position plane
                            List<XYZ> lOrdp = plPos.Project(beamM.BP.StartPlaneForDistance
                                    .Project(fi.EdgesAll
                                        .GetPoints()
                                        .GetDistinctPoints())
                                    .GetMostDistantTwoPoints()
                                    .ToList());

                            // p3 and p4 are not reordered, since only their distance, the first
                            // CutWidth, is used.
                            XYZ p3 = lOrdp[0];
                            XYZ p4 = lOrdp[1];

                            HousingCut c = new HousingCut(new CutInfo() { CutFaces = new System.Collections.Generic.List<FaceInfo>() { fi } });
                            c.Type = CutType.Housing;
                            c.Position = position;

                            c.CutPositionPlane = plPos;
                            c.LeftSidePlane = lSide;
                            c.RightSidePlane = rSide;
                            c.CenterFace = fi;
                            c.CutLenght = p1.DistanceTo(p2);
                            c.AngleDir = p1.GetVector(p2);
                            // Insertion point, depth point, CutDepth, start distance and
                            // reference-side distance all use the centre of the face's distinct
                            // corners rather than a corner.
                            c.InsertionPoint = pMiddle_Cut;
                            c.DepthPoint = pMiddle_Cut;
                            c.CutWidth = p3.DistanceTo(p4);

                            c.CutDepth = pMiddle_Cut.DistanceTo(plPos, true);

                            c.DistanceFromStart1 = pMiddle_Cut.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                            c.DistanceFromReferenceSide = pMiddle_Cut.DistanceTo(rSide, true);

                            // Angle is measured from p1→p2 to the left side normal about plPos's
                            // normal. RotationAngle goes from BP's Right normal to p1→p2 about the
                            // left side normal and is wrapped so values above π/2 turn negative,
                            // e.g. 3π/2 gives −π/2.
                            c.Angle = AngleUtils.GetAngleOnPlane(p1.GetVector(p2), lSide.Normal, plPos.Normal, false, false, false);
                            c.Bevel = 0;

                            var rotAng = AngleUtils.GetAngleOnPlane(beamM.BP.Right.Normal, p1.GetVector(p2), lSide.Normal, false, true, false);
                            if (rotAng > Math.PI / 2)
                                rotAng = rotAng - Math.PI * 2;
                            c.RotationAngle = rotAng;

                            // Corners are sorted by BP's Right normal, then the left side normal,
                            // and the edges ending at the first corner within 0.0001 are
                            // collected. GetWHCurves picks one of them and a parallel edge; when
                            // both exist, their lengths replace length and width, and the first
                            // edge's direction replaces AngleDir.
                            try
                            {
                                List<XYZ> pts = fi.EdgesAllAsCurves.GetAllPointsOfCurves(true);
                                pts = pts.SortPointsByMultipleDirections(beamM.BP.Right.Normal, lSide.Normal);
                                List<Curve> wCurvesTemp = fi.EdgesAllAsCurves.GetCurvesWithEndPoint(pts.FirstOrDefault(), 0.0001);
                                Curve wCurve = null;
                                Curve wCurveParallel = null;
                                wCurvesTemp.GetWHCurves(fi.EdgesAllAsCurves, ref wCurve, ref wCurveParallel);
                                if (wCurve != null && wCurveParallel != null)
                                {
                                    c.CutWidth = wCurveParallel.ApproximateLength;
                                    c.CutLenght = wCurve.ApproximateLength;
                                    c.AngleDir = wCurve.Direction();
                                }
                            }
                            catch { }

                            // The inner catch only drops that refinement, so the housing is still
                            // added with the projected measures.
                            res.Add(c);
                        }
                    }
                }
            }
            return res;
        }
    }
}
