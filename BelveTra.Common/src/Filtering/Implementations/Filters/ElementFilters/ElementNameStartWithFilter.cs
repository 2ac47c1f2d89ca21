/*
 * Accepts an element whose name starts with any of the given prefixes, ignoring case, after
 * optionally mapping it through ElementCaster.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class ElementNameStartWithFilter : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        private List<string> _allowedNames { get; set; }
        public IValueProvider<Element, Element> ElementCaster { get; set; }

        public ElementNameStartWithFilter( 
            List<string> allowedNames 
            )
        {
            if ( CollectionUtils.IsNullOrEmptyIList( allowedNames ) )
            {
                throw new ArgumentNullException( "allowedNames" );
            }
            _allowedNames = allowedNames;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // When ElementCaster is null or returns null, the item itself is tested.
                var element = ElementCaster?.Provide( item ) ?? item;

                // Both sides are lowercased, so prefix "Wall" matches name "wall-01"; a null name
                // or null prefix throws inside the try and gives false.
                return _allowedNames.Any( x => element.Name.ToLower().StartsWith( x.ToLower() ) );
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
