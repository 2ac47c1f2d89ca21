/*
 * Filters face measures by their SectionElementRotatedStatus: with negate false it keeps items
 * equal to the required status, and with negate true it keeps every other item. Filtering is lazy
 * through Where, so items are tested only when the result is enumerated.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.Common.Searching;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public class SectionElementDiagonalFilter : ISearcher<ElementWithFaceMeasure>
    {
        private readonly SectionElementRotatedStatus _requiredStatus;
        private readonly bool _negate;

        public SectionElementDiagonalFilter(SectionElementRotatedStatus requiredStatus, bool negate)
        {
            _negate = negate;
            _requiredStatus = requiredStatus;
        }

        public IEnumerable<ElementWithFaceMeasure> Search(IEnumerable<ElementWithFaceMeasure> items)
        {
            // For example, with the status set to some value and negate set to true, only items
            // whose status differs from that value pass.
            if (_negate)
            {
                return items.Where(x => x.SectionElementRotatedStatus != _requiredStatus);
            }

            return items.Where(x => x.SectionElementRotatedStatus == _requiredStatus);
        }
    }
}
