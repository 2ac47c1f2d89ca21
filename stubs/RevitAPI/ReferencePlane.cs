// Stand-in for the Revit host (RevitAPI): reference planes (a bubble end, a free end and a cut vector) and grids
// (a datum along a curve).
namespace Autodesk.Revit.DB
{
    public class ReferencePlane : Element
    {
        internal ReferencePlane(Document document, XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec) : base(document)
        {
            BubbleEnd = bubbleEnd; FreeEnd = freeEnd;
            Direction = (freeEnd - bubbleEnd).Normalize();
            Normal = Direction.CrossProduct(cutVec).Normalize();
            Category = Category.GetCategory(document, BuiltInCategory.OST_CLines);
        }

        public XYZ BubbleEnd { get; set; }
        public XYZ FreeEnd { get; set; }
        public XYZ Direction { get; set; }
        public XYZ Normal { get; }
        public Plane GetPlane() => Plane.CreateByNormalAndOrigin(Normal, BubbleEnd);
        public Reference GetReference() => new Reference(this);
    }

    public class Grid : Element
    {
        public Grid(Document document, Curve curve) : base(document)
        {
            Curve = curve;
            Category = Category.GetCategory(document, BuiltInCategory.OST_Grids);
        }

        public Curve Curve { get; }
        public bool IsCurved => !(Curve is Line);
        /// <summary>The grid's line; with Options.ComputeReferences it carries a reference to the grid.</summary>
        public override GeometryElement get_Geometry(Options options) =>
            GeometryObjects.Count > 0 ? base.get_Geometry(options) : new GeometryElement(new GeometryObject[] { Curve }).WithReferences(this, options);
    }

    /// <summary>Shared coordinates of the project; the stand-in's survey point is the internal origin.</summary>
    public class ProjectLocation
    {
        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(point.X, point.Y, point.Z, 0);
        /// <summary>From internal to shared coordinates: the same here (survey point at the origin).</summary>
        public Transform GetTotalTransform() => Transform.Identity;
    }

    public class ProjectPosition
    {
        public ProjectPosition(double ew, double ns, double elevation, double angle) { EastWest = ew; NorthSouth = ns; Elevation = elevation; Angle = angle; }
        public double EastWest { get; set; }
        public double NorthSouth { get; set; }
        public double Elevation { get; set; }
        public double Angle { get; set; }
    }

}
