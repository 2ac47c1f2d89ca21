namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin
{
    /// <summary>
    /// Whether the plates of a V join meet mitred.
    /// </summary>
    public enum FrameJoinMiterType
    {
        Miter,
        NonMiter
    }
}
