using System;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.Filtering.Model;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config
{
    /// <summary>
    /// One row of the elements filter of a configuration: what is filtered by, the criteria and its value,
    /// and how it joins the next row. The guids are stored; the providers are found again from them.
    /// </summary>
    [Serializable]
    public class SMFilter
    {
        public string FilterByGuid = "";
        public string FilterCriteriaGuid = "";
        public string Criteria = "";
        public FilterBooleanOperation NextFilterJoinOperation = FilterBooleanOperation.And;

        [XmlIgnore]
        public IValueGeterAndSetter<Element, Parameter, object> ValueProvider;
        [XmlIgnore]
        public ICriteriaComparer<Element, Parameter, object> CriteriaComparer;
        [XmlIgnore]
        public IValueConverter<object, object> CriteriaValueConverterToApi;
        [XmlIgnore]
        public IValueConverter<object, object> CriteriaValueConverterFromApi;

        /// <summary>The criteria value as the API holds it.</summary>
        [XmlIgnore]
        public string CriteriaApi => CriteriaValueConverterToApi == null
            ? Criteria
            : CriteriaValueConverterToApi.Convert(Criteria, false)?.ToString();
    }
}
