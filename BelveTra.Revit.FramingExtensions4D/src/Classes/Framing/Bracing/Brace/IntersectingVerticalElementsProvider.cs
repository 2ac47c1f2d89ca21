using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace
{
    /// <summary>
    /// Lines of the members a corner brace runs between, seen in plan.
    /// </summary>
    public static class IntersectingVerticalElementsProvider
    {
        /// <summary>
        /// The member's location line laid flat on the horizontal plane through its start. A
        /// vertical member, which has no extent in plan, keeps its own line.
        /// </summary>
        public static Curve GetHorizontalCurve(Element element)
        {
            Line line = element.GetLocationCurveLineAsCopy();
            if (line == null)
            {
                return null;
            }
            XYZ start = line.GetEndPoint(0);
            XYZ end = line.GetEndPoint(1);
            XYZ flatEnd = new XYZ(end.X, end.Y, start.Z);
            if (start.DistanceTo(flatEnd) < 1e-6)
            {
                return line;
            }
            return LineUtils.NewLineBound(start, flatEnd);
        }
    }
}
