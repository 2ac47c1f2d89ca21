/*
 * Marks a divider position in a pulldown's item list; holds no data.
 */
namespace BelveTra.Revit.MenuBuilder
{
    public class Separator : Item
    {
        public Separator()
        {
        }
    }
}
