namespace BelveTra.Revit.FramingExtensions4D.Classes.Split
{
    /// <summary>
    /// What happens to a plate at the chosen stud of a frame end: it is shortened back to the stud
    /// or split there.
    /// </summary>
    public enum SplitMode
    {
        Shorten,
        Split
    }
}
