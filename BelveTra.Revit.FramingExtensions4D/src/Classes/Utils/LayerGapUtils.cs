/*
 * Merges several layer gaps into one gap. Its centre lies midway between the outermost gap edges
 * along a given direction, and its width is the sum of the individual widths.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    using System.Collections.Generic;

    public static class LayerGapUtils
    {
        /// <summary>
        /// Null or empty input, or any exception, returns null. Example along X with a unit
        /// direction: gaps centred at 0 with width 2 and at 10 with width 4 give edges -1, 1, 8 and
        /// 12. The centre is 5.5 and the width is 6, not the 13 the edges span.
        /// </summary>
        public static LayerGap CombineGaps(this List<LayerGap> gaps, XYZ gapWidthDirection)
        {
            LayerGap retVal = null;

            try
            {
                if (gaps != null && gaps.Count > 0)
                {
                    List<XYZ> points = new List<XYZ>();
                    gaps.ForEach(g =>
                    {
                        points.Add(g.MidPoint + gapWidthDirection * g.Width / 2.0);
                        points.Add(g.MidPoint + gapWidthDirection.Negate() * g.Width / 2.0);
                    });
                    points.Sort(new XYZ_ByDirectionComparer(gapWidthDirection));
                    XYZ mid = PointUtils.GetMiddlePoint(points.FirstOrDefault(), points.LastOrDefault());
                    retVal = new LayerGap
                    {
                        MidPoint = mid,
                        Width = gaps.Sum(x => x.Width)
                    };
                }
            }
            catch
            {
            }
            return retVal;
        }
    }
}
