namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// Why a segment is split.
    /// </summary>
    public enum SplitReasons
    {
        TopBottomPlateSplit,
        GapInLayer,
        NoggingSplit,
        TJoin
    }
}
