/*
 * Reads the document's area and volume settings and the boundary location set for a spatial
 * element type, falling back to CoreBoundary when the settings cannot be fetched.
 */
#region Namespaces
using Autodesk.Revit.DB;
#endregion
namespace BelveTra.ElementUtils
{
    public class AreaVolumeSettingsUtils
    {
        /// <summary>
        /// Returns null when GetAreaVolumeSettings throws.
        /// </summary>
        public static AreaVolumeSettings GetVolumeCalculationSetting(Document doc)
        {
            AreaVolumeSettings areaVolumeSettings = null;
            try
            {
                areaVolumeSettings = AreaVolumeSettings.GetAreaVolumeSettings(doc);
            }
            catch
            {
            }
            return areaVolumeSettings;
        }

        public static SpatialElementBoundaryLocation GetSpatialElementBoundaryLocation(Document doc, SpatialElementType spatialElementType)
        {
            // CoreBoundary is the result only when the settings could not be read.
            SpatialElementBoundaryLocation boundryLocation = SpatialElementBoundaryLocation.CoreBoundary;
            AreaVolumeSettings areaVolumeSettings = GetVolumeCalculationSetting(doc);
            if (areaVolumeSettings != null)
            {
                boundryLocation = areaVolumeSettings.GetSpatialElementBoundaryLocation(spatialElementType);
            }
            return boundryLocation;
        }
    }
}
