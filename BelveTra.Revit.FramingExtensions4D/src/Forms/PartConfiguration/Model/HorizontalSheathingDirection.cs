namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model
{
    /// <summary>
    /// Where the horizontal sheathing layout starts: at the wall start, at its end, or from both
    /// ends.
    /// </summary>
    public enum HorizontalSheathingDirection
    {
        FromStart,
        FromEnd,
        Both,
    }
}
