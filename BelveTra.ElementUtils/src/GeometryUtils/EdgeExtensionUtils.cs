using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils.GeometryUtils
{
    public static class EdgeExtensionUtils
    {
        /// <summary>
        /// Gets the curves from edges using View as options. Using this often gets all edges from an element, but
        /// it may cause exceptions if the element is a model.
        /// </summary>
        /// <param name="el">Element to check.</param>
        /// <param name="v">The view to filter graphical display by.</param>
        /// <param name="recursivePredicate">The recursive predicate to check what elements to check recursively.</param>
        /// <returns></returns>
        public static List<Curve> GetEdgesAsCurves(this Element el, View v, Predicate<Element> recursivePredicate = null)
            => GetEdgesAsCurves(el, new Options()
            {
                View = v
            }, recursivePredicate);

        /// <summary>
        /// Gets the curves from edges without any options. Using this often gets all edges from an element, but
        /// it may cause exceptions if the element needs some options to be set.
        /// </summary>
        /// <param name="el">Element to check.</param>
        /// <param name="forceGettingCurvesIfCantFindNormally">
        /// Sets whether to use alternative method to get the curves if it cannot find before. Some of them may
        /// not be relevant. False by default.
        /// </param>
        /// <returns></returns>
        public static List<Curve> GetEdgesAsCurves(this Element el, bool forceGettingCurvesIfCantFindNormally = false)
            => GetEdgesAsCurves(el, new Options(), forceGettingCurvesIfCantFindNormally: forceGettingCurvesIfCantFindNormally);

        /// <summary>
        /// Gets the curves from edges. Using this may help avoid exceptions, but it may return no edges at all if the options
        /// fail to get the geometry.
        /// </summary>
        /// <param name="el">Element to check.</param>
        /// <param name="opt">Options to use to get edges - for solids.</param>
        /// <param name="recursivePredicate">The recursive predicate to check what elements to check recursively. 
        /// Only done for models (not in families). Not null to limit the elements to check just to those that return
        /// true as the parameter's result.</param>
        /// <param name="forceGettingCurvesIfCantFindNormally">
        /// Sets whether to use alternative method to get the curves if it cannot find before. Some of them may
        /// not be relevant. False by default.
        /// </param>
        /// <returns></returns>
        public static List<Curve> GetEdgesAsCurves(Element el, Options opt, Predicate<Element> recursivePredicate = null, bool forceGettingCurvesIfCantFindNormally = false)
        {
            List<Curve> curves = new List<Curve>();
            // Any exception from geometry reading or the fallbacks is swallowed, so callers get a
            // possibly partial list and never an exception; an empty list means nothing was found
            // or reading failed early.
            try
            {
                List<Tuple<Transform, Solid>> solids = new List<Tuple<Transform, Solid>>();
                SolidExtensionUtils.GetSolidsAndTransforms(el, ref solids, true, opt, recursivePredicate);
                curves = GetCurvesFromSolid(solids);

                if (forceGettingCurvesIfCantFindNormally)
                {
                    // The rebar fallback runs only when the solid pass found nothing, so an
                    // element that yields any solid edge never gets centrelines mixed in.
                    if ((el is Rebar || el is RebarInSystem) && curves.Count == 0)
                    {
                        IList<Curve> rebarCurves = new List<Curve>();
                        if (el is Rebar r)
                        {
                            // Curves with hooks, end treatments and bends included, planar curves
                            // only, bar position 0; a later RebarInSystem check could overwrite
                            // this list, but an element is one type or the other.
                            rebarCurves = r.GetCenterlineCurves(true, true, true, MultiplanarOption.IncludeOnlyPlanarCurves, 0);
                        }
                        if (el is RebarInSystem rs)
                        {
                            rebarCurves = rs.GetCenterlineCurves(true, true, true);
                            Curve path = RebarUtils.GetRebarDistributionPath(rs);
                            if (path is Line l)
                            {
                                // A distribution path whose origin is at zero is re-anchored at
                                // the first straight centreline's start; this throws if no
                                // centreline is a Line, and the outer catch then returns whatever
                                // curves were already collected.
                                XYZ o0 = l.Origin;
                                if (o0.IsZeroLength()) o0 = (rebarCurves.FirstOrDefault(x => x is Line) as Line).Origin;
                                XYZ o1 = o0 + l.Length * l.Direction;
                                Line l2 = Line.CreateBound(o0, o1);
                                curves.Add(l2);
                            }
                        }
                        foreach (Curve rbc in rebarCurves)
                        {
                            if (rbc is Line rl)
                            {
                                // Each line is rebuilt as a bound segment from origin over its
                                // length along the direction, so the result is bounded even if the
                                // source line was not; for example origin (0,0,0), length 5,
                                // direction X gives (0,0,0) to (5,0,0).
                                XYZ o0 = rl.Origin;
                                XYZ o1 = rl.Origin + rl.Length * rl.Direction;
                                Line l2 = Line.CreateBound(o0, o1);
                                curves.Add(l2);
                            }
                        }
                    }

                    // This raw-geometry pass also runs after the rebar branch if that produced
                    // nothing, and always uses its own options with hidden objects included,
                    // ignoring the options passed in.
                    if (curves.Count == 0)
                    {
                        Options op = new Options()
                        {
                            IncludeNonVisibleObjects = true
                        };
                        GeometryElement ge = el.get_Geometry(op);
                        // Only top-level lines, solids and lines inside instances are taken; other
                        // geometry kinds are skipped.
                        foreach (GeometryObject go in ge)
                        {
                            if (go is Line l)
                            {
                                XYZ o0 = l.Origin;
                                XYZ o1 = l.Origin + l.Length * l.Direction;
                                Line l2 = Line.CreateBound(o0, o1);
                                curves.Add(l2);
                            }
                            else if (go is Solid s)
                            {
                                EdgeArray elarr = s.Edges;
                                curves.AddRange(Geometry.EdgeUtils.GetEdgesAsCurves(elarr));
                            }
                            else if (go is GeometryInstance gs)
                            {
                                // Symbol geometry is in the instance's local coordinates, so each
                                // line is moved by the instance transform; solids inside instances
                                // are not read here.
                                foreach (GeometryObject go2 in gs.SymbolGeometry)
                                {
                                    if (go2 is Line il)
                                    {
                                        XYZ o0 = il.Origin;
                                        XYZ o1 = il.Origin + il.Length * il.Direction;
                                        Line l2 = Line.CreateBound(o0, o1);
                                        curves.Add(l2.CreateTransformed(gs.Transform));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return curves;
        }

        /// <summary>
        /// Gets the curves from solids by their edges, applying each solid's transform.
        /// </summary>
        /// <param name="solids">Solids with their transforms.</param>
        /// <returns></returns>
        public static List<Curve> GetCurvesFromSolid(IEnumerable<Tuple<Transform, Solid>> solids)
        {
            List<Curve> curves = new List<Curve>();
            foreach (Tuple<Transform, Solid> s in solids)
            {
                foreach (Face f in s.Item2.Faces)
                {
                    // Edges shared by two faces are visited once per face, so the result holds
                    // duplicate curves for most solids.
                    foreach (EdgeArray eArr in f.EdgeLoops)
                    {
                        foreach (Edge e in eArr)
                        {
                            Curve c = e.AsCurve();
                            // A null or identity transform means the solid is already in model
                            // coordinates, so the curve is added untransformed.
                            if (s.Item1 != null && !s.Item1.IsIdentity)
                            {
                                curves.Add(c.CreateTransformed(s.Item1));
                            }
                            else
                            {
                                curves.Add(c);
                            }
                        }
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Gets edges as curves from a face.
        /// </summary>
        /// <param name="face">A face to get edges from.</param>
        /// <returns>List of edges from a face.</returns>
        public static List<Curve> GetEdgesAsCurves(Face face)
        {
            List<Curve> curves = new List<Curve>();
            try
            {
                // On failure, the curves from loops already read are returned rather than an empty
                // list.
                foreach (EdgeArray eArr in face.EdgeLoops)
                {
                    curves.AddRange(eArr.Cast<Edge>().Select(e => e.AsCurve()));
                }
            }
            catch { }
            return curves;
        }
    }
}
