using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Utilities
{
    public static class FamilySymbolUtilities
    {
        /// <summary>
        /// A new type name is valid when it is not empty and no type of the family has it yet.
        /// </summary>
        public static bool IsFamilyTypeNameValid(string name, Family family)
        {
            return !string.IsNullOrEmpty(name) && !family.GetFamilySymbolIds().Select(id => family.Document.GetElement(id)).Any(t => t != null && t.Name == name);
        }
    }
}
