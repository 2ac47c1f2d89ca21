/*
 * Lists every structural framing instance in the document that passes the structural material
 * filter and carries persisted girder info. The collector and its filter are built once in the
 * constructor; Provide runs the collector on each call and unwraps the element from each result.
 */
using BelveTra.BimCore.Models.BimElement;
using BelveTra.BimCore.Services.ElementFilterProviders;
using BelveTra.BimCore.Services.ElementProviders;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Girders
{
    public class AllInsertedGirdersProvider : IProvider<List<Element>>
    {
        private DocumentContainer _docH;
        private IProvider<GeneralElementSchema<GirderInsertionInfo>> _girderPersistanceSchemaProvider;
        private IIBimElementsProvider _elementsProviderByCategory;

        public AllInsertedGirdersProvider(DocumentContainer docH, IProvider<GeneralElementSchema<GirderInsertionInfo>> girderPersistanceSchemaProvider)
        {
            _docH = docH;
            // Must be set before ConstructFilter runs on the next line, because ConstructFilter
            // reads this field.
            _girderPersistanceSchemaProvider = girderPersistanceSchemaProvider;
            IIBimElementsByCategoriesProvider elementsProvider = new ElementsProviderByCategories(new List<DocumentInfo>() { new DocumentInfo(_docH.Doc) },
                new CategoryNotTypeElementsFilterProvider(), ConstructFilter());
            _elementsProviderByCategory = new BimElementsByCategoriesProvider(new List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming },
                elementsProvider);
        }

        private IFilter<Element> ConstructFilter()
        {
            // The schema is fetched only once; the filter keeps this instance's HasInfo for all
            // later Provide calls.
            var persistanceSchema = _girderPersistanceSchemaProvider.Provide();

            var cmpFilter = new CompositeElementAndFilter<Element>();
            cmpFilter.Filters.Add(GirderSideBeamsProvider.GetStrMaterialFilter());
            cmpFilter.Filters.Add(new BelveTra.Common.Filtering.Implementations.Filters.ElementFilters.ElementPredicateFilter(persistanceSchema.HasInfo));
            return cmpFilter;
        }

        public List<Element> Provide()
        {
            // Returns null, not an empty list, when the collector returns null.
            return _elementsProviderByCategory.Provide()?.Select(x => x.E).ToList();
        }

    }
}
