/*
 * Builds one Revit element filter when constructed and reuses it on every Provide call. Each call
 * collects the elements of a document, not element types, that are curve driven, optionally
 * limited to a given list of category ids.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance.Schemas;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.Providers
{
    public class CurveDrivenElementsProvider : IValueProvider<Document, List<Element>>
    {

        private LogicalAndFilter _filter;

        public CurveDrivenElementsProvider(List<int> categories)
        {
            var filters = new List<ElementFilter>();
            filters.Add(new ElementIsCurveDrivenFilter());
            // A null or empty category list adds no category filter, so every curve-driven element
            // passes, whatever its category.
            if (!categories.IsNullOrEmptyIList())
            {
                var categoryIds = new List<ElementId>();
                categories.ForEach(c => categoryIds.Add(new ElementId(c)));
                filters.Add(new ElementMulticategoryFilter(categoryIds));
            }
            _filter = new LogicalAndFilter(filters);
        }

        public List<Element> Provide(Document doc)
        {
            return new FilteredElementCollector(doc)
                .WherePasses(_filter)
                .WhereElementIsNotElementType()?.ToList();
        }
    }
}
