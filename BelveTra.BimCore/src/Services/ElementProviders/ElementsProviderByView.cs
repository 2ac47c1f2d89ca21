/*
 * Lazily wraps the non-type elements that a FilteredElementCollector finds for one view, searching
 * that view's own document. Provide simply returns the Collect iterator.
 */
using BelveTra.Utilities;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.ElementProviders {
    public class ElementsProviderByView: IProvider<IEnumerable<IBimElement>> {
        View _view;

        public ElementsProviderByView(View view) {
            _view = view;
        }

        public IEnumerable<IBimElement> Provide() {
            return Collect();
        }
        public IEnumerable<IBimElement> Collect() {
            var doc = _view.Document;
            var collector = new FilteredElementCollector(doc, _view.Id);
            // Nothing is collected until the caller enumerates. The collector is disposed once the
            // loop has walked every element.
            var elementsEnumeration = collector.WhereElementIsNotElementType().GetEnumerator();
            while (elementsEnumeration.MoveNext()) {
                // A null DocInst marks the element as belonging to the view's own document, so no
                // link transform applies.
                yield return new ElementAndDocInstance() { E = elementsEnumeration.Current, DocInst = null };
            }
            collector.Dispose();
        }
    }
}
