/*
 * Pairs a Revit Edge with a Curve so both can be passed and stored together as one value.
 */
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.StorageClasses
{
    public class EdgeAndCurve
    {
        public Autodesk.Revit.DB.Edge Edge { get; set; }
        public Curve Curve { get; set; }

        public EdgeAndCurve(Edge edge, Curve curve)
        {
            this.Edge = edge;
            this.Curve = curve;
        }
    }
}
