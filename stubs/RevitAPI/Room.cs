// Stand-in for the Revit host (RevitAPI): rooms and spaces, spatial elements bounded by a closed loop of curves
// (in plan) between a base elevation and a height.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class SpatialElement : Element
    {
        public SpatialElement(Document document) : base(document) { }

        internal List<Curve> Boundary { get; set; } = new List<Curve>();
        public double BaseElevation { get; set; }
        public double UnboundedHeight { get; set; } = 8;
        public string Number => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString();

        /// <summary>Inside the boundary in plan (even-odd rule on its points) and between the base and the top.</summary>
        internal bool Holds(XYZ point)
        {
            if (point.Z < BaseElevation - 1e-9 || point.Z > BaseElevation + UnboundedHeight + 1e-9) return false;
            var poly = Boundary.SelectMany(c => c.Tessellate().Skip(1)).ToList();
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > point.Y) != (poly[j].Y > point.Y) &&
                    point.X < (poly[j].X - poly[i].X) * (point.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            return inside;
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public partial class Room : SpatialElement
    {
        public Room(Document document) : base(document) { Category = Category.GetCategory(document, BuiltInCategory.OST_Rooms); }

        /// <summary>A room bounded by the closed loop (in plan), from the base elevation up by the height.</summary>
        public Room(Document document, IEnumerable<Curve> boundary, double baseElevation, double height) : this(document)
        {
            Boundary = boundary.ToList(); BaseElevation = baseElevation; UnboundedHeight = height;
            // A placed room has its point inside the loop, at its base.
            var starts = Boundary.Select(c => c.GetEndPoint(0)).ToList();
            if (starts.Count > 0)
                Location = new LocationPoint(new XYZ(starts.Average(p => p.X), starts.Average(p => p.Y), baseElevation));
        }

        public bool IsPointInRoom(XYZ point) => Holds(point);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Space : SpatialElement
    {
        public Space(Document document, IEnumerable<Curve> boundary, double baseElevation, double height) : base(document)
        {
            Category = Category.GetCategory(document, BuiltInCategory.OST_MEPSpaces);
            Boundary = boundary.ToList(); BaseElevation = baseElevation; UnboundedHeight = height;
        }

        public bool IsPointInSpace(XYZ point) => Holds(point);
    }
}
