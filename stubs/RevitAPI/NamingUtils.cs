// Stand-in for the Revit host (RevitAPI): NamingUtils, whether a name may be given to an element
// (none of the characters the host refuses in names).
namespace Autodesk.Revit.DB
{
    public static class NamingUtils
    {
        public static bool IsValidName(string name) => !string.IsNullOrEmpty(name) && name.IndexOfAny(@"\:{}[]|;<>?`~".ToCharArray()) < 0;
    }
}
