namespace BelveTra.Revit.FramingExtensions4D.FramingJoins.Configuration
{
    /// <summary>
    /// The configuration data of one join member, handed to the T-join beam placement.
    /// </summary>
    public class JoinConfigurationData
    {
    }
}
