/*
 * Builds the hide list for an assembly that spans several hosts by running the single-host
 * layer-count logic for each host and its frames against the shared assembly. The per-host lists
 * are concatenated in order without removing duplicates.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Views.MakeshiftAssembly;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.VisibilityByLayer
{
    public class AssemblyViewLayerVisibilityByLayerCountMultiHostAssembly : IAssemblyViewLayerElementVisibility
    {
        private readonly AssemblyAndFramesInAssembly _assemblyAndFramesInAssembly;

        public AssemblyViewLayerVisibilityByLayerCountMultiHostAssembly(AssemblyAndFramesInAssembly assemblyAndFramesInAssembly)
        {
            _assemblyAndFramesInAssembly = assemblyAndFramesInAssembly;
        }
        public List<Element> GetElementsToHide(AssemblyViewConfigItem config)
        {
            List<Element> toHide = new List<Element>();
            foreach (Selection.WallAndFrames fh in _assemblyAndFramesInAssembly.FrameHostAndFrames)
            {
                // A new single-host instance is made per host, each given the same assembly.
                IAssemblyViewLayerElementVisibility cl = new AssemblyViewLayerVisibilityByLayerCount(fh, _assemblyAndFramesInAssembly.Assembly);
                toHide.AddRange(cl.GetElementsToHide(config));
            }
            return toHide;
        }
    }
}
