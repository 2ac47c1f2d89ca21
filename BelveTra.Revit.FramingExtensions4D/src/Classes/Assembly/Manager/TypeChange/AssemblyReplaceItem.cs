/*
 * Holds the location state an assembly had when the item was created, so a replacement can later
 * be placed where the original stood.
 */
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.Manager.TypeChange
{
    public class AssemblyReplaceItem
    {
        private AssemblyInstanceLocationState _orgLocationInfo;

        public AssemblyReplaceItem(AssemblyInstance assembly)
        {
            _orgLocationInfo = new AssemblyInstanceLocationState(assembly);
        }

        public AssemblyInstanceLocationState OrgLocationInfo { get => _orgLocationInfo; set => _orgLocationInfo = value; }
    }
}
