/*
 * Accepts an element only when it is an AssemblyInstance; null and every other element type give
 * false.
 */
using BelveTra.Common.Filtering.Interfaces;
using Autodesk.Revit.DB;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class IsAssemblyInstance : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        public bool Belongs( Element item )
        {
            try
            {
                return item is AssemblyInstance;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The filter holds no state, so there is nothing to reset.
        /// </summary>
        public void Reset()
        {
        }
    }
}
