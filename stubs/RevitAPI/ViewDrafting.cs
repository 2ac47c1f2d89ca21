// Stand-in for the Revit host (RevitAPI): a drafting view; ViewDrafting.Create adds it to the document.
namespace Autodesk.Revit.DB
{
    public class ViewDrafting : View
    {
        private ViewDrafting(Document document, ElementId typeId) : base(document, ViewType.DraftingView, typeId) { }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId) => new ViewDrafting(document, viewFamilyTypeId);
    }
}
