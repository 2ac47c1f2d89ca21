// Stand-in for the Revit host (RevitAPI): dimensions, dimension types and reference arrays. A linear
// dimension (Document.Create.NewDimension) keeps the line it is drawn on and the references it measures;
// each reference sits where its element's location (point, or curve middle) projects onto the line, and
// the values are the distances between those positions along the line.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum DimensionStyleType { Linear = 0, Angular = 1, Radial = 2, ArcLength = 3, SpotElevation = 4, SpotCoordinate = 5, LinearFixed = 6, Diameter = 7, SpotSlope = 8, AlignmentStationLabel = 9 }

    /// <summary>Values of a linear dimension type's DIM_LINEAR_DIM_TYPE (dimension string type).</summary>
    public enum DimLinearDimensionType { DLDT_CONTINUOUS = 0, DLDT_BASELINE = 1, DLDT_ORDINATE = 2 }

    public class DimensionType : ElementType
    {
        public DimensionType(Document document) : base(document) { }
        public DimensionStyleType StyleType { get; set; } = DimensionStyleType.Linear;
    }

    public class SpotDimensionType : DimensionType
    {
        public SpotDimensionType(Document document) : base(document) { StyleType = DimensionStyleType.SpotElevation; }
    }

    public class DimensionSegment
    {
        private readonly Dimension _owner;
        private readonly int _index;
        internal DimensionSegment(Dimension owner, int index, double value, XYZ origin) { _owner = owner; _index = index; Value = value; Origin = origin; }
        public double? Value { get; }
        public XYZ Origin { get; }
        /// <summary>Where the value's text stands; at the segment's middle until moved.</summary>
        public XYZ TextPosition { get => _owner.GetTextPosition(_index) ?? Origin; set => _owner.SetTextPosition(_index, value); }
        /// <summary>The value as the dimension shows it, in the document's length units.</summary>
        public string ValueString => Value.HasValue ? UnitFormatUtils.Format(_owner.Document.GetUnits(), SpecTypeId.Length, Value.Value, false, null) : null;
        /// <summary>Text shown in place of the value.</summary>
        public string ValueOverride { get; set; }
    }

    public class DimensionSegmentArray : IEnumerable
    {
        private readonly List<DimensionSegment> _items;
        internal DimensionSegmentArray(List<DimensionSegment> items) { _items = items; }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public DimensionSegment get_Item(int index) => _items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")] public DimensionSegment this[int index] => _items[index];
        public List<DimensionSegment>.Enumerator GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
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

        /// <summary>The line it is drawn on; moving the dimension moves the line (ElementTransformUtils.MoveElement).</summary>
        public Curve Curve { get; internal set; }
        public ReferenceArray References { get; }

        private readonly Dictionary<int, XYZ> _textPositions = new Dictionary<int, XYZ>();
        internal XYZ GetTextPosition(int segment) => _textPositions.TryGetValue(segment, out var p) ? p : null;
        internal void SetTextPosition(int segment, XYZ position) => _textPositions[segment] = position;
        /// <summary>Where the text of a one-segment dimension stands; at its middle until moved.</summary>
        public XYZ TextPosition { get => GetTextPosition(-1) ?? Origin; set => SetTextPosition(-1, value); }
        public DimensionType DimensionType => Document.GetElement(TypeId) as DimensionType;
        public View View => Document.GetElement(OwnerViewId) as View;

        /// <summary>Positions of the references along the line, in order: a planar face's or an edge's own place (in model
        /// coordinates, through the owner's instance transform), else the referenced element's location.</summary>
        private List<double> Positions()
        {
            var line = (Line)Curve;
            return References.Cast<Reference>().Select(r => PlaceOf(r, line))
                .Select(p => (p - line.Origin).DotProduct(line.Direction)).OrderBy(t => t).ToList();
        }

        private XYZ PlaceOf(Reference reference, Line line)
        {
            var element = Document.GetElement(reference.ElementId);
            var toModel = (element as Instance)?.GetTransform() ?? Transform.Identity;
            if (reference.GeometryObject is PlanarFace face)
                return (SymbolHolds(element, face) ? toModel : Transform.Identity).OfPoint(face.Origin);
            if (reference.GeometryObject is Curve curve)
                return curve.Evaluate(0.5, true);
            if (element is Level level)
                return new XYZ(line.Origin.X, line.Origin.Y, level.Elevation);
            if (reference.GeometryObject is Edge edge)
                return (SymbolHolds(element, edge) ? toModel : Transform.Identity).OfPoint(reference.EndIndex >= 0 ? edge.AsCurve().GetEndPoint(reference.EndIndex) : edge.Evaluate(0.5));
            var location = element?.Location;
            return location is LocationPoint p ? p.Point : location is LocationCurve c ? c.Curve.Evaluate(0.5, true) : line.Origin;
        }

        /// <summary>True when the geometry object belongs to the instance's family symbol (so it is in symbol coordinates).</summary>
        private static bool SymbolHolds(Element element, GeometryObject geometryObject) =>
            element is FamilyInstance fi && fi.Symbol != null && fi.Symbol.GeometryObjects.OfType<Solid>()
                .Any(s => s.Faces.Cast<Face>().Any(f => ReferenceEquals(f, geometryObject) || f.EdgeLoops.Cast<EdgeArray>().Any(l => l.Cast<Edge>().Any(e => ReferenceEquals(e, geometryObject)))));

        private XYZ At(double t) => ((Line)Curve).Origin + ((Line)Curve).Direction * t;

        public int NumberOfSegments => References.Size > 2 ? References.Size - 1 : 0;

        public double? Value
        {
            get
            {
                if (NumberOfSegments > 0) return null;
                var t = Positions();
                return t.Count == 2 ? t[1] - t[0] : (double?)null;
            }
        }

        public XYZ Origin
        {
            get
            {
                var t = Positions();
                return t.Count > 0 ? At((t.First() + t.Last()) / 2) : ((Line)Curve).Origin;
            }
        }

        public DimensionSegmentArray Segments
        {
            get
            {
                var t = Positions();
                var segments = new List<DimensionSegment>();
                if (NumberOfSegments > 0)
                    for (int i = 0; i + 1 < t.Count; i++) segments.Add(new DimensionSegment(this, i, t[i + 1] - t[i], At((t[i] + t[i + 1]) / 2)));
                return new DimensionSegmentArray(segments);
            }
        }
    }

    /// <summary>A spot elevation or coordinate: the height of a point of the referenced face, its text at the leader's end.</summary>
    public class SpotDimension : Dimension
    {
        internal SpotDimension(Document document, View view, Reference reference, XYZ point, XYZ leaderEnd)
            : base(document, view, point.IsAlmostEqualTo(leaderEnd) ? null : Line.CreateBound(point, leaderEnd), new ReferenceArray(), document.Elements.OfType<SpotDimensionType>().FirstOrDefault())
        {
            References.Append(reference);
            TextPosition = leaderEnd;
        }
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> _items = new List<Reference>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public void Append(Reference reference) => _items.Add(reference);
        public void Clear() => _items.Clear();
        public Reference get_Item(int index) => _items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")] public Reference this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
