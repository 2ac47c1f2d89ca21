using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.ElementUtils
{
    /// <summary>
    /// Provides utility methods for working with project base points in Revit documents.
    /// </summary>
    public static class ProjectBasePointUtils
    {
        /// <summary>
        /// Gets the coordinates of the project base point in the specified Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <returns>The coordinates of the project base point.</returns>
        public static XYZ GetProjectBaseCoordinate(Document document)
        {
            XYZ origXYZ = new XYZ(0, 0, 0);

            ProjectLocation curLocation = document.ActiveProjectLocation;
            // Origin in project coordinates, mapped through the active location's total transform
            // to shared coordinates.
            XYZ siteTotalTrnslt = curLocation.GetTotalTransform().OfPoint(origXYZ);

            // The non-shared base point is the project base point. The shared one is the survey
            // point.
            BasePoint pbp = CollectorUtils.GetElementsOfCategory(document, BuiltInCategory.OST_ProjectBasePoint).Cast<BasePoint>().FirstOrDefault(x => !x.IsShared);

            if (pbp != null)
            {
                double x = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_EASTWEST_PARAM);
                double y = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM);
                double z = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_ELEVATION_PARAM);

                // The base point's east/west, north/south and elevation values are added to the
                // site translation. With no base point, only the survey translation is returned.
                siteTotalTrnslt = new XYZ(siteTotalTrnslt.X + x, siteTotalTrnslt.Y + y, siteTotalTrnslt.Z + z);
            }

            return siteTotalTrnslt;
        }

        /// <summary>
        /// Gets the coordinates of the project survey point in the specified Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <returns>The coordinates of the project survey point.</returns>
        public static XYZ GetProjectSurveyPoint(Document document)
        {
            ProjectLocation curLocation = document.ActiveProjectLocation;

            return curLocation.GetTotalTransform().OfPoint(XYZ.Zero);
        }

        /// <summary>
        /// Gets the coordinates of the project base point in the specified Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <returns>The coordinates of the project base point.</returns>
        public static XYZ GetProjectBasePoint(Document document)
        {
            try
            {
                // The same base point values are returned here without the site translation. Any
                // failure gives the origin.
                BasePoint pbp = CollectorUtils.GetElementsOfCategory(document, BuiltInCategory.OST_ProjectBasePoint).Cast<BasePoint>().FirstOrDefault(x => !x.IsShared);

                if (pbp != null)
                {
                    double x = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_EASTWEST_PARAM);
                    double y = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM);
                    double z = pbp.GetParameterValueAsDoubleNotNullable(BuiltInParameter.BASEPOINT_ELEVATION_PARAM);

                    return new XYZ(x,y,z);
                }
            }
            catch
            {

            }
            return XYZ.Zero;
        }

        /// <summary>
        /// Gets the transformed point based on the project survey point in the specified Revit document.
        /// </summary>
        /// <param name="document">The Revit document.</param>
        /// <param name="point">The original point.</param>
        /// <returns>The transformed point.</returns>
        public static XYZ GetTransformedByProjectSurveyPoint(Document document, XYZ point)
        {
            ProjectLocation curLocation = document.ActiveProjectLocation;

            return curLocation.GetTotalTransform().OfPoint(point);
        }

        /// <summary>
        /// Gets the elevation transformed by the project survey point in the specified Revit document.
        /// </summary>
        /// <param name="doc">The Revit document.</param>
        /// <param name="elevation">The original elevation.</param>
        /// <returns>The transformed elevation.</returns>
        public static double GetElevationByProjectSurveyPoint(Document doc, double elevation)
        {
            // Only Z is kept. The transform may still move the point in plan, but that does not
            // affect the result.
            return GetTransformedByProjectSurveyPoint(doc, new XYZ(0, 0, elevation)).Z;
        }
    }
}
