/*
 * Finds the end point of a profile's curves that lies nearest to a given point, optionally after
 * moving that point to the profile's lowest Z.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public class ProfileUtilities
    {
        /// <summary>
        /// With recalculation, a point (5,5,10) on a profile whose smallest Z is 0 is compared as
        /// (5,5,0). Because the test is strict less-than, the earlier end point wins a tie. An
        /// empty profile returns the possibly adjusted input point.
        /// </summary>
        public static XYZ GetClosestPoint(CurveArray profile, XYZ point, bool recalulateZByProfile = true)
        {
            if(recalulateZByProfile)
            {
                var zLowerThanTop = CurveArrayUtils.FindSmallestZ(profile);

                point = PointUtils.GetXYZWithZ(point, zLowerThanTop);
            }

            double smallestDistance = double.MaxValue;
            var resultPoint = point;
            double distance = 0;

            foreach (Curve itemCurve in profile)
            {
                // Each curve has its own try block, so a curve whose end points cannot be read is
                // skipped without stopping the search.
                try
                {
                    distance = CurveUtils.GetEndPoint(itemCurve, 0).DistanceTo(point);
                    if (distance < smallestDistance)
                    {
                        smallestDistance = distance;
                        resultPoint = CurveUtils.GetEndPoint(itemCurve, 0);
                    }

                    distance = CurveUtils.GetEndPoint(itemCurve, 1).DistanceTo(point);
                    if (distance < smallestDistance)
                    {
                        smallestDistance = distance;
                        resultPoint = CurveUtils.GetEndPoint(itemCurve, 1);
                    }
                }
                catch
                { }
            }

            return resultPoint;
        }
    }
}
