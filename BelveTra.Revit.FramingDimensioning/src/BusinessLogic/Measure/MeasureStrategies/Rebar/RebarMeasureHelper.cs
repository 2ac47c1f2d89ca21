/*
 * Decides whether a rebar counts as parallel in a view: its normal must match the view normal in
 * either orientation, and its shape must give more than one browser curve.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar
{
    public class RebarMeasureHelper
    {
        /// <summary>
        /// Checks if a Rebar element is parallel to a given view normal.
        /// </summary>
        public static bool IsRebarParallelInView(Element r, XYZ viewNormal)
        {
            if (r == null || viewNormal == null)
                return false;

            if (!RebarUtils.GetNormal(r).IsVectorsEqualAnySide(viewNormal))
                return false;

            RebarShape shape = RebarUtils.GetShape(r);
            // A null shape or a null curve list gives false, because the lifted comparison null >
            // 1 is false.
            return shape != null && shape.GetCurvesForBrowser()?.Count > 1;
        }
    }
}
