/*
 * Runs two miter passes over the same segment list: first for pairs where one segment has an
 * unsymmetric empty block, then for pairs where one segment is non-center.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    public class SlopedNonSlopedMixedMiter : IPlatesMiter
    {
        private readonly PlatesDifferentSlopedHorizontalCountMiter _oneOfBlocksEmptyMiter;
        private readonly PlatesDifferentSlopedHorizontalCountAndNonCenterMiter _oneOfBlocksNonCenterMiter;

        public SlopedNonSlopedMixedMiter(TotalFrame frame,
            StudType plateType)
        {
            _oneOfBlocksEmptyMiter = new PlatesDifferentSlopedHorizontalCountMiter(frame, plateType);
            _oneOfBlocksNonCenterMiter = new PlatesDifferentSlopedHorizontalCountAndNonCenterMiter(frame, plateType);
        }

        /// <summary>
        /// Both passes write the same planes and zero flanges for a pair they select, so a pair
        /// chosen by both ends up the same. Pairs chosen by neither pass keep their existing ends.
        /// </summary>
        public void Miter<T>(List<T> segments, bool fallbackRotateBySlope) where T : ProfileSegment
        {
            _oneOfBlocksEmptyMiter.Miter(segments, fallbackRotateBySlope);
            _oneOfBlocksNonCenterMiter.Miter(segments, fallbackRotateBySlope);
        }
    }
}
