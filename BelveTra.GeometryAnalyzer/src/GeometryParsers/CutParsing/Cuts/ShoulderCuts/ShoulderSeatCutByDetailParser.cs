/*
 * Builds two Housing cuts for one beam from a shoulder detail instance, using the beam's side
 * planes (element.BP) and the cut faces listed in cutInfo. Calculate works through a chain of
 * guards: the cut type, the detail command name, a nonzero CNC Width, a location point inside the
 * beam, the cut side, the position, and then the two faces and the edge they share. Each guard
 * that fails ends the chain and leaves the list as it was. A single trimmed edge then yields two
 * limit planes, and both cuts take their corner points from those planes. IsShoulderLapElement is
 * static and public, and the parser with the BTL suffix calls it for the same check.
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

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.ShoulderCuts
{
    /// <summary>
    /// Turns a "shoulder" detail element into two Housing cuts. One is on the centre face and one
    /// is on the face parallel to the beam's right side. Exceptions are swallowed, so the result
    /// may be empty or hold only the first cut.
    /// </summary>
    public class ShoulderSeatCutByDetailParser : ICutParser
    {
        /// <summary>
        /// Returns 0, 1 or 2 cuts. The second cut is derived from the same edge, limit planes and
        /// projected points as the first, so both cuts share one cut side, one position and one
        /// pair of left and right planes.
        /// </summary>
        public List<ICut> Calculate(IParsedElement element, CutInfo cutInfo)
        {
            // The list is created outside the try block, so whatever has been added before an
            // exception is still returned.
            var cuts = new List<ICut>();
            try
            {



                // This is null for a missing cutInfo or for a cutting element that is not a
                // FamilyInstance, and the guard below then rejects it.
                var cuttingElement = cutInfo?.CuttingElement as FamilyInstance;
                // All five conditions must hold. The detail-name check comes last, so it only runs
                // on a non-null FamilyInstance of the ShoulderLapByDetail type that has at least
                // one cut face.
                if (cutInfo != null && !cutInfo.CutFaces.IsNullOrEmptyIList() && cutInfo.Type == Enums.CutType.ShoulderLapByDetail && cuttingElement != null && IsShoulderLapElement(cuttingElement))
                {
                    // Parsing stops if the "CNC Width" parameter is zero, compared with tolerance.
                    double cutWidth = ParameterUtilsAc.GetParameter_InstanceOrType(cutInfo?.CuttingElement, "CNC Width").GetParameterValueAsDoubleNotNullable();                    

                    if (!DoubleUtilities.IsDoublesEqual(cutWidth, 0))
                    {
                        // A null point ends parsing, because the point is needed both for the
                        // inside test and for picking the centre face.
                        var cuttinElementLocationPoint = cuttingElement.GetLocationPointByConnector();
                        if (cuttinElementLocationPoint != null)
                        {
                            // The detail location point must lie inside the beam within a 0.017
                            // tolerance. Otherwise no cuts are made.
                            if (!element.BP.IsPointInside(cuttinElementLocationPoint, true, 0.017))
                            {
                            }
                            else
                            {
                                // The length direction sets the Angle, the width direction orients
                                // the limit planes, and the normal chooses the cut side and sets
                                // the first cut's rotation.
                                var detailLenghtDirection = cuttingElement.GetDetailLenghtDirection();
                                var detailWidthDirection = cuttingElement.GetDetailWidthDirection();
                                var detailNormal = cuttingElement.GetDetailNormal();

                                // The beam side whose normal is closest to the detail normal
                                // becomes the cut side. All depths below are measured from this
                                // plane.
                                var cutPlane = element.BP.FindSidePlaneBySmallestAngleToDir(detailNormal, element.BP.Right.Normal);
                                if (cutPlane != null)
                                {
                                    // An Undefined position, meaning the normal matches no known
                                    // beam side, ends parsing.
                                    var cutPosition = element.BP.FindPositionByNormal(cutPlane.Normal);
                                    if (cutPosition != CutPosition.Undefined)
                                    {
                                        Plane leftPlane = null;
                                        Plane rightPlane = null;

                                        // Both planes are filled through ref parameters, and both
                                        // must be set for parsing to go on.
                                        element.BP.FindLeftRightSidePlanesForCutPossition(cutPlane, ref leftPlane, ref rightPlane);
                                        if (leftPlane != null && rightPlane != null)
                                        {
                                            // List.Find returns the first face that matches, or
                                            // null. If several face planes contain the location
                                            // point, the one that comes first in CutFaces is used.
                                            var centerFaceInfo = cutInfo.CutFaces.Find(fi => fi.P.IsOnPlane(cuttinElementLocationPoint));
                                            // The match works for either sign of the normal, so a
                                            // face pointing away from the right side still counts.
                                            var edgesFace1Info = cutInfo.CutFaces.Find(fi => fi.N.AreEqualInAnyDirection(element.BP.Right));

                                            if (centerFaceInfo != null && edgesFace1Info != null)
                                            {


                                                // This is the edge shared by the centre face and the
                                                // edge face. Its two end points fix where the cut
                                                // starts and stops across its width.
                                                var edge1 = FaceInfo.GetConnectionEdge(centerFaceInfo, edgesFace1Info).AsCurve();
                                                if (edge1 != null)
                                                {
                                                    // The edge ends are ordered along the detail width
                                                    // direction, so limitPlane1 is the lower end along
                                                    // that direction.
                                                    var edgeEndPointls = PointExtensions.OrderPoints(CurveUtils.GetEndPoints(new List<Curve> { edge1 }, true), detailWidthDirection);
                                                    // Both limit planes share the width direction as
                                                    // their normal. Any line that crosses them is cut to
                                                    // the width of the edge.
                                                    var limitPlane1 = PlaneUtils.NewPlane(detailWidthDirection, edgeEndPointls[0]);
                                                    var limitPlane2 = PlaneUtils.NewPlane(detailWidthDirection, edgeEndPointls[1]);

                                                    // This is the line where the edge face meets the cut
                                                    // side. A null result, as for parallel planes, ends
                                                    // parsing before any cut is added.
                                                    var detailLenghtLine0 = edgesFace1Info.P.Intersect(cutPlane);
                                                    if (detailLenghtLine0 != null)
                                                    {
                                                        // These are the two width ends of the cut on the
                                                        // edge-face line.
                                                        var pl0 = detailLenghtLine0.Intersect(limitPlane1, true);
                                                        var pl1 = detailLenghtLine0.Intersect(limitPlane2, true);


                                                        // Projecting onto the centre face puts the edge-face
                                                        // ends in the same plane as the centre-face ends, so
                                                        // their distance can be used as a length.
                                                        var pl0p = centerFaceInfo.P.Project(pl0);
                                                        var pl1p = centerFaceInfo.P.Project(pl1);


                                                        // This is the line where the centre face meets the
                                                        // cut side, the second long edge of the cut outline.
                                                        var ndetailLenghtLine0 = centerFaceInfo.P.Intersect(cutPlane);
                                                        if (ndetailLenghtLine0 != null)
                                                        {
                                                            var npl0 = ndetailLenghtLine0.Intersect(limitPlane1, true);
                                                            var npl1 = ndetailLenghtLine0.Intersect(limitPlane2, true);


                                                            var npl0p = centerFaceInfo.P.Project(npl0);
                                                            var npl1p = centerFaceInfo.P.Project(npl1);

                                                            // The insertion point is the mean of the four
                                                            // projected corner points, which puts it at the
                                                            // centre of the cut.
                                                            var insertPoint = PointExtensions.GetMiddlePoint(new List<XYZ> { pl0p, pl1p, npl0p, npl1p });



                                                            // The cut holds only the centre face in its CutInfo.
                                                            // The other fields are set one by one below.
                                                            var cuti0 = new HousingCut(new CutInfo { CutFaces = new List<FaceInfo> { centerFaceInfo } });
                                                            cuti0.Type = Enums.CutType.Housing;
                                                            cuti0.Position = cutPosition;
                                                            cuti0.CutPositionPlane = cutPlane;
                                                            cuti0.LeftSidePlane = leftPlane;
                                                            cuti0.RightSidePlane = rightPlane;
                                                            cuti0.CenterFace = centerFaceInfo;

                                                            // The length is measured on limitPlane1 alone. For
                                                            // example, pl0p at (0,0,0) and npl0p at (0,3,0) give
                                                            // a length of 3.
                                                            cuti0.CutLenght = pl0p.DistanceTo(npl0p);
                                                            cuti0.InsertionPoint = insertPoint;
                                                            // The depth point is the same as the insertion
                                                            // point, so the depth below is measured from the
                                                            // centre of the cut.
                                                            cuti0.DepthPoint = insertPoint;
                                                            cuti0.CutWidth = cutWidth;
                                                            cuti0.CutDepth = insertPoint.DistanceTo(cutPlane, true);
                                                            cuti0.DistanceFromStart1 = insertPoint.DistanceTo(element.BP.StartPlaneForDistance, true);
                                                            // The reference-side distance is measured from the
                                                            // detail location point, not from the insertion
                                                            // point as the depth is.
                                                            cuti0.DistanceFromReferenceSide = cuttinElementLocationPoint.DistanceTo(rightPlane, true);
                                                            // Here the angle is neither wrapped nor reversed,
                                                            // unlike in the parser with the BTL suffix.
                                                            cuti0.Angle = detailLenghtDirection.GetAngleOnPlane(leftPlane.Normal, cutPlane.Normal, false, true);

                                                            cuti0.Bevel = 0;

                                                            // This is the angle from the cut side normal to the
                                                            // detail normal, measured about the right plane
                                                            // normal.
                                                            var rotAngleToInsPoints0 = detailNormal.GetAngleOnPlane(cutPlane.Normal, rightPlane.Normal, false, true);
                                                            // The rotation is wrapped into (-3PI/2, PI/2]. For
                                                            // example, PI becomes -PI.
                                                            if (rotAngleToInsPoints0 > Math.PI / 2)
                                                            {
                                                                rotAngleToInsPoints0 -= 2 * Math.PI;
                                                            }
                                                            cuti0.RotationAngle = rotAngleToInsPoints0;


                                                            // The first cut is added before any work on the
                                                            // second starts. A failure after this point leaves
                                                            // one cut in the result.
                                                            cuts.Add(cuti0);

                                                            // This plane is parallel to the cut side and passes
                                                            // through the middle of the edge, so it lies at the
                                                            // edge's depth.
                                                            var cutPpaneInsertionPoint0 = PlaneUtils.NewPlane(cutPlane.Normal, edge1.MiddlePoint());
                                                            // The clone is made unbound so that edge1 itself
                                                            // keeps its end points for the midpoint used above.
                                                            var edgeUnbounded0 = edge1.Clone();
                                                            edgeUnbounded0.MakeUnbound();
                                                            // On the unbounded line, both limit planes are
                                                            // always reached, even where they fall outside the
                                                            // bounded edge.
                                                            var edgeLine0Intersect0 = edgeUnbounded0.Intersect(limitPlane1, true);
                                                            var edgeLine0Intersect1 = edgeUnbounded0.Intersect(limitPlane2, true);

                                                            // The centre-face length ends are moved to the edge
                                                            // depth, so they can be paired with the edge-line
                                                            // hits.
                                                            var pl2 = cutPpaneInsertionPoint0.Project(pl0p);
                                                            var pl3 = cutPpaneInsertionPoint0.Project(pl1p);
                                                            // The insertion point is the centre of the extended
                                                            // edge-line hits on both limit planes and the two
                                                            // points projected to the edge depth.
                                                            var insertPoint1 = PointExtensions.GetMiddlePoint(new List<XYZ> { edgeLine0Intersect0, edgeLine0Intersect1, pl2, pl3 });



                                                            // The second cut belongs to the edge face, which is
                                                            // also set as its CenterFace.
                                                            var cuti01 = new HousingCut(new CutInfo { CutFaces = new List<FaceInfo> { edgesFace1Info } });
                                                            cuti01.Type = Enums.CutType.Housing;
                                                            cuti01.Position = cutPosition;
                                                            cuti01.CutPositionPlane = cutPlane;
                                                            cuti01.LeftSidePlane = leftPlane;
                                                            cuti01.RightSidePlane = rightPlane;
                                                            cuti01.CenterFace = edgesFace1Info;

                                                            // This length, like the first cut's, is taken on
                                                            // limitPlane1 only, from the edge-line hit to the
                                                            // projected point pl2.
                                                            cuti01.CutLenght = edgeLine0Intersect0.DistanceTo(pl2);
                                                            cuti01.InsertionPoint = insertPoint1;
                                                            cuti01.DepthPoint = insertPoint1;
                                                            cuti01.CutWidth = cutWidth;
                                                            cuti01.CutDepth = insertPoint1.DistanceTo(cutPlane, true);
                                                            cuti01.DistanceFromStart1 = insertPoint1.DistanceTo(element.BP.StartPlaneForDistance, true);
                                                            cuti01.DistanceFromReferenceSide = cuttinElementLocationPoint.DistanceTo(rightPlane, true);

                                                            // This recomputes the same angle as the first cut,
                                                            // so both cuts have equal angles.
                                                            cuti01.Angle = detailLenghtDirection.GetAngleOnPlane(leftPlane.Normal, cutPlane.Normal, false, true);
                                                            cuti01.Bevel = 0;
                                                            // The second cut has no rotation of its own, unlike
                                                            // the first, which takes its rotation from the
                                                            // detail normal.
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
            // The caller cannot tell an element that did not match from one that threw an
            // exception, because both can give an empty list.
            return cuts;
        }
        /// <summary>
        /// Returns true only when the detail command name, read with the "bririnex" key and lowercased,
        /// equals "shoulder". A null element or any exception gives false.
        /// </summary>
        public static bool IsShoulderLapElement(Element e)
        {
            try
            {
                if (e != null)
                {
                    // If the command name is null, ToLower throws. The catch below then turns that
                    // into a false result.
                    return e.GetDetailCommandName(false, "bririnex").ToLower() == "shoulder";
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
