/*
 * Carries one ridge, the profile segments to its left and right, a ridge beam count and the ridge
 * block used to put a plate gap at that ridge.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges
{
    public class RidgeGapInfo
    {
        public Ridge Ridge;
        public ProfileSegment SegmentOnLeft;
        public ProfileSegment SegmentOnRight;
        public int CountOfRidgeBeams;
        public RidgeBlock RidgeBlock;
    }
}
