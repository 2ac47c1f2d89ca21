/*
 * Regenerates or removes the dimensions, text notes and tags recorded for measured elements,
 * working through three repositories of DimensionGroup records keyed by Guid. Delete and the
 * public Update overloads take element IDs from the element repository, while UpdateAll walks
 * every stored dimension group. Each regeneration funnels into the private Update that takes a
 * MeasureConfiguration. It deletes the group's previous output, reloads either the group's
 * recorded elements or every element in the view, and measures them. It then saves the dimensions
 * first and passes the resulting group to the text-note and tag persisters.
 */
using Autodesk.Revit.DB;
using BelveTra.Repository.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.ElementUtils;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Revit.FramingDimensioning.Common.Selectors;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingDimensioning.Common.Messaging;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager
{
    public class DimensionManager
    {
        /// <summary>
        /// Yields element IDs as strings; each must parse as a Guid, or Guid.Parse throws a
        /// FormatException.
        /// </summary>
        readonly IGetRepositoryWithMaybe<string> _elementRepository;
        readonly DataRepositories.IRepository<DimensionGroup> _dimensionsRepository;
        readonly DataRepositories.IRepository<DimensionGroup> _textNotesRepository;
        private IMessenger _messenger;
        /// <summary>
        /// Checked for null in Delete but used directly during regeneration.
        /// </summary>
        readonly DataRepositories.IRepository<DimensionGroup> _tagRepository;

        public DimensionManager(IGetRepositoryWithMaybe<string> elementRepository, 
            DataRepositories.IRepository<DimensionGroup> dimensionsRepository, 
            DataRepositories.IRepository<DimensionGroup> textNotesRepository,
            DataRepositories.IRepository<DimensionGroup> tagRepository,
            IMessenger messenger)
        {
            _tagRepository = tagRepository;
            _elementRepository = elementRepository;
            _dimensionsRepository = dimensionsRepository;
            _textNotesRepository = textNotesRepository;
            _messenger = messenger;
        }
        public void Delete()
        {
            var elementIds = _elementRepository.Get();
            foreach (var elementId in elementIds)
            {
                _dimensionsRepository.Delete(Guid.Parse(elementId));
                _textNotesRepository.Delete(Guid.Parse(elementId));
                // The same parsed Guid is passed to all three repositories, so one ID removes a
                // group's dimensions, text notes and tags together.
                _tagRepository?.Delete(Guid.Parse(elementId));
            }
        }

        public void Update(IGetRepositoryWithMaybe<MeasureConfiguration> measureConfigRepository,
            ElementMeasurerGeneric elementMeasurerGeneric,
            IElementMeasureBuilderFactory<MeasureConfiguration> elementMeasureFactory,
            ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            var elementIds = _elementRepository.Get();
            foreach (var elementId in elementIds)
            {
                // Parsing and re-formatting normalizes the key, so an ID written with braces or
                // upper-case letters is looked up in the lowercase hyphenated form; Do runs the
                // body only when a group is found.
                _dimensionsRepository.Get(Guid.Parse(elementId).ToString()).Do(dg =>
                {
                    // A group without a configuration ID is reported and skipped; the lookup that
                    // follows still goes by ConfigName.
                    if (dg.ConfigID == Guid.Empty)
                    {
                        _messenger.ShowMessage("Dimension doesn't have any configuration.", "Not found");
                        return;
                    }
                    Update(dg, measureConfigRepository, elementMeasurerGeneric, elementMeasureFactory, parametersProvider);
                });
            }
        }

        /// <summary>
        /// Applies one given configuration to every selected group, ignoring the configuration each
        /// group was created with and skipping the ConfigID check.
        /// </summary>
        public void Update(MeasureConfiguration measureConfig,
            ElementMeasurerGeneric elementMeasurerGeneric,
            IElementMeasureBuilderFactory<MeasureConfiguration> elementMeasureFactory,
            ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            var elementIds = _elementRepository.Get();
            foreach (var elementId in elementIds)
            {
                _dimensionsRepository.Get(Guid.Parse(elementId).ToString()).Do(dg =>
                {
                    Update(dg, measureConfig, elementMeasurerGeneric, elementMeasureFactory, parametersProvider);
                });
            }
        }

        public void UpdateAll(IGetRepositoryWithMaybe<MeasureConfiguration> measureConfigRepository,
            ElementMeasurerGeneric elementMeasurerGeneric,
            IElementMeasureBuilderFactory<MeasureConfiguration> elementMeasureFactory,
            ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            // Covers every stored group regardless of the current element selection; a group whose
            // configuration name no longer resolves is reported and left as it is.
            foreach (var dimensionGroup in _dimensionsRepository.Get())
            {
                Update(dimensionGroup, measureConfigRepository, elementMeasurerGeneric, elementMeasureFactory, parametersProvider);
            }
        }

        private void Update(DimensionGroup dimensionGroup, IGetRepositoryWithMaybe<MeasureConfiguration> measureConfigRepository,
            ElementMeasurerGeneric elementMeasurerGeneric,
            IElementMeasureBuilderFactory<MeasureConfiguration> elementMeasureFactory,
            ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            var configEnumerable = measureConfigRepository.Get(dimensionGroup.ConfigName);
            if (!configEnumerable.HasValue)
            {
                _messenger.ShowMessage($"Configuration \"{dimensionGroup.ConfigName}\" does not exist anymore.", "Not found");
            }

            // Runs only when the name resolved, so a missing configuration leaves the group's
            // existing dimensions untouched.
            configEnumerable.Do(config =>
            {
                Update(dimensionGroup, config, elementMeasurerGeneric, elementMeasureFactory, parametersProvider);
            });
        }

        private void Update(DimensionGroup dimensionGroup, MeasureConfiguration config,
            ElementMeasurerGeneric elementMeasurerGeneric,
            IElementMeasureBuilderFactory<MeasureConfiguration> elementMeasureFactory,
            ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            // Old output is removed before measuring so the regenerated dimensions, notes and tags
            // do not pile up next to the previous ones.
            _dimensionsRepository.Delete(dimensionGroup.ID);
            _textNotesRepository.Delete(dimensionGroup.ID);
            _tagRepository.Delete(dimensionGroup.ID);

            var measurementManagerFactory = new MeasurementManagerFactoryByConfig(elementMeasurerGeneric.ViewProvider);
            // A non-empty recorded element list means the group was made for chosen elements,
            // which are reloaded; an empty one means the whole view is measured again, including
            // linked models when the configuration asks for it.
            bool documentElementsExists = dimensionGroup.ElementsInDocument.Count > 0;
            var view = elementMeasurerGeneric.ViewProvider;

            // LoadElementsFromDocument is a lazy iterator, so each later enumeration of elements
            // repeats the document lookups.
            var elements = documentElementsExists ? LoadElementsFromDocument(dimensionGroup.ElementsInDocument, view) : LoadElementsFromView(view, config.Settings.TotalMeasureDetails.MeasureElementsFromLinkedModels);
            
            var dimensions = elementMeasurerGeneric.MeasureElements(
                elements,
                elementMeasureFactory.Create(config),
                measurementManagerFactory.Create(config.Settings),
                parametersProvider,
                out var textNotes, out var tags, 
                true, 
                true, 
                true,
                null,
                moveOutIntersectedDimensionText: config.Settings.TotalMeasureDetails.MoveOutIntersectedDimensionText);
            
            // SaveDimensions returns the group that the text-note and tag persisters attach their
            // output to, so dimensions must be saved first.
            var dimensionPersister = new DimensionPersister(config, _dimensionsRepository);
            // The source elements are handed to the persisters only when they came from the
            // recorded list; view-wide groups get an empty list and a false flag.
            var group = dimensionPersister.SaveDimensions(dimensions, documentElementsExists ? elements.Select(e => e.GetElementAndDocument()) : Enumerable.Empty<ElementInDocument>(), documentElementsExists);

            var textNotesPersister = new TextNotesPersister(config, _textNotesRepository);
            textNotesPersister.Save(textNotes, 
                documentElementsExists ? elements.Select(e => e.GetElementAndDocument()) : Enumerable.Empty<ElementInDocument>(), 
                documentElementsExists, 
                group);

            // The tag persister is created only when measuring produced tags.
            if(tags.Any())
            {
                var tagsPersister = new TagsPersister(config, _tagRepository);
                tagsPersister.Save(tags, 
                    documentElementsExists ? elements.Select(e => e.GetElementAndDocument()) : Enumerable.Empty<ElementInDocument>(),
                    documentElementsExists,
                    group);
            }
        }

        /// <summary>
        /// Resolves each recorded element ID in the host document or, when DocumentId is set, in
        /// the linked document whose PathName equals it, falling back to the host when no link
        /// matches.
        /// </summary>
        private IEnumerable<ElementOrLinkedElement> LoadElementsFromDocument(IEnumerable<ElementInDocument> elementIds, IProvider<View> viewProvider)
        {
            var currentDoc = viewProvider.Provide().Document;
            foreach (var id in elementIds)
            {
                var elementDocument = currentDoc;
                if (!string.IsNullOrWhiteSpace(id.DocumentId))
                {
                    var linkedDocuments = DocumentUtils.GetLinkedDocuments(currentDoc);
                    var linkedDoc = linkedDocuments.Find(x => x.PathName == id.DocumentId);
                    if (linkedDoc != null)
                    {
                        elementDocument = linkedDoc;
                    }
                }

                // Elements deleted since the group was saved resolve to null and are skipped
                // without a message.
                var element = elementDocument.GetElement(new ElementId(id.ElementId));
                if(element != null)
                {
                    // The host document is passed even for elements found in a linked document.
                    yield return new ElementOrLinkedElement(element, currentDoc);
                }
            }
        }

        private IEnumerable<ElementOrLinkedElement> LoadElementsFromView(IProvider<View> viewProvider, bool includeFromLinked)
        {
            // A new selector reads the view's elements on every call.
            return new ElementsSelectorFromView(viewProvider).Provide(includeFromLinked);
        }
    }
}
