/*
 * Sorts a beam's faces into groups by the bounding plane they lie on or face toward. Parse sets
 * cylindrical faces aside and has the injected ExtractStartEndBoundingFaces delegate pick the left
 * and right end faces. It then calls GetSideBoundingFacesByPlane for the bottom, top, back and
 * front sides in that order. After each step, matched faces are removed by GUID from one shared
 * working list before the next step runs. Leftover faces may be filtered by RecheckUndifiendFaces
 * into an undefined group, and some cylindrical faces become corner faces. _notBoundarySideFaces
 * is emptied at the start of each Parse and collects faces rejected while matching sides.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Enums;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BoundingFacesParser : IBoundingFacesParser
    {
        public DocumentContainer DocH { get; set; }

        /// <summary>
        /// When false, leftover faces skip RecheckUndifiendFaces and UndefinedSideBoundingFaces
        /// keeps whatever BoundingFaces gives it.
        /// </summary>
        public bool AssignUndefinedFaces { get; set; } = true;
        /// <summary>
        /// Must be assigned before Parse; invoking it while null throws, the catch in Parse
        /// swallows that, and Parse returns null.
        /// </summary>
        public Func<Plane, BoundingPlanes, List<FaceInfo>, List<FaceInfo>> ExtractStartEndBoundingFaces { get; set; }
        /// <summary>
        /// Holds faces that point toward a bounding plane but whose center lines hit other
        /// geometry.
        /// </summary>
        List<FaceInfo> _notBoundarySideFaces = new List<FaceInfo>();

        public BoundingFacesParser(DocumentContainer docH)
        {
            DocH = docH;
        }

        public BoundingFaces Parse(PositionVectors pv, BoundingPlanes BP, List<FaceInfo> referenceData)
        {
            // A fresh list per call, so rejections from an earlier element do not carry over.
            _notBoundarySideFaces = new List<FaceInfo>();

            try
            {
                // FindAll builds a new list, so the RemoveAll calls below shrink only this working
                // copy and leave referenceData whole.
                var facesAll = referenceData.FindAll(x => !(x.F is CylindricalFace));
                BoundingFaces fd = new BoundingFaces();

                // The ends are taken first, so the side passes below never see faces already
                // classed as left or right ends.
                fd.LeftFaces.AddRange(ExtractStartEndBoundingFaces(BP.Left, BP, facesAll));
                facesAll.RemoveAll(x => fd.LeftFaces.Any(lf => lf.GUID == x.GUID));

                fd.RightFaces.AddRange(ExtractStartEndBoundingFaces(BP.Right, BP, facesAll));
                facesAll.RemoveAll(x => fd.RightFaces.Any(lf => lf.GUID == x.GUID));

                //OP SIDE - BOTTOM BOUNDING FACES
                fd.FenceOpSideFaces.AddRange(GetSideBoundingFacesByPlane(BP.Bottom, BP.Back, BP.Left, new List<Plane> { BP.Top, BP.Back, BP.Front, BP.Left, BP.Right }, facesAll));
                facesAll.RemoveAll(x => fd.BottomFaces.Any(lf => lf.GUID == x.GUID));

                //FENCE SIDE - TOP BOUNDING FACES
                fd.FenceSideFaces.AddRange(GetSideBoundingFacesByPlane(BP.Top, BP.Front, BP.Left, new List<Plane> { BP.Bottom, BP.Back, BP.Front, BP.Left, BP.Right }, facesAll));
                facesAll.RemoveAll(x => fd.TopFaces.Any(lf => lf.GUID == x.GUID));

                //TABLE SIDE - BACK BOUNDING FACES
                fd.TableSideFaces.AddRange(GetSideBoundingFacesByPlane(BP.Back, BP.Bottom, BP.Left, new List<Plane> { BP.Front, BP.Top, BP.Bottom, BP.Left, BP.Right }, facesAll));
                facesAll.RemoveAll(x => fd.BackFaces.Any(lf => lf.GUID == x.GUID));

                fd.TopSideFaces.AddRange(GetSideBoundingFacesByPlane(BP.Front, BP.Top, BP.Left, new List<Plane> { BP.Back, BP.Top, BP.Bottom, BP.Left, BP.Right }, facesAll));
                facesAll.RemoveAll(x => fd.FrontFaces.Any(lf => lf.GUID == x.GUID));
                //REMAINING UNDIFINED
                if (!facesAll.IsEmptyIList() && AssignUndefinedFaces)
                {
                    // The full referenceData is passed so the clean-cut and ray checks can see
                    // every face, including those already grouped.
                    fd.UndefinedSideBoundingFaces = RecheckUndifiendFaces(BP, fd, facesAll, referenceData);
                }

                //CYLINDRICAL UNDECTED - RESERVED
                if (referenceData.Any(x => x.F is CylindricalFace))
                {
                    var cylinFaces = referenceData.FindAll(x => x.F is CylindricalFace);
                    foreach (var fi in cylinFaces)
                    {
                        var cf = fi.F as CylindricalFace;
                        if (cf != null)
                        {
                            // Only cylinders whose axis runs parallel to the right normal, in
                            // either sense within 1e-4, are kept as corner faces; other
                            // cylindrical faces end up in no group.
                            if (BP.Right.Normal.AreEqualInAnyDirection(cf.Axis, 1e-4))
                            {
                                fd.CornerFaces.Add(fi);
                            }
                        }
                    }
                }

                return fd;
            }
            catch (Exception) { }

            // Reached only when a step above throws.
            return null;
        }

        /// <summary>
        /// Collects faces for one side in three stages: faces lying on boundingPlane, then
        /// unblocked faces facing along its normal, then leftovers that pass several geometric
        /// filters. Because the catch is empty, a throw returns whatever was gathered up to that
        /// point.
        /// </summary>
        List<FaceInfo> GetSideBoundingFacesByPlane(Plane boundingPlane, Plane sidePlane, Plane endPlane, List<Plane> remainingSidePlanes, List<FaceInfo> facesAllInitial, bool draw = false)
        {
            List<FaceInfo> boundingFaces = new List<FaceInfo>();
            try
            {
                // A shallow copy, so removals here never touch the caller's list, while the ray
                // tests below still use the full facesAllInitial.
                var fAll = facesAllInitial.Select(x => x).ToList();
                boundingFaces = fAll.FindAll(f => f.F.IsFaceOnPlane(boundingPlane));
                fAll.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));

                var facesByDir = FaceInfo.FindFacesByDirection(boundingPlane.Normal, null, fAll);
                if (!facesByDir.IsNullOrEmptyIList())
                {
                    // A face is rejected if a line from its center along its own normal hits
                    // another face. It is also rejected if a line along either sense of the
                    // end-plane normal hits one, starting from the center moved 0.0033 along the
                    // face normal. The shift lifts that start point off the face before testing.
                    var invalid = facesByDir.FindAll(x => CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, x.N, facesAllInitial, Transform.Identity) ||
                                (CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, endPlane.Normal, facesAllInitial, Transform.CreateTranslation(x.N * 0.0033)) ||
                                CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, endPlane.Normal.Negate(), facesAllInitial, Transform.CreateTranslation(x.N * 0.0033)))); //The last one for bevel cases

                    if (!invalid.IsNullOrEmptyIList())
                    {
                        facesByDir.RemoveAll(f => invalid.Any(x => x.GUID == f.GUID));

                        // Rejected faces are recorded instead of being dropped silently.
                        _notBoundarySideFaces.AddRange(invalid);
                    }

                    if (!facesByDir.IsNullOrEmptyIList())
                    {
                        boundingFaces.AddRange(facesByDir);
                        fAll.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));
                    }
                }

                //FINAL CHECKS TO REDUCE 'UNABLE TO DEFINE SIDE' CUTS
                var remainingSideFaces = fAll.FindAll(x => !remainingSidePlanes.Any(p => x.F.IsFaceOnPlane(p)));

                // Drops leftovers that are already bounding faces. It also drops any leftover
                // whose normal matches a bounding face's normal and whose center is not in front
                // of that face's plane.
                if (!boundingFaces.IsNullOrEmptyIList())
                {
                    remainingSideFaces.RemoveAll(f => boundingFaces.Any(x => x.GUID == f.GUID));
                    remainingSideFaces.RemoveAll(f => boundingFaces.Any(x => f.N.IsTwoPointsEqualByDoubleComparison(x.N) && (!f.C.IsPointInFrontOfPlaneByNormal(x.P))));
                }

                // A bound line of length 1e6 from the face center along its normal stands in for a
                // ray. Faces that face away from the bounding plane or run parallel to it get no
                // intersection and are removed.
                remainingSideFaces.RemoveAll(x =>
                       IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(x.F.GetFaceCenter(), x.F.GetFaceCenter() + x.F.GetNormal() * 1e6),
                       boundingPlane) == null //Lines not intersecting bounding plane to be removed
                       );

                // Of the survivors, only faces meeting the diagonal-normal test in
                // CheckFaceNormalWithBoundary stay.
                remainingSideFaces.RemoveAll(x => !CheckFaceNormalWithBoundary(x, boundingPlane, sidePlane, endPlane));

                // Unlike the earlier test, only the positive end-plane direction is checked here,
                // and the start point is not shifted.
                remainingSideFaces.RemoveAll(x => CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, endPlane.Normal, facesAllInitial, Transform.Identity));

                if (!remainingSideFaces.IsNullOrEmptyIList())
                {
                    boundingFaces.AddRange(remainingSideFaces);
                }
            }
            catch
            {
            }

            return boundingFaces;
        }

        /// <summary>
        /// Accepts a diagonal face whose normal, projected by GetVectorOnPlane onto the side plane,
        /// still has a part but loses it when projected again onto the bounding plane. That part,
        /// projected onto the end plane, must also equal the bounding normal and lie at π/2 from
        /// the side normal about the end normal. Failing any check, or any exception, yields false.
        /// </summary>
        bool CheckFaceNormalWithBoundary(FaceInfo fi, Plane boundingPlane, Plane sidePlane, Plane endPlane)
        {
            try
            {
                var facenNormalOnSide = fi.F.GetNormal().GetVectorOnPlane(sidePlane);
                if (!facenNormalOnSide.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                {
                    var vOnBoundingSide = facenNormalOnSide.GetVectorOnPlane(boundingPlane);
                    // A zero vector here means the in-side-plane part of the normal has no
                    // component left within the bounding plane.
                    if (vOnBoundingSide.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                    {
                        //This is a diagonal face
                        var vOnEnd = facenNormalOnSide.GetVectorOnPlane(endPlane);
                        if (!facenNormalOnSide.IsTwoPointsEqualByDoubleComparison(XYZ.Zero) && vOnEnd.IsAlmostEqualTo(boundingPlane.Normal))
                        {
                            var angle = sidePlane.Normal.AngleOnPlaneTo(vOnEnd, endPlane.Normal);
                            // IsDoublesEqual compares within its own tolerance, so a face tilted
                            // slightly off the right angle still counts.
                            if (angle.IsDoublesEqual(Math.PI / 2))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }


            return false;
        }

        /// <summary>
        /// Shrinks the leftover faces in place in two passes and returns the same list. Per-face
        /// exceptions are swallowed, so a face that throws simply stays. An empty or null input is
        /// returned unchanged.
        /// </summary>
        List<FaceInfo> RecheckUndifiendFaces(BoundingPlanes bP, BoundingFaces boundingFaces, List<FaceInfo> faces, List<FaceInfo> referenceData)
        {
            if (!faces.IsNullOrEmptyIList())
            {
                List<FaceInfo> invalid = new List<FaceInfo>();

                foreach (var item in faces)
                {
                    try
                    {
                        // An exact normal match is tried first; the smallest-angle plane is the
                        // fallback.
                        var plane = bP.FindPlaneByNormal(item.N);
                        if (plane == null)
                        {
                            plane = bP.FindPlaneBySmallestAngleToDir(item.N);
                        }
                        if (plane != null)
                        {
                            var planePosition = bP.FindPositionByNormal(plane.Normal);
                            // Faces whose nearest plane is an end and whose cut passes the
                            // clean-cut test with tolerance 0.00985 are dropped.
                            if (CutInfo.CheckIfFacePlaneCutIsClean(item, referenceData, 0.00985) &&
                                (planePosition == CutPosition.Left || planePosition == CutPosition.Right))
                            {
                                invalid.Add(item);
                            }
                        }
                    }
                    catch
                    {

                    }
                }

                faces.RemoveAll(f => invalid.Any(x => x.GUID == f.GUID));

                foreach (var item in faces)
                {
                    try
                    {
                        if (item.F is PlanarFace f)
                        {
                            var plane = bP.FindPlaneByNormal(item.N);
                            // With no exact match, plane is null and FindPositionByNormal receives
                            // null.
                            var planePosition = bP.FindPositionByNormal(plane?.Normal);
                            if (plane == null || planePosition == CutPosition.Left || planePosition == CutPosition.Right)
                            {
                                // Only planar faces with no matching plane or an end plane go on,
                                // and only when lines from their edges along the face normal hit
                                // nothing.
                                if (!CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(item, item.N, referenceData))
                                {
                                    var side = bP.FindSidePlaneBySmallestAngleToDir(item.N, bP.Right.Normal);
                                    if (side != null)
                                    {
                                        Plane left = null, right = null;
                                        // Fills the planes next to the chosen side; both must be
                                        // found before the edge rays are tested along their
                                        // normals.
                                        bP.FindLeftRightSidePlanesForCutPossition(side, ref left, ref right);

                                        if (left != null && right != null)
                                        {
                                            if (!CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(item, left.Normal, referenceData) && !CutParsingHelperUtils.IsUnboundLineFromFaceEdgesIntersecting(item, right.Normal, referenceData))
                                            {
                                                // A face is dropped only when edge lines along both
                                                // neighbouring normals are clear as well.
                                                invalid.Add(item);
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
                }

                faces.RemoveAll(f => invalid.Any(x => x.GUID == f.GUID));
            }

            return faces;
        }

    }

}
