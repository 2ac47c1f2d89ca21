using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Interfaces
{
    /// <summary>
    /// Compares the value read from an element with a criteria.
    /// </summary>
    public interface ICriteriaComparer<TElement, TParameter, TValue>
    {
        string Name { get; set; }
        string Guid { get; set; }

        bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, TValue> valueProvider, TValue criteria);
    }
}
