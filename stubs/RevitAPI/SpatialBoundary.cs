// Stand-in for the Revit host (RevitAPI): the boundary of a room or space, as loops of segments (one per curve of its
// stored boundary; no bounding element is known here).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1, CoreBoundary = 2, CoreCenter = 3 }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(Curve curve, ElementId elementId = null) { _curve = curve; ElementId = elementId ?? ElementId.InvalidElementId; }
        /// <summary>The wall the segment runs along (its face or axis within half its width), else invalid.</summary>
        public ElementId ElementId { get; }
        /// <summary>
        /// Always invalid in this stub. Revit gives the bounding element's id inside the linked
        /// model when a linked element bounds the space.
        /// </summary>
        public ElementId LinkElementId => ElementId.InvalidElementId;
        public Curve GetCurve() => _curve.Clone();
    }

    public partial class SpatialElement
    {
        /// <summary>
        /// This stub ignores the options and returns at most one loop of the stored curves. Revit
        /// computes the segments at the chosen boundary location and can return several loops, for
        /// example around holes.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary.Count == 0 ? new List<IList<BoundarySegment>>()
                : new List<IList<BoundarySegment>> { Boundary.Select(c => new BoundarySegment(c, BoundingWall(c))).ToList() };

        private ElementId BoundingWall(Curve curve)
        {
            if (!(curve is Line line)) return null;
            var middle = line.Evaluate(0.5, true);
            foreach (var wall in Document.Elements.OfType<Wall>())
            {
                if (!((wall.Location as LocationCurve)?.Curve is Line axis)) continue;
                if (!axis.Direction.CrossProduct(line.Direction).IsZeroLength()) continue;
                var flat = new XYZ(middle.X, middle.Y, axis.GetEndPoint(0).Z);
                var projection = axis.Project(flat);
                if (projection != null && projection.Distance <= wall.Width / 2 + 1e-6 && axis.Distance(flat) <= wall.Width / 2 + 1e-6)
                    return wall.Id;
            }
            return null;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class SpatialElement
    {
        public Level UpperLimit { get; set; }
        public double LimitOffset { get; set; }
        public double BaseOffset { get; set; }

        /// <summary>The closed volume: the boundary (lines) extruded from the base elevation by the height.</summary>
        public GeometryElement ClosedShell => Boundary.Count == 0 ? null : new GeometryElement(new GeometryObject[]
        {
            GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(Boundary.Select(c => c.CreateTransformed(
                Transform.CreateTranslation(XYZ.BasisZ * (BaseElevation - c.GetEndPoint(0).Z)))).ToList()) }, XYZ.BasisZ, UnboundedHeight)
        });
    }

    public class PhaseArray : System.Collections.IEnumerable
    {
        private readonly List<Phase> _items;
        internal PhaseArray(IEnumerable<Phase> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Phase get_Item(int index) => _items[index];
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public partial class Document
    {
        /// <summary>The phases in the order they were made.</summary>
        public PhaseArray Phases => new PhaseArray(Elements.OfType<Phase>());
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Space
    {
        public Zone Zone { get; set; }
    }
}
