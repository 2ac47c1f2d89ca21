/*
 * Accepts family instances whose host element's integer id is in the list given at construction.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class FamilyInstanceHostIdFilter : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        private List<int> _hostIds = new List<int>();

        public FamilyInstanceHostIdFilter( List<int> hostIds )
        {
            // The list is not checked; if it is null, Any throws in Belongs, which is caught and
            // rejects the element.
            _hostIds = hostIds;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // Non-instances and unhosted instances are rejected before the id lookup runs.
                return item is FamilyInstance && (item as FamilyInstance).Host != null &&  _hostIds.Any( id => id == (item as FamilyInstance).Host.Id.IntegerValue );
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
