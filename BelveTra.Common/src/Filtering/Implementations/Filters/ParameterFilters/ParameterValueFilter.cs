/*
 * Tests an item by converting the Criteria string through CriteriaValueConverterToApi and passing
 * it, with the item and ValueProvider, to CriteriaComparer.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueConverter.Implementations;
using BelveTra.Common.ValueConverter.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.Filters.ParameterFilters
{
    public class ParameterValueFilter<TElement , TParameter> : IFilter<TElement>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public string Criteria { get; set; }
        public IValueConverter<object , object> CriteriaValueConverterToApi { get; set; } = new EmptyValueConverter();
        public IValueGeterAndSetter<TElement , TParameter , object> ValueProvider { get; set; }
        public ICriteriaComparer<TElement , TParameter , object> CriteriaComparer { get; set; }

        public bool Belongs( TElement item )
        {
            // The null-conditional call skips conversion when CriteriaComparer is null, and every
            // item passes; otherwise conversion runs on each call and exceptions from the
            // converter or comparer propagate.
            return CriteriaComparer?.MeetsCriteria( item , ValueProvider , CriteriaValueConverterToApi.Convert( Criteria , true ) ) ?? true;
        }

        public void Reset()
        {
        }
    }
}
