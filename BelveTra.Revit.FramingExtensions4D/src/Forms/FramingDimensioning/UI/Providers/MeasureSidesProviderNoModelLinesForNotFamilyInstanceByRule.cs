/*
 * Narrows the sides chosen by MeasureSidesProviderByRule with three filters in turn.
 * IntermidiateLines is kept only for RebarMeasureRule. ModelLines is kept only for split-detail
 * rules outside the listed categories, or for the location-based category. Reference-plane sides
 * are kept only for family-instance-based categories. Each filter that applies builds a new array.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers
{
    public class MeasureSidesProviderNoModelLinesForNotFamilyInstanceByRule : MeasureSidesProviderByRule
    {
        /// <summary>
        /// Category ids whose ModelLines stay removed even on split-detail rules. The list is
        /// public and static, so a change here affects every instance.
        /// </summary>
        public static List<int> _disabledCategories = new List<int>()
        {
            -2001300,

            -2000269,
        };

        public MeasureSidesProviderNoModelLinesForNotFamilyInstanceByRule(
            IDictionary<int, MeasureSide[]> sidesPerCategory,
            params MeasureSide[] defaultSides) : base(sidesPerCategory, defaultSides)
        {
        }

        public override MeasureSide[] Provide(MeasureRule item)
        {
            MeasureSide[] sides = base.Provide(item);

            if(sides.Any(x => x == MeasureSide.IntermidiateLines) && !(item is RebarMeasureRule))
            {
                sides = sides.Where(x => x != MeasureSide.IntermidiateLines).ToArray();
            }

            if (sides.Any(x => x == MeasureSide.ModelLines))
            {
                bool isSplitDetail = item.IsPointBased || item.IsPointFaceBasedRule() || item.IsPointBaseDetails();
                // && binds tighter than ||, so Category -2001320 keeps ModelLines even when the
                // rule is not split-detail.
                bool isCategoryIrregularModelCurve = isSplitDetail && !_disabledCategories.Contains(item.Category)
                    || item.Category == -2001320;/* location based*/
                if (!isCategoryIrregularModelCurve)
                {
                    sides = sides.Where(x => x != MeasureSide.ModelLines).ToArray();
                }
            }

            if (sides.Any(x => x.IsReferencePlanes()) && !item.IsFamilyInstaceBasedCategory())
            {
                sides = sides.Where(x => !x.IsReferencePlanes()).ToArray();
            }

            return sides;
        }
    }
}
