/*
 * Runs a dimensioning command for a set of elements, configured through a selection dialog. It
 * refuses 3D views and a missing configuration location, then shows the dialog and loads the
 * configuration the user picked. Elements come from the injected provider, which is told whether
 * linked models count. The choice is saved as the last used configuration. In a single
 * transaction, the elements are measured and their dimensions, text notes and tags are saved under
 * one group id. One ItemsProvider, built at the start, supplies every repository and service used
 * along the way.
 */
using Ac.Mui;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.DataRepositories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.Helpers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Manager;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.ElementMeasurers;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingDimensioning.Plugin.Providers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.WorkshopDrawings.TextNote;
using BelveTra.WorkshopDrawings.TextNote.TextNotePossition;

namespace BelveTra.Revit.FramingDimensioning.Plugin.Starts
{
    internal class DimensionElements : ICommandStart
    {
        /// <summary>
        /// Called once per run with the configuration's MeasureElementsFromLinkedModels flag; the
        /// returned elements feed both measuring and persisting.
        /// </summary>
        private IValueProvider<bool, IEnumerable<ElementOrLinkedElement>> _elementsProvider;
        /// <summary>
        /// Passed unchanged to the dimension and text note persisters as their save-with-elements
        /// argument.
        /// </summary>
        private bool _saveDimensionWithElements;
        private readonly BitmapImage _icon;
        /// <summary>
        /// When non-empty, replaces the shared provider with one built from this path.
        /// </summary>
        private readonly string _configurationPath = null;

        internal DimensionElements(
            IValueProvider<bool, IEnumerable<ElementOrLinkedElement>> elementsProvider,
            bool saveDimensionWithElements,
            BitmapImage icon = null,
            string configurationPath = null)
        {
            this._elementsProvider = elementsProvider;
            this._saveDimensionWithElements = saveDimensionWithElements;
            this._icon = icon;
            this._configurationPath = configurationPath;
        }

