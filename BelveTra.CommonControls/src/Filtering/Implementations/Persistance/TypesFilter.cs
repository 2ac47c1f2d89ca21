/*
 * Persists a set of filter rules, three empty ones by default, and derives a combined key from
 * them. The same list is exposed twice: Filters for code, which XML serialization ignores, and an
 * array property serialized under the element name Filters. GetUid concatenates each rule's own
 * key in list order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers;
using BelveTra.Common.Filtering.Implementations.FiltersBy;

namespace BelveTra.CommonControls.Filtering.Implementations.Persistance
{
    public class TypesFilter
    {
        /// <summary>
        /// Three placeholder rules match the dedicated three-filter branch in
        /// TypesFilterInstance.AllowElement.
        /// </summary>
        private List<PersistedFilterWithBooleanOperation> _filters = new List<PersistedFilterWithBooleanOperation>()
        {
            new PersistedFilterWithBooleanOperation()
            {
                FilterByGuid = new EmptyFilterBy<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
                FilterCriteriaGuid = new EmptyCriteriaComparer<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
            },
            new PersistedFilterWithBooleanOperation()
            {
                FilterByGuid = new EmptyFilterBy<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
                FilterCriteriaGuid = new EmptyCriteriaComparer<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
            },
            new PersistedFilterWithBooleanOperation()
            {
                FilterByGuid = new EmptyFilterBy<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
                FilterCriteriaGuid = new EmptyCriteriaComparer<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Parameter>().Guid,
            },
        };

        [XmlIgnore]
        public List<PersistedFilterWithBooleanOperation> Filters
        {
            get { return _filters;}
            set { _filters = value; }
        }

        [XmlArray(ElementName = "Filters")]
        public PersistedFilterWithBooleanOperation[] FiltersSerializationHack
        {
            get { return _filters.ToArray(); }
            set
            {
                // A null or empty array keeps the current list, so the three defaults survive an
                // XML file that holds no rules.
                if (value != null && value.Length > 0)
                {
                    _filters = value.ToList();
                }
            }
        }

        public TypesFilter()
        {
        }

        /// <summary>
        /// Virtual so that TypesFilterWithAdditionalFilter can append its postfix. An empty list
        /// yields an empty string.
        /// </summary>
        public virtual string GetUid()
        {
            string uid = string.Empty;
            foreach (var filter in Filters)
            {
                uid += filter.GetUid();
            }
            return uid;
        }
    }
}
