using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments
{
    /// <summary>
    /// The line of an opening's header with the header members on it.
    /// </summary>
    public class TopFrameOpeningSegment : FrameOpeningSegment
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public TopFrameOpeningSegment() { }

        public TopFrameOpeningSegment(Curve curve) : base(curve) { }
    }
}
