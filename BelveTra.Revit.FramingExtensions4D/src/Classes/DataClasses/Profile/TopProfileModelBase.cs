/*
 * Holds a top profile's segments in a left and a right group. Both groups are created empty, so
 * readers need no null check.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class TopProfileModelBase
    {
        public LeftProfileSegmentGroup<TopProfileSegment> LeftSegmentGroup { get; set; } = new LeftProfileSegmentGroup<TopProfileSegment>();

        public RightProfileSegmentGroup<TopProfileSegment> RightSegmentGroup { get; set; } = new RightProfileSegmentGroup<TopProfileSegment>();
    }
}
