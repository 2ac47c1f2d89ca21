/*
 * Supplies the layer visibility handler for an assembly view, and every call yields an
 * AssemblyViewLayerVisibilityByLayerCountMultiHostAssembly.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer
{
    public static class AssemblyViewLayerElementVisibilityFactory
    {
        public static IAssemblyViewLayerElementVisibility Create(AssemblyAndFramesInAssembly assemblyAndFramesInAssembly)
        {
            // The argument goes straight to the constructor, with no null check or choice between
            // types here.
            return new AssemblyViewLayerVisibilityByLayerCountMultiHostAssembly(assemblyAndFramesInAssembly);
        }
    }
}
