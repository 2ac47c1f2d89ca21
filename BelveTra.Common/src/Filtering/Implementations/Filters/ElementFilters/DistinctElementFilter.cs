/*
 * Keeps only the first element for each key from ElementCategoryFamilyAssemblyGroupKeyProvider,
 * remembering keys across Belongs calls until Reset clears them.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Implementations.ElementUniqueIds;
using BelveTra.Common.ValueProviders.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class DistinctElementFilter : IFilter<Element>
    {
        private IValueProvider<Element , string> _keyProvider;
        public string Guid { get; set; }
        public string Name { get; set; }
        private HashSet<string> _seenKeys = new HashSet<string>();

        public DistinctElementFilter()
        {
            _keyProvider = new ElementCategoryFamilyAssemblyGroupKeyProvider();
        }

        public bool Belongs( Element item )
        {
            try
            {
                // HashSet.Add returns false when the key is already present, so later elements
                // with that key fail; a provider exception also yields false.
                return _seenKeys.Add( _keyProvider.Provide(item) );
            }
            catch { }
            return false;
        }

        public void Reset()
        {
            // A fresh set means keys seen before no longer block elements.
            _seenKeys = new HashSet<string>();
        }
    }
}
