/*
 * Rebuilds the dimensions, text notes and tags of assembly views from smart dimension
 * configurations. CreateDimensions keeps only the views that can hold annotations and resolves
 * each view's measure configuration through the view config. It then clears what earlier runs
 * stored for that view, collects the view's elements, and passes them to the configuration-driven
 * Dimension overload. That overload measures the elements and saves dimensions, text notes and
 * tags under one measure group ID. For configurations whose name starts with "Element", the
 * largest element is dimensioned again with a single element rule.
 */
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Providers;
using BelveTra.Revit.FramingDimensioning.Common.Factories;
using BelveTra.Revit.FramingDimensioning.DataAccess.ConfigurationRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.DimensionRepositories;
using BelveTra.Revit.FramingDimensioning.DataAccess.Repositories;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Dimensions
{
    /// <summary>
    /// The generic parameter lets one manager run over any View subtype, and the private helpers
    /// take T so that views pass through without casting.
    /// </summary>
    public class FramingAssemblyDimensionManager<T> where T : View
    {
        private readonly List<T> _allViews;
        private readonly List<Element> _assemblyMembers;
        private readonly UIDocument _uiDoc;
        private readonly IViewConfig _assemblyViewConfig;
        private ISmartDimensionsAvailableParameterFilters _documentParameterProvider;
        public FramingAssemblyDimensionManager(UIDocument uiDoc, List<T> allViews, List<Element> assemblyMembers, IViewConfig assemblyViewConfig, ISmartDimensionsAvailableParameterFilters documentParameterProvider)
        {
            _assemblyViewConfig = assemblyViewConfig;
            _uiDoc = uiDoc;
            _assemblyMembers = assemblyMembers;
            _allViews = allViews;
            _documentParameterProvider = documentParameterProvider;
        }

        /// <summary>
        /// When initRepoPath is non-blank, it selects the file that both the measure configuration
        /// repository and the element rule repository read. Otherwise the document's default
        /// repository and its path are used.
        /// </summary>
        public void CreateDimensions(string initRepoPath = null)
        {
            var dimensionableViews = _allViews.Where(IsViewDimensionable).ToList();

            var membersToDimension = _assemblyMembers;

            SmartDimensionConfigurationRepository repo = null;
            // configFilepath is replaced by the default path only in the else branch, so the
            // element rule repository below always reads the same file as repo.
            var configFilepath = initRepoPath;
            if (!string.IsNullOrWhiteSpace(initRepoPath))
            {
                repo = SmartDimensionConfigurationRepository.GetRepository(_uiDoc.Document, initRepoPath);
            }
            else
            {
                repo = SmartDimensionConfigurationRepository.GetRepository(_uiDoc.Document);
                configFilepath = SmartDimensionConfigurationRepository.GetPath();
            }
            var configRepository = new ConfigurationFileRepository<ElementMeasureRule>(configFilepath);
            // The default rule's name is the lookup key. If the file holds no rule under that
            // name, a fresh default rule is used instead.
            var emptyRuleCollector = configRepository.Get((new ElementMeasureRule()).Name);
            var emptyRule = emptyRuleCollector.HasValue ? emptyRuleCollector.Value : new ElementMeasureRule();
            // The configuration list is wrapped in a Lazy that is created on the first view.
            // repo.Get() therefore runs at most once, and only if some view has a dimensioning
            // template, because GetConfiguration touches Value only in that case.
            Lazy<List<MeasureConfiguration>> allConfigs = null;

            int i = 1;
            foreach (var view in dimensionableViews)
            {
                // The counter i advances only while the progress bar is shown. The message reports
                // the current position out of dimensionableViews.Count.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.SetComment(String.Format(Ac.Mui.Localization.GetString("globalMessageCreatingOneOfManyDimensions"), i++, dimensionableViews.Count));
                }
                if (allConfigs == null)
                {
                    allConfigs = new Lazy<List<MeasureConfiguration>>(() => repo.Get());
                }
                var configuration = GetConfiguration(view, allConfigs);
                // Views without a matching configuration are skipped and keep their existing
                // annotations.
                if (configuration != null)
                {
                    // A failure in one view is swallowed, and the loop moves on to the next view.
                    try
                    {
                        // Each repository is bound to this view and to a named schema, so the
                        // deletes below only remove entries recorded for this view under that
                        // schema.
                        var dimensionRepository = new DimensionGroupEntityRepository(new QuickProvider<Element>(view), new DimensionSchemaProvider(new SchemaFactory("DimensionRepository")), (DimensionGroup dg) => dg.ID);


                        var textNotesRepository = new TextNotesGroupEntityRepository(new QuickProvider<Element>(view), new TextNoteSchemaProvider(new SchemaFactory("TextNoteRepository")), (DimensionGroup dg) => dg.ID);

                        var tagsRepository = new TagEntityRepository(new QuickProvider<Element>(view), new TagsSchemaProvider(new SchemaFactory("TagRepository")), (DimensionGroup dg) => dg.ID);

                        // Old annotations are cleared before new ones are made, so a rerun does
                        // not stack duplicates. Each delete swallows its own errors, so
                        // dimensioning goes ahead even if clearing fails.
                        DeleteDimensions(view, dimensionRepository);
                        DeleteTextNotes(view, textNotesRepository);
                        DeleteTags(view, tagsRepository);

                        // The elements to dimension are everything in the view that is not an
                        // element type and has a category. This list replaces the assembly members
                        // that were passed in.
                        membersToDimension = new FilteredElementCollector(view.Document, view.Id)
                            .WhereElementIsNotElementType().Where(e => e.Category != null).ToList();

                        // Elements with zero volume are removed only when the app domain setting
                        // "IsTrussTool" equals "true". Any other value, including the "false"
                        // default, keeps them.
                        var ignoreElementsWithNullVoulume = BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetValue("IsTrussTool", "false");
                        if(ignoreElementsWithNullVoulume == "true")
                        {
                            membersToDimension = membersToDimension.Where(x => BelveTra.ElementUtils.VolumeUtils.IsNonZeroVolume(x)).ToList();
                        }

                        Dimension(view, configuration, dimensionRepository, textNotesRepository, tagsRepository, membersToDimension, _documentParameterProvider);

                        // The largest-volume element gets an extra set of dimensions from the
                        // element rule. When volumes are equal, the first element in collector
                        // order wins, and an empty list skips this step.
                        if (configuration.Name.StartsWith("Element"))
                        {
                            var biggestMember = membersToDimension.Select(x => new { Element = x, Volume = BelveTra.ElementUtils.VolumeUtils.GetElementVolume(x) }).OrderByDescending(x => x.Volume).Select(x => x.Element).FirstOrDefault();
                            if(biggestMember != null)
                            {
                                Dimension(view, dimensionRepository, biggestMember, emptyRule);
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
        }

        /// <summary>
        /// A null view is rejected, and so are schedules, sheets and 3D views.
        /// </summary>
        private bool IsViewDimensionable(View view)
        {
            if (view != null)
            {
                return (view.ViewType != ViewType.Schedule &&
                        view.ViewType != ViewType.DrawingSheet &&
                        view.ViewType != ViewType.ThreeD);
            }
            return false;
        }
        /// <summary>
        /// Measures all elements in one call, then saves the dimensions first. Their save returns
        /// the measure group ID, and the text notes and tags are stored under that ID.
        /// </summary>
        private void Dimension(T view, MeasureConfiguration configuration, DimensionGroupEntityRepository dimensionRepository, TextNotesGroupEntityRepository textNotesRepository, TagEntityRepository tagRepository, List<Element>elementsToDimension, ISmartDimensionsAvailableParameterFilters parametersProvider)
        {
            // An exception partway through is swallowed, and anything already saved stays in
            // place.
            try
            {
                var measurer = new ElementMeasurerGeneric(_uiDoc, new QuickProvider<View>(view));
                var infoFactory = new SystemMeasurementInfoFactoryByConfiguration(configuration, new QuickProvider<Document>(_uiDoc.Document), measurer.ViewProvider, parametersProvider);
                var measurementManagerFactory = new MeasurementManagerFactoryByConfig(measurer.ViewProvider);
                DimensionPersister dimensionPersister = new DimensionPersister(configuration, dimensionRepository);

                // Text notes and dimension/tag pairs come back through out parameters. The option
                // to move out intersected dimension text comes from the configuration's total
                // measure details.
                var dimensions = measurer.MeasureElements(elementsToDimension.Select(x => new ElementOrLinkedElement(x, _uiDoc.Document)), infoFactory, measurementManagerFactory.Create(configuration.Settings), parametersProvider, out IList<TextNote> textNotes, out IList<DimensionAndTag> dimensionsAndTags, true, true, true, moveOutIntersectedDimensionText: configuration.Settings.TotalMeasureDetails.MoveOutIntersectedDimensionText);

                var measureGroupID = dimensionPersister.SaveDimensions(dimensions);

                TextNotesPersister textNotesPersister = new TextNotesPersister(configuration, textNotesRepository);

                textNotesPersister.Save(textNotes, measureGroupID);

                // Tags are saved only when the measurer produced some.
                if (dimensionsAndTags.Any())
                {
                    TagsPersister tagsPersister = new TagsPersister(configuration, tagRepository);

                    tagsPersister.Save(dimensionsAndTags, measureGroupID);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Dimensions a single element with one measure rule instead of a full configuration. The
        /// result goes into the same dimension repository, so DeleteDimensions clears it on the
        /// next run.
        /// </summary>
        private void Dimension(T view, DimensionGroupEntityRepository dimensionRepository, Element element, ElementMeasureRule rule)
        {
            try
            {
                var measurer = new ElementMeasurerGeneric(_uiDoc, new QuickProvider<View>(view));

                // Uses the first linear dimension type found in the element's document.
                measurer.Dimensioner.DimensionType = BelveTra.ElementUtils.DimensionUtils.GetLinearDimensionTypesInProject(element.Document).FirstOrDefault();

                var dimensions = measurer.MeasureElement(element, rule, null);
                // With no configuration available, the group is recorded under Guid.Empty and the
                // name "none".
                DimensionPersister dimensionPersister = new DimensionPersister(Guid.Empty, "none", dimensionRepository);

                dimensionPersister.SaveDimensions(dimensions);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Deletes each entry the repository returns, one ID at a time. An exception stops the loop
        /// and leaves the later entries in place. The repository, not the view argument, decides
        /// which entries are removed.
        /// </summary>
        public static void DeleteDimensions(T view, DimensionGroupEntityRepository dimensionRepo)
        {
            try
            {
                var items = dimensionRepo.Get();
                foreach(var item in items)
                {
                    dimensionRepo.Delete(item.ID);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Uses the same pattern as DeleteDimensions, applied to text note groups.
        /// </summary>
        private static void DeleteTextNotes(T view, TextNotesGroupEntityRepository dimensionRepo)
        {
            try
            {
                var items = dimensionRepo.Get();
                foreach (var item in items)
                {
                    dimensionRepo.Delete(item.ID);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Uses the same pattern as DeleteDimensions, applied to tag entries.
        /// </summary>
        public static void DeleteTags(T view, TagEntityRepository dimensionRepo)
        {
            try
            {
                var items = dimensionRepo.Get();
                foreach (var item in items)
                {
                    dimensionRepo.Delete(item.ID);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns null when the view has no parameters, no dimensioning GUID, or the GUID "-1".
        /// Otherwise it returns the first loaded configuration whose ID as a string equals that
        /// GUID, or null if none matches.
        /// </summary>
        private MeasureConfiguration GetConfiguration(View view, Lazy<List<MeasureConfiguration>> allConfigs)
        {

            MeasureConfiguration configuration = null;
            var viewParameters = _assemblyViewConfig.GetIViewParameters(view);
            // The "-1" check runs before allConfigs.Value is touched, so views that opt out never
            // cause the configuration file to load.
            if (viewParameters?.DimensioningTemplate?.DimensioningGUID != null && viewParameters.DimensioningTemplate.DimensioningGUID.GUID != "-1")
            {
                configuration = allConfigs.Value.FirstOrDefault(x => x.ID.ToString() == viewParameters.DimensioningTemplate.DimensioningGUID.GUID);
            }
            return configuration;
        }
    }
}
