// Stand-in for the Revit host (RevitAPI): model curves drawn on a sketch plane (Document.Create.NewModelCurve adds them),
// and the sketch plane itself.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SketchPlane : Element
    {
        private SketchPlane(Document document, Plane plane) : base(document) { Plane = plane; }
        private Plane Plane { get; }
        public Plane GetPlane() => Plane;
        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(document, plane);
    }

    public class CurveElement : Element
    {
        internal CurveElement(Document document, Curve curve, SketchPlane sketchPlane) : base(document)
        {
            GeometryCurve = curve; SketchPlane = sketchPlane; Location = new LocationCurve(curve);
            Category = Category.GetCategory(document, BuiltInCategory.OST_Lines);
        }

        /// <summary>
        /// Assigning a new curve here leaves Location on the curve given at construction; in Revit,
        /// setting GeometryCurve moves the element, so its LocationCurve follows.
        /// </summary>
        public Curve GeometryCurve { get; set; }
        public SketchPlane SketchPlane { get; set; }
        public Element LineStyle { get; set; }
        /// <summary>The graphics styles the curve may take: the document's line styles.</summary>
        public ICollection<ElementId> GetLineStyleIds() => Document.Elements.Where(e => e.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Lines && e != this && !(e is CurveElement)).Select(e => e.Id).ToList();
    }

    public class ModelCurveArray : System.Collections.IEnumerable
    {
        private readonly List<ModelCurve> _items = new List<ModelCurve>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public ModelCurve get_Item(int index) => _items[index];
        public void Append(ModelCurve item) => _items.Add(item);
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ModelCurveArrArray : System.Collections.IEnumerable
    {
        private readonly List<ModelCurveArray> _items = new List<ModelCurveArray>();
        public int Size => _items.Count;
        public ModelCurveArray get_Item(int index) => _items[index];
        public void Append(ModelCurveArray item) => _items.Add(item);
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane) { }
    }

    public class ModelLine : ModelCurve
    {
        internal ModelLine(Document document, Line line, SketchPlane sketchPlane) : base(document, line, sketchPlane) { }
    }
}
