/*
 * Lazily yields BIM elements of the requested categories from each listed document, and pairs each
 * element with that document info's link instance. The category list becomes one Revit
 * ElementFilter through the injected provider. That filter runs in a FilteredElementCollector per
 * document, and an optional multi-element filter can narrow the result further.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.BimCore.Models.BimElement;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using BelveTra.ElementExtentions;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.BimCore.Services.ElementProviders {
    public class ElementsProviderByCategories: IIBimElementsByCategoriesProvider {
        List<DocumentInfo> _documentInfos;
        IValueProvider<List<BuiltInCategory>, ElementFilter> _collectorFilterProvider;
        /// <summary>
        /// Set only by the three-argument constructor. While it is null, every collected element
        /// passes.
        /// </summary>
        IFilter<Element> _multiElementsFilter;

        public ElementsProviderByCategories(List<DocumentInfo> documentInfos, IValueProvider<List<BuiltInCategory>, ElementFilter> collectorFilterProvider) {
            _documentInfos = documentInfos;
            _collectorFilterProvider = collectorFilterProvider;
        }

        public ElementsProviderByCategories(List<DocumentInfo> documentInfos, IValueProvider<List<BuiltInCategory>, ElementFilter> collectorFilterProvider, IFilter<Element> multiElementsFilter) :
            this(documentInfos, collectorFilterProvider) {
            _multiElementsFilter = multiElementsFilter;
        }

        public IEnumerable<IBimElement> Provide(List<BuiltInCategory> categories) {
            // This is an iterator, so the reset and the filter build run only when enumeration
            // begins. Each new enumeration therefore starts the multi-element filter fresh.
            _multiElementsFilter?.Reset();
            var elementFilter = _collectorFilterProvider.Provide(categories);

            foreach (var docInfo in _documentInfos) {
                var collector = new FilteredElementCollector(docInfo.Doc);
                foreach (Element e in collector.WherePasses(elementFilter)) {
                    if (_multiElementsFilter != null && !_multiElementsFilter.Belongs(e)) continue;
                    // LinkDocInst lets consumers map element geometry from a linked document into
                    // host coordinates.
                    yield return new ElementAndDocInstance() { E = e, DocInst = docInfo.LinkDocInst };
                }
                collector.Dispose();
            }
        }
    }
}
