/*
 * Regenerates smart dimensions in a Revit view from a stored measurement configuration.
 * CreateDimensions loads the configurations and picks one through GetConfiguration according to
 * the injected settings. It then clears the dimension groups, text notes and tags already stored
 * for the view through their schema-backed repositories. Next it hands every categorized element
 * of the view to the private Dimension overload, which measures them and persists the results
 * under one saved id. When the configuration name starts with "Element", a second pass dimensions
 * a single element with the last saved element rule, and any failure along the way turns into an
 * empty result.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CollectionExtensions;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.ElementUtils;
using BelveTra.Repository.Configuration;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions.SmartDimensionsIntegration
{
    /// <summary>
    /// T must derive from View; the caller's view is passed unchanged to the measurer and the
    /// repositories.
    /// </summary>
    public class SmartAssemblySmartDimensionsManager<T> where T : View
    {
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Read only in GetConfiguration, where it decides whether a stored configuration is used
        /// at all and which one, by GUID or by name.
        /// </summary>
        private readonly IUseSmartDimensionsSettings _steelOrConreateDimensionSettings;
        /// <summary>
        /// Gates creation and persistence of text notes; while it is false no text note repository
        /// is built and null is passed on in its place.
        /// </summary>
        private bool _createSmartDimensionTextNotes = false;
        /// <summary>
        /// Passed unchanged to the configuration-based measurement info factory and to the
        /// measurer.
        /// </summary>
        private ISmartDimensionsAvailableParameterFilters _documentParameterProvider;

        public SmartAssemblySmartDimensionsManager(UIDocument uiDoc, IUseSmartDimensionsSettings steelDetailsSmartDimensionSettings, ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            _steelOrConreateDimensionSettings = steelDetailsSmartDimensionSettings;
            _uiDoc = uiDoc;
            _documentParameterProvider = documentParameterProvider;
        }       
        public void CreateDimensionsHeightOnly(T view)
        {
        }

        /// <summary>
        /// Returns the measured dimension and measure pairs, with tags and persister coming back
        /// through out parameters. The result is empty when the view is not dimensionable, no
        /// configuration is selected, or any step throws; after a throw, tags and persister may
        /// still hold what was assigned before the failure.
        /// </summary>
        public IEnumerable<Tuple<Dimension, DimensionMeasure>> CreateDimensions(T view, out IList<DimensionAndTag> tags, out DimensionPersister persister, Func<View, FourBoundingPlanes, FourBoundingPlanes, BelveTra.WorkshopDrawings.TextNote.TextNotePossition.ITextNotePossitionStrategy> positionStrategyProvider = null)
        {
            // Outputs are assigned up front so every early return leaves them defined: persister
            // null and tags an empty list.
            persister = null; 
            tags = new List<DimensionAndTag>();
            var repo = SmartDimensionsInSmartAssembliesConfigurationRepository.GetRepository(_uiDoc.Document);

            // The element rule is looked up in the file repository by the name of a freshly
            // constructed rule; when nothing is stored, a default rule is used instead.
            var repoLastSmartMeasuring = new ConfigurationFileRepository<ElementMeasureRule>(SmartDimensionConfigurationRepository.GetPath());
            var lastSmartMeasuring_ = repoLastSmartMeasuring.Get(new ElementMeasureRule().Name);
            var lastSmartMeasuring = lastSmartMeasuring_.HasValue ? lastSmartMeasuring_.Value : new ElementMeasureRule();

            var allConfigs = repo.Get();

            if (IsViewDimensionable(view))
            {
                var config = GetConfiguration(allConfigs);
                if (config != null)
                {
                    try
                    {
                        var dimensionRepository = new DimensionGroupEntityRepository(new QuickProvider<Element>(view), new DimensionSchemaProvider(
                        new SchemaFactory("DimensionRepository")), dg => dg.ID);
                        // Stored groups are cleared before measuring, so repeated runs replace
                        // earlier output rather than adding to it.
                        DeleteDimensions(view, dimensionRepository);

                        TextNotesGroupEntityRepository textNotesRepository = null;
                        if (_createSmartDimensionTextNotes)
                        {
                            textNotesRepository = new TextNotesGroupEntityRepository(new QuickProvider<Element>(view), new TextNoteSchemaProvider(
                            new SchemaFactory("TextNoteRepository")), dg => dg.ID);
                            DeleteTextNotes(view, textNotesRepository);
                        }
                        var tagsRepository = new TagEntityRepository(new QuickProvider<Element>(view), new TagsSchemaProvider(
                        new SchemaFactory("TagRepository")), dg => dg.ID);
                        FramingAssemblyDimensionManager<View>.DeleteTags(view, tagsRepository);

                        // The collector is scoped to this view, and element types and elements
                        // without a category are left out.
                        var allElementWithCategory = new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().Where(e => e.Category != null).ToList();
                        var pairs = Dimension(view, config, dimensionRepository, textNotesRepository, tagsRepository, allElementWithCategory, _documentParameterProvider, out tags, out persister, positionStrategyProvider);

                        if (config.Name.StartsWith("Element"))
                        {
                            // Takes the element that comes first when ordered by descending
                            // GetElementVolume; a view with no such elements yields null and the
                            // extra pass is skipped.
                            var smallestElement = allElementWithCategory.Select(x => new { Element = x, Volume = VolumeUtils.GetElementVolume(x) }).OrderByDescending(x => x.Volume).FirstOrDefault()?.Element;
                            if(smallestElement != null)
                            {
                                Dimension(view, dimensionRepository, smallestElement, lastSmartMeasuring);
                            }
                        }
                        return pairs;
                    }
                    catch
                    {

                    }
                }
            }
            return Enumerable.Empty<Tuple<Dimension, DimensionMeasure>>();
        }

        private bool IsViewDimensionable(View view)
        {
            // Null views, 3D views and both schedule kinds are rejected; every other view type is
            // accepted.
            return view != null && view.ViewType != ViewType.ThreeD && view.ViewType != ViewType.Schedule && view.ViewType != ViewType.ColumnSchedule;
        }

        /// <summary>
        /// Builds a measurer bound to the view, a measurement info factory from the configuration
        /// and a measurement manager from its settings, then measures all given elements.
        /// Dimensions are saved first because the id they return links the text notes and tags
        /// saved afterwards.
        /// </summary>
        private IEnumerable<Tuple<Dimension, DimensionMeasure>> Dimension(T view, MeasureConfiguration configuration, DimensionGroupEntityRepository dimensionRepository,
            TextNotesGroupEntityRepository textNotesRepository, TagEntityRepository tagRepository, List<Element> elementsToDimension, ISmartDimensionsAvailableParameterFilters parametersProvider,
            out IList<DimensionAndTag> tags, out DimensionPersister persister,
            Func<View, FourBoundingPlanes, FourBoundingPlanes, WorkshopDrawings.TextNote.TextNotePossition.ITextNotePossitionStrategy> positionStrategyProvider = null)
        {
            IList<TextNote> textNotes;
            tags = new List<DimensionAndTag>();
            persister = null;
            try
            {
                var meaurer = new ElementMeasurerGeneric(_uiDoc, new QuickProvider<View>(view));

                var systemMeasureInfoFactory = new SystemMeasurementInfoFactoryByConfiguration(configuration, new QuickProvider<Document>(_uiDoc.Document), meaurer.ViewProvider, parametersProvider);

                var measurementManagerFactory = new MeasurementManagerFactoryByConfig(meaurer.ViewProvider);
                persister = new DimensionPersister(configuration, dimensionRepository);
                // Text notes are requested only when the flag is set; the move-out option for
                // intersected dimension text comes from the configuration's total measure details.
                var pairs = meaurer.MeasureElementsInner(elementsToDimension.Select(x => new ElementOrLinkedElement(x, view.Document)), systemMeasureInfoFactory, measurementManagerFactory.Create(configuration.Settings), parametersProvider, out textNotes, out tags,
                    _createSmartDimensionTextNotes, true, false, positionStrategyProvider, configuration.Settings.TotalMeasureDetails.MoveOutIntersectedDimensionText);
                var id = persister.SaveDimensions(pairs.Select(x => x.Item1));
                if (_createSmartDimensionTextNotes)
                {
                    var textPersister = new TextNotesPersister(configuration, textNotesRepository);
                    textPersister.Save(textNotes, id);
                }
                // A tags persister is created only when measuring produced at least one tag.
                if (tags.Any())
                {
                    var tagsPersister = new TagsPersister(configuration, tagRepository);
                    tagsPersister.Save(tags, id);
                }
                return pairs;
            }
            catch
            {

            }
            // Reached only after an exception, at which point persister may already be assigned.
            return Enumerable.Empty<Tuple<Dimension, DimensionMeasure>>();
        }

        /// <summary>
        /// Measures one element with a single element rule, using the project's first linear
        /// dimension type. The result is stored under an empty GUID and the name "none" instead of
        /// a configuration, and errors are ignored.
        /// </summary>
        private void Dimension(T view, DimensionGroupEntityRepository dimensionRepository, Element element, ElementMeasureRule rule)
        {
            try
            {
                var meaurer = new ElementMeasurerGeneric(_uiDoc, new QuickProvider<View>(view));
                meaurer.Dimensioner.DimensionType = element.Document.GetLinearDimensionTypesInProject().FirstOrDefault();
                IList<Dimension> dimensions;
                dimensions = meaurer.MeasureElement(element, rule);
                var persister = new DimensionPersister(Guid.Empty, "none", dimensionRepository);
                persister.SaveDimensions(dimensions);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes every stored dimension group by its ID; an exception ends the loop silently, so
        /// groups after the failing one remain.
        /// </summary>
        private static void DeleteDimensions(T view, DimensionGroupEntityRepository dimensionRepo)
        {
            try
            {
                var dimensions = dimensionRepo.Get();
                foreach (var ds in dimensions)
                {
                    dimensionRepo.Delete(ds.ID);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same pattern for text note groups: each stored group is deleted by ID, and an exception
        /// stops the loop without being reported.
        /// </summary>
        private static void DeleteTextNotes(T view, TextNotesGroupEntityRepository dimensionRepo)
        {
            try
            {
                var dimensions = dimensionRepo.Get();
                foreach (var ds in dimensions)
                {
                    dimensionRepo.Delete(ds.ID);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns null when the settings turn configurations off. Otherwise it matches the ID
        /// string against the stored GUID first and falls back to the configuration name. For
        /// example, a configuration saved again with a new ID but the same name is still found by
        /// name, and null results when neither matches.
        /// </summary>
        private MeasureConfiguration GetConfiguration(List<MeasureConfiguration> allConfigs)
        {
            if (_steelOrConreateDimensionSettings.UseSmartDimensionCofiguration)
            {
                var item = allConfigs.Find(x => x.ID.ToString() == _steelOrConreateDimensionSettings.SmartDimensionsConfiguration.GUID);
                if (item == null)
                    item = allConfigs.Find(x => x.Name == _steelOrConreateDimensionSettings.SmartDimensionsConfiguration.ConfigurationName);
                return item;
            }
            return null;
        }
    }
}
