using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager
{
    /// <summary>
    /// Where an assembly stood at one moment: its transform (origin and axes).
    /// </summary>
    public class AssemblyInstanceLocationState
    {
        public AssemblyInstanceLocationState(AssemblyInstance assembly)
        {
            Transform = assembly.GetTransform();
        }

        public Transform Transform { get; }

        /// <summary>How far the assembly moved from this state to the later one.</summary>
        public XYZ GetDelata(AssemblyInstanceLocationState later)
        {
            return later.Transform.Origin - Transform.Origin;
        }
    }
}
