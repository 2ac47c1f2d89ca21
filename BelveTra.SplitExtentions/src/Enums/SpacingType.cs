/*
 * Spacing modes, each with a Description label that often differs from the member name: Start
 * shows as "Use for First", and TopBoundaryProfile shows as "Boundary". No explicit numbers are
 * given, so each value is its position in the list. Inserting a member in the middle therefore
 * shifts the integer of every later one, which matters wherever these values are stored as
 * numbers.
 */
using System.ComponentModel;

namespace BelveTra.SplitExtentions.Enums
{
    public enum SpacingType
    {
        [Description("Use for First")]
        Start,
        [Description("Use for Last")]
        End,
        [Description("Use for Both")]
        Both,
        [Description("Use Free for Both")]
        FreeBoth,
        [Description("From First Selected")]
        FromSelected,
        [Description("Middle")]
        Middle,
        [Description("Maximal Spacing")]
        MaximalSpacing,
        [Description("From Middle")]
        ArrayFromMiddle,
        [Description("By Middle and Array")]
        ByMiddleAndArray,
        [Description("By Middle")]
        ByMiddle,
        [Description("In Middle")]
        InMiddle,
        [Description("In Half")]
        InHalf,
        [Description("In Middle of Inserts")]
        MiddleOfInserts,
        [Description("Around Inserts")]
        AroundInserts,
        [Description("In Middle between Inserts")]
        MiddleBetweenInserts,
        [Description("In Middle of Inserts and middle between openings")]
        MiddleOfInsertsAndMiddleBetweenInserts,
        [Description("Fixed Number")]
        FixedNumber,
        [Description("Boundary")]
        TopBoundaryProfile,
        [Description("Level")]
        Level,
        [Description("Horizontal Reference Plane")]
        ReferencePlaneHorizontal,
        [Description("Horizontally")]
        Horizontally,

        [Description("Split by Door")]
        SplitByDoor,
        [Description("Split on Opening Sides")]
        SplitOnOpeningSides
    }
}
