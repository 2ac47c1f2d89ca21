using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// The planar top and bottom faces of a wall (those a roof or floor it is attached to shapes).
    /// </summary>
    public static class WallFacesUtilties
    {
        public static List<PlanarFace> GetTopFaces(Wall wall)
        {
            return wall.GetPlanarFaces(LayerType.Top) ?? new List<PlanarFace>();
        }

        public static List<PlanarFace> GetBottomFaces(Wall wall)
        {
            return wall.GetPlanarFaces(LayerType.Bottom) ?? new List<PlanarFace>();
        }
    }
}
