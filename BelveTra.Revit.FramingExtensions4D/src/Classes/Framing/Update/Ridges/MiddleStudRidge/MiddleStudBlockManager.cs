using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge
{
    /// <summary>
    /// The middle (ridge) stud of a frame, stored with the frame (TotalFrame.MiddleStudManager).
    /// </summary>
    public class MiddleStudBlockManager
    {
        public VerticalFrameSegment Segment { get; set; }
    }
}
