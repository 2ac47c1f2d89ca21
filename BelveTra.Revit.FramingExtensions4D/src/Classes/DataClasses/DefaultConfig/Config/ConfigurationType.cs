namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    /// <summary>
    /// Kind of framing configuration assigned to a host layer.
    /// </summary>
    public enum ConfigurationType
    {
        NONE,
        Wood,
        Steel,
        WoodLog,
        WoodNailer,
        SecondaryFrame,
        Siding,
        VerticalSiding,
        Batting
    }
}
