using System.Collections.Generic;
using System.Xml.Serialization;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartTags
{
    /// <summary>
    /// Settings of a tagging rule shared by all its details: the parameter filters an element must
    /// pass to be tagged by the rule.
    /// </summary>
    public class CommonSettings
    {
        public CommonSettings()
        {
        }

        public CommonSettings(int category)
        {
            this.Category = category;
        }

        public int Category { get; set; } = -1;
        public TypesFilter Filters { get; set; } = new TypesFilter();

        /// <summary>The three filter rows the editor shows; null until InitFilters.</summary>
        [XmlIgnore]
        public CommonSettingsFilter Filter1 { get; private set; }
        [XmlIgnore]
        public CommonSettingsFilter Filter2 { get; private set; }
        [XmlIgnore]
        public CommonSettingsFilter Filter3 { get; private set; }

        /// <summary>Builds the filter rows on the saved filters, for the parameters of the category.</summary>
        public void InitFilters(int category)
        {
            this.Category = category;
            this.Filter1 = new CommonSettingsFilter(this.Filters, 0);
            this.Filter2 = new CommonSettingsFilter(this.Filters, 1);
            this.Filter3 = new CommonSettingsFilter(this.Filters, 2);
        }
    }

    /// <summary>
    /// One filter row of a rule's common settings; each change is written back to its saved slot.
    /// </summary>
    public class CommonSettingsFilter : FilterVmModelExtended<Element, Parameter, object>
    {
        private readonly TypesFilter _filters;
        private readonly int _index;

        public CommonSettingsFilter(TypesFilter filters, int index)
        {
            _filters = filters;
            _index = index;
            PropertyChanged += (s, e) =>
            {
                if (Lodaded)
                    _filters.Filters[_index] = PersitedFilterWithBooleanOperationManager<Element, Parameter>.Convert(this);
            };
        }

        /// <summary>Sets the parameters to choose from and selects the saved values among them.</summary>
        public void Init(List<IFilterBy<Element, Parameter, object>> availableFilters)
        {
            Lodaded = false;
            AvailableFilters = availableFilters;
            PersitedFilterWithBooleanOperationManager<Element, Parameter>.SetValuesByConfig(this, _filters.Filters[_index]);
        }
    }
}
