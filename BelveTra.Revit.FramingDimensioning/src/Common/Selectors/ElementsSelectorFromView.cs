/*
 * Collects the non-type elements of the view that the provider returns, keeping those that have a
 * category and a bounding box in that view and leaving out the link instances themselves. When
 * asked, it then adds every categorized element that has a model bounding box from each loaded
 * linked document in the view. Those linked elements are wrapped with the host document, not the
 * link document.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;

namespace BelveTra.Revit.FramingDimensioning.Common.Selectors
{
    /// <summary>
    /// The model elements seen in the view (those with geometry there), and on request those of
    /// the linked models shown in it.
    /// </summary>
    public class ElementsSelectorFromView : IValueProvider<bool, IEnumerable<ElementOrLinkedElement>>
    {
        private readonly IProvider<View> _viewProvider;

        public ElementsSelectorFromView(IProvider<View> viewProvider)
        {
            _viewProvider = viewProvider;
        }

        public IEnumerable<ElementOrLinkedElement> Provide(bool includeFromLinked)
        {
            View view = _viewProvider.Provide();
            Document doc = view.Document;
            var elements = new FilteredElementCollector(doc, view.Id)
                .WhereElementIsNotElementType()
                .Where(e => e.Category != null && !(e is RevitLinkInstance) && e.get_BoundingBox(view) != null)
                .Select(e => new ElementOrLinkedElement(e, doc))
                .ToList();

            if (includeFromLinked)
            {
                foreach (RevitLinkInstance link in new FilteredElementCollector(doc, view.Id).OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>())
                {
                    Document linkDoc = link.GetLinkDocument();
                    // A link with no loaded document is skipped instead of failing the whole
                    // collection.
                    if (linkDoc == null)
                    {
                        continue;
                    }
                    // Linked elements are gathered from the whole link document without any view
                    // restriction, and their bounding box is tested with a null view, so a linked
                    // element counts when it has model geometry at all.
                    elements.AddRange(new FilteredElementCollector(linkDoc)
                        .WhereElementIsNotElementType()
                        .Where(e => e.Category != null && e.get_BoundingBox(null) != null)
                        .Select(e => new ElementOrLinkedElement(e, doc)));
                }
            }
            return elements;
        }
    }
}
