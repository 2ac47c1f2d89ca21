using Autodesk.Revit.DB;
using BelveTra.ElementExtentions;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// The room or space an element stands in, as the grouping and hidden-group tools read it.
    /// </summary>
    public static class SpatialElementExtentions
    {
        public static SpatialElement GetSpatialElement(this Element element, bool roomFirst = true)
        {
            return ElementInfoCS.GetSpatialElement(element, roomFirst);
        }

        /// <summary>
        /// True for a spatial element that is placed (has an area).
        /// </summary>
        public static bool Exists(this SpatialElement spatialElement)
        {
            return spatialElement != null && spatialElement.Area > 0;
        }
    }
}
