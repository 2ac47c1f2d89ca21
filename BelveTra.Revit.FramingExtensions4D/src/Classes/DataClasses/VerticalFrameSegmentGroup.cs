using BelveTra.Revit.FramingExtensions4D.Frame;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The stud lines of one side of the frame (left or right of its centre), in order.
    /// </summary>
    public class VerticalFrameSegmentGroup
    {
        public List<VerticalFrameSegment> Segments { get; set; } = new List<VerticalFrameSegment>();

        public FrameSide Side { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public VerticalFrameSegmentGroup() { }

        /// <summary>
        /// Number of the group where a frame holds several (the parts of a header frame).
        /// </summary>
        public int Number { get; set; }

        public VerticalFrameSegmentGroup(FrameSide side)
        {
            Side = side;
        }

        public VerticalFrameSegmentGroup(FrameSide side, int number) : this(side)
        {
            Number = number;
        }
    }
}
