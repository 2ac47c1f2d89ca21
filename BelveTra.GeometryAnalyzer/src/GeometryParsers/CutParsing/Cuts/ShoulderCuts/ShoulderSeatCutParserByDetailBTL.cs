/*
 * Turns one shoulder-lap cutting family instance into up to two PocketBTL housing cuts on a parsed
 * element. Calculate gates on the cut type, a nonzero "CNC Width" and the instance's location
 * point lying inside element.BP. It then picks a cut plane, left and right side planes and two
 * faces, one through the location point and one aligned with element.BP.Right. The edge shared by
 * those faces bounds both cuts: planes through its ends clip the face and plane intersection
 * lines, and the clipped points give lengths, insertion points, depths and distances. Any failed
 * check returns an empty list.
 */
using BelveTra.Common;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.CutTypes;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ShoulderCuts
{
    public class ShoulderSeatCutParserByDetailBTL : ICutParser
    {
        DocumentContainer _docH;

        public ShoulderSeatCutParserByDetailBTL(DocumentContainer docH)
        {
            _docH = docH;
        }
        /// <summary>
        /// Returns zero, one or two cuts. An exception caught below leaves whatever cuts were added
        /// before it, so the result can hold only the first cut.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            var cuts = new List<ICut>();
            try
            {



                // The as cast gives null for anything that is not a FamilyInstance, and the
                // condition below then rejects it. The null check on cutInfo runs before CutFaces
                // is read.
                var cuttingElement = cutInfo?.CuttingElement as FamilyInstance;
                if (cutInfo != null && !cutInfo.CutFaces.IsNullOrEmptyIList() && cutInfo.Type == Enums.CutType.ShoulderLapByDetail && cuttingElement != null && ShoulderSeatCutByDetailParser.IsShoulderLapElement(cuttingElement))
                {
                    double cutWidth = ParameterUtilsAc.GetParameter_InstanceOrType(cutInfo?.CuttingElement, "CNC Width").GetParameterValueAsDoubleNotNullable();                    

                    // A zero width, compared with tolerance, ends the parse, so no zero-width cut
                    // is produced.
                    if (!DoubleUtilities.IsDoublesEqual(cutWidth, 0))
                    {
                        var cuttinElementLocationPoint = cuttingElement.GetLocationPointByConnector();
                        if (cuttinElementLocationPoint != null)
                        {
                            // Only a location point inside element.BP, tested with the 0.017 value
                            // passed here, continues. Otherwise the list stays empty.
                            if (!element.BP.IsPointInside(cuttinElementLocationPoint, true, 0.017))
                            {
                            }
                            else
                            {
                                // The normal chooses the cut plane, the length direction sets
                                // Angle, and the width direction orients the two limit planes.
                                var detailLenghtDirection = cuttingElement.GetDetailLenghtDirection();
                                var detailWidthDirection = cuttingElement.GetDetailWidthDirection();
                                var detailNormal = cuttingElement.GetDetailNormal();

                                // Picks the side plane whose direction is closest by angle to
                                // detailNormal, passing element.BP.Right.Normal as the second
                                // direction.
                                var cutPlane = element.BP.FindSidePlaneBySmallestAngleToDir(detailNormal, element.BP.Right.Normal);
                                if (cutPlane != null)
                                {
                                    var cutPosition = element.BP.FindPositionByNormal(cutPlane.Normal);
                                    if (cutPosition != CutPosition.Undefined)
                                    {
                                        Plane leftPlane = null;
                                        Plane rightPlane = null;

                                        // Both planes are filled through ref, and both must be
                                        // non-null to go on.
                                        element.BP.FindLeftRightSidePlanesForCutPossition(cutPlane, ref leftPlane, ref rightPlane);
                                        if (leftPlane != null && rightPlane != null)
                                        {
                                            // List.Find returns the first match or null. The
                                            // center face is the first whose P contains the
                                            // location point. The edge face is the first whose N
                                            // matches element.BP.Right in either direction.
                                            var centerFaceInfo = cutInfo.CutFaces.Find(fi => fi.P.IsOnPlane(cuttinElementLocationPoint));
                                            var edgesFace1Info = cutInfo.CutFaces.Find(fi => fi.N.AreEqualInAnyDirection(element.BP.Right));

                                            if (centerFaceInfo != null && edgesFace1Info != null)
                                            {


                                                // The edge shared by the two faces anchors both
                                                // cuts.
                                                var edge1 = FaceInfo.GetConnectionEdge(centerFaceInfo, edgesFace1Info).AsCurve();
                                                if (edge1 != null)
                                                {
                                                    // The edge's end points are sorted along
                                                    // leftPlane.Normal. Index 0 and index 1 take the
                                                    // first two, so the edge must yield at least two
                                                    // points.
                                                    var edgeEndPointls = PointExtensions.OrderPoints(CurveUtils.GetEndPoints(new List<Curve> { edge1 }, true), leftPlane.Normal);
                                                    // Two planes with normal detailWidthDirection pass
                                                    // through the edge ends. They clip the intersection
                                                    // lines below to the edge's extent across the width.
                                                    var limitPlane1 = PlaneUtils.NewPlane(detailWidthDirection, edgeEndPointls[0]);
                                                    var limitPlane2 = PlaneUtils.NewPlane(detailWidthDirection, edgeEndPointls[1]);

                                                    // Where the edge face's plane meets the cut plane.
                                                    // Its clipped points, projected onto the center
                                                    // face's plane, give pl0p and pl1p.
                                                    var detailLenghtLine0 = edgesFace1Info.P.Intersect(cutPlane);
                                                    if (detailLenghtLine0 != null)
                                                    {
                                                        var pl0 = detailLenghtLine0.Intersect(limitPlane1, true);
                                                        var pl1 = detailLenghtLine0.Intersect(limitPlane2, true);


                                                        var pl0p = centerFaceInfo.P.Project(pl0);
                                                        var pl1p = centerFaceInfo.P.Project(pl1);


                                                        // The same clipping is done on the line where the
                                                        // center face's plane meets the cut plane.
                                                        var ndetailLenghtLine0 = centerFaceInfo.P.Intersect(cutPlane);
                                                        if (ndetailLenghtLine0 != null)
                                                        {
                                                            var npl0 = ndetailLenghtLine0.Intersect(limitPlane1, true);
                                                            var npl1 = ndetailLenghtLine0.Intersect(limitPlane2, true);


                                                            var npl0p = centerFaceInfo.P.Project(npl0);
                                                            var npl1p = centerFaceInfo.P.Project(npl1);
                                                            // Of pl0p and npl0p, the one first along
                                                            // element.BP.Right.Normal becomes both the insertion
                                                            // point and the depth point.
                                                            var insertPoint = PointExtensions.OrderPoints(new List<XYZ> { pl0p, npl0p }, element.BP.Right.Normal).First();

                                                            // The first cut lies on the center face.
                                                            var cuti0 = new HousingCut(new CutInfo { CutFaces = new List<FaceInfo> { centerFaceInfo } });
                                                            cuti0.Type = Enums.CutType.PocketBTL;
                                                            cuti0.Position = cutPosition;
                                                            cuti0.CutPositionPlane = cutPlane;
                                                            cuti0.LeftSidePlane = leftPlane;
                                                            cuti0.RightSidePlane = rightPlane;
                                                            cuti0.CenterFace = centerFaceInfo;

                                                            // Length is the gap between the two projected
                                                            // points. For example, pl0p (0,0,0) and npl0p
                                                            // (0,0.1,0) give 0.1.
                                                            cuti0.CutLenght = pl0p.DistanceTo(npl0p);
                                                            cuti0.InsertionPoint = insertPoint;
                                                            cuti0.DepthPoint = insertPoint;
                                                            cuti0.CutWidth = cutWidth;
                                                            // Depth, start distance and reference-side distance
                                                            // are all measured from insertPoint to the matching
                                                            // planes.
                                                            cuti0.CutDepth = insertPoint.DistanceTo(cutPlane, true);
                                                            cuti0.DistanceFromStart1 = insertPoint.DistanceTo(element.BP.StartPlaneForDistance, true);
                                                            cuti0.DistanceFromReferenceSide = insertPoint.DistanceTo(rightPlane, true);
                                                            // The angle runs from element.BP.Right.Normal to the
                                                            // detail length direction, measured about the cut
                                                            // plane normal. Values above π/2 are wrapped by
                                                            // subtracting 2π, so 3π/2 becomes −π/2 and π becomes
                                                            // −π.
                                                            cuti0.Angle = element.BP.Right.Normal.GetAngleOnPlane(detailLenghtDirection, cutPlane.Normal, false, true);
                                                            if (cuti0.Angle > Math.PI / 2)
                                                            {
                                                                cuti0.Angle -= 2 * Math.PI;
                                                            }
                                                            cuti0.Bevel = 0;

                                                            // This angle runs from detailNormal to the cut plane
                                                            // normal, measured about the right plane normal, and
                                                            // uses the same wrapping as Angle.
                                                            var rotAngleToInsPoints0 = detailNormal.GetAngleOnPlane(cutPlane.Normal, rightPlane.Normal, false, true);
                                                            if (rotAngleToInsPoints0 > Math.PI / 2)
                                                            {
                                                                rotAngleToInsPoints0 -= 2 * Math.PI;
                                                            }
                                                            cuti0.RotationAngle = rotAngleToInsPoints0;

                                                            // The first cut is added before the second is
                                                            // computed, so a later exception still returns it.
                                                            cuts.Add(cuti0);

                                                            // A plane parallel to the cut plane through the
                                                            // edge's midpoint. pl0p is projected onto it to
                                                            // place the second cut.
                                                            var cutPpaneInsertionPoint0 = PlaneUtils.NewPlane(cutPlane.Normal, edge1.MiddlePoint());
                                                            var edgeUnbounded0 = edge1.Clone();
                                                            edgeUnbounded0.MakeUnbound();
                                                            var edgeLine0Intersect0 = edgeUnbounded0.Intersect(limitPlane1, true);
                                                            var edgeLine0Intersect1 = edgeUnbounded0.Intersect(limitPlane2, true);




                                                            // The edge's own ordered end points replace the
                                                            // limit-plane intersections computed above, so the
                                                            // second cut starts at the edge end first along
                                                            // leftPlane.Normal.
                                                            var edgeInsertPoints = PointExtensions.OrderPoints(CurveUtils.GetEndPoints(new List<Curve> { edge1 }, true), leftPlane.Normal);
                                                            edgeLine0Intersect0 = edgeInsertPoints[0];
                                                            edgeLine0Intersect1 = edgeInsertPoints[1];

                                                            var pl2 = cutPpaneInsertionPoint0.Project(pl0p);
                                                            var pl3 = cutPpaneInsertionPoint0.Project(pl1p);
                                                            // As for the first cut, the point first along
                                                            // element.BP.Right.Normal becomes the insertion and
                                                            // depth point.
                                                            var insertPoint1 = PointExtensions.OrderPoints(new List<XYZ> { edgeLine0Intersect0, pl2 }, element.BP.Right.Normal).First();

                                                            // The second cut lies on the edge face instead of
                                                            // the center face.
                                                            var cuti01 = new HousingCut(new CutInfo { CutFaces = new List<FaceInfo> { edgesFace1Info } });
                                                            cuti01.Type = Enums.CutType.PocketBTL;
                                                            cuti01.Position = cutPosition;
                                                            cuti01.CutPositionPlane = cutPlane;
                                                            cuti01.LeftSidePlane = leftPlane;
                                                            cuti01.RightSidePlane = rightPlane;
                                                            cuti01.CenterFace = edgesFace1Info;

                                                            // Length runs from the edge end point to pl0p as
                                                            // projected onto the midpoint plane.
                                                            cuti01.CutLenght = edgeLine0Intersect0.DistanceTo(pl2);
                                                            cuti01.InsertionPoint = insertPoint1;
                                                            cuti01.DepthPoint = insertPoint1;
                                                            cuti01.CutWidth = cutWidth;
                                                            cuti01.CutDepth = insertPoint1.DistanceTo(cutPlane, true);
                                                            cuti01.DistanceFromStart1 = insertPoint1.DistanceTo(element.BP.StartPlaneForDistance, true);
                                                            cuti01.DistanceFromReferenceSide = insertPoint1.DistanceTo(rightPlane, true);

                                                            // The second cut reuses the first cut's wrapped
                                                            // Angle, and its RotationAngle is fixed at 0.
                                                            cuti01.Angle = cuti0.Angle;
                                                            cuti01.Bevel = 0;
                                                            cuti01.RotationAngle = 0;

                                                            cuts.Add(cuti01);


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
            catch
            {

            }
            // An empty list means no cut was recognised, or an exception was raised before the
            // first cut was added.
            return cuts;
        }
    }
}
