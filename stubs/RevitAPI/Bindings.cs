// Stand-in for the Revit host (RevitAPI): parameter bindings of a project: which definitions are bound to which
// categories, per instance or per type (Document.ParameterBindings).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding() : base(null) { }
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding() : base(null) { }
        public TypeBinding(CategorySet categories) : base(categories) { }
    }

    public class BindingMap : IEnumerable
    {
        private readonly List<KeyValuePair<Definition, Binding>> _items = new List<KeyValuePair<Definition, Binding>>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Contains(Definition key) => _items.Any(i => i.Key == key);
        public Binding get_Item(Definition key) => _items.FirstOrDefault(i => i.Key == key).Value;
        public bool Insert(Definition key, Binding item) { if (Contains(key)) return false; _items.Add(new KeyValuePair<Definition, Binding>(key, item)); return true; }
        /// <summary>Binds the definition, which then shows under the parameter group.</summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup) { var inserted = Insert(key, item); if (inserted && parameterGroup != null) key.GroupTypeId = parameterGroup; return inserted; }
        public bool ReInsert(Definition key, Binding item) { Remove(key); _items.Add(new KeyValuePair<Definition, Binding>(key, item)); return true; }
        public bool Remove(Definition key) => _items.RemoveAll(i => i.Key == key) > 0;
        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_items);
        public IEnumerator GetEnumerator() => _items.Select(i => i.Value).GetEnumerator();
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, Binding>> _items; private int _index = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> items) { _items = items; }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public object Current => _items[_index].Value;
        public Definition Key => _items[_index].Key;
    }

    public class FamilyParameterSet : IEnumerable
    {
        private readonly List<FamilyParameter> _items;
        internal FamilyParameterSet(IEnumerable<FamilyParameter> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public partial class Document
    {
        private BindingMap _parameterBindings;
        public BindingMap ParameterBindings => _parameterBindings ?? (_parameterBindings = new BindingMap());
        /// <summary>A new instance gets the parameters bound per instance to its category (empty values).</summary>
        internal void AddBoundParameters(Element element)
        {
            // Only instance bindings give parameters here; in Revit, type bindings also add their
            // parameters to the element types of the bound categories, which this stub never does.
            // The storage type differs too: anything other than plain text, integer or yes/no
            // becomes Double here, while Revit stores, for example, URL and multiline text
            // parameters as strings and material parameters as element ids.
            for (var it = ParameterBindings.ForwardIterator(); it.MoveNext();)
                if (it.Current is InstanceBinding binding && element.Category != null && binding.Categories.Contains(element.Category) && element.get_Parameter(it.Key) == null)
                    element.AddParameter(new Parameter(it.Key, it.Key.GetDataType() == SpecTypeId.String.Text ? StorageType.String
                        : it.Key.GetDataType() == SpecTypeId.Int.Integer || it.Key.GetDataType() == SpecTypeId.Boolean.YesNo ? StorageType.Integer : StorageType.Double));
        }
        /// <summary>The family a family document defines.</summary>
        public Family OwnerFamily { get; set; }
    }
}
