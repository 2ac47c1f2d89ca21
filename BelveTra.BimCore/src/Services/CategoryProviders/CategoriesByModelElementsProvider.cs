/*
 * Gathers the categories that have elements in the documents held by a DocumentContainer. Collect
 * walks each document info, skips entries with no document, and lazily yields the categories found
 * by GetAllAvailableCategoriesByElements, using the optional category predicate and element
 * filter. Provide then drops duplicates by category Id, because the same category can come from
 * several documents.
 */
using BelveTra.Common.Filtering.Implementations.Filters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.ExtensionMethods;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace BelveTra.BimCore.Services.CategoryProviders {
    public class CategoriesByModelElementsProvider: IProvider<IEnumerable<Category>> {
        private Predicate<Category> _categoryPredicate;
        private DocumentContainer _docH;
        /// <summary>
        /// Starts as an EmptyFilter so that Collect can always pass Belongs without a null check.
        /// The constructor replaces it only when a filter is given.
        /// </summary>
        private IFilter<Element> _elementsFilter = new EmptyFilter<Element>();

        public CategoriesByModelElementsProvider(DocumentContainer docH, Predicate<Category> categoryPredicate = null, IFilter<Element> elementsFilter = null) {
            _docH = docH;
            _categoryPredicate = categoryPredicate;
            if (elementsFilter != null) _elementsFilter = elementsFilter;
        }

        public IEnumerable<Category> Provide() {
            return Collect().DistinctByExt(x => x.Id);
        }
        private IEnumerable<Category> Collect() {
            foreach (DocumentInfo docInfo in _docH.AllDocumentsInfo) {
                if (docInfo.Doc != null) {
                    foreach (Category c in docInfo.Doc.GetAllAvailableCategoriesByElements(_categoryPredicate, _elementsFilter.Belongs)) {
                        yield return c;
                    }
                }
            }
        }
    }
}
