/*
 * Holds three persisted filter slots, each with a boolean operation, and uses them to decide
 * whether a Revit Element passes. XML serialization goes through the Filters array property, while
 * the list itself is ignored. Allow pads the list to three entries, has the converter build one
 * filter from this object and the given filter-by definitions, and tests the element against it.
 * HasFilters reports whether any slot holds something other than the empty filter-by.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Common.Filtering.Implementations.FiltersBy;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.WPFStyles.Base;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules
{
    public class ConnectionFamilyTypeFilter : BindableBase, IFilters
    {
        private string _activeFilterName = "";

        [XmlArray(ElementName = "Filters")]
        public PersistedFilterWithBooleanOperation[] FiltersSerializationHack
        {
            get
            {
                return Filters.ToArray();
            }
            set
            {
                // Null or empty arrays are ignored, so the three default none entries survive
                // deserialization.
                if (value != null && value.Length > 0)
                {
                    Filters = value.ToList();
                }
            }
        }

        [XmlIgnore]
        public string ActiveFilterName
        {
            get
            {
                // If reading the first filter's criteria throws, as it does on an empty list, the
                // backing field is returned instead. That is the only case where the setter's
                // value shows.
                try
                {
                    return Filters[0].Criteria;
                }
                catch
                {
                }
                return _activeFilterName;
            }
            set
            {
                _activeFilterName = value;
                OnPropertyChanged(nameof(ActiveFilterName));
            }
        }

        [XmlIgnore]
        public List<PersistedFilterWithBooleanOperation> Filters { get; set; } = new List<PersistedFilterWithBooleanOperation>()
        {
            PersitedFilterWithBooleanOperationManager<Element, Parameter>.GetNone(),
            PersitedFilterWithBooleanOperationManager<Element, Parameter>.GetNone(),
            PersitedFilterWithBooleanOperationManager<Element, Parameter>.GetNone()
        };

        public ConnectionFamilyTypeFilter()
        {
        }

        public bool Allow(Element element, List<IFilterBy<Element, Parameter, object>> availableFilters)
        {
            try
            {
                CreateMissingFiltersIfNeeded();
                IFilter<Element> filter = FilteringRulesConverterToFilter<Element, Parameter>
                    .ConstructFilter(this, availableFilters);
                if (filter != null)
                {
                    return filter.Belongs(element);
                }
            }
            catch
            {

            }
            // The element is allowed when the converter returns null or when any exception is
            // caught.
            return true;
        }

        public bool HasFilters()
        {
            return Filters?.Any(filter => filter.FilterByGuid != new EmptyFilterBy<Element, Parameter>().Guid) ?? false;
        }

        public void CreateMissingFiltersIfNeeded()
        {
            // This only pads: a list of one gains two none entries, and longer lists stay as they
            // are.
            for (int i = Filters.Count; i < 3; i++)
            {
                Filters.Add(PersitedFilterWithBooleanOperationManager<Element, Parameter>.GetNone());
            }
        }
    }
}
