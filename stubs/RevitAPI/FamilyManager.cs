// Stand-in for the Revit host (RevitAPI): the family manager of a family document: its types (FamilyType), each
// holding a value per family parameter, and the current type whose values Set writes.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class FamilyTypeSet : System.Collections.IEnumerable
    {
        private readonly List<FamilyType> _items;
        internal FamilyTypeSet(IEnumerable<FamilyType> items) { _items = new List<FamilyType>(items); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public FamilyTypeSetIterator ForwardIterator() => new FamilyTypeSetIterator(_items);
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class FamilyTypeSetIterator
    {
        private readonly List<FamilyType> _items; private int _index = -1;
        internal FamilyTypeSetIterator(List<FamilyType> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public object Current => _items[_index];
    }

    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();
        public FamilyType(string name) { Name = name; }
        public string Name { get; }
        public bool HasValue(FamilyParameter parameter) => Values.ContainsKey(parameter);
        public double? AsDouble(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) && v is double d ? d : (double?)null;
        public int? AsInteger(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) && v is int i ? i : (int?)null;
        public string AsString(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v as string : null;
        public ElementId AsElementId(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v as ElementId : null;
        public string AsValueString(FamilyParameter parameter) => Values.TryGetValue(parameter, out var v) ? v?.ToString() : null;
    }
}
