/*
 * Element filter that accepts an element when the configured value provider returns null for it.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.BimCore.Filtering
{
    public class NullParameterIBimElemFilter : IFilter<IBimElement>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public IValueProvider<Element, Parameter> ValueProvider { get; set; }

        public NullParameterIBimElemFilter(IValueProvider<Element, Parameter> valueProvider)
        {
            ValueProvider = valueProvider;
        }

        public bool Belongs(IBimElement item)
        {
            try
            {
                // A null item passes null to the provider; any exception, including one from a
                // null ValueProvider, means the element does not belong.
                return ValueProvider.Provide(item?.E) == null;
            }
            catch
            {
                return false;
            }
        }

        public void Reset()
        {
        }
    }
}
