/*
 * A Revit selection filter that admits only elements that pass the base ElementCategoryFilter test
 * and whose "Range Pipe" boolean parameter is true. Static helpers test one pipe's flag and check
 * the pipes around any tees connected to a pipe. AllowElement does not call AdditionalCheck; that
 * check stands apart for callers to run. Exceptions are swallowed throughout, and the outer
 * handlers turn them into false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI.Selection;
using System;
using BelveTra.Utilities;
using BelveTra.ElementUtils;

namespace BelveTra.MepUtils.SelectionFilters
{
    public class SelectionFiletersMEP
    {
        public SelectionFiletersMEP()
        {
        }

        public class RangePipeFilter : BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter
        {
            public RangePipeFilter(BuiltInCategory[] allowedCategories, bool chekForInstance = false)
                : base(allowedCategories, chekForInstance, null)
            {
            }

            /// <summary>
            /// Both the base category or instance test and the parameter must pass. An exception in
            /// either makes the element rejected.
            /// </summary>
            public override bool AllowElement(Element element)
            {
                try
                {
                    if (base.AllowElement(element))
                    {
                        var isRange = ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(element, "Range Pipe");
                        if (isRange == true)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                { }
                return false;
            }

            /// <summary>
            /// Returns true only for a Pipe where every tee connected to it has only range pipes on
            /// its own connections. Connected elements that are not tees are ignored, and a pipe
            /// with no tees passes. Any non-pipe element on a tee, such as another fitting, casts
            /// to null and fails IsRangePipe, which rejects the pipe.
            /// </summary>
            public static bool AdditionalCheck(Element element)
            {
                try
                {
                    var elPipe = element as Pipe;
                    if (elPipe == null)
                        return false;
                    var connectedElements = ConnectorUtils.GetConnectedElements(element);
                    foreach (var item in connectedElements)
                    {
                        // An error while inspecting one connected element skips that element
                        // instead of failing the whole check.
                        try
                        {
                            var fi = item as FamilyInstance;
                            if (fi != null && PartTypeUtils.GetPartType(fi.Symbol) == PartType.Tee)
                            {
                                var teeConnectedElements = ConnectorUtils.GetConnectedElements(fi);
                                foreach (var teeConnectedElement in teeConnectedElements)
                                {
                                    if (!IsRangePipe(teeConnectedElement as Pipe))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                        catch
                        { }
                    }
                    return true;
                }
                catch (Exception ex)
                { }
                return false;
            }

            /// <summary>
            /// Null gives false, and so does a non-pipe element cast with "as" by the caller.
            /// </summary>
            public static bool IsRangePipe(Pipe pipe)
            {
                try
                {
                    if (pipe == null)
                        return false;
                    return ParameterUtilsAc.GetParameterValueAsBooleanNotNullable(pipe, "Range Pipe");
                }
                catch (Exception ex)
                { }
                return false;
            }
        }
    }
}
