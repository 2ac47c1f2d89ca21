/*
 * Adds a separate group for uncut segments to the bottom profile, typed as a left group of
 * bottom-plate segments and created non-null.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    public class BottomProfileModelBaseWithUncut : BottomProfileModelBase
    {
        public LeftProfileSegmentGroup<BottomProfileSegment> UnCutSegmentGroup { get; set; } = new LeftProfileSegmentGroup<BottomProfileSegment>();
    }
}
