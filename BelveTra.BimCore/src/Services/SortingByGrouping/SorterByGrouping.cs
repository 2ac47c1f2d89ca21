/*
 * Sorts BIM elements by several keys in turn by chaining one sorter per key provider.
 */
using System.Collections.Generic;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;

namespace BelveTra.BimCore.Services.SortingByGrouping;

public class SorterByGrouping : IValueProvider<IEnumerable<IBimElement>, IEnumerable<IBimElement>>
{
    private Sorter<IBimElement> _sorter;
    public SorterByGrouping(List<ISortingKeyProvider<IBimElement>> sortAndGroupProviders)
    {
        var sorters = new List<Sorter<IBimElement>>();
        sortAndGroupProviders.ForEach(x => sorters.Add(new Sorter<IBimElement>(x)));
        // Links sorters backwards: for providers A, B, C, B's next is C and A's next is B, so A is
        // the head.
        for (var i = sorters.Count - 2; i >= 0; i--)
        {
            sorters[i].NextSorter = sorters[i + 1];
        }

        // An empty provider list makes this index throw.
        _sorter = sorters[0];
    }

    public IEnumerable<IBimElement> Provide(IEnumerable<IBimElement> items)
    {
        // If sorting throws, the exception is swallowed and the input comes back in its original
        // order.
        try
        {
            return _sorter.Provide(items);
        }
        catch { }
        return items;
    }
}
