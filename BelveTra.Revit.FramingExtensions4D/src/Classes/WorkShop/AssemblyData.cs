/*
 * Reads an assembly's transform and main element through AssemblyUtils, and treats the assembly as
 * a smart-assembly special case only when the global smart-assemblies setting is on and that main
 * element is sloped structural framing.
 */
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop
{
    public class AssemblyData
    {
        public Transform AssemblyTransform { get; set; }

        public Element MainElement { get; set; }

        public AssemblyData(AssemblyInstance assembly)
        {
            this.AssemblyTransform = AssemblyUtils.GetAssemblyTransform(assembly);
            this.MainElement = AssemblyUtils.GetMainElementOfAssembly(assembly);
        }

        public AssemblyData()
        {
        }

        public bool SpecialCaseSmartAssemblies()
        {
            return AssemblyData.IsAssemblyMainElementSlopedStructuralFraming(this.MainElement);

        }

        public static bool IsAssemblyMainElementSlopedStructuralFraming(Element mainElement)
        {
            // With the global setting off, this returns false without inspecting the element.
            if (GLOBAL_SETTINGS.IsSmartAssemblies)
            {
                return BeamUtils.IsStructuralFramingAndSloped(mainElement, true);
            }

            return false;
        }
    }
}
