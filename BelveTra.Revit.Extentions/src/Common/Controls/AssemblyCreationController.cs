using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    /// <summary>
    /// Makes assemblies of element groups for the element browser; the type name each assembly
    /// should get is collected for renaming after the assemblies are made.
    /// </summary>
    public class AssemblyCreationController
    {
        /// <summary>
        /// An assembly of the elements (named by the category), with its wished type name: the
        /// given name, or the running number when there is none. False when the elements cannot
        /// form an assembly.
        /// </summary>
        public bool CreateAssembly(List<ElementId> elementIds, ElementId namingCategoryId, Document document, string name, ref int counter,
            ref Dictionary<AssemblyInstance, string> assemblyTypeNames)
        {
            if (elementIds.Count == 0 || namingCategoryId == null || !AssemblyInstance.AreElementsValidForAssembly(document, elementIds, ElementId.InvalidElementId))
                return false;
            AssemblyInstance assembly = AssemblyInstance.Create(document, elementIds, namingCategoryId);
            assemblyTypeNames[assembly] = string.IsNullOrEmpty(name) ? counter.ToString() : name;
            counter++;
            return true;
        }

        public static bool IsAssemblyTypeNameStartingWithString(string assemblyTypeName, string start)
        {
            return assemblyTypeName != null && assemblyTypeName.StartsWith(start, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Drops the warnings Revit gives when assemblies are made, so they do not stop the command.
    /// </summary>
    public class NewAssemblyCreatedMessageSwallower : BelveTra.ElementExtentions.AssemblyDisassembleFailuresPreprocessor
    {
    }
}
