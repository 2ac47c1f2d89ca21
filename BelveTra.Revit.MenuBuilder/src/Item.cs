/*
 * Common base that lets commands and separators share one item list.
 */
namespace BelveTra.Revit.MenuBuilder
{
    public abstract class Item
    {
        protected Item()
        {
        }
    }
}
