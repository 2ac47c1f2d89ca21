// Stand-in for the Revit host (RevitAPI): where an element stands: at a point or along a curve.
// Moving or rotating the location moves the element.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Location
    {
        internal Element Element { get; set; }
        public virtual bool Move(XYZ translation) => false;
        public virtual bool Rotate(Line axis, double angle) => false;
        internal static Transform RotationAbout(Line axis, double angle) => Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        /// <summary>The stand-in's locations can always be moved.</summary>
        public bool IsReadOnly => false;
        public XYZ Point { get; set; }
        public double Rotation { get; set; }
        public override bool Move(XYZ translation) { Point = Point + translation; return true; }
        public override bool Rotate(Line axis, double angle)
        {
            Point = RotationAbout(axis, angle).OfPoint(Point);
            if (axis.Direction.CrossProduct(XYZ.BasisZ).IsZeroLength()) Rotation += angle * axis.Direction.Z;
            return true;
        }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
        public override bool Move(XYZ translation) { Curve = Curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }
        public override bool Rotate(Line axis, double angle) { Curve = Curve.CreateTransformed(RotationAbout(axis, angle)); return true; }

        /// <summary>The other elements along a curve whose end meets this curve's end (0 or 1).</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            var result = new ElementArray();
            var point = Curve.GetEndPoint(end);
            foreach (var e in Element?.Document.Elements.ToList() ?? Enumerable.Empty<Element>().ToList())
                if (e != Element && e.Location is LocationCurve lc && lc.Curve.IsBound &&
                    (lc.Curve.GetEndPoint(0).IsAlmostEqualTo(point, 1e-6) || lc.Curve.GetEndPoint(1).IsAlmostEqualTo(point, 1e-6)))
                    result.Append(e);
            return result;
        }

        private readonly JoinType[] _joinTypes = { JoinType.Abut, JoinType.Abut };

        /// <summary>How this curve's end (0 or 1) is joined to the other walls there; Abut until set.</summary>
        public JoinType get_JoinType(int end) => _joinTypes[end];

        public void set_JoinType(int end, JoinType joinType) { _joinTypes[end] = joinType; }
    }

    /// <summary>How walls meeting at a curve end are joined.</summary>
    public enum JoinType
    {
        Abut = 0,
        Miter = 1,
        SquareOff = 2
    }
}
