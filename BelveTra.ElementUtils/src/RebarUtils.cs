/*
 * Static helpers that read geometry and relations from Revit rebar elements: host, shape,
 * centerlines, distribution path, normal, direction and orientation, set or single checks, and the
 * bars that share a number or a host. Many of them wrap Revit API calls in try/catch and return
 * null or an empty list instead of throwing. The Element-taking methods check for Rebar or
 * RebarInSystem and forward to the typed overloads. GetRebarOrientation builds on
 * GetRebarDirection, and GetRebarDirectionFromLongestLine builds on the Element centerline
 * overload.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils
{
    public class RebarUtils
    {
        /// <summary>
        /// Получение элемента (стены/перекрытия), в котором находится арматура
        /// </summary>
        /// <param name="rebar">Арматура</param>
        /// <returns></returns>
        public static Element GetHost(Rebar rebar)
        {
            // Stays null when the rebar or its document is null, when no host id is returned, or
            // when any call throws, since the exception is swallowed.
            Element host = null;

            try
            {
                if (rebar?.Document != null)
                {
                    var hostId = rebar.GetHostId();

                    if (hostId != null)
                    {
                        host = CollectorUtils.GetElement(rebar.Document, hostId);
                    }
                }
            }
            catch { }

            return host;
        }

        public static RebarShape GetRebarShape(Rebar rebar)
        {
            // Resolved through GetRebarShapeId, so a failed id read gives null here too; an
            // element that is not a RebarShape also gives null through the as-cast.
            RebarShape rebarShape = null;

            try
            {
                if (rebar != null)
                {
                    if (GetRebarShapeId(rebar) != null)
                    {
                        rebarShape = CollectorUtils.GetElement(rebar.Document, GetRebarShapeId(rebar)) as RebarShape;
                    }
                }
            }
            catch { }

            return rebarShape;
        }

        /// <summary>
        /// Walks every bar position of the set and joins their centerlines in position order. The
        /// default multiplanar option keeps only planar curves.
        /// </summary>
        public static List<Curve> GetRebarCenterLines(Rebar r, bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, MultiplanarOption multiplanarOption = MultiplanarOption.IncludeOnlyPlanarCurves)
        {
            var curves = new List<Curve>();
            try
            {
                for (int i = 0; i < r.NumberOfBarPositions; i++)
                {
                    // The inner try means a failure at one position only drops that position's
                    // curves instead of ending the whole loop.
                    try
                    {
                        if (r.DoesBarExistAtPosition(i))
                        {
                            // The as-cast gives null unless the returned list is a List<Curve>,
                            // and the check below skips null or empty results.
                            var tempCurves = r.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, multiplanarOption, i) as List<Curve>;
                            if (!CollectionUtils.IsNullOrEmptyIList(tempCurves))
                            {
                                curves.AddRange(tempCurves);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return curves;
        }

        public static List<Curve> GetRebarCenterLines(RebarInSystem ris, bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius)
        {
            // Has no try, so API exceptions reach the caller; the as-cast gives null when the
            // returned IList is not a List<Curve>.
            return ris.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius) as List<Curve>;
        }

        public static List<Curve> GetRebarCenterLines(RebarContainerItem rci, bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius)
        {
            return rci.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius) as List<Curve>;
        }

        public static Curve GetRebarDistributionPath(Rebar r)
        {
            // Null is returned when the shape-driven accessor or its path cannot be read.
            try
            {
                return r.GetShapeDrivenAccessor()
                        .GetDistributionPath();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A shape-driven bar reports the accessor's normal; otherwise the direction of the first
        /// curve of the free-form custom distribution path is used. Null results when both fail or
        /// throw.
        /// </summary>
        public static XYZ GetRebarNormal(Rebar r)
        {
            try
            {
                if (r.IsRebarShapeDriven())
                {
                    var result = r.GetShapeDrivenAccessor();

                    if (result != null)
                        return result.Normal;
                }

                var freeFormAccessor = r.GetFreeFormAccessor();

                if (freeFormAccessor != null)
                    return freeFormAccessor.GetCustomDistributionPath().FirstOrDefault().Direction();
            }
            catch { }
            return null;
        }

        public static XYZ GetRebarInSystemNormal(RebarInSystem r)
        {
            try
            {
                return r.Normal;
            }
            catch
            {
                return null;
            }
        }

        public static Curve GetRebarDistributionPath(RebarInSystem ris)
        {
            try
            {
                return ris.GetDistributionPath();
            }
            catch
            {
                return null;
            }
        }

        public static Curve GetRebarDistributionPath(RebarContainerItem rci)
        {
            try
            {
                return rci.GetDistributionPath();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Null on failure, which GetRebarShape and GetShape then pass on as a missing shape.
        /// </summary>
        public static ElementId GetRebarShapeId(Rebar r)
        {
            try
            {
                return r.GetShapeId();
            }
            catch
            {
                return null;
            }
        }

        public static XYZ GetRebarDirection(Rebar rebar)
        {
            // Reads only bar position 0 and its first centerline curve, with hooks and bends kept,
            // so for a hooked bar the direction comes from whatever curve is listed first. A Line
            // gives its direction, and any other curve goes through VectorUtils.GetVectorOfCurve.
            try
            {
                Curve line = rebar.GetCenterlineCurves(false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves, 0)
                                  .FirstOrDefault();

                if (line is Line)
                    return (line as Line).Direction;
                else
                    return VectorUtils.GetVectorOfCurve(line);
            }
            catch
            {
                return null;
            }
        }

        public static XYZ GetRebarDirectionFromLongestLine(Element rebar)
        {
            // Works for both Rebar and RebarInSystem through the Element overload. It drops every
            // curve that is not a Line and takes the longest one, so a hooked bar gives the
            // direction of its longest straight leg. With no line found, null goes to
            // VectorUtils.GetVectorOfCurve, and any exception gives null.
            try
            {
                Curve line = GetRebarCenterLines(rebar)
                    .Where(x => x is Line)
                    .OrderByDescending(x => x.ApproximateLength)
                    .FirstOrDefault();

                if (line is Line)
                    return (line as Line).Direction;
                else
                    return VectorUtils.GetVectorOfCurve(line);
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Compares at DoubleUtilities' tolerance, so an almost level bar such as Z = 1e-12 is
        /// Horizontal, and an almost upright one Vertical. Sloped bars stay None.
        /// </summary>
        public static RebarOrientation GetRebarOrientation(Rebar rebar)
        {
            RebarOrientation orientation = RebarOrientation.None;

            // Can be null if the direction read fails. In that case None is returned.
            XYZ d = GetRebarDirection(rebar);

            if (d == null)
                return orientation;

            // A zero-length direction is left unclassified. Examples: (0.6, 0.8, 0) gives
            // Horizontal, (0, 0, 1) gives Vertical, and (0.6, 0, 0.8) stays None.
            if (d.X.IsZero() && d.Y.IsZero() && d.Z.IsZero())
            {
                orientation = RebarOrientation.None;
            }
            else if (d.Z.IsZero())
            {
                orientation = RebarOrientation.Horizontal;
            }
            else if (d.X.IsZero() && d.Y.IsZero())
            {
                orientation = RebarOrientation.Vertical;
            }
            return orientation;
        }

        public static RebarShape GetShape(Element reb)
        {
            // Has no try. A Rebar's shape id comes from GetRebarShapeId, a RebarInSystem's from
            // its own property, and any other type gives null.
            if (reb is Rebar)
            {
                var rebar = reb as Rebar;
                return CollectorUtils.GetElement(rebar.Document, GetRebarShapeId(rebar)) as RebarShape;
            }
            else if (reb is RebarInSystem)
            {
                var ris = reb as RebarInSystem;
                return CollectorUtils.GetElement(ris.Document, ris.RebarShapeId) as RebarShape;
            }

            return null;
        }

        public static XYZ GetNormal(Element rebar)
        {
            // A Rebar goes through GetRebarNormal, a RebarInSystem reads its Normal directly, and
            // any other type or a thrown exception gives null.
            try
            {
                if (rebar is Rebar)
                {
                    var r = rebar as Rebar;
                    return GetRebarNormal(r);
                }
                else if (rebar is RebarInSystem)
                {
                    var ris = rebar as RebarInSystem;
                    return ris.Normal;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Метод возвращает центр. линии арматуры РФ и РЭ
        /// </summary>
        /// <param name="rebar"></param>
        /// <returns></returns>
        public static List<Curve> GetRebarCenterLines(Element rebar)
        {
            // A single Rebar keeps hooks and bend radii, while a RebarInSystem suppresses both.
            // The two kinds can therefore return different curve sets for similar bars. Any other
            // element gives an empty list.
            if (rebar is Rebar)
            {
                var r = rebar as Rebar;
                return GetRebarCenterLines(r, false, false, false);
            }
            else if (rebar is RebarInSystem)
            {
                var ris = rebar as RebarInSystem;
                return GetRebarCenterLines(ris, false, true, true);
            }
            return new List<Curve>();
        }

        /// <summary>
        /// Проверка, является ли стержень набором арматуры или одиночными стержнем.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsRebarSet(Element element)
        {
            // Elements outside the rebar category are never sets.
            if (CategoryUtils.IsElementOfCategory(element, BuiltInCategory.OST_Rebar))
            {
                if (element is Rebar)
                {
                    var rebar = element as Rebar;
                    // A Rebar counts as a set only when its quantity is above one, and every
                    // RebarInSystem counts as a set.
                    return rebar.Quantity > 1;
                }
                else if (element is RebarInSystem)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Проверка, является ли стержень одиночным стержнем арматуры.
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static bool IsSingleBar(Element element)
        {
            if (CategoryUtils.IsElementOfCategory(element, BuiltInCategory.OST_Rebar))
            {
                // Decided by layout rule rather than by Quantity, and a RebarInSystem is never
                // single.
                if (element is Rebar)
                {
                    var rebar = element as Rebar;
                    return rebar.LayoutRule == RebarLayoutRule.Single;
                }
            }
            return false;
        }

        public static IList<Element> GetRebarNumber(Document doc, Rebar rebar)
        {
            // Finds rebar in the active view whose REBAR_ELEM_UNITED_NUMBER value matches this
            // bar's value at index 0. The result includes the bar itself when it passes the
            // filter, and any failure gives an empty list.
            IList<Element> rebars = new List<Element>();
            try
            {
                var param = rebar.GetParameterValueAtIndex(new ElementId(BuiltInParameter.REBAR_ELEM_UNITED_NUMBER), 0) as StringParameterValue;
                string number = param.Value;
                var provider = new ParameterValueProvider(new ElementId(BuiltInParameter.REBAR_ELEM_UNITED_NUMBER));
                FilterStringRuleEvaluator evaluator = new FilterStringEquals();
                // The final false makes the string comparison case-insensitive.
                FilterRule rule = new FilterStringRule(provider, evaluator, number, false);
                ElementParameterFilter filter = new ElementParameterFilter(rule);
                // Restricting the collector to doc.ActiveView.Id limits results to elements
                // visible in the active view of doc.
                FilteredElementCollector collector = new FilteredElementCollector(doc, doc.ActiveView.Id);
                collector.OfCategory(BuiltInCategory.OST_Rebar)
                         .WherePasses(filter);
                rebars = collector.ToElements();
            }
            catch { }
            return rebars;
        }

        public static IList<Rebar> GetRebarsInElementHost(Document doc, List<Element> elements)
        {
            // For each Rebar in the input, looks up its host and returns every rebar that host
            // holds; non-Rebar inputs add nothing. Results are not merged, so inputs sharing a
            // host repeat that host's bars once per input.
            var result = elements
                    .SelectMany(s =>
                    {
                        var rebars = new List<Rebar>();
                        if (!(s is Rebar))
                            return rebars;

                        var id = (s as Rebar).GetHostId();
                        var host = doc.GetElement(id);
                        var rebarHostData = RebarHostData.GetRebarHostData(host);

                        // Hosts without rebar host data, or that are not valid hosts, add nothing.
                        if (rebarHostData != null && rebarHostData.IsValidHost())
                        {
                            rebars = rebarHostData.GetRebarsInHost().ToList();
                        }

                        return rebars;
                    }).ToList();
            return result;
        }

    }
}
