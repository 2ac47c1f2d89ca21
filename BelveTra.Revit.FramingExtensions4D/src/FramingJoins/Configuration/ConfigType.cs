namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{
    /// <summary>
    /// The kind of a join configuration item (ConfigItem); no caller names a value.
    /// </summary>
    public enum ConfigType
    {
    }
}
