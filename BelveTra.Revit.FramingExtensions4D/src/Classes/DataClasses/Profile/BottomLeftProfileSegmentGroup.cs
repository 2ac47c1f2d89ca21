/*
 * Left-side group of bottom-plate segments, starting with an empty, non-null segment list and Side
 * set to FrameSide.Left.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class BottomLeftProfileSegmentGroup : LeftProfileSegmentGroup<BottomProfileSegment>
    {
        public BottomLeftProfileSegmentGroup()
        {
            Segments = new System.Collections.Generic.List<BottomProfileSegment>();
            Side = FrameSide.Left;
        }
    }
}
