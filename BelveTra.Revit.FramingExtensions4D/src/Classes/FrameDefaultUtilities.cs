/*
 * Resets the framing of selected walls, or of a single opening, to the configuration linked to
 * each frame's main layer. It then re-runs the frame update for each frame in its own transaction.
 * Both public entry points find a layer entry for each frame through the host type's lightweight
 * info, then fetch a configuration from the repository. If any frame has no main layer, they call
 * the caller's callback so the host structure can be changed, instead of updating that host.
 * SetDefaultSettingsToFrame and ApplySettingsToOpening copy the defaults onto the frame model, and
 * a shared Progress window with a cancel button covers the whole run. Exceptions are swallowed, so
 * a failure mid-run still returns Succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Ac.ProgressBar;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Revit.WPFStyles.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes
{
    /// <summary>
    /// Holds no state of its own; the methods share the static Progress window and
    /// GlobalTransaction, so they expect to run one at a time on the caller's thread.
    /// </summary>
    public static class FrameDefaultUtilities
    {
        /// <summary>
        /// Change frame to default.
        /// </summary>
        /// <param name="selectedWalls">The selected frame.</param>
        /// <param name="uiDoc">The UI document.</param>
        /// <param name="frameHostStructureChanged">Action, which shows UI fro change wall structures.</param>
        /// <returns>Cancelled if the user stopped the process, otherwise Succeeded.</returns>
        public static Result ChangeWallFramingToDefault(List<WallAndFrames> selectedWalls, UIDocument uiDoc, Action<FramingHost> frameHostStructureChanged)
        {
            // Never reassigned, so Succeeded is returned for normal completion and for swallowed
            // exceptions; Cancelled only comes from the early returns inside the loops.
            Result result = Result.Succeeded;
            try
            {
                // An empty list shows no progress and returns Succeeded; a null list throws on
                // Count, which the catch below swallows, with the same result.
                if (selectedWalls.Count > 0)
                {
                    // The sorted list replaces the argument, so walls are processed in
                    // level-then-id order.
                    selectedWalls = selectedWalls.SortByLevelAndId();
                    SelectionUtils.ClearSelection(uiDoc);
                    WallPlusConfigRepository configRepo = WallPlusConfigRepository.GetConfigurationsRepository();
                    Progress.Show(FramingLocalizationUtils.GetString("messageChangingWallFrameConfiguration"), true);
                    Progress.ShowCancelButton();
                    int counter = 0;
                    // Null wall entries count as zero. For example, walls with 3 and 2 frames give
                    // 5, so the status runs "1 of 5" to "5 of 5". Walls sent to the structure
                    // callback never advance the counter, so it can finish below this total.
                    int framesCount = selectedWalls.Sum(x => (x?.Frames.Count) ?? 0);

                    foreach (WallAndFrames selItem in selectedWalls)
                    {
                        // Looked up once per wall from its parent host's type; a null result skips
                        // the whole wall, but the cancel check below still runs.
                        HostObjectAttrbutesAndLayerInfo hostInfoLightweight = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(selItem.FrameHost.ParentHost.GetHostObjectType(), null);

                        if (hostInfoLightweight != null)
                        {
                            List<TotalFrame> frames = selItem.Frames;

                            if (frames is { Count: > 0 })
                            {
                                // If even one frame lacks a main layer, none of this wall's frames
                                // are updated. The progress window is hidden while the callback
                                // shows its UI, then reshown, and processing moves on to the next
                                // wall, whereas ChangeOpeningToDefault returns Cancelled in this
                                // case.
                                if (frames.Any(x => x.LayerInfo.MainLayer == null))
                                {
                                    Progress.Hide(false);
                                    frameHostStructureChanged(selItem.FrameHost);
                                    Progress.Show(false);

                                    continue;
                                }

                                foreach (TotalFrame wall in frames)
                                {
                                    // Pre-increment makes the first status read 1 rather than 0;
                                    // the counter advances for every frame, including those
                                    // skipped below for lack of configuration.
                                    Progress.SetStatus(string.Format(FramingLocalizationUtils.GetString("messageUpdatingMultipleFrames"), ++counter, framesCount, selItem.FrameHost.ParentHost.Id.IntegerValue, selItem.FrameHost.DirectFrameHost.GetMark()));

                                    if (wall?.CommonWallFrameInfo != null)
                                    {
                                        // Frames whose main layer has no entry in the host
                                        // configuration are left unchanged.
                                        HostObjectLayerConfigVM layerInConfig = hostInfoLightweight.FindInConfig(uiDoc.Document, wall.LayerInfo.MainLayer);
                                        if (layerInConfig != null)
                                        {
                                            FrameConfigurationInfo config = configRepo.GetConfiguration(layerInConfig);

                                            // For a Variable link, the frame's own initial
                                            // configuration name overrides the layer's
                                            // configuration.
                                            if (layerInConfig.ConfigurationLinkWithLayer == FramingConfigurationLinkWithLayer.Variable)
                                            {
                                                config = configRepo.GetConfiguration(wall.CommonWallFrameInfo.InitialConfigurationName);
                                            }

                                            // Fallback when the initial name finds nothing in the
                                            // repository: a Variable layer whose frame names an
                                            // unknown configuration still gets the layer's linked
                                            // configuration.
                                            if (config == null)
                                            {
                                                config = configRepo.GetConfiguration(layerInConfig);
                                            }

                                            if (config != null)
                                            {
                                                // The configuration is checked against the global
                                                // beams cache and detail set before its values are
                                                // copied onto the frame.
                                                config.IsAllTypesValid(uiDoc.Document, GLOBAL_SETTINGS.GlobalBeamsCache, GLOBAL_SETTINGS.GlobalDetailsStatic);

                                                // Runs before the transaction starts; only the
                                                // framing update below is wrapped in it.
                                                SetDefaultSettingsToFrame(uiDoc.Document, wall, config);

                                                // One transaction per frame. The commit sits in
                                                // finally, so a throwing update still commits before
                                                // the exception reaches the outer catch, which ends
                                                // the whole run and leaves earlier frames committed.
                                                GlobalTransaction.StartTransaction();

                                                try
                                                {
                                                    FramingUpdater frameUpdater = new FramingUpdater(selItem.FrameHost, wall);
                                                    frameUpdater.UpdateFrame(wall, false);
                                                }
                                                finally
                                                {
                                                    GlobalTransaction.CommitTransactionWallPlus();
                                                }
                                            }
                                        }
                                    }

                                    // Checked after every frame, updated or not, so a cancel keeps
                                    // every frame already committed and skips the rest.
                                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                                    {
                                        return Result.Cancelled;
                                    }
                                }

                                // Refreshed once per wall, after all of its frames.
                                uiDoc.RefreshActiveView();
                            }
                        }

                        // Repeated at wall level so walls skipped for missing host info or sent to
                        // the callback still honour a cancel.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Finally also runs on the early Cancelled returns, so the window is hidden on
                // every exit path.
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }

            return result;
        }

        /// <summary>
        /// Change opening to default.
        /// </summary>
        /// <param name="selectedFrame">The selected frame.</param>
        /// <param name="openingUid">The UID of opening.</param>
        /// <param name="uiDoc">The UI document.</param>
        /// <param name="wallStructureChanged">Action, which shows UI fro change wall structures.</param>
        /// <returns>Cancelled if the user stopped the process or the wall structure has to be changed, otherwise Succeeded.</returns>
        public static Result ChangeOpeningToDefault(WallAndFrames selectedFrame, string openingUid, UIDocument uiDoc, Action<FramingHost> wallStructureChanged)
        {
            Result result = Result.Succeeded;

            try
            {
                // A blank UID, a null wall or a wall without frames does nothing and returns
                // Succeeded.
                if (!string.IsNullOrWhiteSpace(openingUid) && selectedFrame != null && selectedFrame.Frames != null && selectedFrame.Frames.Count > 0)
                {
                    SelectionUtils.ClearSelection(uiDoc);
                    Progress.Show(FramingLocalizationUtils.GetString("messageChangingOpeningConfiguration"), true);
                    Progress.ShowCancelButton();
                    int counter = 0;
                    WallPlusConfigRepository configRepo = WallPlusConfigRepository.GetConfigurationsRepository();
                    // Looked up once, since every frame here belongs to the same host.
                    HostObjectAttrbutesAndLayerInfo hostInfoLightweight = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(selectedFrame.FrameHost.ParentHost.GetHostObjectType(), null);
                    
                    if (hostInfoLightweight != null)
                    {
                        // Any frame without a main layer sends the host to the callback and
                        // cancels the whole operation, so no frame is updated.
                        if (selectedFrame.Frames != null && selectedFrame.Frames.Count > 0 && selectedFrame.Frames.Any(x => x.LayerInfo.MainLayer == null))
                        {
                            Progress.Hide(false);
                            wallStructureChanged(selectedFrame.FrameHost);
                            Progress.Show(false);

                            return Result.Cancelled;
                        }

                        foreach (TotalFrame frame in selectedFrame.Frames)
                        {
                            // Frames without a layer entry or configuration are skipped silently
                            // and do not advance the counter, so the counter can finish below
                            // Frames.Count.
                            HostObjectLayerConfigVM layerInConfig = hostInfoLightweight.FindInConfig(uiDoc.Document, frame.LayerInfo.MainLayer);
                            if(layerInConfig == null)
                            {
                                continue;
                            }

                            // Always the layer-linked configuration; the Variable-link override
                            // used for whole walls is not applied here.
                            FrameConfigurationInfo config = configRepo.GetConfiguration(layerInConfig);
                            if (config == null)
                            {
                                continue;
                            }
                            
                            config.IsAllTypesValid(uiDoc.Document, GLOBAL_SETTINGS.GlobalBeamsCache, GLOBAL_SETTINGS.GlobalDetailsStatic);

                            Progress.SetStatus(string.Format(Localization.GetString("messageUpdatingMultipleOpeningFrames"), ++counter, selectedFrame.Frames.Count));

                            if (frame?.CommonWallFrameInfo != null)
                            {
                                GlobalTransaction.StartTransaction();

                                try
                                {
                                    // The profile for the frame's main layer is computed first,
                                    // because joined openings are recalculated against its plane
                                    // and each opening's info is refreshed with it. The UID search
                                    // below therefore sees current openings.
                                    HostObjectProfileInLayer hostProfileInLayer = selectedFrame.FrameHost.GetFrameHostsProfileInLayer(frame.LayerInfo.MainLayer, frame.CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile);
                                    FrameOpeningUtils.RecalculateJoinedOpenings(frame.FrameOpenings, frame, selectedFrame.FrameHost, hostProfileInLayer.ProfilePlane, false);

                                    foreach(FrameOpening opening in frame.FrameOpenings)
                                    {
                                        opening.UpdateInfo(selectedFrame.FrameHost.Document, frame, hostProfileInLayer);
                                    }

                                    FrameOpening fOpening = frame.SearchOpening(openingUid, selectedFrame.FrameHost);
                                    // ApplySettingsToOpening does nothing for a null opening, so
                                    // if the search yields null the frame is still updated,
                                    // without opening changes.
                                    ApplySettingsToOpening(fOpening, selectedFrame.FrameHost, frame, config, true);
                                    FramingUpdater frameUpdater = new FramingUpdater(selectedFrame.FrameHost, frame);
                                    frameUpdater.UpdateFrame(frame, false);
                                }
                                finally
                                {
                                    // Committed in finally for the same reason as in
                                    // ChangeWallFramingToDefault: a failure still commits, then
                                    // the outer catch ends the run.
                                    GlobalTransaction.CommitTransactionWallPlus();
                                }

                                // Only frames that went through the transaction are followed by a
                                // cancel check.
                                if (Progress.IsShown && Progress.WasTerminatedByUser)
                                {
                                    return Result.Cancelled;
                                }
                            }

                            // Unlike the wall method, the view refreshes after each frame,
                            // including frames with no common info.
                            uiDoc.RefreshActiveView();
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }

            return result;
        }


        #region Methods

        /// <summary>
        /// Set default settings to a specified frame.
        /// </summary>
        /// <param name="doc">Revit document.</param>
        /// <param name="totalWallFrame">The frame.</param>
        /// <param name="defaultSettings">Default settings.</param>
        public static void SetDefaultSettingsToFrame(Document doc, TotalFrame totalWallFrame, DefaultFrameInfo defaultSettings)
        {
            // The outer try stops the first failure among opening, nogging or bracing setup from
            // reaching the caller; the inner tries let T-join and side-segment failures pass
            // without stopping the later steps.
            try
            {

                // Frame-level defaults are applied first; the openings, joins, segments, noggings
                // and bracing below all read from the same defaults object.
                totalWallFrame.SetDefault(defaultSettings);

                if (totalWallFrame.HasFrameOpenings())
                {
                    foreach (FrameOpening fOpening in totalWallFrame.FrameOpenings)
                    {
                        // Null entries in the openings list are skipped.
                        if (fOpening is not { })
                        {
                            continue;
                        }

                        // The frame host is resolved from the frame's common info for each
                        // opening, and byWallLink is true, so joined openings get the wall-link
                        // flag.
                        ApplySettingsToOpening(fOpening, totalWallFrame.CommonWallFrameInfo.GetFrameHost(doc), totalWallFrame, defaultSettings, true);
                    }
                }

                try
                {
                    // Both the manager and its TJoins collection must be non-null; every T-join
                    // then gets the same join type and connection config from the default wall
                    // frame.
                    if (totalWallFrame.TJoinsManger is { TJoins: { } })
                    {
                        foreach (TJoinInfo tJoin in totalWallFrame.TJoinsManger.TJoins)
                        {
                            tJoin.JoinType = defaultSettings.DefaultWallFrame.TJoinType;
                            tJoin.ConnectionConfig = defaultSettings.DefaultWallFrame.TConnectionConfig;
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                try
                {
                    if (totalWallFrame.SideSegments is { })
                    {
                        foreach (EndFrameSegment segment in totalWallFrame.SideSegments)
                        {
                            // Each segment's end type is picked by its own join type, so segments
                            // with different joins can get different end types.
                            segment.EndType = defaultSettings.DefaultWallFrame.GetFrameEndType(segment.JoinType);
                            segment.InitConnectionConfig(defaultSettings.DefaultWallFrame);
                        }

                        // Called once, after every side segment has its new end type and
                        // connection config.
                        totalWallFrame.FlipFsplitedJoinsIfNeeded(doc);
                    }
                }
                catch
                {
                    // ignored
                }

                // Noggings are initialised after joins and segments are set, followed by the two
                // bracing steps.
                NoggingsManagerUtils.InitAllNoggingsManagers(null, totalWallFrame, defaultSettings, doc, true);
                totalWallFrame.InitBracingManagerIfEmpty(defaultSettings);
                totalWallFrame.InitBracingGroupManagerIfEmpty(defaultSettings);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Zastosuj domyślną konfigurację do otworu.
        /// </summary>
        /// <param name="fOpening">Otwór.</param>
        /// <param name="frameHost">The frame host.</param>
        /// <param name="frame">The frame modification.</param>
        /// <param name="defaultLayerSettings">Domyślna konfiguracja dla całego doc.</param>
        /// <param name="byWallLink">if set to <c>true</c> wall link.</param>
        public static void ApplySettingsToOpening(FrameOpening fOpening, FramingHost frameHost, TotalFrame frame, DefaultFrameInfo defaultLayerSettings, bool byWallLink = false)
        {
            // A null opening makes the whole method a no-op.
            if (fOpening is not null)
            {
                // Configuration data is always requested for the Window opening type, whatever the
                // opening is. The opening's width is then passed in to compute its default framing
                // settings.
                var defaultFrameConfigurationData = frame.GetFrameConfigurationData(frameHost, WallOpeningType.Window);
                FrameOpeningSettingsApplier.ApplyDefault(fOpening, defaultLayerSettings.GetDefaultOpeningFramingSettings(frame, defaultFrameConfigurationData, fOpening, frameHost.Document, fOpening.OpeningInfo.Width), frameHost.Document, frame);

                // The non-short-circuit & evaluates IsJoinedOpening even when byWallLink is false.
                // The flag is only ever set to true here, never cleared.
                if (fOpening.IsJoinedOpening() & byWallLink)
                {
                    fOpening.JoinedOpening.UpdateOpeningByWallLink = true;
                }
            }
        }

        #endregion
    }
}
