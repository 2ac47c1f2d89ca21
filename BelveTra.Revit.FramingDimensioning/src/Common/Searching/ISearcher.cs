/*
 * Contract that takes a sequence of items and returns the ones the search keeps.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.Common.Searching
{
    public interface ISearcher<T>
    {
        IEnumerable<T> Search(IEnumerable<T> items);
    }
}
