/*
 * Normalises ranges into a contiguous chain starting at a given value. The public method pins the
 * first item's From to that value, then hands the copy to the private overload, which visits one
 * item per recursive call: each kept item's From is aligned to the previous kept item's To, and
 * items ending at or before that point are removed. Any exception, including from an empty or null
 * input list, yields an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

namespace BelveTra.CollectionExtensions.RangedCollection
{
  public class RangeCollectionItemsManager<T> where T: IRangeCollectionItem
  {
    public List<T> ProcessToFromRanges(List<T> ranges, double fromStartValue = 0.0)
    {
      try
      {
        // A new list is built so removals do not change the caller's list.
        var collection = ranges.Select(x => x).ToList();

        var firstItem = collection[0];
        // IsDoublesEqual is used instead of == throughout; fromStartValue defaults to 0.0.
        if (!firstItem.From.IsDoublesEqual(fromStartValue))
        {
          firstItem = collection[0];
          firstItem.From = fromStartValue;
        }

        if (collection.Count > 1)
        {
          firstItem = collection[0];
          ProcessToFromRanges(ref collection, firstItem.To, 1);
        }

        return collection;
      }
      catch
      {
      }

      return new List<T>();
    }

    /// <summary>
    /// A removed item leaves index unchanged so the next item slides into its slot, while a kept
    /// item advances index and passes its To on as nextFrom. Example: (0,5),(3,8),(8,10) gives
    /// (0,5),(5,8),(8,10), since 3 is raised to 5 and then 8 already matches.
    /// </summary>
    private void ProcessToFromRanges(ref List<T> collection, double nextFrom, int index)
    {
      int totalIndex = collection.Count;
      int lastIndex = totalIndex - 1;

      var item = collection[index];
      if (!item.From.IsDoublesEqual(nextFrom))
      {
        item = collection[index];
        // A gap before the item is closed by moving its From back to nextFrom.
        if (item.From > nextFrom)
        {
          item = collection[index];
          item.From = nextFrom;

          if (lastIndex > index)
          {
            item = collection[index];
            nextFrom = item.To;

            index++;
          }
        }
        else
        {
          item = collection[index];
          // An item that starts earlier and ends exactly at nextFrom lies inside the earlier
          // ranges and is dropped.
          if (item.From < nextFrom && item.To.IsDoublesEqual(nextFrom))
          {
            collection.RemoveAt(index);
          }
          else
          {
            item = collection[index];
            if (item.From < nextFrom && item.To > nextFrom)
            {
              item = collection[index];
              item.From = nextFrom;

              if (lastIndex > index)
              {
                item = collection[index];
                nextFrom = item.To;

                index++;
              }
            }
            else
            {
              item = collection[index];
              // With From below nextFrom and To not above it, the item is wholly covered and
              // removed.
              if (item.To < nextFrom || item.To.IsDoublesEqual(nextFrom))
              {
                collection.RemoveAt(index);
              }
              else
              {
                item = collection[index];
                nextFrom = item.To;

                index++;
              }
            }
          }
        }
      }
      else
      {
        item = collection[index];
        if (item.From.IsDoublesEqual(nextFrom) && (item.To < nextFrom || item.To.IsDoublesEqual(nextFrom)))
        {
          collection.RemoveAt(index);
        }
        else
        {
          item = collection[index];
          nextFrom = item.To;

          index++;
        }
      }

      // Recursion ends once index passes the last element.
      if (index <= collection.Count - 1)
      {
        ProcessToFromRanges(ref collection, nextFrom, index);
      }
    }
  }
}
