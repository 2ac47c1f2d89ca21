/*
 * Builds a level's horizontal plane: normal along Z, passing through the level's project
 * elevation.
 */
using BelveTra.Geometry;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class LevelExtensions
    {
        public static Plane GetPlane(this Level l)
        {
            return PlaneUtils.NewPlane(XYZ.BasisZ,
                   new XYZ(0, 0, l.ProjectElevation));
        }
    }
}
