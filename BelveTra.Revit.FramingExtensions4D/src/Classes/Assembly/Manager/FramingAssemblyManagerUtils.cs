using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager
{
    /// <summary>
    /// Finds the assemblies of one assembly type and the main one among them: the main assembly
    /// owns the assembly views, its copies only share its type.
    /// </summary>
    public static class FramingAssemblyManagerUtils
    {
        public static List<AssemblyInstance> GetAllAssemblyInstancesOfType(Document doc, string assemblyTypeName)
        {
            return BelveTra.ElementUtils.AssemblyUtils.GetAllAssemblyInstances(doc).Where(x => x.AssemblyTypeName == assemblyTypeName).ToList();
        }

        public static List<AssemblyInstance> GetAllAssemblyInstancesOfSameType(AssemblyInstance assembly)
        {
            if (assembly == null) return new List<AssemblyInstance>();
            return new FilteredElementCollector(assembly.Document).OfClass(typeof(AssemblyInstance)).Cast<AssemblyInstance>()
                .Where(x => x.GetTypeId() == assembly.GetTypeId()).ToList();
        }

        public static bool IsMainAssemblieByOwningViews(this AssemblyInstance assembly)
        {
            return assembly != null && new FilteredElementCollector(assembly.Document).OfClass(typeof(View)).Cast<View>()
                .Any(x => x.AssociatedAssemblyInstanceId == assembly.Id);
        }

        /// <summary>
        /// The first assembly that owns views, or null when none does.
        /// </summary>
        public static AssemblyInstance GetMainAssemblieByOwningViews(IEnumerable<AssemblyInstance> assemblies)
        {
            return assemblies?.FirstOrDefault(IsMainAssemblieByOwningViews);
        }

        /// <summary>
        /// The main assembly as chosen by the configured rule (GLOBAL_SETTINGS.FramingMainAssemblyCallback).
        /// </summary>
        public static AssemblyInstance GetMainAssemblie(List<AssemblyInstance> assemblies)
        {
            return GLOBAL_SETTINGS.FramingMainAssemblyCallback(assemblies);
        }
    }
}
