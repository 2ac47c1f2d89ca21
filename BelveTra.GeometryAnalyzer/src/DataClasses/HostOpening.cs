using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.DataClasses
{
    /// <summary>
    /// An opening in a host face: its outline curves, the direction it faces, its category and the
    /// inserted element it comes from (null for openings found only as loops of the face).
    /// </summary>
    public class HostOpening
    {
        public Element Opening { get; set; }
        public List<Curve> ProfileCurves { get; set; } = new List<Curve>();
        public XYZ Orientation { get; set; }
        public InsertCategory Category { get; set; } = InsertCategory.Undifiend;
        /// <summary>
        /// The transform already applied to the outline (e.g. of a linked model), null if none.
        /// </summary>
        public Transform AppliedTransform { get; set; }

        public HostOpening(XYZ orientation, List<Curve> profileCurves, InsertCategory category)
        {
            Orientation = orientation;
            ProfileCurves = profileCurves;
            Category = category;
        }

        public HostOpening(HostOpening other) : this(other.Orientation, other.ProfileCurves, other.Category)
        {
            Opening = other.Opening;
            AppliedTransform = other.AppliedTransform;
        }

        /// <summary>
        /// The opening element's location point, moved by the applied transform.
        /// </summary>
        public XYZ LocationPointTransformed
        {
            get
            {
                var p = (Opening?.Location as LocationPoint)?.Point;
                return p != null && AppliedTransform != null ? AppliedTransform.OfPoint(p) : p;
            }
        }

        /// <summary>
        /// Opening elements give their boundary; windows, doors and other inserts the rectangle of
        /// their bounding box across the facing direction. Anything else gives null.
        /// </summary>
        public static HostOpening CreateOpening(Element element)
        {
            if (element is Opening opening)
            {
                var curves = opening.IsRectBoundary ? Rectangle(opening.BoundaryRect[0], opening.BoundaryRect[1], XYZ.BasisZ)
                    : opening.BoundaryCurves.Cast<Curve>().ToList();
                if (curves.Count < 3) return null;
                var normal = CurveLoop.Create(curves).GetPlane().Normal;
                return new HostOpening(normal, curves, InsertCategory.Opening) { Opening = element };
            }
            if (element is FamilyInstance fi && fi.get_BoundingBox(null) is BoundingBoxXYZ box)
            {
                var category = fi.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Windows ? InsertCategory.Window
                    : fi.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_Doors ? InsertCategory.Door : InsertCategory.Generic;
                var facing = fi.FacingOrientation;
                var middle = (box.Min + box.Max) / 2;
                // Both corners are put into the plane through the middle of the box across the facing direction.
                XYZ min = box.Min - facing * (box.Min - middle).DotProduct(facing), max = box.Max - facing * (box.Max - middle).DotProduct(facing);
                return new HostOpening(facing, Rectangle(min, max, facing.CrossProduct(fi.HandOrientation).Normalize()), category) { Opening = element };
            }
            return null;
        }

        /// <summary>
        /// The rectangle with the given opposite corners whose sides run along up and across it.
        /// </summary>
        private static List<Curve> Rectangle(XYZ min, XYZ max, XYZ up)
        {
            var h = up * (max - min).DotProduct(up);
            XYZ a = min, b = max - h, c = max, d = min + h;
            return new List<Curve> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) };
        }

        /// <summary>
        /// The mean of the curves' start points.
        /// </summary>
        public XYZ GetMiddlePointOfOutline() =>
            ProfileCurves.Select(c => c.GetEndPoint(0)).Aggregate(XYZ.Zero, (s, p) => s + p) / ProfileCurves.Count;

        /// <summary>
        /// The outline's extent along the line's direction.
        /// </summary>
        public double GetWidthByProfileInRegardToLine(Line line)
        {
            var along = ProfileCurves.SelectMany(c => c.Tessellate()).Select(p => p.DotProduct(line.Direction)).ToList();
            return along.Max() - along.Min();
        }

        /// <summary>
        /// Moves the outline and orientation by the transform and adds it to AppliedTransform.
        /// </summary>
        public void ApplyTransform(Transform t)
        {
            ProfileCurves = ProfileCurves.Select(c => c.CreateTransformed(t)).ToList();
            Orientation = Orientation != null ? t.OfVector(Orientation) : null;
            AppliedTransform = AppliedTransform == null ? t : t.Multiply(AppliedTransform);
        }
    }
}
