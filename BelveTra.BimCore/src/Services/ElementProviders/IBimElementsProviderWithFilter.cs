/*
 * Wraps another elements provider and keeps only the items whose Revit element passes a filter.
 * The constructor throws if the inner provider or the filter is null.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.BimCore.Services.ElementProviders {
    public class IBimElementsProviderWithFilter : IIBimElementsProvider {
        public IIBimElementsProvider ElementsProvider { get; set; }
        public IFilter<Element> MultiElementsFilter { get; set; }

        public IBimElementsProviderWithFilter(IIBimElementsProvider elementsProvider, IFilter<Element> multiElementsFilter) {
            if (elementsProvider == null || multiElementsFilter == null) throw new ArgumentNullException();
            ElementsProvider = elementsProvider;
            MultiElementsFilter = multiElementsFilter;
        }

        public IEnumerable<IBimElement> Provide() {
            var elements = ElementsProvider.Provide();
            // A null or empty result is returned as is. Otherwise the filter is applied lazily
            // through Where, so Belongs runs only when the caller enumerates. Any() has already
            // enumerated the inner sequence once, so a lazy inner provider runs twice.
            if (elements?.Any() == true) return elements.Where(x => MultiElementsFilter.Belongs(x.E));
            else return elements;
        }
    }
}
