/*
 * Finds all structural framing in the document that carries stored sleeper info and shares a
 * RoofGuid with any element in the current selection. The constructor builds a category-based
 * element provider. Its filter combines, with AND, a material filter from GirderSideBeamsProvider
 * and a check that the sleeper schema has info. Building that filter also caches the schema in
 * _sleeperPersistanceSchema, which CollectPersistedInfo relies on. Provide pairs each selected
 * element with its stored info, pairs every filtered model element the same way, and keeps the
 * model elements whose RoofGuid matches one from the selection.
 */
using BelveTra.BimCore.Services.ElementFilterProviders;
using BelveTra.BimCore.Services.ElementProviders;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils.PersistanceUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Providers.SideBeams;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.Filtering.Implementations;
using BelveTra.Common.Filtering.Implementations.Filters.ElementFilters;
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.BimCore.Models.BimElement;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Sleepers
{
    public class AllInsertedSleepersBySelectionProvider : IProvider<List<Element>>
    {
        private DocumentContainer _docH;
        private IProvider<GeneralElementSchema<SleeperInsertionInfo>> _sleeperPersistanceSchemaProvider;
        private IProvider<List<Element>> _selectionProvider;
        private IIBimElementsProvider _elementsProviderByCategory;
        private GeneralElementSchema<SleeperInsertionInfo> _sleeperPersistanceSchema;

        public AllInsertedSleepersBySelectionProvider(DocumentContainer docH, IProvider<GeneralElementSchema<SleeperInsertionInfo>> sleeperPersistanceSchemaProvider, IProvider<List<Element>> selectionProvider)
        {
            _docH = docH;
            _sleeperPersistanceSchemaProvider = sleeperPersistanceSchemaProvider;
            _selectionProvider = selectionProvider;
            // ConstructFilter runs here, after _sleeperPersistanceSchemaProvider is assigned,
            // because it calls that provider and caches the schema that later calls read.
            _elementsProviderByCategory = new BimElementsByCategoriesProvider(new List<BuiltInCategory>() { BuiltInCategory.OST_StructuralFraming }, new ElementsProviderByCategories(
                                            new List<DocumentInfo>() { new DocumentInfo(_docH.Doc, null) },
                                            new CategoryNotTypeElementsFilterProvider(false, null),
                                            ConstructFilter())
            );
        }

        private IFilter<Element> ConstructFilter()
        {
            _sleeperPersistanceSchema = _sleeperPersistanceSchemaProvider.Provide();
            ICompositionFilter<Element> ret = new CompositeElementAndFilter<Element>();
            ret.Filters.Add(GirderSideBeamsProvider.GetStrMaterialFilter());
            ret.Filters.Add(new ElementPredicateFilter(new Predicate<Element>(_sleeperPersistanceSchema.HasInfo)));
            return ret;
        }

        /// <summary>
        /// Returns null when the selection is empty, when no infos are gathered, when no model
        /// element qualifies, or when an exception is caught.
        /// </summary>
        public List<Element> Provide()
        {
            try
            {
                var selectedElements = _selectionProvider.Provide();
                if (!CollectionUtils.IsNullOrEmptyIList(selectedElements))
                {
                    var infos = CollectPersistedInfo(selectedElements);
                    if (!CollectionUtils.IsNullOrEmptyIList(infos))
                    {
                        // If the category provider yields null, CollectPersistedInfo hits the null
                        // in its loop, catches the exception and returns an empty list, so Provide
                        // falls through to null.
                        var elementsOnModel = _elementsProviderByCategory.Provide()?.Select((x) => x.E).ToList();
                        var elementsWithPersistedInfoOnModel = CollectPersistedInfo(elementsOnModel);
                        if (!CollectionUtils.IsNullOrEmptyIList(elementsWithPersistedInfoOnModel))
                        {
                            // Example: a selected sleeper has RoofGuid "A", and the model holds
                            // sleepers with "A", "A" and "B". The result is the two "A" elements,
                            // which can include the selected one itself.
                            return elementsWithPersistedInfoOnModel.FindAll(x => infos.Any(s => s.Item1.RoofGuid == x.Item1.RoofGuid)).Select((x) => x.Item2).ToList();
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Pairs each element with the info read through the cached schema, keeping the input
        /// order. An exception stops the loop and returns the pairs gathered so far.
        /// </summary>
        public List<Tuple<SleeperInsertionInfo, Element>> CollectPersistedInfo(List<Element> elements)
        {
            List<Tuple<SleeperInsertionInfo, Element>> ret = new List<Tuple<SleeperInsertionInfo, Element>>();
            try
            {
                foreach (var item in elements)
                {
                    ret.Add(Tuple.Create(_sleeperPersistanceSchema.GetInfo(item), item));
                }
            }
            catch { }
            return ret;
        }
    }
}
