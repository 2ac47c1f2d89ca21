/*
 * Groups a Revit plane with a slope angle and its frame vectors, with no logic of its own.
 */
using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    public class PlaneDatum
    {
        public Plane P { get; set; }
        public double SlopeAngle { get; set; }
        public FrameVectorBase FV { get; set; }
    }
}
