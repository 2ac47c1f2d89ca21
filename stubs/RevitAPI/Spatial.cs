// Stand-in for the Revit host (RevitAPI): finding rooms and spaces. The room (space) at a point is the
// first one whose boundary holds it; an instance is in the room at its location point (the middle of
// its location curve); a door or window leads from the room behind it to the room its facing side
// looks into. Phases are kept as elements but do not change where rooms are. Areas and HVAC zones
// are spatial elements too.
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class Phase : Element
    {
        public Phase(Document document, string name) : base(document) { Name = name; }
    }

    public class Area : SpatialElement
    {
        public Area(Document document) : base(document) { }
    }

    public partial class SpatialElement
    {
        /// <summary>The box around the boundary, from the base elevation up by the height.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var p = Boundary.SelectMany(c => c.Tessellate()).ToList();
            if (p.Count == 0) return null;
            return new BoundingBoxXYZ { Min = new XYZ(p.Min(x => x.X), p.Min(x => x.Y), BaseElevation), Max = new XYZ(p.Max(x => x.X), p.Max(x => x.Y), BaseElevation + UnboundedHeight) };
        }

        /// <summary>Plan area inside the boundary (shoelace rule on its points).</summary>
        public double Area
        {
            get
            {
                var p = Boundary.SelectMany(c => c.Tessellate().Skip(1)).ToList();
                double twice = 0;
                for (int i = 0, j = p.Count - 1; i < p.Count; j = i++) twice += (p[j].X + p[i].X) * (p[j].Y - p[i].Y);
                return System.Math.Abs(twice) / 2;
            }
        }
    }

    public partial class Document
    {
        public Room GetRoomAtPoint(XYZ point) => point == null ? null : Elements.OfType<Room>().FirstOrDefault(r => r.Holds(point));
        public Room GetRoomAtPoint(XYZ point, Phase phase) => GetRoomAtPoint(point);
        public Space GetSpaceAtPoint(XYZ point) => point == null ? null : Elements.OfType<Space>().FirstOrDefault(s => s.Holds(point));
        public Space GetSpaceAtPoint(XYZ point, Phase phase) => GetSpaceAtPoint(point);
    }

    public partial class FamilyInstance
    {
        private XYZ SpatialPoint => (Location as LocationPoint)?.Point ?? (Location as LocationCurve)?.Curve.Evaluate(0.5, true);
        /// <summary>A point in front of (+1) or behind (-1) the instance, past half its host's thickness.</summary>
        private XYZ SidePoint(int side) => SpatialPoint + FacingOrientation * (side * (((Host as Wall)?.Width ?? 0) / 2 + 0.5));

        public Room Room => Document.GetRoomAtPoint(SpatialPoint);
        public Room get_Room(Phase phase) => Room;
        public Space Space => Document.GetSpaceAtPoint(SpatialPoint);
        public Space get_Space(Phase phase) => Space;
        public Room ToRoom => Document.GetRoomAtPoint(SidePoint(_fromToFlipped ? -1 : 1));
        public Room get_ToRoom(Phase phase) => ToRoom;
        public Room FromRoom => Document.GetRoomAtPoint(SidePoint(_fromToFlipped ? 1 : -1));
        private bool _fromToFlipped;
        /// <summary>Swaps the rooms the instance leads from and to (its geometry stays).</summary>
        public void FlipFromToRoom() => _fromToFlipped = !_fromToFlipped;
        public Room get_FromRoom(Phase phase) => FromRoom;
        /// <summary>The family instance this one is nested in (none unless set).</summary>
        public Element SuperComponent { get; set; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Space
    {
        public string Number => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString();
        /// <summary>The room at the middle of the space's base.</summary>
        public Room Room
        {
            get
            {
                var points = Boundary.SelectMany(c => c.Tessellate().Skip(1)).ToList();
                if (points.Count == 0) return null;
                return Document.GetRoomAtPoint(new XYZ(points.Average(p => p.X), points.Average(p => p.Y), BaseElevation));
            }
        }
    }

    /// <summary>An HVAC zone, a group of spaces.</summary>
    public class Zone : Element
    {
        public Zone(Document document) : base(document) { }
        /// <summary>The zone a new space is in until it is put into another.</summary>
        public bool IsDefaultZone { get; set; }
        public SpaceSet Spaces
        {
            get
            {
                var set = new SpaceSet();
                foreach (Space space in Document.Elements.OfType<Space>().Where(s => s.Zone == this)) set.Insert(space);
                return set;
            }
        }
        public bool AddSpaces(SpaceSet spaces) { foreach (Space space in spaces) space.Zone = this; return true; }
        public bool RemoveSpaces(SpaceSet spaces) { foreach (Space space in spaces) if (space.Zone == this) space.Zone = null; return true; }
    }

    /// <summary>A set of spaces (zone membership).</summary>
    public class SpaceSet : System.Collections.IEnumerable
    {
        private readonly System.Collections.Generic.List<Space> _items = new System.Collections.Generic.List<Space>();
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public bool Insert(Space space) { if (_items.Contains(space)) return false; _items.Add(space); return true; }
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
