using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    /// <summary>
    /// Places a family type on the cells of a grid and raises the flags the insertion managers set
    /// on the way, which the caller reads afterwards.
    /// </summary>
    public class SpecialGrid
    {
        public static bool CANT_FLIP_HOST_BASED_SYMBOL = false;
        public static bool NO_HOST_FOUND_FOR_FACE_BASED = false;

        /// <summary>
        /// One instance per non-null cell, on the host kind of the family (as RvtGroup adds cells to
        /// a group); cells are 1-based. Unhosted instances go on the given level, else the space's.
        /// </summary>
        public static List<InsertedElement> PlaceOnCoords(IElementInsertion insertManager, Document doc, XYZ[,] coords, FamilySymbol fs,
            SpatialElement spatialElement, Level level)
        {
            CANT_FLIP_HOST_BASED_SYMBOL = false;
            NO_HOST_FOUND_FOR_FACE_BASED = false;
            var placed = new List<InsertedElement>();
            Outline outLine = spatialElement?.get_BoundingBox(null)?.GetOutline();
            for (int i = 0; i < coords.GetLength(0); i++)
            {
                for (int j = 0; j < coords.GetLength(1); j++)
                {
                    XYZ c = coords[i, j];
                    if (c == null) continue;
                    XYZ p = new XYZ(c.X, c.Y, c.Z - 1);
                    switch (fs.GetFamilyHostingBehavior())
                    {
                        case FamilyHostingBehavior.None:
                            var ie = insertManager.AddNoneSingle(doc, c, fs, i + 1, j + 1, level ?? spatialElement?.GetLevel());
                            if (ie != null) placed.Add(ie);
                            break;
                        case FamilyHostingBehavior.Face:
                            double zDistance = outLine != null ? outLine.MaximumPoint.Z - p.Z + 1 : 2d;
                            insertManager.AddFaceSingle(doc, fs, placed, true, doc, c, p, i + 1, j + 1, level, DiffuserInsertManager.GetHostsAll(doc, p, zDistance));
                            break;
                        case FamilyHostingBehavior.Ceiling:
                            insertManager.AddCeilingSingle(doc, fs, placed, true, doc, c, p, i + 1, j + 1, level, outLine);
                            break;
                        case FamilyHostingBehavior.Floor:
                            insertManager.AddFloorSingle(doc, fs, placed, true, doc, c, p, i + 1, j + 1, level, outLine);
                            break;
                        case FamilyHostingBehavior.Roof:
                            insertManager.AddRoofSingle(doc, fs, placed, true, doc, c, p, i + 1, j + 1, level, outLine);
                            break;
                        case FamilyHostingBehavior.Wall:
                            if (insertManager.WallBased)
                                insertManager.AddWallSingle(doc, fs, placed, true, doc, c, p, i + 1, j + 1, insertManager.Host as Wall, spatialElement.GetBoundingBoxMidPoint(), level, null);
                            break;
                    }
                }
            }
            return placed;
        }
    }
}
