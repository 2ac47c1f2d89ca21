/*
 * Builds the bounding box of an end slot from a beam cut's faces. Provide checks the cut side and
 * face groups, picks the centre and wall faces, decides which beam end the slot opens at, and
 * stores every plane on the args object. Three helpers then read that object in order: plane
 * intersections give floor corners and wall points on the end plane, those give the floor
 * rectangle, and shifting it along the centre normal gives the far rectangle. The result holds
 * both rectangles, a centre line and six box planes, or is null on any failure.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.CutParsing.Cuts.FrontSlotCuts
{
    public class SlotBoundingProvider : ISlotCutBoundingProvider, IValueProvider<SlotBoundingProviderArgs, SlotCutBoundingInfo>
    {
        private DocumentContainer _docH;

        public SlotBoundingProvider(DocumentContainer docH)
        {
            _docH = docH;
        }

        /// <summary>
        /// Fills the plane fields of item as a side effect and keeps item in the result as
        /// SlotBoundigMainInfo. Returns null whenever a precondition fails or any stage throws.
        /// </summary>
        public SlotCutBoundingInfo Provide(SlotBoundingProviderArgs item)
        {
            SlotCutBoundingInfo slotCutBoundingInfo = null;

            try
            {
                // The negated conjunction is true for FenceOpSide, FenceSide and TableSide, and
                // TopSide is added by the OR. Only these four positions are parsed; any other
                // position returns null.
                if (!(item.Cut.Position != CutPosition.FenceOpSide &&
                    item.Cut.Position != CutPosition.FenceSide &&
                    item.Cut.Position != CutPosition.TableSide) ||
                    item.Cut.Position == CutPosition.TopSide)
                {
                    // The cut faces must fall into exactly two normal groups. The code below
                    // expects one group whose faces all share the first face's normal, used as the
                    // centre face, and one that does not, which holds both walls.
                    var sideFacesByNormals = FaceInfo.GroupFacesByNormals(item.Cut.AllFaces, true);
                    var cpp = item.BeamM.BP.GetBoundingPlaneByPosition(item.Cut.Position);

                    if (sideFacesByNormals.Count == 2)
                    {
                        Plane leftSidePlane = null;
                        Plane rightSidePlane = null;

                        // The beam's left and right side planes are found relative to cpp and
                        // returned through ref. If either stays null, the slot is not parsed.
                        item.BeamM.BP.FindLeftRightSidePlanesForCutPossition(cpp, ref leftSidePlane, ref rightSidePlane);

                        if (leftSidePlane != null && rightSidePlane != null)
                        {
                            // The group whose faces all share the first face's normal. Only its
                            // first face is used afterwards.
                            var faceWithMaxNormalsCount = sideFacesByNormals.FirstOrDefault(x => x.Value.All(f => VectorUtils.IsVectorsEqual(f.N, x.Value[0].N))).Value;

                            List<FaceInfo> leftSideFaces = null;
                            List<FaceInfo> rightSideFaces = null;
                            // The first group with mixed normals is split into left and right wall
                            // faces against the beam's left side plane.
                            DefineSideFacesSide(sideFacesByNormals.FirstOrDefault(x => !x.Value.All(f => VectorUtils.IsVectorsEqual(f.N, x.Value[0].N))).Value, leftSidePlane, ref leftSideFaces, ref rightSideFaces);

                            if (leftSideFaces != null && rightSideFaces != null)
                            {
                                // Each face plane is built from the first face's normal N and
                                // point C, so the other faces in a group do not affect the plane.
                                var cfp = PlaneUtils.NewPlane(faceWithMaxNormalsCount[0].N, faceWithMaxNormalsCount[0].C);
                                var lsfp = PlaneUtils.NewPlane(leftSideFaces[0].N, leftSideFaces[0].C);
                                var rsfp = PlaneUtils.NewPlane(rightSideFaces[0].N, rightSideFaces[0].C);

                                // If the ray misses the right plane for any reason, including the
                                // plane lying beyond 100000 units, Left is chosen.
                                Line centerFaceNormalCurve = LineUtils.NewLineBound(faceWithMaxNormalsCount[0].C, faceWithMaxNormalsCount[0].C + (faceWithMaxNormalsCount[0].N * 100000d));
                                // A ray along the centre face normal that reaches the beam's right
                                // plane means the slot opens at the right end, so the right plane
                                // becomes the end plane.
                                CutPosition cutPosition = IntersectionUtils.CurvePlaneIntersection(centerFaceNormalCurve, item.BeamM.BP.Right) != null ? CutPosition.Right : CutPosition.Left;

                                var ep = cutPosition == CutPosition.Left ? item.BeamM.BP.Left : item.BeamM.BP.Right;
                                // The opposite plane is the beam bounding plane whose normal is
                                // the reverse of cpp's; the slot floor is bounded between cpp and
                                // it.
                                var ocpp = item.BeamM.BP.FindPlaneByNormal(cpp.Normal.Negate(), false);

                                // These assignments must come before the helper calls below, which
                                // read the planes from item rather than taking them as parameters.
                                item.CPP = cpp;
                                item.OCPP = ocpp;
                                item.LSP = leftSidePlane;
                                item.RSP = rightSidePlane;
                                item.ESP = ep;
                                item.CFP = cfp;
                                item.LSFP = lsfp;
                                item.RSFP = rsfp;
                                item.EndCutPosition = cutPosition;

                                // The three stages run in order and any null result stops the
                                // chain, so Provide returns null.
                                var facePlanesIntersectionInfo = CalculateFacePlanesIntersections(item);
                                if (facePlanesIntersectionInfo != null)
                                {
                                    var centerFaceProfile = CalculateCenterFaceProfile(item, facePlanesIntersectionInfo);
                                    if (centerFaceProfile != null)
                                    {
                                        var centerFaceProfileOnCutP = CalculateCenterFaceProfileOnEnd(item, centerFaceProfile, facePlanesIntersectionInfo);

                                        if (centerFaceProfileOnCutP != null)
                                        {
                                            // The end plane is parallel to the centre face plane
                                            // and passes through the far profile's top start
                                            // corner.
                                            var endCutP = PlaneUtils.NewPlane(item.CFP.Normal, centerFaceProfileOnCutP.Top.GetEndPoint(0));

                                            // startP is the mean of the floor rectangle's four
                                            // corners. endP moves from it along the centre face
                                            // normal by the gap between the two profiles; a
                                            // 55-unit shift, for example, gives a 55-unit centre
                                            // line.
                                            var startP = PointUtils.GetMeanPoint(new List<XYZ>() { centerFaceProfile.Top.GetEndPoint(0), centerFaceProfile.Top.GetEndPoint(1), centerFaceProfile.Bottom.GetEndPoint(0), centerFaceProfile.Bottom.GetEndPoint(1) });
                                            var endP = startP + (item.CFP.Normal * centerFaceProfile.Top.GetEndPoint(0).DistanceTo(centerFaceProfileOnCutP.Top.GetEndPoint(0)));
                                            var centerLine = LineUtils.NewLineBound(startP, endP);

                                            // Each of the four side box planes passes through two
                                            // floor-rectangle corners and one far-rectangle
                                            // corner. The three cut directions are taken from the
                                            // centre line, the floor profile's Left edge and its
                                            // Top edge.
                                            slotCutBoundingInfo = new SlotCutBoundingInfo()
                                            {
                                                StartP = startP,
                                                EndP = endP,
                                                StartPlane = item.CFP,
                                                EndPlane = endCutP,
                                                CenterLine = centerLine,
                                                CutDirToEndSidePlane = centerLine.Direction(),
                                                CutDirToCutPositionPlane = centerFaceProfile.Left.Direction(),
                                                CutDirToRightSidePlane = centerFaceProfile.Top.Direction(),
                                                StartBoundingLines = centerFaceProfile,
                                                EndBoundingLines = centerFaceProfileOnCutP,
                                                TopLeft = LineUtils.NewLineBound(centerFaceProfile.Top.EndPoint(0), centerFaceProfileOnCutP.Top.EndPoint(0)),
                                                TopRight = LineUtils.NewLineBound(centerFaceProfile.Top.EndPoint(1), centerFaceProfileOnCutP.Top.EndPoint(1)),
                                                BottomLeft = LineUtils.NewLineBound(centerFaceProfile.Bottom.EndPoint(0), centerFaceProfileOnCutP.Bottom.EndPoint(0)),
                                                BottomRight = LineUtils.NewLineBound(centerFaceProfile.Bottom.EndPoint(1), centerFaceProfileOnCutP.Bottom.EndPoint(1)),
                                                BottomPlane = Plane.CreateByThreePoints(centerFaceProfile.Bottom.EndPoint(0), centerFaceProfile.Bottom.EndPoint(1), centerFaceProfileOnCutP.Bottom.EndPoint(0)),
                                                TopPlane = Plane.CreateByThreePoints(centerFaceProfile.Top.EndPoint(0), centerFaceProfile.Top.EndPoint(1), centerFaceProfileOnCutP.Top.EndPoint(0)),
                                                LeftPlane = Plane.CreateByThreePoints(centerFaceProfile.Bottom.EndPoint(0), centerFaceProfileOnCutP.Bottom.EndPoint(0), centerFaceProfile.Top.EndPoint(0)),
                                                RightPlane = Plane.CreateByThreePoints(centerFaceProfile.Bottom.EndPoint(1), centerFaceProfileOnCutP.Bottom.EndPoint(1), centerFaceProfile.Top.EndPoint(1)),
                                                FacesPlanesInterectiosnInfo = facePlanesIntersectionInfo,
                                                SlotBoundigMainInfo = item
                                            };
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

            return slotCutBoundingInfo;
        }

        /// <summary>
        /// Intersects the centre, left and right face planes with cpp and with its opposite plane,
        /// giving six lines, and also intersects the centre face plane with each beam side plane.
        /// Crossing the centre-face lines with the wall-face lines on each plane yields the four
        /// floor corners. Carrying the wall-face lines to the end plane yields four points where
        /// the walls reach it. Any exception returns null.
        /// </summary>
        private SlotCutFacePlaneIntersectionsInfo CalculateFacePlanesIntersections(SlotBoundingProviderArgs item)
        {
            SlotCutFacePlaneIntersectionsInfo facePlanesIntersectionInfo = null;

            try
            {
                var cFP_cPP_IL = IntersectionUtils.PlanePlaneIntersection(item.CPP, item.CFP);
                var cFP_oCPP_IL = IntersectionUtils.PlanePlaneIntersection(item.OCPP, item.CFP);
                var lFP_cPP_IL = IntersectionUtils.PlanePlaneIntersection(item.CPP, item.LSFP);
                var lFP_oCPP_IL = IntersectionUtils.PlanePlaneIntersection(item.OCPP, item.LSFP);
                var rFP_cPP_IL = IntersectionUtils.PlanePlaneIntersection(item.CPP, item.RSFP);
                var rFP_oCPP_IL = IntersectionUtils.PlanePlaneIntersection(item.OCPP, item.RSFP);
                var lP_cFP_IL = IntersectionUtils.PlanePlaneIntersection(item.CFP, item.LSP);
                var rP_cFP_IL = IntersectionUtils.PlanePlaneIntersection(item.CFP, item.RSP);

                // For example, cpLSP lies on cpp where the centre face meets the left wall face,
                // and ocpLSP is the same corner on the opposite plane.
                var cpLSP = IntersectionUtils.GetCurvesIntersectionPoint(cFP_cPP_IL, lFP_cPP_IL);
                var cpRSP = IntersectionUtils.GetCurvesIntersectionPoint(cFP_cPP_IL, rFP_cPP_IL);
                var ocpLSP = IntersectionUtils.GetCurvesIntersectionPoint(cFP_oCPP_IL, lFP_oCPP_IL);
                var ocpRSP = IntersectionUtils.GetCurvesIntersectionPoint(cFP_oCPP_IL, rFP_oCPP_IL);

                var cpLSPOnEnd = IntersectionUtils.CurvePlaneIntersection(lFP_cPP_IL, item.ESP, true);
                var cpRSPOnEnd = IntersectionUtils.CurvePlaneIntersection(rFP_cPP_IL, item.ESP, true);
                var ocpLSPOnEnd = IntersectionUtils.CurvePlaneIntersection(lFP_oCPP_IL, item.ESP, true);
                var ocpRSPOnEnd = IntersectionUtils.CurvePlaneIntersection(rFP_oCPP_IL, item.ESP, true);

                // Each segment joins an end-plane point to the floor corner built from the same
                // wall line and plane.
                var lfcpToEnd = LineUtils.NewLineBound(cpLSPOnEnd, cpLSP);
                var lfocpToEnd = LineUtils.NewLineBound(cpRSPOnEnd, cpRSP);
                var rfcpToEnd = LineUtils.NewLineBound(ocpLSPOnEnd, ocpLSP);
                var rfocpToEnd = LineUtils.NewLineBound(ocpRSPOnEnd, ocpRSP);

                facePlanesIntersectionInfo = new SlotCutFacePlaneIntersectionsInfo()
                {
                    Cfpcpil = cFP_cPP_IL,
                    Cfpocpil = cFP_oCPP_IL,
                    Lfpcpil = lFP_cPP_IL,
                    Lfpocpil = lFP_oCPP_IL,
                    Rfpcpil = rFP_cPP_IL,
                    Rfpocpil = rFP_oCPP_IL,
                    Lpfcpil = lP_cFP_IL,
                    Rpfcpil = rP_cFP_IL,
                    Cplsp = cpLSP,
                    Cplep = cpRSP,
                    Ocplsp = ocpLSP,
                    Ocplep = ocpRSP,
                    CplspOnEnd = cpLSPOnEnd,
                    CplepOnEnd = cpRSPOnEnd,
                    OcplspOnEnd = ocpLSPOnEnd,
                    OcplepOnEnd = ocpRSPOnEnd,
                    LfcplToEnd = lfcpToEnd,
                    LfocplToEnd = lfocpToEnd,
                    RfcplToEnd = rfcpToEnd,
                    RfocplToEnd = rfocpToEnd,
                };
            }
            catch (Exception)
            {
            }

            return facePlanesIntersectionInfo;
        }

        /// <summary>
        /// Builds the floor rectangle on the centre face. The first four edges from the corners
        /// only supply lines. The points in AllPoints are projected onto the unbounded left and
        /// right edge lines; on each line the two farthest-apart projections are kept and ordered
        /// along the edge's direction. The first of each pair forms Top and the second forms
        /// Bottom, so the rectangle spans the full extent of those points along the edges, not just
        /// the four corners.
        /// </summary>
        private CutSideBoundingInfo CalculateCenterFaceProfile(SlotBoundingProviderArgs item, SlotCutFacePlaneIntersectionsInfo facePlanesIntersectionInfo)
        {
            CutSideBoundingInfo cfProfile = null;

            try
            {
                var top = LineUtils.NewLineBound(facePlanesIntersectionInfo.Cplsp, facePlanesIntersectionInfo.Cplep);
                var bottom = LineUtils.NewLineBound(facePlanesIntersectionInfo.Ocplsp, facePlanesIntersectionInfo.Ocplep);

                var left = LineUtils.NewLineBound(facePlanesIntersectionInfo.Cplsp, facePlanesIntersectionInfo.Ocplsp);
                var right = LineUtils.NewLineBound(facePlanesIntersectionInfo.Cplep, facePlanesIntersectionInfo.Ocplep);

                // The clones are made unbound so that projections beyond the original corner
                // segments still land on the line.
                var leftUnboundedclone = left.Clone();
                leftUnboundedclone.MakeUnbound();
                var rightUnboundedclone = right.Clone();
                rightUnboundedclone.MakeUnbound();

                var sortedPoints = PointUtils.SortPointsInDirection(PointUtils.GetMostDistantTwoPoints(ProjectionUtils.GetPointsProjectedPerpendicular(leftUnboundedclone, facePlanesIntersectionInfo.AllPoints)), left.Direction());
                var sortedPointsCP = PointUtils.SortPointsInDirection(PointUtils.GetMostDistantTwoPoints(ProjectionUtils.GetPointsProjectedPerpendicular(rightUnboundedclone, facePlanesIntersectionInfo.AllPoints)), right.Direction());

                top = LineUtils.NewLineBound(sortedPoints[0], sortedPointsCP[0]);
                bottom = LineUtils.NewLineBound(sortedPoints[1], sortedPointsCP[1]);
                // Left and right run from the Bottom point to the Top point; Provide uses Left's
                // direction as the cut direction toward the cut-position plane.
                left = LineUtils.NewLineBound(sortedPoints[1], sortedPoints[0]);
                right = LineUtils.NewLineBound(sortedPointsCP[1], sortedPointsCP[0]);

                cfProfile = new CutSideBoundingInfo()
                {
                    Top = top,
                    Bottom = bottom,
                    Left = left,
                    Right = right,
                };
            }
            catch (Exception)
            {
            }

            return cfProfile;
        }

        /// <summary>
        /// Measures how far each of the four end-plane points lies from the centre face plane,
        /// using a segment to its projection, and takes the longest. It then moves every floor
        /// corner along the centre face normal by that length. With distances 40, 55, 40 and 55,
        /// every corner moves by 55, so the far profile is a parallel copy reaching the farthest
        /// wall point.
        /// </summary>
        private CutSideBoundingInfo CalculateCenterFaceProfileOnEnd(SlotBoundingProviderArgs item, CutSideBoundingInfo cfProf, SlotCutFacePlaneIntersectionsInfo facePlanesIntersectionInfo)
        {
            CutSideBoundingInfo cfProfile = null;

            try
            {
                var CpLSP = LineUtils.NewLineBound(facePlanesIntersectionInfo.CplspOnEnd, ProjectionUtils.PointProjectionOnPlane(item.CFP, facePlanesIntersectionInfo.CplspOnEnd));
                var CpRSP = LineUtils.NewLineBound(facePlanesIntersectionInfo.CplepOnEnd, ProjectionUtils.PointProjectionOnPlane(item.CFP, facePlanesIntersectionInfo.CplepOnEnd));
                var oCpLSP = LineUtils.NewLineBound(facePlanesIntersectionInfo.OcplspOnEnd, ProjectionUtils.PointProjectionOnPlane(item.CFP, facePlanesIntersectionInfo.OcplspOnEnd));
                var oCpRSP = LineUtils.NewLineBound(facePlanesIntersectionInfo.OcplepOnEnd, ProjectionUtils.PointProjectionOnPlane(item.CFP, facePlanesIntersectionInfo.OcplepOnEnd));

                var lines = new List<Line>() { CpLSP, CpRSP, oCpLSP, oCpRSP };

                // An ascending sort by length followed by the last element picks the longest
                // segment.
                var maxOffs = lines.OrderBy(x => x.ApproximateLength).LastOrDefault();

                var top_start = cfProf.Top.EndPoint(0) + (item.CFP.Normal * maxOffs.ApproximateLength);
                var top_end = cfProf.Top.EndPoint(1) + (item.CFP.Normal * maxOffs.ApproximateLength);
                var bottom_start = cfProf.Bottom.EndPoint(0) + (item.CFP.Normal * maxOffs.ApproximateLength);
                var bottom_end = cfProf.Bottom.EndPoint(1) + (item.CFP.Normal * maxOffs.ApproximateLength);

                var top = LineUtils.NewLineBound(top_start, top_end);
                var bottom = LineUtils.NewLineBound(bottom_start, bottom_end);

                var left = LineUtils.NewLineBound(bottom_start, top_start);
                var right = LineUtils.NewLineBound(bottom_end, top_end);


                cfProfile = new CutSideBoundingInfo()
                {
                    Top = top,
                    Bottom = bottom,
                    Left = left,
                    Right = right,
                };
            }
            catch (Exception)
            {
            }

            return cfProfile;
        }

        /// <summary>
        /// Splits the wall faces into groups by normal. With any count other than two, both ref
        /// lists keep what was passed in (null from Provide), and Provide then gives up.
        /// </summary>
        private void DefineSideFacesSide(List<FaceInfo> allSideFaces, Plane leftSidePlane, ref List<FaceInfo> leftSideFaces, ref List<FaceInfo> rightSideFaces)
        {
            var allSideFacesByNormals = FaceInfo.GroupFacesByNormals(allSideFaces);
            if (allSideFacesByNormals.Count == 2)
            {
                var face1 = allSideFacesByNormals.ElementAt(0).Value;
                var face2 = allSideFacesByNormals.ElementAt(1).Value;

                Line curveFaceNormalCurve = LineUtils.NewLineBound(face1[0].C, face1[0].C + (face1[0].N * 100000d));
                // A 100000-unit ray from the first group's first face, along its normal, is tested
                // against the left side plane. If it misses, that group becomes the left faces; if
                // it hits, it becomes the right faces and the other group the left.
                leftSideFaces = IntersectionUtils.CurvePlaneIntersection(curveFaceNormalCurve, leftSidePlane) == null ? face1 : face2;
                rightSideFaces = IntersectionUtils.CurvePlaneIntersection(curveFaceNormalCurve, leftSidePlane) != null ? face1 : face2;
            }
        }
    }
}
