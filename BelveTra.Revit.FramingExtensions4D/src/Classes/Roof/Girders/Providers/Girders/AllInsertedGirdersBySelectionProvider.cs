/*
 * Returns every inserted girder that shares a roof with the girders in the current selection. The
 * constructor builds a collector for structural framing instances that pass the structural
 * material filter and carry persisted girder info; while doing so it caches the girder schema that
 * CollectPersistedInfo reads. Provide reads each selected element's info, collects all such
 * girders in the document, and keeps those whose RoofGuid equals the RoofGuid of any selected
 * element.
 */
using Autodesk.Revit.DB;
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
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.Girders
{
    public class AllInsertedGirdersBySelectionProvider : IProvider<List<Element>>
    {
        private DocumentContainer _docH;
        private IProvider<GeneralElementSchema<GirderInsertionInfo>> _girderPersistanceSchemaProvider;
        private IProvider<List<Element>> _selectionProvider;
        private IIBimElementsProvider _elementsProviderByCategory;
        /// <summary>
        /// Assigned by ConstructFilter during construction and read later by CollectPersistedInfo.
        /// </summary>
        private GeneralElementSchema<GirderInsertionInfo> _girderPersistanceSchema;

        public AllInsertedGirdersBySelectionProvider(DocumentContainer docH,
            IProvider<GeneralElementSchema<GirderInsertionInfo>> girderPersistanceSchemaProvider, IProvider<List<Element>> selectionProvider)
        {
            _docH = docH;
            // Must be set before ConstructFilter runs below, because ConstructFilter calls this
            // provider.
            _girderPersistanceSchemaProvider = girderPersistanceSchemaProvider;
            _selectionProvider = selectionProvider;
            IIBimElementsByCategoriesProvider elementsProvider = new ElementsProviderByCategories(new List<DocumentInfo>() { new DocumentInfo(_docH.Doc) },
                new CategoryNotTypeElementsFilterProvider(), ConstructFilter());
            _elementsProviderByCategory = new BimElementsByCategoriesProvider(new List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming }, elementsProvider);
        }

        private IFilter<Element> ConstructFilter()
        {
            // Cached here as a side effect, so that CollectPersistedInfo reads info through the
            // same schema the filter uses.
            _girderPersistanceSchema = _girderPersistanceSchemaProvider.Provide();

            // An element passes only if both filters accept it: structural material, and presence
            // of girder info.
            var cmpFilter = new CompositeElementAndFilter<Element>();
            cmpFilter.Filters.Add(GirderSideBeamsProvider.GetStrMaterialFilter());
            cmpFilter.Filters.Add(new BelveTra.Common.Filtering.Implementations.Filters.ElementFilters.ElementPredicateFilter(_girderPersistanceSchema.HasInfo));
            return cmpFilter;
        }

        public List<Element> Provide()
        {
            try
            {
                List<Element> elements = _selectionProvider.Provide();
                if (!CollectionUtils.IsNullOrEmptyIList(elements))
                {
                    List<Tuple<GirderInsertionInfo, Element>> infos = CollectPersistedInfo(elements);
                    if (!CollectionUtils.IsNullOrEmptyIList(infos))
                    {
                        // Collects all girders in the document, not only the selected ones.
                        List<Element> allAssemblies = _elementsProviderByCategory.Provide()?.Select(x => x.E).ToList();
                        List<Tuple<GirderInsertionInfo, Element>> assemblyInfos = CollectPersistedInfo(allAssemblies);
                        if (!CollectionUtils.IsNullOrEmptyIList(assemblyInfos))
                        {
                            // For example, selecting one girder of a roof returns every girder of
                            // that roof, including itself. Each candidate is compared against
                            // every selected info.
                            return assemblyInfos.FindAll(x => infos.Any(s => s.Item1.RoofGuid == x.Item1.RoofGuid)).Select(x => x.Item2).ToList();
                        }
                    }
                }
            }
            catch
            { }
            // Returns null for an empty selection, when no girders are found, or on any exception.
            return null;
        }

        public List<Tuple<GirderInsertionInfo, Element>> CollectPersistedInfo(List<Element> elements)
        {
            List<Tuple<GirderInsertionInfo, Element>> infos = new List<Tuple<GirderInsertionInfo, Element>>();
            // An exception stops the loop and returns the pairs gathered so far; a null list gives
            // an empty result.
            try
            {
                foreach (Element el in elements)
                {
                    infos.Add(new Tuple<GirderInsertionInfo, Element>(_girderPersistanceSchema.GetInfo(el), el));
                }
            }
            catch { }
            return infos;
        }
    }
}
