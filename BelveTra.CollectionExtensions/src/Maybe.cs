/*
 * Models an optional value as a list of zero or one element, so it can be enumerated directly or
 * passed through ForEachExt. Some turns a null argument into None, so HasValue is then false.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelveTra.CollectionExtensions
{
    public class Maybe<T> : IEnumerable<T>
    {
      private IList<T> _item;

    	private Maybe(IList<T> item)
      {
        this._item = item;
      }

      public T Value
    	{
        get
        {
          // When the list is empty the lambda never runs and default(T) is returned; otherwise the
          // single element is.
          T value = default(T);
          this._item.ForEachExt(v => { value = v; } );
          return value;
        }
      }

      public bool HasValue
    	{
        get
        {
          return this._item.Count > 0;
        }
      }

    	public void Do(Action<T> action)
    	{
        this._item.ForEachExt(action);
      }

      public void WhenNoneDo(Action action)
      {
        if (this._item.Count == 0)
        {
          action();
        }
      }

      public IEnumerator<T> GetEnumerator()
      {
        return this._item.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
        return this._item.GetEnumerator();
      }

      public static Maybe<T> Some(T value)
    	{
        if (value != null)
        {
          // The one-element array is fixed in size, and no member here changes its contents.
          return new Maybe<T>(new[] {value});
        }
        return None();
      }

      public static Maybe<T> None()
    	{
        return new Maybe<T>(new T[0]);
      }
	}
}
