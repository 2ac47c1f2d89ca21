/*
 * Gathers the straight lines of a bar set's geometry, optionally as shown in the info's view. For
 * a container item, the container's lines can be narrowed to those lying on the item's centerline
 * curves. Any exception ends the work and returns the lines gathered so far.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper
{
    /// <summary>
    /// The piece of 017's RebarDimensionManager that 011's rebar strategies call, moved down here;
    /// 017 imports it back with using static.
    /// </summary>
    public static class RebarDimensionManager
    {
        public static List<Line> GetAlllinesInGeometry(RebarPredimensionInfo rInfo, bool useView = true, bool rebarContainerTakeLinesByItem = true)
        {
            List<Line> lines = new List<Line>();
            try
            {
                Options options = rInfo.RebarOrRebarInSystem.Document.Application.Create.NewGeometryOptions();
                // Without computed references, the returned lines could not be used to place
                // dimensions.
                options.ComputeReferences = true;
                // Non-visible geometry is included so that lines not shown in the view are still
                // gathered.
                options.IncludeNonVisibleObjects = true;
                if (useView)
                {
                    options.View = rInfo.V;
                }

                if (rInfo.RbContainerItem != null)
                {
                    GeometryElement geElem = rInfo.RebarOrRebarInSystem.get_Geometry(options);
                    if (geElem != null)
                    {
                        lines = geElem.OfType<Line>().ToList();
                    }
                    if (rebarContainerTakeLinesByItem)
                    {
                        List<Curve> itemCurves = rInfo.RbContainerItem.GetCenterlineCurves(false, true, true) as List<Curve>;
                        List<Line> itemLines = new List<Line>();
                        foreach (Curve cCurve in itemCurves)
                        {
                            // A line that matches several item curves is added once per curve, so
                            // the result can hold duplicates.
                            itemLines.AddRange(lines.FindAll(x => IntersectionUtils.IsCurvesSubsetOrEqual(x, cCurve)));
                        }
                        // Container lines that lie on none of the item's curves are dropped.
                        lines = itemLines;
                    }
                }
                else
                {
                    // A whole container, a single rebar or a rebar in a system keeps every line of
                    // its geometry.
                    GeometryElement geElem = rInfo.RebarOrRebarInSystem.get_Geometry(options);
                    if (geElem != null)
                    {
                        lines = geElem.OfType<Line>().ToList();
                    }
                }
            }
            catch { }
            return lines;
        }
    }
}
