/*
 * Treats two splitting curves as equal when their SplitCurve geometry matches within 0.0001, so
 * sets and Distinct can merge repeated curves. The hash code is built from the curve's two end
 * points.
 */
using BelveTra.Geometry;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class SplittingCurveComparer : IEqualityComparer<SplittingCurve>
    {

        public bool Equals(SplittingCurve x, SplittingCurve y)
        {
            return CurveUtils.IsCurvesEqual(x.SplitCurve, y.SplitCurve, 0.0001);
        }

        /// <summary>
        /// Joins the text of both end points and hashes it. If reading them throws, the object's
        /// own hash is used instead.
        /// </summary>
        public int GetHashCode(SplittingCurve obj)
        {
            try
            {
                return (CurveUtils.GetEndPoint(obj.SplitCurve, 0).ToString() + CurveUtils.GetEndPoint(obj.SplitCurve, 1).ToString()).GetHashCode();
            }
            catch { }
            return obj.GetHashCode();
        }
    }
}
