using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement
{
    /// <summary>
    /// The planes that bound what a view shows (its crop box, or the dimensions drawn in it) on
    /// its four sides; each plane's normal points out of the view (left and right along the
    /// view's right direction, bottom and top along its up direction). A side without a plane is null.
    /// </summary>
    public class ViewDimensionBoundary
    {
        public ViewDimensionBoundary(View view)
        {
            View = view;
        }

        public View View { get; }

        public Plane LeftPlane { get; set; }

        public Plane RightPlane { get; set; }

        public Plane BottomPlane { get; set; }

        public Plane TopPlane { get; set; }

        public bool IsAnyPlanePresent()
        {
            return LeftPlane != null || RightPlane != null || BottomPlane != null || TopPlane != null;
        }

        /// <summary>The sides of the view's crop box, moved out by the offset.</summary>
        public static ViewDimensionBoundary GetViewBoundaryPlanes(View view, double offset)
        {
            var box = view.CropBox;
            return FromPoints(view, new List<XYZ> { box.Transform.OfPoint(box.Min), box.Transform.OfPoint(box.Max) }, offset);
        }

        /// <summary>The sides of the smallest rectangle in the view that holds the points, moved out by the offset; null without points.</summary>
        public static ViewDimensionBoundary FromPoints(View view, List<XYZ> points, double offset)
        {
            if (points == null || !points.Any())
                return null;

            XYZ right = view.RightDirection, up = view.UpDirection;
            XYZ Farthest(XYZ direction) => points.OrderByDescending(p => p.DotProduct(direction)).First() + direction * offset;
            return new ViewDimensionBoundary(view)
            {
                LeftPlane = Plane.CreateByNormalAndOrigin(right.Negate(), Farthest(right.Negate())),
                RightPlane = Plane.CreateByNormalAndOrigin(right, Farthest(right)),
                BottomPlane = Plane.CreateByNormalAndOrigin(up.Negate(), Farthest(up.Negate())),
                TopPlane = Plane.CreateByNormalAndOrigin(up, Farthest(up))
            };
        }

        /// <summary>
        /// Takes the other boundary's sides: each side moves only outwards, or to wherever the other
        /// boundary has it when allowToShorten is set.
        /// </summary>
        public void Apply(ViewDimensionBoundary other, View view, bool allowToShorten)
        {
            LeftPlane = Pick(LeftPlane, other.LeftPlane, allowToShorten);
            RightPlane = Pick(RightPlane, other.RightPlane, allowToShorten);
            BottomPlane = Pick(BottomPlane, other.BottomPlane, allowToShorten);
            TopPlane = Pick(TopPlane, other.TopPlane, allowToShorten);
        }

        private static Plane Pick(Plane current, Plane other, bool allowToShorten)
        {
            if (other == null)
                return current;
            if (current == null || allowToShorten)
                return other;
            return (other.Origin - current.Origin).DotProduct(current.Normal) > 0 ? other : current;
        }
    }
}
