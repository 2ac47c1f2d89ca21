using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// The top plates of a frame: segment groups, uncut segments, nodes and the math model
    /// (TopProfileModelCalculator).
    /// </summary>
    public class TopProfileModel : TopProfileModelBase
    {
        public LeftProfileSegmentGroup<TopProfileSegment> UnCutSegmentGroup { get; set; } = new LeftProfileSegmentGroup<TopProfileSegment>();

        public List<TopProfileNode> ProfileNodes { get; set; } = new List<TopProfileNode>();

        public FrameInfo MathModel { get; set; } = new FrameInfo(false);
    }
}
