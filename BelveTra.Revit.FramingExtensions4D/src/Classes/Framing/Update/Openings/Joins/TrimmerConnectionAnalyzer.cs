using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    /// <summary>
    /// Finds which beam of a plate segment a vertical member ends on.
    /// </summary>
    public static class TrimmerConnectionAnalyzer
    {
        /// <summary>
        /// The segment's beam whose location line spans the point (the point projected on the
        /// line falls between its ends), the nearest one when several do; null when none does.
        /// </summary>
        public static FamilyInstance GetConnectsToElement(Document doc, ProfileSegment segment, XYZ point)
        {
            if (segment == null || point == null)
                return null;

            FamilyInstance result = null;
            double minDistance = double.MaxValue;
            foreach (FamilyInstance beam in segment.GetAllBeams(doc))
            {
                Curve curve = beam.GetLocationCurveCurve();
                if (curve == null)
                    continue;

                XYZ p0 = curve.GetEndPoint(0);
                XYZ direction = curve.GetEndPoint(1) - p0;
                double length = direction.GetLength();
                if (length < 1e-9)
                    continue;

                // Position of the projected point along the line, 0 at the start and 1 at the end;
                // a small tolerance keeps a point exactly at an end.
                double t = (point - p0).DotProduct(direction) / (length * length);
                double tolerance = 0.001 / length;
                if (t < -tolerance || t > 1 + tolerance)
                    continue;

                double distance = (p0 + direction * t).DistanceTo(point);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    result = beam;
                }
            }
            return result;
        }
    }
}
