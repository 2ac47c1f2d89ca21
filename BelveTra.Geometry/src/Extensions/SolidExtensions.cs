/*
 * Extension methods on Revit solids for drawing one, clipping curves to the parts that lie inside
 * a solid, and collecting faces from one solid or from a list. The trimming overloads build on one
 * another: loops call the list version, and the list version calls IntersectWithCurve once per
 * curve. Each layer catches exceptions, so a failing curve or loop is dropped rather than stopping
 * the rest.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.Geometry.Extensions
{
    public static class SolidExtensions
    {
        /// <summary>
        /// Passing true regenerates the document right after drawing; with false the caller decides
        /// when regeneration happens.
        /// </summary>
        public static void DrawSolid(this Solid solid, Document doc, bool regenerateDoc = false)
        {
            DrawUtils.DrawSolid(doc, solid);
            if(regenerateDoc)
                doc.Regenerate();
        }

        public static List<Curve> TrimCurveBySolid(this Solid solid, Curve curve)
        {
            var result = new List<Curve>();

            var opt = new SolidCurveIntersectionOptions();
            // CurveSegmentsInside keeps only the pieces of the curve inside the solid, so a line
            // crossing a cube comes back as the one segment between its entry and exit points.
            opt.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            try
            {
                var intersect = solid.IntersectWithCurve(curve, opt).ToCurvesList();
                // A curve that misses the solid adds nothing, so the result may be empty.
                if(!CollectionUtils.IsNullOrEmptyIList(intersect))
                    result.AddRange(intersect);
            }
            catch { }

            return result;
        }

        public static List<Curve> TrimCurvesBySolid(this Solid solid, List<Curve> curves)
        {
            var result = new List<Curve>();

            var opt = new SolidCurveIntersectionOptions();
            opt.ResultType = SolidCurveIntersectionMode.CurveSegmentsInside;

            try
            {
                foreach (var curve in curves)
                {
                    try
                    {
                        var intersect = solid.IntersectWithCurve(curve, opt).ToCurvesList();
                        if(!CollectionUtils.IsNullOrEmptyIList(intersect))
                            result.AddRange(intersect);
                    }
                    catch (Exception) { }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Loops with no segment inside the solid are left out, so result positions need not match
        /// input positions.
        /// </summary>
        public static List<List<Curve>> TrimCurvesBySolid(this Solid solid, List<List<Curve>> loops)
        {
            var result = new List<List<Curve>>();

            try
            {
                foreach (var singleCurves in loops)
                {
                    try
                    {
                        var intersect = solid.TrimCurvesBySolid(singleCurves);
                        if (!CollectionUtils.IsNullOrEmptyIList(intersect))
                            result.Add(intersect);
                    }
                    catch (Exception) { }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// A null intersection, or a failure while enumerating it, yields an empty list.
        /// </summary>
        public static List<Curve> ToCurvesList(this SolidCurveIntersection intersectWithCurve)
        {
            var result = new List<Curve>();
            try
            {
                if (intersectWithCurve != null)
                    return intersectWithCurve.ToList();
                else
                    return result;
            }
            catch { return result; }
        }

        public static List<Face> GetFaces(this Solid s)
        {
            return SolidUtilities.GetSolidFaces(s);
        }

        /// <summary>
        /// Solids whose face list is null or empty add nothing.
        /// </summary>
        public static List<Face> GetFaces(this List<Solid> solids)
        {
            var result = new List<Face>();
            foreach (var solid in solids)
            {
                var faces = solid.GetFaces();
                if(!CollectionUtils.IsNullOrEmptyIList(faces))
                    result.AddRange(faces);
            }

            return result;
        }
        
    }
}
