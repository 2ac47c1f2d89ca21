using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Grouping;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Utilities.Comparers;

namespace BelveTra.BimCore.Services.SortingByGrouping;

/// <summary>
/// Sorts by a single key and hands each group of equal keys to NextSorter, giving a multi-key sort.
/// </summary>
public class Sorter<T> : IValueProvider<IEnumerable<T>, IEnumerable<T>>
{
    private ISortingKeyProvider<T> _keyProvider; // даже не имя, а ключ по которому сортируем - например колонка Эскиз
    public Sorter<T> NextSorter { get; set; }

    public Sorter(ISortingKeyProvider<T> keyProvider)
    {
        _keyProvider = keyProvider;
    }
    public IEnumerable<T> Provide(IEnumerable<T> items)
    {
        var result = new List<T>();
        try
        {
            // Null keys become "" so that those elements form their own group instead of being
            // lost.
            var grouping = items.GroupBy(x => _keyProvider.Provide(x) ?? ""); // группируем по ключу (например колонке в БД). Заменою null на "" не дадим отсеяться null в процессе сортировки
            // при группировке группы формируются по порядку появления, не так как нам надо по схеме 1,10,2,20,200,3. Поэтому нам нужнжо отсортировать группы по заданному ключу - например по колонке в БД
            if (grouping.Any())
            {
                var sortOrder = _keyProvider.Order;  // смотрим в какой порядке надо будет сортировать - по возрастанию или убыванию
                switch (sortOrder)
                {
                    // Keys are compared with the alphanumeric comparer, so 2 comes before 10
                    // instead of after it.
                    case System.Data.SqlClient.SortOrder.Descending: grouping = grouping.OrderByDescending(x => x.Key, new AlphanumComparatorIvariantCultureInfo<object>()); break;
                    // Unspecified and Ascending are both treated as ascending.
                    default: grouping = grouping.OrderBy(x => x.Key, new AlphanumComparatorIvariantCultureInfo<object>()); break;
                }

                foreach (var item in grouping) // если у нас больше одного ключа сортировки - то добавляем элементы следующего сортера (следующий по списку ключ сортировки)
                {
                    // Group order is kept while each group is sorted by the remaining keys.
                    result.AddRange(NextSorter == null ? item.ToList() : NextSorter.Provide(item.ToList()));
                }
            }
        }
        catch { throw; }
        // Any exception is passed on to the caller, so a failure partway never returns
        // fewer items than were passed in.
        return result;
    }
}
