/*
 * Computes the unsigned area of a planar polygon given as 3D points by building a normal whose
 * length is twice the area and then halving that length. Triangles use one cross product,
 * quadrilaterals use the cross product of their two diagonals, and larger polygons use a running
 * sum over each vertex and its two neighbours. Null input, fewer than three points, a zero-length
 * normal or any exception give 0.
 */
using System.Collections.Generic;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Geometry.AreaCalculator
{
    public class PolygonIn3DPlaneAreaCalculator
    {
        public static double GetPolygonArea(List<XYZ> polygon)
        {
            try
            {
                var normal = XYZ.Zero;
                var area = 0.0;
                var pcentroid = 0.0;
                var i = 0;
                // A null list counts as zero points, so it ends with an area of 0 instead of
                // throwing.
                var count = polygon?.Count ?? 0;


                bool isNotDone = count > 2;

                switch (count)
                {
                    case 3:
                        {
                            var p0 = polygon[0];
                            var p1 = polygon[1];
                            var p2 = polygon[2];

                            var p1p0 = p1 - p0;
                            // For (0,0,0), (1,0,0), (0,1,0) this gives (0,0,1), length 1, so the
                            // area below is 0.5.
                            normal = p1p0.CrossProduct(p2 - p0);
                            pcentroid = normal.DotProduct(p0);
                        }
                        break;
                    case 4:
                        {
                            var a = polygon[0];
                            var b = polygon[1];
                            var c = polygon[2];
                            var d = polygon[3];

                            // Components of (c - a) × (d - b); for the unit square a(0,0,0)
                            // b(1,0,0) c(1,1,0) d(0,1,0) only z1 is nonzero, 1·1 + 1·1 = 2, giving
                            // area 1.
                            var x1 = (c.Y - a.Y) * (d.Z - b.Z) + (c.Z - a.Z) * (b.Y - d.Y);
                            var y1 = (c.Z - a.Z) * (d.X - b.X) + (c.X - a.X) * (b.Z - d.Z);
                            var z1 = (c.X - a.X) * (d.Y - b.Y) + (c.Y - a.Y) * (b.X - d.X);

                            normal = new XYZ(x1, y1, z1);

                            pcentroid = 0.25 * (normal.X * (a.X + b.X + c.X + d.X) + normal.Y * (a.Y + b.Y + c.Y + d.Y) +
                                                normal.Z * (a.Z + b.Z + c.Z + d.Z));
                        }
                        break;
                    default:
                        if (count > 4)
                        {
                            var t1 = polygon[count - 2];
                            var t2 = polygon[count - 1];

                            var pcentroidSum = XYZ.Zero;

                            // The window starts with u = second-to-last, t1 = last and t2 = first
                            // point, so each vertex is t1 exactly once, with u and t2 as its
                            // neighbours.
                            for (; i < count; ++i)
                            {
                                var u = t1;
                                t1 = t2;
                                t2 = polygon[i];

                                normal = new XYZ(normal.X + t1.Y * (t2.Z - u.Z), normal.Y + t1.Z * (t2.X - u.X),
                                                 normal.Z + t1.X * (t2.Y - u.Y));
                                pcentroidSum += t2;
                            }

                            pcentroid = pcentroidSum.DotProduct(normal) / count;
                        }
                        break;
                }

                if (isNotDone)
                {
                    var length = normal.GetLength();
                    // Collinear or repeated points give a zero-length normal, which stops on the
                    // assertion in debug builds and yields 0 otherwise.
                    isNotDone = !length.IsZero();
                    System.Diagnostics.Debug.Assert(isNotDone);
                    if (isNotDone)
                    {
                        normal /= length;
                        pcentroid /= length;

                        // A length is never negative, so the area does not depend on the winding
                        // order of the points.
                        area = 0.5 * length;
                    }
                }
                if (!isNotDone)
                    area = 0;


                return area;
            }
            catch
            { return 0.0; }
        }
    }
}
