namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// What is removed where an opening's members run into the members of a frame end.
    /// </summary>
    public enum OpeningFrameEndIntersectsResolveType
    {
        None,
        DeleteFrameEnd,
        DeleteOpeningElements
    }
}
