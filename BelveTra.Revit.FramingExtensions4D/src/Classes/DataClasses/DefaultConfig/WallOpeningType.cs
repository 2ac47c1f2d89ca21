namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Kind of Wall opening (members as the framing code uses them).
    /// </summary>
    public enum WallOpeningType
    {
        Undefined,
        Window,
        Door,
        SystemOpening
    }
}
