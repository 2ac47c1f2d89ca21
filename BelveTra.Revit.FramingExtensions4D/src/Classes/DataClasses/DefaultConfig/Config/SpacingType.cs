namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    /// <summary>
    /// Where the spacing of a run of members starts and how the members are spread.
    /// </summary>
    public enum SpacingType
    {
        Start,
        End,
        Both,
        FreeBoth,
        MaximalSpacing,
        ElementInCenter,
        SpacingInCenter,
        ByMiddle,
        InMiddle,
        LastCentered,
        FirstCentered,
        SplitOnOpeningSides,
        ArrayFromMiddle,
        ByMiddleAndArray,
        InHalf,
        Center_Line,
        Local_Axis,
        FromSelected,
        Middle,
        AroundInserts,
        MiddleOfInserts,
        MiddleBetweenInserts,
        MiddleOfInsertsAndMiddleBetweenInserts
    }
}
