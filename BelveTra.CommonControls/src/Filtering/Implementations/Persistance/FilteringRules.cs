/*
 * Holds the filter rules as a list for code and exposes the same entries as an array for XML under
 * the element name Filters. It starts with three placeholder entries whose FilterByGuid and
 * FilterCriteriaGuid are the empty constants. FilteringRulesConverterToFilter reads exactly these
 * three slots.
 */
namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    public class FilteringRules : IFilters
    {
        [XmlIgnore]
        public List<PersistedFilterWithBooleanOperation> Filters { get => _filters; set => _filters = value; }

        /// <summary>
        /// XmlSerializer goes through this property. The setter ignores a null or empty array, so
        /// the three placeholder entries survive loading XML with no Filters items. The getter
        /// copies _filters into a new array, so it needs a non-null list.
        /// </summary>
        [XmlArray(ElementName = "Filters")]
        public PersistedFilterWithBooleanOperation[] FiltersSerializationHack
        {
            get
            {
                return _filters.ToArray();
            }
            set
            {
                if (value != null && value.Length > 0)
                    _filters = value.ToList();
            }
        }

        private List<PersistedFilterWithBooleanOperation> _filters = new List<PersistedFilterWithBooleanOperation>() {
                        new PersistedFilterWithBooleanOperation(){FilterByGuid = BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid,
                        FilterCriteriaGuid = BelveTra.Common.Filtering.Implementations.CriteriaComparers.CriteriaComparersConstants.EmptyCriteriaComparerGuid,},
                        new PersistedFilterWithBooleanOperation(){FilterByGuid = BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid,
                        FilterCriteriaGuid = BelveTra.Common.Filtering.Implementations.CriteriaComparers.CriteriaComparersConstants.EmptyCriteriaComparerGuid,},
                        new PersistedFilterWithBooleanOperation(){FilterByGuid = BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid,
                        FilterCriteriaGuid = BelveTra.Common.Filtering.Implementations.CriteriaComparers.CriteriaComparersConstants.EmptyCriteriaComparerGuid,},
        };

        /// <summary>
        /// Returns true when at least one entry has a FilterByGuid other than the empty constant. A
        /// null list gives false through the == true comparison.
        /// </summary>
        public bool HasFilters()
        {
            return Filters?.Any(filter => filter.FilterByGuid != BelveTra.Common.Filtering.Implementations.FiltersBy.FilterByConstants.EmptyFilterByGuid) == true;
        }
    }
}
