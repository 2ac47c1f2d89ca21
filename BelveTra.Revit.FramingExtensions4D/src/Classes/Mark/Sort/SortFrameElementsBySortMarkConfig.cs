/*
 * Runs the sort-and-numbering steps chosen in a numbering setup configuration against element sets
 * supplied by a NumberingSetupFramesCache. The constructor first selects default steps when the
 * configuration chooses nothing for framing or for connections. ProccessAllFrames then runs the
 * selected fixed steps in list order, followed by the selected sort-mark configurations for
 * structural framing and then those for structural connections. Each step reads its elements from
 * the shared cache, and the active view is refreshed after each one. A Cancelled result from any
 * step ends the whole run at once and skips every later step.
 */
using Ac.ProgressBar;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Config;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.Controllers;
using BelveTra.Revit.Extentions.Common.Controls.SortMarkClasses.MultiConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Numbering;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.Number;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort.SortMarkers;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Mark.Sort
{
    public class SortFrameElementsBySortMarkConfig
    {
        //documen to process
        private readonly Document _doc;
        //frame host library path
        private readonly string _libraryPath;
        //sort and numbering configuration to proccess
        private readonly NumberingSetupConfiguration _numberingSetupConfiguration;
        /// <summary>
        /// Source of every element set handed to the sorters; the steps only read from it, so its
        /// contents decide how much of the model one run touches.
        /// </summary>
        private readonly NumberingSetupFramesCache _framesCahce;
        /// <summary>
        /// Used only when this class opens the progress bar itself; a bar that is already shown
        /// keeps its own caption.
        /// </summary>
        private readonly string _progressCaption;

        public SortFrameElementsBySortMarkConfig(NumberingSetupConfiguration config, Document doc, string libraryPath,
            string progressCaption, NumberingSetupFramesCache framesCahce)
        {
            _progressCaption = progressCaption;
            _doc = doc;
            _libraryPath = libraryPath;
            _numberingSetupConfiguration = config;
            _framesCahce = framesCahce;
            // Runs before any processing so the defaults are in place when ProccessAllFrames
            // starts; it changes the selection flags on the config object the caller passed in.
            IfConfigEmptyNumberByDefault(_numberingSetupConfiguration);
        }

        /// <summary>
        /// Returns Succeeded only when every selected step ran without cancellation or exception,
        /// Cancelled as soon as one step reports cancellation, and Failed on any exception.
        /// </summary>
        public Result ProccessAllFrames()
        {
            // A bar that is already open is reused, so a caller can run this inside its own
            // progress session.
            if (!Ac.ProgressBar.Progress.IsShown)
            {
                Ac.ProgressBar.Progress.Show(_progressCaption, true);
                Ac.ProgressBar.Progress.ShowCancelButton();
            }
            try
            {
                // Steps run in the order of the Items list, not the order of the case labels
                // below.
                foreach (var activeItem in _numberingSetupConfiguration.SortAndNumbering.Items.Where(x => x.IsSelected))
                {
                    switch (activeItem.Item)
                    {
                        case SortAndNumberingType.WritePossitionForCncMark:
                            {
                                if (FramingCncMarking.GetCncMarker(new UIDocument(_doc))
                                        .WriteCncPositionsForMarking(_framesCahce.AllFramesByHost, false) ==
                                    Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                        case SortAndNumberingType.SortStrConnectionsByMark:
                            {
                                if (
                                        FrameDetailsSortMarker.GetFrameDetailsSortMarker(_doc,
                                        _framesCahce.AllProjectDetails,
                                        _libraryPath,
                                        FramingLocalizationUtils.GetString("cSortAssemblyStrConnectionsByMark")).SortMark() ==
                                    Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                        case SortAndNumberingType.SortStrFramingById:
                            {
                                if (FrameElementsSortMarker.GetStrFamingByIdSortMarker(
                                        _doc,
                                        _libraryPath,
                                        FramingLocalizationUtils.GetString("labelSortStrFramingById")).SortMark(
                                            _framesCahce.AllFramesPartsByHost,
                                            _framesCahce.AllFramesElementsByHost,
                                            _framesCahce.AllFrameElementsInProject) ==
                                    Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                        case SortAndNumberingType.SortStrFramingByWallMark:
                            {
                                if (FrameElementsSortMarker.GetStrFamingByMarkSortMarker(
                                        _doc,
                                        _libraryPath,
                                        FramingLocalizationUtils.GetString("cSortAssemblyElementsByMark")).SortMark(
                                            _framesCahce.AllFramesPartsByHost,
                                            _framesCahce.AllFramesElementsByHost,
                                            _framesCahce.AllFrameElementsInProject) ==
                                        Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                        case SortAndNumberingType.SortStrFramingByAssemblyName:
                            {

                                if (FrameElementsSortMarker.GetStrFamingByAssemblyNameSortMarker(
                                       _doc,
                                       _libraryPath,
                                       FramingLocalizationUtils.GetString("cSortStructuralFramingByAssemblyName")).SortMark(
                                           _framesCahce.AllFramesPartsByHost,
                                           _framesCahce.AllFramesElementsByHost,
                                           _framesCahce.AllFrameElementsInProject) ==
                                       Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                        case SortAndNumberingType.SortStructuralFramingFromStartToEnd:
                            {
                                // This step works on AllFramesInProject, whereas the sorting steps
                                // above take the parts, elements and frame-element sets.
                                if (new SortNumberElementsInFrameManager(_doc, FramingLocalizationUtils.GetString("cNumberFrameElements"))
                                    .SortNumberElementsFromStartToEnd(_framesCahce.AllFramesInProject) ==
                                    Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                                break;
                            }
                    }
                    // Runs for each selected item, including one whose type matches no case and so
                    // did no work.
                    Refresh();
                }
                // Framing configurations always run before connection configurations, and the
                // connection pass is skipped if the framing pass is cancelled.
                if (ApplySortMarkConfigurations(_numberingSetupConfiguration.SortStrFamings, BuiltInCategory.OST_StructuralFraming, Ac.Mui.Localization.GetString("labelSortMarkStructuralFramingsOptions")) == Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                if (ApplySortMarkConfigurations(_numberingSetupConfiguration.SortStrConnections, BuiltInCategory.OST_StructConnections, Ac.Mui.Localization.GetString("labelSortMarkStructuralConnectionsOptions"))
                    == Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
            }
            catch
            {
                // Any exception, including one from a null configuration, ends up here, and the
                // finally block still hides the progress bar.
                return Autodesk.Revit.UI.Result.Failed;
            }
            finally
            {
                // Hides the bar whenever it is shown, including a bar that was already open before
                // this call.
                if (Ac.ProgressBar.Progress.IsShown)
                    Ac.ProgressBar.Progress.Hide(true);
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }


        /// <summary>
        /// Applies each selected sort-mark configuration of one category, looking it up in the
        /// repository that LinkToSortMark points to. Returns Succeeded when nothing is selected or
        /// all selected configurations finish, and Cancelled on the first cancellation.
        /// </summary>
        private Result ApplySortMarkConfigurations(SortElementsBySortMarkConfiguration groupOfSortMarkConfigurations,
            BuiltInCategory bic, string statusPreffix)
        {
            bool isAnyConfigurationSelected =
                groupOfSortMarkConfigurations.Items.Any(x => x.IsSelected);
            // Returning early here avoids loading the repository when there is nothing to apply.
            if (!isAnyConfigurationSelected) return Autodesk.Revit.UI.Result.Succeeded;

            var smConfigRepository = new SMConfigRepository(_numberingSetupConfiguration.LinkToSortMark.GetPath(),
                Category.GetCategory(_doc, bic));

            foreach (var activeConfiguration in groupOfSortMarkConfigurations.Items.Where(x => x.IsSelected))
            {
                var selectedSMConfigurationFilteredH =
                 smConfigRepository.Configurations.FirstOrDefault(x => x.Item.ConfigurationGUID == activeConfiguration.Item.Id);

                // The GUID match is tried first. Only if no stored configuration has the same GUID
                // is the first configuration with the same name used, so a renamed configuration
                // is still found by GUID.
                var selectedSMConfigurationFiltered = selectedSMConfigurationFilteredH ??
                    smConfigRepository.Configurations.FirstOrDefault(x => x.Item.ConfigurationName == activeConfiguration.Item.Name);

                // A selected configuration found by neither GUID nor name is skipped with no
                // status change and no error.
                if (selectedSMConfigurationFiltered != null)
                {
                    var sortMarkerBySmConfig =
                        new FrameElementsSortMarkerBySmConfig(selectedSMConfigurationFiltered.Item,
                            bic, _doc, statusPreffix + ". " + string.Format("\"{0}\"", selectedSMConfigurationFiltered.Item.ConfigurationName));

                    // The connections branch discards the result of SortMark and detects
                    // cancellation by checking the progress bar's user-termination flag
                    // afterwards. The framing branch compares the returned Result instead.
                    if (bic == BuiltInCategory.OST_StructConnections)
                    {
                        Ac.ProgressBar.Progress.SetStatus(statusPreffix + ". " + string.Format("\"{0}\"",
                            selectedSMConfigurationFiltered.Item.ConfigurationName));
                        sortMarkerBySmConfig.SortMark(_framesCahce.AllProjectDetails.ToList());
                        if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser) return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    else
                    {
                        if (sortMarkerBySmConfig.SortMarkFramingElements(_framesCahce.AllFrameElementsInProject,
                            _framesCahce.AllFramesElementsByHost) == Autodesk.Revit.UI.Result.Cancelled) return Autodesk.Revit.UI.Result.Cancelled;
                    }
                    Refresh();
                }
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private void Refresh()
        {
            DocumentRefreshUtils.RefreshActiveView(_doc);
        }

        /// <summary>
        /// Ensures every run sorts both framing and connections. If no selected fixed step is
        /// framing-related and no framing sort-mark configuration is selected, SortStrFramingById
        /// is selected. Connections are handled the same way, using SortStrConnectionsByMark. A
        /// null config is left untouched.
        /// </summary>
        private void IfConfigEmptyNumberByDefault(NumberingSetupConfiguration config)
        {
            if (config != null)
            {
                var projectSortMarkConfiguration =
                    config.SortAndNumbering.Items.Where(x => x.IsSelected).ToList();

                bool isAnyStrFramingConfigurationOrConfigurationSelected =
                    projectSortMarkConfiguration.Any(x => x.Item.IsStrFramingRelated())
                    ||
                    config.SortStrFamings.Items.Any(x => x.IsSelected);

                bool isAnyStrConnectionsConfigurationOrConfigurationSelected =
                    projectSortMarkConfiguration.Any(x => x.Item.IsStrConnectionsRelated())
                    ||
                    config.SortStrConnections.Items.Any(x => x.IsSelected);

                // Example: with only a structural-connections sort-mark configuration selected,
                // the connections check is true and the framing check is false, so only
                // SortStrFramingById is turned on.
                if (!isAnyStrFramingConfigurationOrConfigurationSelected)
                {
                        config.SortAndNumbering.Items.Where(x => x.Item == SortAndNumberingType.SortStrFramingById)
                            .ForEachExt(x => x.IsSelected = true);
                }

                if (!isAnyStrConnectionsConfigurationOrConfigurationSelected)
                {
                        config.SortAndNumbering.Items.Where(x => x.Item == SortAndNumberingType.SortStrConnectionsByMark).
                        ForEachExt(x => x.IsSelected = true);
                }
            }
        }
    }
}
