namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{
    /// <summary>
    /// The axis along which the members of a join configuration item are laid (ConfigItem); no caller names a value.
    /// </summary>
    public enum AxisType
    {
    }
}
