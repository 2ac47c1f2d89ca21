using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement._3DViewOrientationSync
{
    /// <summary>
    /// Turns the 3D views of an assembly as their counterparts on the template sheet are turned,
    /// relative to the template sheet's assembly (so an assembly standing another way gets the
    /// same picture of itself).
    /// </summary>
    public class AssembliesView3DApplyTemplate
    {
        private readonly AssemblyInstance _assembly;
        private readonly List<View> _assemblyViews;
        private readonly ViewSheet _templateSheet;

        public AssembliesView3DApplyTemplate(AssemblyInstance assembly, List<View> assemblyViews, ViewSheet templateSheet)
        {
            _assembly = assembly;
            _assemblyViews = assemblyViews;
            _templateSheet = templateSheet;
        }

        public void ApplyView3DTemplates()
        {
            var templateAssembly = _templateSheet.Document.GetElement(_templateSheet.AssociatedAssemblyInstanceId) as AssemblyInstance;
            if (templateAssembly == null)
                return;
            var syncer = new View3DOrientationSyncer(_assembly.GetTransform().Multiply(templateAssembly.GetTransform().Inverse));
            var views3D = _assemblyViews.OfType<View3D>().Cast<View>().ToList();
            foreach (var template in ViewUtils.GetViewsOnSheet(_templateSheet).OfType<View3D>())
            {
                syncer.Sync3DViewOrientationWithTemplate(UniqueComparer.GetEqualView(views3D, template) as View3D, template);
            }
        }
    }
}
