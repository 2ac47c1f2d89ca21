namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// Whether noggings bridge short (between neighbouring studs) or long (across several).
    /// </summary>
    public enum NoggingBridgingMode
    {
        Short,
        Long
    }
}
