/*
 * Declares an internal class with only a public parameterless constructor.
 */
namespace BelveTra.Revit.MenuBuilder
{
    internal class RevitMenuUtils
    {
        public RevitMenuUtils()
        {
        }
    }
}
