/*
 * Presents a non-generic enumerable or enumerator as IEnumerable<T>, converting each item with the
 * Visual Basic runtime when Current is read. Every GetEnumerator call wraps the same IEnumerator
 * captured at construction. A second pass therefore continues from where the first stopped unless
 * the underlying enumerator is Reset.
 */
using Microsoft.VisualBasic.CompilerServices;

using System.Collections;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.VB
{
	public class TypedEnumerable<T> : IEnumerable<T>
	{
		private IEnumerator iterator;

		public TypedEnumerable(IEnumerable enumerable)
		{
			// The enumerator is taken once here, not on each GetEnumerator call.
			iterator = enumerable.GetEnumerator();
		}

	    public TypedEnumerable(IEnumerator iterator)
		{
			this.iterator = iterator;
		}

		public System.Collections.IEnumerator IEnumerable_GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return IEnumerable_GetEnumerator();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return new TypedEnumerator<T>(iterator);
		}
	}

	public class TypedEnumerator<T> : IEnumerator<T>
	{
		private IEnumerator _iterator;
		public TypedEnumerator(IEnumerator iterator)
		{
			this._iterator = iterator;
		}

		public void Reset()
		{
			_iterator.Reset();
		}

		public bool MoveNext()
		{
			return _iterator.MoveNext();
		}

		/// <summary>
		/// The wrapped enumerator is not disposed here.
		/// </summary>
		public void Dispose()
		{
		}

		object IEnumerator.Current
		{
			get
			{
				return _iterator.Current;
			}
		}

		public T Current
		{
			get
			{
				// Conversions.ToGenericParameter converts the untyped item to T, so a mismatched
				// item fails on read rather than on MoveNext.
				return Conversions.ToGenericParameter<T>(_iterator.Current);
			}
		}
	}
}
