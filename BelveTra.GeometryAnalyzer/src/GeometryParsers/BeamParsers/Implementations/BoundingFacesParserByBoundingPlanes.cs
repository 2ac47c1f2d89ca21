/*
 * Sorts a beam's non-cylindrical faces into start, end and four side groups against its bounding
 * planes. Parse fills Left, Right, Bottom, Top, Back and Front in that order. After each group it
 * removes that group's faces by GUID from one shared working list, so a face lands in at most one
 * group and earlier groups win. Start and end faces come from the injected delegate, and side
 * faces from GetSideBoundingFacesByPlane, which filters candidates through
 * CheckFaceNormalWithBoundary. Faces left unclaimed become undefined side faces.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.GeometryParsers.Cuts;
using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Implementations
{
    public class BoundingFacesParserByBoundingPlanes : IBoundingFacesParser
    {
        /// <summary>
        /// Must be set before Parse runs: invoking it while null throws, and Parse catches that and
        /// returns null. It receives the end plane, all bounding planes and the faces not yet
        /// claimed.
        /// </summary>
        public Func<Plane, BoundingPlanes, List<FaceInfo>, List<FaceInfo>> ExtractStartEndBoundingFaces { get; set; }
        public BoundingFaces Parse(
            PositionVectors pv,
            BoundingPlanes BP,
            List<FaceInfo> referenceData
            )
        {
            try
            {
                // This is the working list; the GUID removals below shrink it, so each later group
                // sees only unclaimed faces.
                List<FaceInfo> fil = referenceData.FindAll(x => !(x.F is CylindricalFace));

                var result = new BoundingFaces();

                result.LeftFaces.AddRange(ExtractStartEndBoundingFaces(BP.Left, BP, fil));
                fil.RemoveAll(x => result.LeftFaces.Any(lf => lf.GUID == x.GUID));

                result.RightFaces.AddRange(ExtractStartEndBoundingFaces(BP.Right, BP, fil));
                fil.RemoveAll(x => result.RightFaces.Any(lf => lf.GUID == x.GUID));

                // Each side call passes its own plane, a neighbouring side plane, the Left end
                // plane, and the five other planes whose coplanar faces must not be claimed.
                result.BottomFaces.AddRange(
                    GetSideBoundingFacesByPlane(
                        BP.Bottom,
                        BP.Back,
                        BP.Left,
                        new List<Plane>() { BP.Top, BP.Back, BP.Front, BP.Left, BP.Right },
                        fil));
                fil.RemoveAll(x => result.BottomFaces.Any(lf => lf.GUID == x.GUID));

                result.TopFaces.AddRange(
                    GetSideBoundingFacesByPlane(
                        BP.Top,
                        BP.Front,
                        BP.Left,
                        new List<Plane>() { BP.Bottom, BP.Back, BP.Front, BP.Left, BP.Right },
                        fil));
                fil.RemoveAll(x => result.TopFaces.Any(lf => lf.GUID == x.GUID));

                result.BackFaces.AddRange(
                    GetSideBoundingFacesByPlane(
                        BP.Back,
                        BP.Bottom,
                        BP.Left,
                        new List<Plane>() { BP.Front, BP.Top, BP.Bottom, BP.Left, BP.Right },
                        fil));
                fil.RemoveAll(x => result.BackFaces.Any(lf => lf.GUID == x.GUID));

                result.FrontFaces.AddRange(
                    GetSideBoundingFacesByPlane(
                        BP.Front,
                        BP.Top,
                        BP.Left,
                        new List<Plane>() { BP.Back, BP.Top, BP.Bottom, BP.Left, BP.Right },
                        fil));
                fil.RemoveAll(x => result.FrontFaces.Any(lf => lf.GUID == x.GUID));

                // A remainder is stored only if it is non-empty; otherwise the property keeps its
                // default from new BoundingFaces().
                if (!fil.IsEmptyIList())
                {
                    result.UndefinedSideBoundingFaces = fil;
                }

                return result;
            }
            catch
            {
            }
            // Any exception during parsing yields null rather than a partly filled result.
            return null;
        }

        /// <summary>
        /// Collects faces lying on boundingPlane, faces that FindFacesByDirection picks for its
        /// normal, and further candidates that pass the ray and normal checks. On an exception it
        /// returns whatever it gathered before the throw.
        /// </summary>
        private List<FaceInfo> GetSideBoundingFacesByPlane(Plane boundingPlane, Plane sidePlane, Plane endPlane, List<Plane> remainingSidePlanes, List<FaceInfo> facesAllInitial, bool draw = false)
        {
            var boundingFaces = new List<FaceInfo>();
            try
            {
                // Removals act on this shallow copy, while the ray tests below still check against
                // the full facesAllInitial.
                List<FaceInfo> fil = facesAllInitial.Select(x => x).ToList();

                // Step 1. Find faces as part of bounding plane
                boundingFaces = fil.FindAll(f => PlaneUtils.IsFaceOnPlane(f.F, boundingPlane));
                fil.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));

                var fwd = FaceInfo.FindFacesByDirection(boundingPlane.Normal, null, fil);
                if (!fwd.IsNullOrEmptyIList())
                {
                    // Drops faces whose unbounded line from their centre along their own normal
                    // hits any of the initial faces.
                    fwd.RemoveAll(x => CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, x.N, facesAllInitial));
                    if (!fwd.IsNullOrEmptyIList())
                    {
                        boundingFaces.AddRange(fwd);
                        fil.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));
                    }
                }

                // Step 4: Get final bounding faces
                var faces = fil.FindAll(
                    x => !remainingSidePlanes.Any(
                        p => PlaneUtils.IsFaceOnPlane(x.F, p)
                    )
                );

                if (!boundingFaces.IsNullOrEmptyIList())
                {
                    faces.RemoveAll(
                        f => boundingFaces.Any(
                            x => x.GUID == f.GUID
                        )
                    );
                    // Also drops candidates that share a normal with a bounding face when
                    // IsPointInFrontOfPlaneByNormal does not place their centre in front of that
                    // face's point P.
                    faces.RemoveAll(
                        f => boundingFaces.Any(
                            x => f.N.IsTwoPointsEqualByDoubleComparison(x.N)
                                && !f.C.IsPointInFrontOfPlaneByNormal(x.P, false)
                        )
                    );
                }

                // Casts a bound ray of 1,000,000 units from the face centre along its normal. For
                // example, centre (0,0,0) with normal (0,0,-1) ends at (0,0,-1000000), never meets
                // the plane z = 5, and so is removed.
                faces.RemoveAll(x => IntersectionUtils.CurvePlaneIntersection(LineUtils.NewLineBound(FaceUtils.GetFaceCenter(x.F), FaceUtils.GetFaceCenter(x.F) + FaceUtils.GetNormal(x.F) * 1000000), boundingPlane) == null);

                faces.RemoveAll(x => !CheckFaceNormalWithBoundary(x, boundingPlane, sidePlane, endPlane));

                // Removes faces whose unbounded line from the centre along the end plane normal
                // hits an initial face.
                faces.RemoveAll(x => CutParsingHelperUtils.IsUnboundLineFromFaceCenterIntersecting(x, endPlane.Normal, facesAllInitial));

                if (!faces.IsNullOrEmptyIList())
                {
                    boundingFaces.AddRange(faces);
                }

            }
            catch
            {
            }

            return boundingFaces;
        }

        /// <summary>
        /// Returns true only when all of these hold for the face normal projected onto sidePlane:
        /// it is non-zero, it leaves no component in boundingPlane, its projection onto endPlane is
        /// almost equal to the bounding normal, and it lies at a right angle from the side normal
        /// measured about the end normal. Any exception returns false.
        /// </summary>
        private bool CheckFaceNormalWithBoundary(FaceInfo fi, Plane boundingPlane, Plane sidePlane, Plane endPlane)
        {
            try
            {
                XYZ pfs = FaceUtils.GetNormal(fi.F).GetVectorOnPlane(sidePlane);
                if (!pfs.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                {
                    XYZ pfb = pfs.GetVectorOnPlane(boundingPlane);
                    if (pfb.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                    {
                        XYZ pfe = pfs.GetVectorOnPlane(endPlane);
                        if (!pfs.IsTwoPointsEqualByDoubleComparison(XYZ.Zero))
                        {
                            if (pfe.IsAlmostEqualTo(boundingPlane.Normal))
                            {
                                double angle = sidePlane.Normal.AngleOnPlaneTo(pfe, endPlane.Normal);
                                if (angle.IsDoublesEqual(Math.PI / 2))
                                {
                                    return true;
                                }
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

    }
}
