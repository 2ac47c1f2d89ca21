namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Kind of Opening update mode (members as the framing code uses them).
    /// </summary>
    public enum OpeningUpdateMode
    {
        OnlyHorizontalElements,
        OnlyVerticalElements,
        All
    }
}
