/*
 * Carries CriteriaComparersConstants.EmptyCriteriaComparerGuid so the empty choice can be
 * recognised by its Guid. MeetsCriteria reads neither the element, the provider nor the criteria.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers
{
    /// <summary>
    /// No comparison chosen: every element meets it.
    /// </summary>
    public class EmptyCriteriaComparer<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        public string Name { get; set; } = "";
        public string Guid { get; set; } = CriteriaComparersConstants.EmptyCriteriaComparerGuid;

        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) => true;
    }
}
