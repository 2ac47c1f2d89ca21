/*
 * Four ways to split around a door. Every member carries LocalizedAttributeSplitExtensions with
 * the same caption key and the default text "Split Type"; only the last argument differs.
 */
using BelveTra.SplitExtentions.HelperClasses;

namespace BelveTra.SplitExtentions.Enums
{
    public enum AroundDoorSplitType
    {
        [LocalizedAttributeSplitExtensions("globalCaptionSplitType", "Split Type", "", " 1")]
        ByWidth,
        [LocalizedAttributeSplitExtensions("globalCaptionSplitType", "Split Type", "", " 2")]
        ByWidthWithTopWallSideOffsets,
        [LocalizedAttributeSplitExtensions("globalCaptionSplitType", "Split Type", "", " 3")]
        ByWidthWithTopSupport,
        [LocalizedAttributeSplitExtensions("globalCaptionSplitType", "Split Type", "", " 4")]
        ByWidthWithTopSupportAndSplitOfAboveWall
    }
}
