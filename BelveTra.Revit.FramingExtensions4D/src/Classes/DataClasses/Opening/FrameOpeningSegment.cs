using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// A horizontal line of an opening (header, sill, top support header) with its framing members.
    /// </summary>
    public class FrameOpeningSegment : FrameSegment
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public FrameOpeningSegment() { }

        public FrameOpeningSegment(Curve curve) : base(curve) { }

        /// <summary>
        /// Moves the left and the right end of the segment's line outwards by the given distances
        /// (left and right as seen along the frame's left-to-right direction); a negative distance
        /// shortens that end.
        /// </summary>
        public void ApplyEndOffsets(double left, double right, FrameVectors frameVectors)
        {
            var line = ProfileCurve?.GetLine();
            if (line == null) return;

            bool startIsLeft = (line.GetEndPoint(1) - line.GetEndPoint(0)).DotProduct(frameVectors.LeftToRight) >= 0;
            ProfileCurve.SetCurve(startIsLeft ? line.LengthenLine(left, right) : line.LengthenLine(right, left));
        }
    }
}
