namespace BelveTra.WorkshopDrawings.Features.TextNoteFormula
{
    /// <summary>
    /// The value one label part shows.
    /// </summary>
    public enum DimensionMarkMajorItemType
    {
        AssemblyNumber,
        FramingNumber,
        DimensionRankNumber,
        DimensionComment,
        DimensionName,
        Quantity
    }
}
