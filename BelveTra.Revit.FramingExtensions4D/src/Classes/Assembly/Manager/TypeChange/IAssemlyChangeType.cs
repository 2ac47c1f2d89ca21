using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange
{
    /// <summary>
    /// Gives the copies of a main assembly the main assembly's type.
    /// </summary>
    public interface IAssemlyChangeType
    {
        void PreChangeType(AssemblyInstance assemblie);

        /// <summary>The assembly after the change (a new instance when it was replaced).</summary>
        AssemblyInstance ChangeType(AssemblyInstance assemblie, ElementId mainAssemblieType);

        void PostChangeType(List<AssemblyInstance> asseembliesWithSameTypeAsMain);

        void SetMainAssemblyDelta(XYZ delta);
    }
}
