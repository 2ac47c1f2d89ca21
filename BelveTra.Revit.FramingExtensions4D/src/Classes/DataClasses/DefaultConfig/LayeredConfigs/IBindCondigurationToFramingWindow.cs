using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.LayeredConfigs
{
    /// <summary>
    /// Shows the chosen configuration in the framing window.
    /// </summary>
    public interface IBindCondigurationToFramingWindow
    {
        void BindCurrentConfig(IXmlConfigurationBase configBase, StructuralMaterialType materialType, ConfigurationType ct);
    }
}
