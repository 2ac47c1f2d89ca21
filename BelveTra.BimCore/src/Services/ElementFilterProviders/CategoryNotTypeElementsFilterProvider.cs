/*
 * Builds one Revit collector filter that keeps elements of the given built-in categories. By
 * default it keeps only non-type elements, or only types when elementIsType is true, and it can be
 * AND-ed with an optional class filter.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.ElementFilterProviders {
    public class CategoryNotTypeElementsFilterProvider : IValueProvider<List<BuiltInCategory>, ElementFilter> {
        private readonly ElementClassFilter _additionalFilter;
        /// <summary>
        /// The constructor always overwrites this initial value. True inverts
        /// ElementIsElementTypeFilter, so only non-type elements pass.
        /// </summary>
        private readonly bool _inverted = true;

        public CategoryNotTypeElementsFilterProvider(bool elementIsType = false, ElementClassFilter additionalFilter = null) {
            _additionalFilter = additionalFilter;
            _inverted = !elementIsType;
        }

        public ElementFilter Provide(List<BuiltInCategory> categories) {
            ElementIsElementTypeFilter elementIsTypeFilter = new ElementIsElementTypeFilter(_inverted);
            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(categories);

            List<ElementFilter> filters = new List<ElementFilter>() { elementIsTypeFilter, categoryFilter };

            // The class filter is added only when one was given, so the LogicalAndFilter combines
            // either two filters or three.
            if (_additionalFilter != null) { filters.Add(_additionalFilter);}

            return new LogicalAndFilter(filters);
        }
    }
}
