/*
 * Accepts elements for which the configured provider returns a null Parameter.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters
{
    public class NullParameterFilter : IFilter<Element>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public IValueProvider<Element, Parameter> ValueProvider { get; set; }

        public NullParameterFilter( IValueProvider<Element, Parameter> valueProvider )
        {
            // A null provider is accepted here; Belongs then throws internally and rejects every
            // element.
            ValueProvider = valueProvider;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // An exception from the provider gives false, so an element whose lookup fails
                // does not count as having a null parameter.
                return ValueProvider.Provide( item ) == null;
            }
            catch
            {
            }
            return false;
        }

        public void Reset()
        {
        }
    }
}
