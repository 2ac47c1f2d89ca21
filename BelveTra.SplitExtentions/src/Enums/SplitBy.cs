/*
 * Ways a split is defined, with explicit integers 0 to 16, so each member keeps its number
 * whatever the declaration order. Several members share names with SpacingType members, but the
 * integers differ: Both is 8 here and 2 in SpacingType.
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum SplitBy
    {
        [Description("Undefined")]
        Undefined = 0,
        [Description("Start Offset")]
        SartOffset = 1,
        [Description("End Offset")]
        EndOffset = 2,
        [Description("Spacing")]
        Spacing = 3,
        [Description("Opening")]
        Opening = 4,
        [Description("Top intersection")]
        TopIntersection = 5,
        [Description("Bottom intersection")]
        BottomIntersection = 6,
        [Description("Middle")]
        Middle = 7,
        //for first && last
        [Description("Use for Both")]
        Both = 8,
        [Description("Use Free for Both")]
        FreeBoth = 9,
        [Description("Maximal Spacing")]
        MaximalSpacing = 10,
        [Description("From Middle")]
        ArrayFromMiddle = 11,
        [Description("By Middle and Array")]
        ByMiddleAndArray = 12,
        [Description("By Grid Plane")]
        ByGridPlane = 13,
        [Description("By Reference Plane")]
        ByReferencePlane = 14,
        [Description("By Core Face")]
        ByCoreFace = 15,
        [Description("By Core Center")]
        ByCoreCenter = 16
    }
}
