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
        internal DimensionSegment(double value, XYZ origin) { Value = value; Origin = origin; }
        public double? Value { get; }
        public XYZ Origin { get; }
    }

    public class DimensionSegmentArray : IEnumerable
    {
        private readonly List<DimensionSegment> _items;
        internal DimensionSegmentArray(List<DimensionSegment> items) { _items = items; }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public DimensionSegment get_Item(int index) => _items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")] public DimensionSegment this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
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
        public View View => Document.GetElement(OwnerViewId) as View;

        /// <summary>Positions of the references along the line, in order.</summary>
        private List<double> Positions()
        {
            var line = (Line)Curve;
            return References.Cast<Reference>().Select(r => Document.GetElement(r.ElementId)?.Location).Select(l =>
                    l is LocationPoint p ? p.Point : l is LocationCurve c ? c.Curve.Evaluate(0.5, true) : line.Origin)
                .Select(p => (p - line.Origin).DotProduct(line.Direction)).OrderBy(t => t).ToList();
        }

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
                    for (int i = 0; i + 1 < t.Count; i++) segments.Add(new DimensionSegment(t[i + 1] - t[i], At((t[i] + t[i + 1]) / 2)));
                return new DimensionSegmentArray(segments);
            }
        }
    }

    public class ReferenceArray : IEnumerable
    {
        private readonly List<Reference> _items = new List<Reference>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public void Append(Reference reference) => _items.Add(reference);
        public Reference get_Item(int index) => _items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")] public Reference this[int index] => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
