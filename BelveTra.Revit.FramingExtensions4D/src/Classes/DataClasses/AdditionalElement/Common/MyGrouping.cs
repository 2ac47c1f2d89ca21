using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common
{
    /// <summary>
    /// A group of additional elements that share one group id, built by hand instead of by a
    /// LINQ GroupBy. The updaters use it when they add or drop copies and need a new group with
    /// the same key.
    /// </summary>
    /// <remarks>
    /// The items are copied into a new list when the group is made, so later changes to the
    /// source list do not show up in the group. A null source gives an empty group.
    /// </remarks>
    public class MyGrouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly List<TElement> _elements;

        public MyGrouping(TKey key, IEnumerable<TElement> elements)
        {
            Key = key;
            _elements = elements?.ToList() ?? new List<TElement>();
        }

        public TKey Key { get; }

        public IEnumerator<TElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
