using System.Collections;
using System.Collections.Generic;

namespace BelveTra.Utilities.Comparers
{
    /// <summary>
    /// Hands a typed comparer to the places that take a plain IComparer (e.g. TreeView.TreeViewNodeSorter).
    /// </summary>
    public class NonGenericComparer<T> : IComparer
    {
        private readonly IComparer<T> _comparer;

        public NonGenericComparer(IComparer<T> comparer)
        {
            _comparer = comparer;
        }

        public int Compare(object x, object y) => _comparer.Compare((T)x, (T)y);
    }
}
