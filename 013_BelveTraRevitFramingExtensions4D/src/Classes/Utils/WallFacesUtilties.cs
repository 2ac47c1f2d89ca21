using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// The planar top and bottom faces of a wall (those a roof or floor it is attached to shapes).
    /// </summary>
    public static class WallFacesUtilties
    {
        public static List<PlanarFace> GetTopFaces(Wall wall)
        {
            return ToPlanarFaces(wall, HostObjectUtils.GetTopFaces(wall));
        }

        public static List<PlanarFace> GetBottomFaces(Wall wall)
        {
            return ToPlanarFaces(wall, HostObjectUtils.GetBottomFaces(wall));
        }

        private static List<PlanarFace> ToPlanarFaces(Wall wall, IList<Reference> references)
        {
            return references?.Select(x => wall.GetGeometryObjectFromReference(x) as PlanarFace).Where(x => x != null).ToList()
                   ?? new List<PlanarFace>();
        }
    }
}
