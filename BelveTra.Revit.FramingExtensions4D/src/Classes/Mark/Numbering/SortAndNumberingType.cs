namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering
{
    /// <summary>
    /// One step of a numbering setup: how structural framing or structural connections are sorted
    /// and numbered (SortAndNumberingTypeExtensions groups them).
    /// </summary>
    public enum SortAndNumberingType
    {
        SortStrFramingById,
        SortStrFramingByWallMark,
        SortStrFramingByAssemblyName,
        WritePossitionForCncMark,
        SortStructuralFramingFromStartToEnd,
        SortStrConnectionsByMark
    }
}
