/*
 * Accepts views whose ViewType is Legend; unlike its sibling filters, it starts with a fixed Guid
 * and Name.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class IsLegendViewFilter : IFilter<Element>
    {
        public bool Belongs( Element item )
        {
            try
            {
                var view = item as View;
                // The is-check runs first, so a null or non-view element gives false before view
                // is dereferenced.
                return ( item is View && view.ViewType == ViewType.Legend );
            }
            catch
            {
            }
            return false;
        }

        public void Reset()
        {
        }

        public string Guid { get; set; } = "4473CE7F-12E5-4ABE-95C8-36797698B7E4";
        public string Name { get; set; } = "Is Legend View";
    }
}
