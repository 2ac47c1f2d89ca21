using Autodesk.Revit.DB.Structure;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel
{
    /// <summary>
    /// Controller of an opening or joined-opening configuration shown in the framing window.
    /// </summary>
    public interface ITemporaryOpeningConfigOrOpeningToOpeningJoinManager
    {
        void RefreshControls(StructuralMaterialType mt);
    }
}
