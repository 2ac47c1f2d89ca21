using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config
{
    /// <summary>
    /// Controller of the configuration list in the framing window; rebuilds the controls for a configuration type.
    /// </summary>
    public interface IMultiConfigController
    {
        void RefreshControls(ConfigurationType ct, StructuralMaterialType mt = StructuralMaterialType.Undefined);
    }
}
