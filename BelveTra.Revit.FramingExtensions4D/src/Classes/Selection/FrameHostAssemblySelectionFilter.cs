/*
 * Lets a Revit pick accept only assembly instances that have at least one member passing the
 * host-object filter. References are always refused, so faces and edges cannot be picked.
 */
using System.Linq;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public class FrameHostAssemblySelectionFilter : ISelectionFilter
    {
        private readonly HostObjectSelectionFilter _frameHostFilter = new HostObjectSelectionFilter();
        public FrameHostAssemblySelectionFilter() { }

        public bool AllowElement(Element element)
        {
            if (element is AssemblyInstance assemblyInstance)
            {
                return assemblyInstance.GetMembers().Any(x => _frameHostFilter.AllowElement(x));
            }

            return false;
        }

        public bool AllowReference(Reference refer, XYZ point)
        {
            return false;
        }
    }
}
