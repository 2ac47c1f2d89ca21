/*
 * Right-side group of top-plate segments, starting with an empty, non-null segment list and Side
 * set to FrameSide.Right.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class TopRightProfileSegmentGroup : RightProfileSegmentGroup<TopProfileSegment>
    {
        public TopRightProfileSegmentGroup()
        {
            Segments = new System.Collections.Generic.List<TopProfileSegment>();
            Side = FrameSide.Right;
        }
    }
}
