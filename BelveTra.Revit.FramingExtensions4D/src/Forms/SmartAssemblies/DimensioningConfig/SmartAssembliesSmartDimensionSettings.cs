using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig
{
    /// <summary>
    /// Whether a group of a Smart Assemblies view is dimensioned by a smart dimensions
    /// configuration, and by which.
    /// </summary>
    public class SmartAssembliesSmartDimensionSettings : IUseSmartDimensionsSettings
    {
        public bool UseSmartDimensionCofiguration { get; set; }
        public ConfigurationNameAndGuid SmartDimensionsConfiguration { get; set; } = new ConfigurationNameAndGuid();
    }
}
