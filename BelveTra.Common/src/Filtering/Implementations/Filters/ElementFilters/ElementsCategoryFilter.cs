/*
 * Accepts elements whose category id matches one of the integer ids given at construction.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class ElementsCategoryFilter : IFilter<Element>
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        private List<int> _categoriesIds = new List<int>();

        public ElementsCategoryFilter( List<int> categoryIds )
        {
            // A list that CollectionUtils.IsNullOrEmptyIList reports throws, so an instance always
            // starts with ids to match against.
            if (CollectionUtils.IsNullOrEmptyIList(categoryIds))
            {
                throw new ArgumentNullException( "List of categories is empty" );
            }
            _categoriesIds = categoryIds;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // A null element or one with no category maps to -1, and so matches only if -1 is
                // in the list.
                return _categoriesIds.Any( id => id == (item?.Category?.Id.IntegerValue ?? -1) );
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
