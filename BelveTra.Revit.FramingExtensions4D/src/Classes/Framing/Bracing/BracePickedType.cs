namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// Whether a brace end was picked on (or meets) a horizontal or a vertical member.
    /// </summary>
    public enum BracePickedType
    {
        Horizontal,
        Vertical
    }
}
