/*
 * Enumerates a document's non-type elements that have a usable category and pass optional category
 * and element predicates, and derives the distinct categories of those elements. The category list
 * is built on the element enumeration, so both apply the same filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.ExtensionMethods
{
    public static class DocumentExtensionMethods
    {
        public static IEnumerable<Category> GetAllAvailableCategoriesByElements(this Autodesk.Revit.DB.Document doc,
            Predicate<Category> categoryPredicate = null, Predicate<Element> elementsFilter = null)
        {
            return
                doc.GetAllNotTypeValidCategoryElements(categoryPredicate, elementsFilter)
                    .Select(x => x.Category)
                    .Distinct(new BelveTra.ElementUtils.Comparers.CategoryComparision());
            
        }

        public static IEnumerable<Element> GetAllNotTypeValidCategoryElements(this Autodesk.Revit.DB.Document doc,
            Predicate<Category> categoryPredicate = null, Predicate<Element> elementsFilter = null)
        {
            // Lazy iterator: a null document gives an empty sequence instead of throwing, and
            // nothing is collected until enumeration starts.
            if (doc == null)
                yield break;

            var collector = new FilteredElementCollector(doc);

            foreach (var element in collector.WhereElementIsNotElementType())
            {
                // Null elements, elements rejected by IsValidCategory, transient elements and
                // those the optional elementsFilter rejects are skipped; a null elementsFilter
                // accepts all.
                if (element?.IsValidCategory(categoryPredicate) == true
                    && (element.IsTransient == false)
                    && (elementsFilter?.Invoke(element) ?? true)
                   )
                    yield return element;
            }
        }
    }
}
