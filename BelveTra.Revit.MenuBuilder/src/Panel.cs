/*
 * Names and titles one ribbon panel and lists its pulldowns; MenuCreator stores the Revit panel it
 * finds or makes in CreatedPanel.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.MenuBuilder
{
    public class Panel
    {
        public string Name;
        public string Title;
        public List<DropDownButton> Items = new List<DropDownButton>();
        public Autodesk.Revit.UI.RibbonPanel CreatedPanel = null;

        public Panel(string name, string title)
        {
            Name = name;
            Title = title;
        }
    }
}
