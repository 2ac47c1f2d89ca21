/*
 * Combines an element source with a filter. The inner provider supplies the elements for a
 * document, and the elements the filter rejects are removed before the list is returned.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.Common.ValueProviders.Implementations.Elements
{
    public class ElementsProviderWithFiler : IValueProvider<Document, List<Element>>
    {
        public IValueProvider<Document, List<Element>> ElementsProvider { get; set; }
        public IFilter<Element> MultiElementsFilter { get; set; }

        public ElementsProviderWithFiler(
            IValueProvider<Document, List<Element>> elementsProvider,
            IFilter<Element> multiElementsFilter)
        {
            if (elementsProvider == null || multiElementsFilter == null)
            {
                // Both parts are required. The constructor rejects nulls so that Provide can call
                // them without checks, though the public setters can still replace them later.
                throw new ArgumentNullException();
            }
            ElementsProvider = elementsProvider;
            MultiElementsFilter = multiElementsFilter;
        }

        public List<Element> Provide(Document doc)
        {
            List<Element> elements = ElementsProvider.Provide(doc);
            if (!elements.IsNullOrEmptyIList())
            {
                // RemoveAll works in place, so the very list the inner provider returned is
                // shortened. A null result passes through as null.
                elements.RemoveAll(x => !MultiElementsFilter.Belongs(x));
            }
            return elements;
        }
    }
}
