// Stand-in for the Revit host (RevitAPI): dimensions, dimension types and reference arrays. A linear
// dimension (Document.Create.NewDimension) keeps the line it is drawn on and the references it measures.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class DimensionType : ElementType
    {
        public DimensionType(Document document) : base(document) { }
    }

    public class Dimension : Element
    {
        internal Dimension(Document document, View view, Line line, ReferenceArray references, DimensionType type) : base(document)
        {
            OwnerViewId = view?.Id ?? ElementId.InvalidElementId;
            Curve = line;
            References = references ?? new ReferenceArray();
            TypeId = type?.Id ?? ElementId.InvalidElementId;
        }

        public Curve Curve { get; }
        public ReferenceArray References { get; }
        public DimensionType DimensionType => Document.GetElement(TypeId) as DimensionType;
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> _items = new List<Reference>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public void Append(Reference reference) => _items.Add(reference);
        public Reference get_Item(int index) => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
