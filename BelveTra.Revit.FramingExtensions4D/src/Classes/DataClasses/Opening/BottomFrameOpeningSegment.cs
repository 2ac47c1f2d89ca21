using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// The sill line of an opening with its framing members (the members below the opening).
    /// </summary>
    public class BottomFrameOpeningSegment : FrameOpeningSegment
    {
        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public BottomFrameOpeningSegment() { }

        public BottomFrameOpeningSegment(Curve curve) : base(curve) { }
    }
}
