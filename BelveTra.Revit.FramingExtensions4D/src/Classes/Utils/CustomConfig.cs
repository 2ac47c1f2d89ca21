using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    /// <summary>
    /// The configuration name a layer has when it is framed with no configuration.
    /// </summary>
    public static class CustomConfig
    {
        public static string None => EnumHellper.GetDescription(ConfigurationType.NONE);
    }
}
