/*
 * Wraps a non-generic IEnumerable or IEnumerator so it can be used as IEnumerable<T>, casting each
 * item to T when Current is read.
 */
using System.Collections;
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions
{
    public class TypedEnumerable<T>
    : IEnumerable<T>
    {
        /// <summary>
        /// One underlying enumerator is kept and shared by every GetEnumerator call, so the
        /// sequence can be walked only once unless it is reset.
        /// </summary>
        private IEnumerator iterator;

        public TypedEnumerable(IEnumerable enumerable)
        { iterator = enumerable.GetEnumerator(); }

        public TypedEnumerable(IEnumerator iterator)
        { this.iterator = iterator; }

        //IEnumerable implementation
        public IEnumerator IEnumerable_GetEnumerator()
        { return GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator()
        { return IEnumerable_GetEnumerator(); }

        //IEnumerable<T> implementation
        public IEnumerator<T> GetEnumerator()
        { return new TypedEnumerator<T>(iterator); }
    }

    public class TypedEnumerator<T>
    : IEnumerator<T>
    {
        private IEnumerator _iterator;

        public TypedEnumerator(IEnumerator iterator)
        {
            _iterator = iterator;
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
        /// Does nothing, so the wrapped enumerator is not disposed.
        /// </summary>
        public void Dispose()
        {
        }

        //IEnumerator implementation
        public object IEnumerator_Current
        {
            get
            {
                return _iterator.Current;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return IEnumerator_Current;
            }
        }

        //IEnumerator<T> implementation
        public T Current
        {
            get
            {
                // The cast throws InvalidCastException when an item is not a T.
                return (T)_iterator.Current;
            }
        }
    }
}
