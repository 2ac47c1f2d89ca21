/*
 * Measures how far beam end points lie from a plane and projects point pairs onto planes.
 * GetEndPointClosestToPlane scans both ends of every beam's location curve and keeps the end with
 * the smallest perpendicular distance. Ties are settled by PickBeamResidingInOppositeSideOfPlane,
 * which compares each beam's largest normal-direction dot product. GetBeamClosestToPlane wraps
 * that scan and keeps only the beam. FixLowestHighest moves a lowest/highest point pair so the two
 * are aligned along the frame direction and lie on a second plane.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    public static class DistanceToPlaneUtils
    {

        /// <summary>
        /// gets the beam closest to plane among the given list
        /// </summary>
        public static FamilyInstance GetBeamClosestToPlane(Plane plane, List<FamilyInstance> beams)
        {
            FamilyInstance closestBeam = null;
            // The end index is discarded; the result is null for an empty list or when reading the
            // first curve fails.
            GetEndPointClosestToPlane(plane, beams, out closestBeam);
            return closestBeam;
        }

        /// <summary>
        /// gets the endpoint closest to plane among the given beams
        /// </summary>
        public static int GetEndPointClosestToPlane(Plane plane, List<FamilyInstance> beams, out FamilyInstance closestBeam)
        {
            closestBeam = null;
            // -1 means no end was chosen; otherwise 0 or 1 names the start or the end of
            // closestBeam's location curve.
            int endPointIndex = -1;
            try
            {
                // Starting at double.MaxValue lets the first measured end replace the initial
                // value.
                double minimumDistance = double.MaxValue;
                foreach (var b in beams)
                {
                    Curve c = LocationUtils.GetLocationCurveCurve(b);
                    XYZ pOne = CurveUtils.GetEndPoint(c, 0);
                    XYZ pTwo = CurveUtils.GetEndPoint(c, 1);
                    XYZ p1 = ProjectionUtils.PointProjectionOnPlane(plane, pOne);
                    XYZ p2 = ProjectionUtils.PointProjectionOnPlane(plane, pTwo);
                    // The distance from a point to its own projection on the plane is its unsigned
                    // perpendicular distance to the plane.
                    double distanceOne = pOne.DistanceTo(p1);
                    if (DoubleUtilities.IsLessOrEqual(distanceOne, minimumDistance))
                    {
                        // On a tie, the picker decides which beam is kept, and the index moves
                        // only if the current beam wins. For a single beam whose two ends are both
                        // 2 ft from the plane, end 0 sets the index to 0; end 1 then ties, the
                        // picker returns the same beam, and the index becomes 1.
                        if (DoubleUtilities.IsDoublesEqual(distanceOne, minimumDistance))
                        {
                            closestBeam = PickBeamResidingInOppositeSideOfPlane(closestBeam, b, plane);
                            if (closestBeam.Id == b.Id)
                            {
                                endPointIndex = 0;
                            }
                        }
                        else
                        {
                            endPointIndex = 0;
                            closestBeam = b;
                        }
                        // The minimum is also updated on a tolerance-level tie, so it follows the
                        // most recent equal distance.
                        minimumDistance = distanceOne;
                    }
                    // The second end is tested against the minimum, which may already have been
                    // lowered by this beam's first end.
                    double distanceTwo = pTwo.DistanceTo(p2);
                    if (DoubleUtilities.IsLessOrEqual(distanceTwo, minimumDistance))
                    {
                        if (DoubleUtilities.IsDoublesEqual(distanceTwo, minimumDistance))
                        {
                            closestBeam = PickBeamResidingInOppositeSideOfPlane(closestBeam, b, plane);
                            if (closestBeam.Id == b.Id)
                            {
                                endPointIndex = 1;
                            }
                        }
                        else
                        {
                            endPointIndex = 1;
                            closestBeam = b;
                        }
                        minimumDistance = distanceTwo;
                    }
                }
            }
            catch { }
            // An exception in any beam ends the scan, and whatever beam and index were last
            // assigned are returned.
            return endPointIndex;
        }

        static FamilyInstance PickBeamResidingInOppositeSideOfPlane(FamilyInstance beamOne, FamilyInstance beamTwo, Plane plane)
        {
            try
            {
                // Because the comparison is strict, equal values keep beamTwo, the beam currently
                // being scanned; a failure also returns beamTwo.
                if (GetMaxDotProductFromEndPoints(LocationUtils.GetLocationCurveCurve(beamOne), plane) > GetMaxDotProductFromEndPoints(LocationUtils.GetLocationCurveCurve(beamTwo), plane))
                {
                    return beamOne;
                }
            }
            catch { }
            return beamTwo;
        }

        /// <summary>
        /// Dots the plane normal with the vector that GetVector builds between each end point and
        /// the plane origin. This gives each end's signed offset along the normal, with the sign
        /// set by GetVector's direction, and returns the larger of the two.
        /// </summary>
        static double GetMaxDotProductFromEndPoints(Curve line, Plane plane)
        {
            try
            {
                XYZ endOne = CurveUtils.GetEndPoint(line, 0);
                XYZ endSecond = CurveUtils.GetEndPoint(line, 1);
                var vect1 = VectorUtils.GetVector(endOne, plane.Origin);
                var vect2 = VectorUtils.GetVector(endSecond, plane.Origin);
                return Math.Max(plane.Normal.DotProduct(vect1), plane.Normal.DotProduct(vect2));
            }
            catch { }
            // A curve that cannot be read scores 0, the same as a beam lying on the plane.
            return 0;
        }

        /// <summary>
        /// to ensure that the studs are not sort of inverted at corners 
        /// </summary>
        public static void FixLowestHighest(XYZ frameBottomToTopDirection, ref XYZ lowestP, ref XYZ highestP, Plane tspPlane,
           Plane tstPlaneOther)
        {
            try
            {
                // Both points are first flattened onto tspPlane; because they are ref parameters,
                // each assignment is kept even if a later step throws.
                lowestP = ProjectionUtils.PointProjectionOnPlane(tspPlane, lowestP);
                highestP = ProjectionUtils.PointProjectionOnPlane(tspPlane, highestP);

                // An unbounded line through highestP along the frame direction; projecting lowestP
                // onto it places lowestP directly in line with highestP, so the pair cannot end up
                // skewed at a corner.
                Autodesk.Revit.DB.Line l = BelveTra.Geometry.LineUtils.NewLineUnbound(highestP, frameBottomToTopDirection);
                var pp = BelveTra.Geometry.ProjectionUtils.GetPointProjected(l, lowestP);
                // If no projection is returned, lowestP stays at its tspPlane projection.
                if (pp != null)
                {
                    lowestP = pp;
                }

                // Finally both points are moved onto the other plane, keeping their alignment
                // along the frame direction.
                lowestP = BelveTra.Geometry.ProjectionUtils.PointProjectionOnPlane(tstPlaneOther, lowestP);
                highestP = BelveTra.Geometry.ProjectionUtils.PointProjectionOnPlane(tstPlaneOther, highestP);
            }
            catch { }
        }
    }
}
