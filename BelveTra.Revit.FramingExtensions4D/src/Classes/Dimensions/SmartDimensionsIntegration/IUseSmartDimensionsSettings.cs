using BelveTra.Repository.Configuration;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration
{
    /// <summary>
    /// Settings that may dimension views by a smart dimensions configuration instead of the
    /// tool's own dimensioning: whether to, and which configuration (by id, else by name).
    /// </summary>
    public interface IUseSmartDimensionsSettings
    {
        bool UseSmartDimensionCofiguration { get; }
        ConfigurationNameAndGuid SmartDimensionsConfiguration { get; }
    }
}
