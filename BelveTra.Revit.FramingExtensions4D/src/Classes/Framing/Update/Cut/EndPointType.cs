namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    /// <summary>
    /// Kind of End point (members as the framing code uses them).
    /// </summary>
    public enum EndPointType
    {
        Start,
        End,
        Both
    }
}
