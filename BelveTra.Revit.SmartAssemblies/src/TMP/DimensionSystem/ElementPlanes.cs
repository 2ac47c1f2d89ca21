using Autodesk.Revit.DB;
using BelveTra.WorkshopDrawings.Model;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem
{
    /// <summary>One bounding plane of the elements of a view.</summary>
    public class ElementPlane
    {
        public ElementPlane(Plane plane)
        {
            Plane = plane;
        }

        public Plane Plane { get; }
    }

    /// <summary>
    /// The planes bounding the element in a section view, by the view's up and right directions;
    /// a side with no plane is null.
    /// </summary>
    public class ElementPlanes
    {
        public ElementPlane Top { get; set; }
        public ElementPlane Bottom { get; set; }
        public ElementPlane Left { get; set; }
        public ElementPlane Right { get; set; }

        public ElementPlanes(Plane top, Plane bottom, Plane left, Plane right)
        {
            Top = top == null ? null : new ElementPlane(top);
            Bottom = bottom == null ? null : new ElementPlane(bottom);
            Left = left == null ? null : new ElementPlane(left);
            Right = right == null ? null : new ElementPlane(right);
        }

        public ElementPlanes(SixBoundingPlanes planes) : this(planes.Top, planes.Bottom, planes.Left, planes.Right)
        {
        }

        public FourBoundingPlanes ToFourBoundingPlanes()
        {
            return new FourBoundingPlanes(Top?.Plane, Bottom?.Plane, Left?.Plane, Right?.Plane);
        }
    }
}
