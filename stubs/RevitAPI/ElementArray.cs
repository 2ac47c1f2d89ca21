// Stand-in for the Revit host (RevitAPI): ElementArray, a plain list of elements.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ElementArray : IEnumerable
    {
        private readonly List<Element> _items = new List<Element>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Element get_Item(int index) => _items[index];
        public void Append(Element element) => _items.Add(element);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
