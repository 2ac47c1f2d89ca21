/*
 * Entry points for the add-details and update-details commands. Both read the hosts and frames
 * behind the current selection, sort them by level and id, and clear the selection. ShowAddDetails
 * then narrows the frames, lets the user pick a named configuration in AddDetailsView and hands it
 * to AddDetailsInFrame. UpdateDetails skips the dialog and passes the unfiltered list to
 * UpdateDetailsInFrame.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.CollectionExtensions;
using BelveTra.Repository.Repositories.Interfaces;
using BelveTra.Common.ValueProviders;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details.AdditionalDetails;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public static class AddDetailsShow
    {
        public static Result ShowAddDetails(Document doc, string addDetailsTitle, string editDetailsTitle)
        {
            UIDocument uidoc = new UIDocument(doc);
            List<WallAndFrames> hostsAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(doc, uidoc);
            hostsAndFrames = SortUtilities.SortByLevelAndId(hostsAndFrames);
            SelectionUtils.ClearSelection(uidoc);

            // Frames that belong to a framing group are removed before the main-frame filter runs;
            // UpdateDetails applies neither of these filters.
            hostsAndFrames = FrameGroupUtils.FilterOutFramesInFramingGroup(hostsAndFrames);
            // When a whole host was picked, only main frames (the old "Normal" configuration
            // type, now ConfigurationTypeUtils.IsMainFrame) keep details; frames picked one by
            // one are left as chosen.
            hostsAndFrames.Where(x => x.IsAllFramesFromHost)
                .ForEachExt(x => x.Frames.RemoveAll(frame => !DefaultConfig.Config.ConfigurationTypeUtils.IsMainFrame(frame.GetConfigurationType())));
            // Drops hosts left with no frames after filtering, so the dialog only opens when at
            // least one frame will receive details.
            hostsAndFrames.RemoveAll(x => x.Frames.Count == 0);

            if (hostsAndFrames.Any())
            {
                IProvider<string> lastUsedConfigProvider = new FuncProvider<string>(FrameDetailsConfigurationRepository.GetLastUsedConfigurationName);
                FrameDetailsConfigurationRepository availableConfigurationRepository = FrameDetailsConfigurationRepository.GetRepository();
                // The edit callback opens the configuration window with the edit title. The setter
                // and provider let the dialog store and read back the last-used configuration
                // name.
                AddDetailsViewModel viewModel = new AddDetailsViewModel(availableConfigurationRepository,
                    () => FrameDetailsShowConfiguration.ShowConfigurationWindow(doc, editDetailsTitle),
                    FrameDetailsConfigurationRepository.SetLastUsedConfigurationName, lastUsedConfigProvider);
                AddDetailsView view = new AddDetailsView(viewModel) { Title = addDetailsTitle };
                // Cancel, or closing the window without a result, yields false and ends the
                // command.
                if (!view.ShowDialog().Value)
                {
                    return Result.Cancelled;
                }

                string configName = viewModel.SelectedConfiguration;
                // The configuration is fetched again by the chosen name, and a null lookup returns
                // Cancelled without touching any frame.
                FrameDetailsConfiguration configuration = availableConfigurationRepository.GetConfiguration(configName);
                if (configuration != null)
                {
                    return new AddDetailsInFrame(doc, hostsAndFrames, configuration).AddUpdateDetails(false);
                }
            }

            return Result.Cancelled;
        }

        public static Result UpdateDetails(Document doc)
        {
            UIDocument uidoc = new UIDocument(doc);
            List<WallAndFrames> hostsAndFrames = FramedHostObjectSelectionManager.GetHostsAndFramesFromStudOrHost(doc, uidoc);
            hostsAndFrames = SortUtilities.SortByLevelAndId(hostsAndFrames);
            SelectionUtils.ClearSelection(uidoc);

            // An empty selection returns Cancelled; otherwise the result of UpdateDetailsInFrame
            // is returned unchanged.
            if (hostsAndFrames.Any())
            {
                UpdateDetailsInFrame updateDetails = new UpdateDetailsInFrame(doc, hostsAndFrames);
                return updateDetails.UpdateDetails();
            }

            return Result.Cancelled;
        }
    }
}
