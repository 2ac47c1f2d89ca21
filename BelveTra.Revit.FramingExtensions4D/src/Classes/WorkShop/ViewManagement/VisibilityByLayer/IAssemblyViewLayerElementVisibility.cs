using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer
{
    /// <summary>
    /// Picks the elements an assembly view made by a configuration item hides, so that only its
    /// layers show.
    /// </summary>
    public interface IAssemblyViewLayerElementVisibility
    {
        List<Element> GetElementsToHide(AssemblyViewConfigItem config);
    }
}
