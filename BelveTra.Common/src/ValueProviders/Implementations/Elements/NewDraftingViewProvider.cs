/*
 * Creates a new drafting view at scale 1 from the document's drafting ViewFamilyType. It returns
 * null if no such type exists or if creation throws.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using Autodesk.Revit.DB;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class NewDraftingViewProvider : IValueProvider<Document, View>
    {
        public View Provide(Document doc)
        {
            ViewDrafting view = null;
            try
            {
                var vft = doc.GetViewFamilyType(ViewFamily.Drafting);
                if(vft != null)
                {
                    // Creating a view changes the document, so Revit requires an open transaction;
                    // outside one, the exception is swallowed and null is returned.
                    view = ViewDrafting.Create(doc, vft.Id);
                    view.Scale = 1;
                }
            }
            catch { }
            return view;
        }
    }
}
