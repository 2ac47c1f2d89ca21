// Stand-in for the Revit host (RevitAPI): sheets. ViewSheet.Create adds a sheet with its title block
// type; the views placed on it are those of the viewports on the sheet.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ViewSheet : View
    {
        private ViewSheet(Document document) : base(document, ViewType.DrawingSheet, ElementId.InvalidElementId) { }

        public static ViewSheet Create(Document document, ElementId titleBlockTypeId) => new ViewSheet(document) { TitleBlockTypeId = titleBlockTypeId };
        internal ElementId TitleBlockTypeId { get; private set; }
        public string SheetNumber { get; set; } = "";
        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
        public ISet<ElementId> GetAllViewports() =>
            new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id));
    }
}
