// Stand-in for the Revit host (RevitAPI): sheets. ViewSheet.Create adds a sheet with an instance of its
// title block type; the views placed on it are those of the viewports on the sheet.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ViewSheet : View
    {
        private ViewSheet(Document document) : base(document, ViewType.DrawingSheet, ElementId.InvalidElementId) { }

        /// <summary>The title block type, when one is given, is placed on the sheet at its origin.</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = new ViewSheet(document) { TitleBlockTypeId = titleBlockTypeId };
            if (titleBlockTypeId != null && document.GetElement(titleBlockTypeId) is FamilySymbol titleBlock)
                new FamilyInstance(document, titleBlock, new LocationPoint(XYZ.Zero), null, null, Structure.StructuralType.NonStructural) { OwnerViewId = sheet.Id };
            return sheet;
        }
        internal ElementId TitleBlockTypeId { get; private set; }
        public string SheetNumber { get; set; } = "";
        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
        public ISet<ElementId> GetAllViewports() =>
            new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id));
    }
}
