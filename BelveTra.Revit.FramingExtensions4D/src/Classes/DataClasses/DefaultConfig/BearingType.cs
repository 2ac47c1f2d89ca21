namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Whether a wall carries load.
    /// </summary>
    public enum BearingType
    {
        Bearing,
        NonBearing
    }
}
