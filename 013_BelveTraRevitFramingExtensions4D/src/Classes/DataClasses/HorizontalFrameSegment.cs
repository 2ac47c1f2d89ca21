using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// A nogging or blocking line: a horizontal segment between the stud on its left (LeftUID)
    /// and the stud on its right (RightUID).
    /// </summary>
    public class HorizontalFrameSegment : FrameSegment
    {
        public string LeftUID { get; set; } = "";

        public string RightUID { get; set; } = "";

        public int RowNumber { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public HorizontalFrameSegment() { }

        public HorizontalFrameSegment(Curve curve, int number, FrameSide side) : base(curve, number, side)
        {
        }
    }
}
