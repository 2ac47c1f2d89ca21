// Stand-in for the Revit host (RevitAPI): a set of elements (given to a command to name the elements of a failure).
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ElementSet : IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();

        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Element element)
        {
            if (_items.Contains(element)) return false;
            _items.Add(element);
            return true;
        }
        public bool Contains(Element element) => _items.Contains(element);
        public void Clear() => _items.Clear();
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
