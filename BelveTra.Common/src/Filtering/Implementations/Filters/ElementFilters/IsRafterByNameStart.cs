/*
 * Accepts family instances whose family name contains "rafter" in any case, anywhere in the name
 * rather than only at its start.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class IsRafterByNameStart : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        public bool Belongs( Element item )
        {
            try
            {
                // A missing Symbol or family name throws inside the try and rejects the element.
                return item is FamilyInstance && (item as FamilyInstance).Symbol.FamilyName.ToLower().Contains( "rafter" );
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
