/*
 * Turns a cut with exactly two faces into one rectangular hole cut. The general one-face seat
 * parser runs first. The face other than the seat's center face then gives a bottom edge, which is
 * moved onto the seat's left side plane. That edge and the seat's top center-face curve bound a
 * rectangle, and its four corner lines go to the rotated rectangular hole calculation. Any
 * mismatch or exception gives an empty list.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.RectangularRotatedHoleCuts;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.SeatCuts.Wup
{
    public class SeatCutByOneFaceAsRectParser : ICutParser
    {
        /// <summary>
        /// The general seat parser is created once in the constructor and reused for every call.
        /// </summary>
        private ICutParser _generalSeatCutParser = null;
        public SeatCutByOneFaceAsRectParser()
        {
            _generalSeatCutParser = new GeneralSeatCutByOneFaceParser();
        }
        
        public List<ICut> Calculate(IParsedElement beamM, CutInfo cut)
        {
            try
            {
                // Cuts with any other number of faces skip all processing and get the empty list
                // below.
                if (cut.CutFaces.Count.Equals(2))
                {
                    List<ICut> seatCuts = _generalSeatCutParser.Calculate(beamM, cut);
                    // Continues only when the general parser gives exactly one seat cut; zero or
                    // several give the empty list.
                    if (!CollectionUtils.IsNullOrEmptyIList(seatCuts) && seatCuts.Count == 1)
                    {
                        Document document = beamM.Doc;
                        // If the result is not a SeatCut, the cast yields null, and the next line
                        // throws into the catch, which returns an empty list.
                        SeatCut seatCut = seatCuts[0] as SeatCut;
                        // With two faces, this finds the face whose GUID differs from the center
                        // face; it is null only if both faces share that GUID.
                        FaceInfo notCenterFace = cut.CutFaces.Find(fi => !fi.GUID.Equals(seatCut.CenterFace.GUID));
                        if (notCenterFace != null)
                        {
                            // Edge points are deduplicated and projected onto the right side
                            // plane. They are deduplicated again because projection can merge
                            // points, then the two farthest apart are kept as the face's extent in
                            // that plane.
                            List<XYZ> pointsBottomSide = PointUtils.GetMostDistantTwoPoints(
                                PointUtils.GetDistinctPoints(
                                    ProjectionUtils.PointsProjectionOnPlane(seatCut.RightSidePlane,
                                        PointUtils.GetDistinctPoints(EdgeUtils.GetPoints(notCenterFace.EdgesAll)))));
                            if (!CollectionUtils.IsNullOrEmptyIList(pointsBottomSide))
                            {
                                // Orders the pair along the beam's right normal so the corner
                                // points below have a fixed order.
                                pointsBottomSide = pointsBottomSide.SortPointsInDirection(beamM.BP.Right.Normal);

                                // Moves the bottom edge onto the left side plane, where the
                                // rectangle is built; indexing [0] and [1] needs both points to
                                // survive.
                                List<XYZ> planeSidePoints = ProjectionUtils.PointsProjectionOnPlane(seatCut.LeftSidePlane, pointsBottomSide);

                                XYZ cornerPoint1 = planeSidePoints[0];
                                XYZ cornerPoint2 = planeSidePoints[1];
                                Line bottomHorizontalLineLeftSide = LineUtils.NewLineBound(cornerPoint1, cornerPoint2);
                                // The frame takes left-to-right from the seat's center face normal
                                // and bottom-to-top from the other face's normal, so the planes
                                // fit the seat's orientation.
                                BoundingPlanes sidePlanes = BoundingPlanes.Create(new List<Curve> {
                                                                    bottomHorizontalLineLeftSide,
                                                                    seatCut.TopSideCenterFaceCurve
                                                                },
                                                                new FrameVectorBase()
                                                                {
                                                                    LeftToRight = seatCut.CenterFaceNormal,
                                                                    BottomToTop = notCenterFace.N,
                                                                    Normal = seatCut.LeftSidePlane.Normal
                                                                }.GetPV(seatCut.LeftSidePlane.Normal));

                                // Four corners are read by index; fewer make the indexing throw,
                                // and the catch turns that into an empty list.
                                List<XYZ> corners = sidePlanes.GetCornerPointsOfPlanesIntersectingPlane(seatCut.LeftSidePlane);
                                XYZ corner1 = corners[0];
                                XYZ corner2 = corners[1];
                                XYZ corner3 = corners[2];
                                XYZ corner4 = corners[3];

                                // Joins the corners in order into a closed loop, 1→2→3→4→1.
                                List<Curve> rectLinesLeftSide = new List<Curve>
                                {
                                    corner1.NewLine(corner2, true),
                                    corner2.NewLine(corner3, true),
                                    corner3.NewLine(corner4, true),
                                    corner4.NewLine(corner1, true)
                                };

                                // The cut position comes from the right side plane's normal,
                                // matched against the beam's bounding planes.
                                CutPosition cutPosition = beamM.BP.FindPositionByNormal(seatCut.RightSidePlane.Normal);

                                ICut cutFromFace = GeneralRectRotatedHoleCutParser.CalculateRectHoleCut(beamM,
                                                                                                        cut,
                                                                                                        cutPosition,
                                                                                                        rectLinesLeftSide,
                                                                                                        notCenterFace);
                                // A null hole cut falls through to the empty list.
                                if (cutFromFace != null)
                                {
                                    return new List<ICut> { cutFromFace };
                                    
                                }
                            }
                        }
                    }
                }
                return new List<ICut>();
            }
            catch (Exception)
            {
                // Every exception gives the same empty list as an unmatched cut, so callers see no
                // difference between the two.
                return new List<ICut>();
            }
        }
    }
}
