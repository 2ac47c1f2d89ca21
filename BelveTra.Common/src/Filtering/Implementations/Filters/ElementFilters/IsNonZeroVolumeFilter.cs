/*
 * Accepts elements that IsNonZeroVolumeByThreshold reports as having volume, using a threshold
 * fixed at construction.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.Filtering.Implementations.Filters.ElementFilters
{
    public class IsNonZeroVolumeFilter : IFilter<Element>
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The initializer matches the constructor default, and the constructor always overwrites
        /// it.
        /// </summary>
        private double _threshold = 0.0001;

        public IsNonZeroVolumeFilter( double threshold = 0.0001 )
        {
            _threshold = threshold;
        }

        public bool Belongs( Element item )
        {
            try
            {
                // Any exception from the volume check yields false instead of propagating.
                return item.IsNonZeroVolumeByThreshold( _threshold );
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
