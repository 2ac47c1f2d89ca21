/*
 * Shared name, title and visibility for menu items; visibility defaults to shown.
 */
namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class MenuItemBase
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
    }
}
