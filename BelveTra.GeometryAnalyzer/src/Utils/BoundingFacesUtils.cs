/*
 * Picks the faces that bound an element at one side plane, in up to three passes over the
 * remaining candidates. The first takes faces facing the side direction and lying on the side
 * plane. The second takes end-cut faces nearer that plane than the opposite one. A geometric
 * fallback runs only when both find nothing. Cylindrical faces are never candidates, and an
 * exception returns the faces found so far.
 */
namespace BelveTra.GeometryAnalyzer.Utils
{
    using System.Collections.Generic;
    using System.Linq;
    using Autodesk.Revit.DB;
    using BelveTra.Geometry;
    using BelveTra.Geometry.Extensions;
    using BelveTra.GeometryAnalyzer.Models;
    using BelveTra.GeometryAnalyzer.ValueObjects;
    using BelveTra.Utilities;
    
    public static class BoundingFacesUtils
    {
        public static List<FaceInfo> ExtractStartEndBoundingFaces(Plane side, BoundingPlanes bp, List<FaceInfo> facesToProceed)
        {
            List<FaceInfo> boundingFaces = new List<FaceInfo>();
            try
            {
                Plane mainPlane = bp.Left;

                List<FaceInfo> possibleBoundingFaces = facesToProceed.FindAll(x => !(x.F is CylindricalFace));
                // These are the planes of bp whose normal differs from the side normal within
                // 0.0001. Only the fallback uses them, to drop faces lying on another bounding
                // plane.
                List<Plane> remainingSidePlanes = bp.AllPlanes.FindAll(x => !PointUtils.IsTwoPointsEqualByDoubleComparison(side.Normal, x.Normal, 0.0001));

                var attemptOnNormalCoincidence = FaceInfo.FindFacesByDirection(side.Normal, null, possibleBoundingFaces);

                if (!attemptOnNormalCoincidence.IsNullOrEmptyIList())
                {
                    boundingFaces = attemptOnNormalCoincidence.FindAll(f =>
                        PlaneUtils.IsFaceOnPlane(f.F, side, false, 0.001));
                }

                // Matched faces are removed by GUID so that the end-cut pass does not test them
                // again.
                possibleBoundingFaces.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));

                foreach (FaceInfo fi in possibleBoundingFaces)
                {
                    if (CutInfo.IsCutFaceIsEndCut(fi, bp, facesToProceed))
                    {
                        XYZ fiCenter = fi.F.GetFaceCenter();
                        XYZ sideProjection = ProjectionUtils.PointProjectionOnPlane(side, fiCenter);
                        XYZ opSideProjection = ProjectionUtils.PointProjectionOnPlane(bp.FindPlaneByNormal(side.Normal.Negate()), fiCenter);

                        double distForSide = sideProjection.DistanceTo(fiCenter);
                        double distForSideOp = opSideProjection.DistanceTo(fiCenter);

                        // A face centre 0.2 from the side plane and 0.8 from the opposite plane is
                        // kept. At 0.5 and 0.5 the equality test also keeps it, so a centred end
                        // cut joins this side.
                        if (distForSide < distForSideOp || distForSide.IsDoublesEqual(distForSideOp))
                        {
                            boundingFaces.Add(fi);
                        }
                    }
                }

                possibleBoundingFaces.RemoveAll(x => boundingFaces.Any(bf => bf.GUID == x.GUID));

                // The fallback keeps faces whose normal does not already lie in the Left plane. It
                // then drops faces lying on another bounding plane, and faces whose 1e6-long
                // segment from the face centre along the normal does not intersect the side plane.
                if (boundingFaces.IsNullOrEmptyIList())
                {
                    boundingFaces = possibleBoundingFaces.FindAll(x => 
                        !VectorUtils.GetVectorOnPlane(FaceUtils.GetNormal(x.F, Transform.Identity, true), mainPlane)
                            .IsAlmostEqualTo(FaceUtils.GetNormal(x.F, Transform.Identity, true)));

                    boundingFaces.
                        RemoveAll(x => remainingSidePlanes.Any(p => PlaneUtils.IsFaceOnPlane(x.F, p, false, 0.001)));

                    boundingFaces.RemoveAll(
                        x => IntersectionUtils.CurvePlaneIntersection(
                            LineUtils.NewLineBound(
                                FaceUtils.GetFaceCenter(x.F, Transform.Identity),
                                FaceUtils.GetFaceCenter(x.F, Transform.Identity) + FaceUtils.GetNormal(x.F, Transform.Identity, true) * 1e+06),
                            side,
                            false) == null);
                }
            }
            catch
            { }

            return boundingFaces;
        }
    }
}
