/*
 * Pairs a left and a right group of bottom-plate segments; both properties start as new group
 * objects, so they are non-null until a caller assigns null.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class BottomProfileModelBase
    {
        public LeftProfileSegmentGroup<BottomProfileSegment> LeftSegmentGroup { get; set; } = new LeftProfileSegmentGroup<BottomProfileSegment>();

        public RightProfileSegmentGroup<BottomProfileSegment> RightSegmentGroup { get; set; } = new RightProfileSegmentGroup<BottomProfileSegment>();
    }
}
