/*
 * Chooses which MeasureSide values are offered for a MeasureRule. A dictionary keyed by category,
 * or by group id for group rules, gives a per-category array. A key that is not found falls back
 * to the default sides given at construction. Provide is virtual so subclasses can filter its
 * result.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Providers
{
    public class MeasureSidesProviderByRule : IValueProvider<MeasureRule, MeasureSide[]>
    {
        private IDictionary<int, MeasureSide[]> _sidesPerCategory;
        private MeasureSide[] _defaultSides;

        /// <summary>
        /// With no per-category map, every rule gets defaultSides.
        /// </summary>
        public MeasureSidesProviderByRule(
            params MeasureSide[] defaultSides)
            : this(
                  new Dictionary<int, MeasureSide[]>(),
                  defaultSides)
        {
        }

        public MeasureSidesProviderByRule(
            IDictionary<int, MeasureSide[]> sidesPerCategory,
            params MeasureSide[] defaultSides)
        {
            _sidesPerCategory = sidesPerCategory;
            _defaultSides = defaultSides;
        }

        public virtual MeasureSide[] Provide(MeasureRule item)
        {
            MeasureSide[] sides = null;
            // Group rules (Category -1) are keyed by GroupId, so group ids and category ids share
            // one key space.
            int category = item.Category is -1 ? item.GroupId : item.Category;
            // GroupId equals the key when Category is -1, and also when Category happens to equal
            // GroupId. Point-face-based rules then map to key 1, so GroupId 5 becomes 1.
            if (item.GroupId.Equals(category) && item.IsPointFaceBasedRule())
            {
                category = 1;
            }

            if (_sidesPerCategory.TryGetValue(category, out sides))
            {
                return sides;
            }

            return _defaultSides;
        }
    }
}
