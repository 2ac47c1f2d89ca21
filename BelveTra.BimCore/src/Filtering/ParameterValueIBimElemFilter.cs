/*
 * Element filter that tests an element's parameter value against a stored criterion, using a
 * comparer, a value accessor and a converter set through properties.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System;
using System.Text;

namespace BelveTra.BimCore.Filtering
{
    public class ParameterValueIBimElemFilter : IFilter<IBimElement>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public object Criteria { get; set; }
        public IValueGeterAndSetter<Element, Parameter, object> ValueProvider { get; set; }
        
        public ICriteriaComparer<Element, Parameter, object> CriteriaComparer { get; set; }
        
        public IValueConverter<object, object> CriteriaValueConverterToApi { get; set; }

        public bool Belongs(IBimElement item)
        {
            // A null CriteriaComparer short-circuits the whole call, so every element belongs and
            // neither item nor converter is touched; otherwise both must be non-null, and Criteria
            // is converted again on every call.
            return CriteriaComparer?.MeetsCriteria(item.E, ValueProvider, CriteriaValueConverterToApi.Convert(Criteria, true)) ?? true;
        }

        public void Reset()
        {
        }
    }
}
