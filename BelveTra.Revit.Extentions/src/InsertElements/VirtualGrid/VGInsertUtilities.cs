/*
 * Finds, among the referenced faces of a wall, the face whose projection of a given point lies
 * closest to that point. It returns that face and the projected point through ref parameters,
 * leaving them untouched when no face qualifies.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.ExplodeWall;
using BelveTra.Revit.Extentions.InsertElements.Diffusers;
using BelveTra.Revit.Extentions.InsertElements.HiddenGroup;
using BelveTra.Revit.Extentions.InsertElements.Scanning;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Binding;
using BelveTra.Revit.Extentions.InsertElements.VirtualGrid.Grid;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.InsertElements.VirtualGrid
{
    public static class VGInsertUtilities
    {
        /// <summary>
        /// pInsert and fInsert are written only when a closer projection turns up, so a null wall,
        /// no faces or no successful projection leaves the caller's values as they were.
        /// </summary>
        public static void GetWallFaceNearestToPoint(XYZ p, Wall hostWall, ref XYZ pInsert, ref Face fInsert)
        {
            if (hostWall != null)
            {
                var faces = WallUtilities.GetWallFaces(hostWall);
                // Only faces kept by GetFacesWithReferences are compared.
                faces = NewWallInformation.GetFacesWithReferences(hostWall, faces, null);
                // Starting at double.MaxValue makes the first successful projection always win.
                double dist = double.MaxValue;
                foreach (Face f in faces)
                {
                    if (f != null)
                    {
                        XYZ p1;
                        try
                        {
                            if (hostWall != null)
                            {
                                Line l = LineUtils.NewLineUnbound(p, hostWall.Orientation);
                                var pIntersections = IntersectionUtils.FindIntersectionsMethod(l, hostWall);
                            }
                        }
                        catch
                        {

                        }
                        p1 = ProjectionUtils.GetPointProjected(f, p);
                        if (p1 != null)
                        {
                            double d = p1.DistanceTo(p);
                            // The strict comparison keeps the earlier face on ties; for a point
                            // 0.2 from one face and 0.6 from the other, the 0.2 face is chosen.
                            if (d < dist)
                            {
                                dist = d;
                                fInsert = f;
                                pInsert = ProjectionUtils.GetPointProjected(f, p);
                            }
                        }
                    }
                }
            }
        }
    }
}
