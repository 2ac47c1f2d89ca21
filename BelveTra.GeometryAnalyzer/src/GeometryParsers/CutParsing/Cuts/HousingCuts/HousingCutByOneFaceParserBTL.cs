/*
 * Builds PocketBTL housing records, one per qualifying planar face of a cut. Calculate filters the
 * cut's faces and hands each one that passes to CalculateHousingForFace. That method picks the
 * beam side plane closest to the face normal, finds its left and right neighbour planes, and
 * measures length, width, depth, distances and angles from the face's corner points. An exception
 * anywhere in the loop discards the housings already gathered and yields an empty list.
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
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.HousingCuts
{
    public class HousingCutByOneFaceParserBTL : ICutParser
    {
        BelveTra.ElementExtentions.DocumentContainer _docH;

        public HousingCutByOneFaceParserBTL(BelveTra.ElementExtentions.DocumentContainer docH)
        {
            _docH = docH;
        }

        public List<ICut> Calculate(IParsedElement beam, CutInfo cut)
        {
            try
            {
                List<ICut> iCutsO = new List<ICut>();
                // A face qualifies only if it is not cylindrical, has straight edges only, passes
                // the edge-intersection test against the beam faces, and has edge directions at 0
                // or 90 degrees; other faces are skipped silently.
                foreach (FaceInfo fi in cut.CutFaces)
                    if (!(fi.F is CylindricalFace) && fi.EdgesAllAsCurves.All(e => e is Line) &&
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

        List<HousingCut> CalculateHousingForFace(IParsedElement beamM, FaceInfo fi)
        {
            List<HousingCut> res = new List<HousingCut>();

            // plPos is the side plane whose normal is closest in angle to the face normal and it
            // sets Position; a None position or a missing neighbour plane gives no housing for
            // this face.
            Plane plPos = beamM.BP.FindSidePlaneBySmallestAngleToDir(fi.N, beamM.BP.Right.Normal);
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

                        // p1 and p2 are the two farthest-apart distinct corners once flattened
                        // onto the right side plane, ordered along BP's Right normal, so CutLenght
                        // is the extent seen from that side; lOrd[1] needs two points, and fewer
                        // would throw into Calculate's catch.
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
                            XYZ pMiddle_Cut = fi.EdgesAll
                                .GetPoints()
                                .GetDistinctPoints()
                                .GetMiddlePoint();

                            //order points in most distant fashion in plane direction
                            List<XYZ> lOrdp = plPos.Project(beamM.BP.StartPlaneForDistance
                                    .Project(fi.EdgesAll
                                        .GetPoints()
                                        .GetDistinctPoints())
                                    .GetMostDistantTwoPoints()
                                    .ToList())
                                .OrderPoints(lSide.Normal);

                            // p3 and p4 are the farthest-apart corners seen in the start plane,
                            // brought onto plPos and ordered along the left side normal; their
                            // spacing is CutWidth and p3 gives DistanceFromReferenceSide.
                            XYZ p3 = lOrdp[0];
                            XYZ p4 = lOrdp[1];

                            HousingCut c = new HousingCut(new CutInfo() { CutFaces = new System.Collections.Generic.List<FaceInfo>() { fi } });

                            //MACHINING TYPE FOR BTL!!!! 
                            c.Type = CutType.PocketBTL;

                            c.Position = position;

                            c.CutPositionPlane = plPos;
                            c.LeftSidePlane = lSide;
                            c.RightSidePlane = rSide;
                            c.CenterFace = fi;
                            c.CutLenght = p1.DistanceTo(p2);
                            // The pocket is anchored at p1, the first corner along the Right
                            // normal, for insertion, depth point, CutDepth and start distance.
                            c.InsertionPoint = p1;
                            c.DepthPoint = p1;
                            c.CutWidth = p3.DistanceTo(p4);

                            c.CutDepth = p1.DistanceTo(plPos, true);

                            c.DistanceFromStart1 = p1.DistanceTo(beamM.BP.StartPlaneForDistance, true);
                            c.DistanceFromReferenceSide = p3.DistanceTo(rSide, true);

                            // Angle is the turn from BP's Right normal to the p1→p2 direction
                            // about plPos's normal.
                            c.Angle = beamM.BP.Right.Normal.GetAngleOnPlane(p1.GetVector(p2), plPos.Normal, false, true, true);
                            c.Bevel = 0;

                            // The face normal's tilt from plPos about the right side normal is
                            // wrapped so values above π/2 go negative: 3π/2 becomes −π/2, while
                            // π/2 itself is kept.
                            var rotAng = fi.N.GetAngleOnPlane(plPos.Normal, rSide.Normal, false, true, true);
                            if (rotAng > Math.PI / 2)
                                rotAng = rotAng - Math.PI * 2;
                            c.RotationAngle = rotAng;

                            res.Add(c);
                        }
                    }
                }
            }
            // An empty list tells Calculate to skip this face.
            return res;
        }
    }
}