        public Result Start(UIApplication uiApp)
        {
            ItemsProvider itemsProvider;
            // The path is passed as both of the ItemsProvider's path arguments, with true; without
            // a path the factory's default provider is used.
            if (!string.IsNullOrEmpty(_configurationPath))
            {
                itemsProvider = new ItemsProvider(uiApp,
                    _configurationPath,
                    _configurationPath,
                    true);
            }
            else
            {
                itemsProvider = ItemsProviderFactory.Create(uiApp);
            }

            // The view check runs before any dialog or configuration lookup, so nothing is loaded
            // for a 3D view.
            if (itemsProvider.ViewProvider.Provide().ViewType == ViewType.ThreeD)
            {
                itemsProvider.Messenger.ShowError(
                    Localization.GetString("messageCannotDimensionIn3dViews"),
                    Localization.GetString("captionFailed"));
                return Result.Failed;
            }

            // A missing configuration location stops the command before the dialog opens.
            if (itemsProvider.ConfigurationsLocationProvider.Provide() == null)
            {
                itemsProvider.Messenger.ShowError(
                    Localization.GetString("messageConfigPathIsInvalidOrDoesntExist"),
                    Localization.GetString("captionPath"));
                return Result.Failed;
            }

            var measureConfigRepository = itemsProvider.MeasureConfigRepository;

            // The dialog lists configurations from the available-configuration repository and is
            // seeded from the last-config provider, so the previous choice can be preselected.
            var viewModel = new ConfigurationSelectionMainViewModel(
                itemsProvider.AvailableConfigurationRepository, new MainTreeViewModelProvider(itemsProvider, null, null, true, true), itemsProvider.LastConfigProvider);
            viewModel.SetSmartDimensionsTexts();
            var view = new ConfigurationSelectionMainView(viewModel, new ViewPositionInitializer());

            if (_icon != null) view.Icon = _icon;
            // Window size and position are bound to this file name, which is separate from the
            // single-element command's dialog.
            BelveTra.Common.UI.ConfigurabelWindowSettingsAutomatic.BindWindowSettingsToFile(view, "DimensionElements.xml");

            // Closing or cancelling the dialog gives false or null; both end as Cancelled.
            if (view.ShowDialog().Value != true)
                return Result.Cancelled;

            // The selected configuration name is looked up in the measure config repository
            // captured before the dialog opened.
            var configName = viewModel.SelectedConfiguration;
            var configuration = measureConfigRepository.Get(configName);

            var elementsToMeasure = Enumerable.Empty<ElementOrLinkedElement>();
            // When the selected configuration cannot be loaded, elementsToMeasure stays empty and
            // the Do callbacks below are expected to skip; with a configuration, an empty element
            // set fails the command.
            if (configuration?.Value != null)
            {
                elementsToMeasure = _elementsProvider.Provide(configuration.Value.Settings.TotalMeasureDetails.MeasureElementsFromLinkedModels);

                if (!elementsToMeasure.Any())
                    return Result.Failed;
            }

            // Remembers the chosen configuration as the last used one, so the next dialog can
            // preselect it.
            configuration.Do(
                config =>
                {
                    itemsProvider.AppSettingsRepository.Save(
                        new BusinessLogic.Application.AppSettings()
                        {
                            Name = "AppSettings",
                            LastUsedConfiguration = config.ID,
                            LastUsedConfigurationName = config.Name
                        });
                });

            // Both factories are obtained once, outside the transaction; the measurement manager
            // factory builds managers for the view given by the view provider.
            var elementMeasureBuilder = itemsProvider.ElementMeasureBuilderByConfigFactory;
            var measutementManagerFactory = new MeasurementManagerFactoryByConfig(itemsProvider.ViewProvider);
            using (var transaction = new Transaction(uiApp.ActiveUIDocument.Document, Localization.GetString("dimensionElementsInView")))
            {
                // All measuring and saving below happens between Start and Commit, so the new
                // dimensions, text notes, tags and their stored groups form one undo step.
                transaction.Start();
                // Text notes and tags are filled by the measurer through out parameters; tags
                // starts as null.
                IList<Dimension> dimensions = new List<Dimension>();
                // These are only initial values; the measuring call replaces dimensions and,
                // through its out parameters, textNotes and tags.
                IList<TextNote> textNotes = new List<TextNote>();
                IList<DimensionAndTag> tags = null;
                // The whole measure-and-save sequence runs inside this callback, which receives
                // the loaded configuration.
                configuration.Do(config =>
                    {
                        // The persister is built from the configuration itself and saves into the
                        // dimension group repository that the delete commands later clear.
                        var persiter = new DimensionPersister(config, itemsProvider.DimensionGroupRepository);

                        // Measuring uses a builder and a manager made from this configuration,
                        // plus the shared parameters provider. The last argument passes the
                        // configuration's MoveOutIntersectedDimensionText setting.
                        dimensions = itemsProvider
                            .ElementMeasurerGeneric
                            .MeasureElements(
                            elementsToMeasure,
                            elementMeasureBuilder.Create(configuration.Value),
                            measutementManagerFactory.Create(config.Settings),
                            itemsProvider.ParametersProvider,
                            out textNotes,
                            out tags,
                            true,
                            true,
                            true,
                            null,
                            config.Settings.TotalMeasureDetails.MoveOutIntersectedDimensionText);

                        // Text notes and tags are saved under the dimension group id returned
                        // here, which ties them to the same group for later deletion.
                        var groupId = persiter
                         .SaveDimensions(dimensions,
                         elementsToMeasure.Select(e => e.GetElementAndDocument()),
                          _saveDimensionWithElements);


                        // Text notes go to their own repository, which the in-view delete command
                        // clears separately from the dimension groups.
                        var textNotePersiter =
                            new TextNotesPersister(
                                config,
                                itemsProvider.TextNoteGroupEntityRepository);

                        // The same element set and save-with-elements flag as for the dimensions
                        // are used, plus the group id, so the notes line up with their dimensions.
                        textNotePersiter.Save(
                            textNotes,
                            elementsToMeasure.Select(e => e.GetElementAndDocument()),
                            _saveDimensionWithElements,
                            groupId);

                        // Relies on the measurer having replaced tags with a collection; if it
                        // stays null, Any throws inside the open transaction.
                        if (tags.Any())
                        {
                            // Tags are stored with the group id only, without the element set.
                            new TagsPersister(config, itemsProvider.TagEntityRepository).Save(tags, groupId);
                        }
                    }
                );
                // Commit is reached only if the callback finishes; an exception inside it leaves
                // the transaction to be disposed uncommitted.
                transaction.Commit();
            }
            return Result.Succeeded;
        }
    }
}
