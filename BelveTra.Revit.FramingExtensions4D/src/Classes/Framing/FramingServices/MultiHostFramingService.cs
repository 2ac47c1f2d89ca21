/*
 * Frames chosen compound-structure layers on a set of hosts. FrameLayers(params) takes hosts from
 * the selection or a prompt and calls FrameHostObjects. That method loads the beam and detail type
 * caches into GLOBAL_SETTINGS, sorts the hosts and builds the layer list with
 * GetValidatedLayersToFrame. The list builder skips unsupported floors and roofs with a warning,
 * preprocesses each host into per-layer data and drops virtual layers the host type does not need.
 * It then passes invalid entries through PreFrameValidation and removes any that are still
 * invalid. The private FrameLayers frames each remaining layer with FrameValidatedLayer, which
 * picks an action and runs it in its own transaction group. A user cancel or the type-creation
 * error flag in FramingSymbolUtils can end the run between layers, and a completed run refreshes
 * the framing-check form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View;
using BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.ElementUtils;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;
using Autodesk.Revit.UI.Selection;
using Ac.ProgressBar;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups.GroupUpdater;
using BelveTra.Revit.FramingExtensions4D.Classes.Actions;
using Autodesk.Revit.ApplicationServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.Groups;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    public class MultiHostFramingService
    {
        /// <summary>
        /// Used for selection, for view refreshes and for the opening auto-join in wood framing.
        /// </summary>
        UIDocument _uiDoc;
        /// <summary>
        /// Document the transaction groups and type caches are built on.
        /// </summary>
        Document _doc;

        public MultiHostFramingService(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            _doc = uiDoc.Document;
        }

        public Result FrameLayers(params FrameLayerType[] frameLayerTypes)
        {
            // Hosts come from the current selection or a prompt, and the selection is cleared
            // before framing.
            List<FramingHost> frameHostObjects = FramedHostObjectSelectionManager.GetSelectedFrameHostToFrameOrPrompt(_uiDoc);
            SelectionUtils.ClearSelection(_uiDoc);

            Result result = FrameHostObjects(frameHostObjects, frameLayerTypes);
            return result;
        }

        /// <summary>
        /// Passes both layer types on as a two-entry params array.
        /// </summary>
        public Result FrameHostObjectsTwoLayers(List<FramingHost> selectedWalls, FrameLayerType first, FrameLayerType second)
        {
            return FrameHostObjects(selectedWalls, first, second);
        }

        public Result FrameHostObjects(List<FramingHost> selectedWalls, params FrameLayerType[] frameLayerTypes)
        {
            // returnResult is never reassigned. The only other results come from the early
            // returns: Failed when no beam type is present, and Cancelled when framing was
            // cancelled.
            Result returnResult = Result.Succeeded;
            try
            {
                if (selectedWalls.Count > 0)
                {
                    // Both caches come from the same initializer and differ only in the last flag.
                    // The first goes to GlobalBeamsCache and is checked for beam types, and the
                    // second becomes GlobalDetailsStatic and feeds validation.
                    GLOBAL_SETTINGS.GlobalBeamsCache = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, true);
                    // Returning here skips the progress bar and also the form refresh at the end,
                    // because the return leaves the method after the finally block.
                    if (!GLOBAL_SETTINGS.IsAnyBeamPresentIfNoPromptToLoad(_doc, false))
                    {
                        return Result.Failed;
                    }
                    BeamTypesCahce globalDetails = DefaultSettingsUtilities.InitMaterialClassTypes(_doc, true, false);
                    GLOBAL_SETTINGS.GlobalDetailsStatic = globalDetails;

                    selectedWalls = SortUtilities.SortByLevelAndId(selectedWalls);

                    // The bar is shown before validation because the list builder writes its
                    // status to it.
                    Progress.Show(FramingLocalizationUtils.GetString("messageCreatingFrame"), true);
                    Progress.ShowCancelButton();

                    // Each entry pairs a host with one layer and that layer's framing
                    // configuration.
                    List<FrameLayerData> layersToFrame = GetValidatedLayersToFrame(selectedWalls, frameLayerTypes, globalDetails);

                    // Only a cancel changes the result; an empty or fully framed list goes on to
                    // the form refresh.
                    if (FrameLayers(layersToFrame) == Result.Cancelled)
                    {
                        return Result.Cancelled;
                    }
                }
            }
            catch { }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
         
            // Reached after success and after a swallowed exception, but not after either early
            // return.
            RefreshCheckFreamingsForm(_doc);
            return returnResult;
        }



        /// <summary>
        /// Returns only entries whose ValidationResult is 0. The list is empty when validation is
        /// cancelled or no host produced a layer.
        /// </summary>
        private List<FrameLayerData> GetValidatedLayersToFrame(List<FramingHost> selectedWalls, FrameLayerType[] frameLayerTypes, BeamTypesCahce globalDetails)
        {
            List<FrameLayerData> layersToFrame = new List<FrameLayerData>();
            WallPlusConfigRepository configurationsRepository = WallPlusConfigRepository.GetConfigurationsRepository();
            ValidationSummaryInfo validationSummary = new ValidationSummaryInfo();

            // One provider is shared by every host and by the later PreFrameValidation.
            FramingConfigurationProvider framingConfigProvider = new FramingConfigurationProvider(_doc, configurationsRepository, globalDetails);
            
            

            foreach (var selectedWall in selectedWalls)
            {
                // The floor check applies only in floor mode; a skipped host gets a warning and is
                // not counted in the summary.
                if (GLOBAL_STATE.IsFloor() && IsFloorUnSuportedByThisTool(selectedWall.ParentHost, true))
                {
                    MessageBoxUtilities.ShowMessage1(
                        String.Format(FramingLocalizationUtils.GetString("messageFloorIsUnSupported"),
                        ElementInfoUtils.GetFamilyAndTypeName(selectedWall.ParentHost), selectedWall.ParentHost.Id.IntegerValue),
                        System.Windows.Forms.MessageBoxIcon.Warning, true);
                    continue;
                }

                // The roof check likewise applies only in roof mode.
                if (GLOBAL_STATE.IsRoof() && IsRoofUnSuportedByThisTool(selectedWall.ParentHost))
                {
                    MessageBoxUtilities.ShowMessage1(
                        String.Format(FramingLocalizationUtils.GetString("messageRoofIsUnSupported"),
                        ElementInfoUtils.GetFamilyAndTypeName(selectedWall.ParentHost), selectedWall.ParentHost.Id.IntegerValue),
                        System.Windows.Forms.MessageBoxIcon.Warning, true);
                    continue;
                }

                
                Progress.SetStatus(FramingLocalizationUtils.GetString("messageCollectingData"));
                // Every layer returned for the host is added, valid or not; filtering happens
                // after the loop.
                var layersSucessfully = framingConfigProvider.Preprocess(selectedWall, configurationsRepository,frameLayerTypes);
                layersToFrame.AddRange(layersSucessfully);

                // A host counts as OK only if it produced at least one layer and all of them are
                // Valid. Three layers with one invalid count as a warning, and so does a host with
                // no layers.
                validationSummary.TotalCount++;
                if (layersSucessfully.Any() && layersSucessfully.All(x => x.ValidationResult == PreFrameValidationError.Valid))
                {
                    validationSummary.OkCount++;
                }
                else
                {    
                    validationSummary.WarningCount++;
                }
            }

            // Additional External Virtual Layer Update 
            for (int i = layersToFrame.Count - 1; i >= 0; i--)
            {
                // The loop runs from the end so that RemoveAt(i) shifts only entries already
                // visited. If a check throws, the entry stays in the list.
                try
                {
                if (layersToFrame[i].Layer?.IsAdditionalExternalVirtualLayer() == true && !HostObjectProfileUtilities.IsAdditionalVirtualExternalLayerNeeded(HostObjectUtilities.GetHostObjectType(layersToFrame[i].FrameHost.ParentHost)))
                {
                    layersToFrame.RemoveAt(i);
                    // After RemoveAt(i), index i holds an already-checked entry or is past the
                    // end, so the internal check must not run.
                    continue;
                }
                if (layersToFrame[i].Layer?.IsAdditionalInternalVirtualLayer() == true && !HostObjectProfileUtilities.IsAdditionalVirtualInternalLayerNeeded(HostObjectUtilities.GetHostObjectType(layersToFrame[i].FrameHost.ParentHost)))
                {
                    layersToFrame.RemoveAt(i);
                }
                } catch { }

            }

            // PreFrameValidation runs only if some entry is nonzero. It gets the list by ref and
            // may change it and its results.
            if (layersToFrame.Any(x => x.ValidationResult != 0))
            {
                PreFrameValidation validation = new PreFrameValidation(framingConfigProvider);
                if (validation.Validate(ref layersToFrame, validationSummary, frameLayerTypes) == Result.Cancelled)
                {
                    // A cancelled validation empties the list, so nothing is framed.
                    layersToFrame.Clear();
                }
            }
            // Entries still nonzero after validation are dropped here.
            layersToFrame.RemoveAll(x => x.ValidationResult != 0);
            return layersToFrame;
        }

        private Result FrameLayers(List<FrameLayerData> layersToFrame)
        {
            int count = 0;
            
            // The action starts as a prompt and is passed by ref through every layer, so a choice
            // made for one layer can carry to the layers after it.
            FrameAction frameActionForAllConficts = FrameAction.PromtToSelectAction;
            // Resets the continue flag for this run; the error flag itself is reset only on the
            // continue path below.
            FramingSymbolUtils.ErrorMessageShownDisabledTypeCreationAndContinue = false;

            foreach (var layerToFrame in layersToFrame)
            {
                // Numbering is per layer, so a host with two layers shows two positions.
                Progress.SetStatus(String.Format(FramingLocalizationUtils.GetString("messageCreatingMultipleFrames", ""), ++count, layersToFrame.Count, layerToFrame.FrameHost.DirectFrameHost.Id.IntegerValue, ParameterUtilsAc.GetMark(layerToFrame.FrameHost.DirectFrameHost)));

                FrameValidatedLayer(
                    layerToFrame.FrameHost, 
                    layerToFrame.Layer,
                    layerToFrame.LayerFramingConfig, 
                    ref frameActionForAllConficts);

                // The symbol cache is cleared after every layer, whatever the outcome.
                FramingSymbolUtils.ClearCache();
                
                // && binds tighter than ||, so this reads (shown and cancelled) or type-creation
                // error.
                if (Progress.IsShown && Progress.WasTerminatedByUser || FramingSymbolUtils.ErrorMessageShownDisabledTypeCreation)
                {
                    if (FramingSymbolUtils.ErrorMessageShownDisabledTypeCreation)
                    {
                        // With the continue flag set, the error flag is cleared and the bar is
                        // recreated, and framing goes on with the next layer. Without it the run
                        // stops as Cancelled.
                        if (FramingSymbolUtils.ErrorMessageShownDisabledTypeCreationAndContinue)
                        {
                            FramingSymbolUtils.ErrorMessageShownDisabledTypeCreation = false;
                            if (Progress.IsShown)
                            {
                                Progress.Hide(true);
                            }
                            Progress.Show(FramingLocalizationUtils.GetString("messageCreatingFrame"), true);
                            Progress.ShowCancelButton();
                        }
                        else
                        {
                            return Result.Cancelled;
                        }
                    }
                    else
                    {
                        return Result.Cancelled;
                    }
                }
                // The view is redrawn after each layer only when more than one layer is being
                // framed.
                if (layersToFrame.Count > 1)
                {
                    _uiDoc.RefreshActiveView();
                }

                
            }
            // Also returned for an empty list.
            return Result.Succeeded;
        }


        /// <summary>
        /// The action is decided, possibly with a prompt, before the transaction group starts. The
        /// work then runs inside the group. A user cancel, the type-creation error or an error
        /// thrown by the work rolls back only this layer, and any other outcome assimilates it.
        /// </summary>
        private void FrameValidatedLayer(FramingHost frameHost, CompoundStructureLayerInfo csl, FrameConfigurationInfo layerFramingConfig, ref FrameAction frameActionForAllConficts)
        {
            WallAndFrames existingFrames;
            // Picks this layer's action, which may involve a prompt, before any group is opened.
            // It may also change the shared action, and it fills existingFrames.
            FrameAction frameAction = FrameActionUtils.PreProccessFrameHost(frameHost, csl, out existingFrames, ref frameActionForAllConficts);

            // The same transaction handling as in the updater: no transaction may be open when the
            // group starts.
            GlobalTransaction.CommitOnlyTransaction();
            TransactionGroup transGr = new TransactionGroup(_doc);
            try
            {
                transGr.Start(AppDomainUtils.ConfigAppDomain.GetComponentDisplayName() + "Inner");
            }
            catch { }
            GlobalTransaction.CommitTransactionWallPlus();
            bool frameFailed = false;
            try
            {
                // Skip still opens the group and then assimilates it, since it neither throws nor
                // sets a flag.
                switch (frameAction)
                {
                    case FrameAction.Frame:
                        FrameFrameHost(frameHost, csl, layerFramingConfig);
                        break;
                    case FrameAction.Skip:
                        break;
                    case FrameAction.ClearAndReFrame:
                        // ClearAndReFrame deletes the host's whole framing entity, while
                        // DeleteAndReframe below removes only the first existing frame.
                        TotalFrameUtils.DeleteEntity(frameHost);
                        FrameFrameHost(frameHost, csl, layerFramingConfig);
                        break;
                    case FrameAction.DeleteAndReframe:
                        existingFrames.Frames[0].DeleteFrameFrom(existingFrames.FrameHost);
                        FrameFrameHost(frameHost, csl, layerFramingConfig);
                        break;
                    case FrameAction.Update:
                        // The update takes the configuration type and the layer-profile setting
                        // from the first existing frame only.
                        FramingUpdater framingManager = new FramingUpdater(_doc, frameHost, csl, TotalFrameExtensionMethods.GetConfigurationType(existingFrames.Frames[0]), existingFrames.Frames[0].CommonWallFrameInfo.ToolsSettings.FrameLayersByCurrentLayerProfile, existingFrames.Frames[0]);
                        framingManager.UpdateFrame(existingFrames.Frames[0], true);
                        break;
                }
            }
            catch { frameFailed = true; }
            GlobalTransaction.CommitTransactionWallPlus();
            try
            {
                // A thrown error, a user cancel or the type-creation error rolls back only this
                // layer.
                if (frameFailed || Progress.IsShown && Progress.WasTerminatedByUser || FramingSymbolUtils.ErrorMessageShownDisabledTypeCreation)
                {
                    transGr.RollBack();
                }
                else
                {
                    transGr.Assimilate();
                }
            }
            catch { }
        }

        
        /// <summary>
        /// Does nothing for a null host or a host whose profile fails ValidateSingleSides. A cancel
        /// is checked only once, after the manager is built.
        /// </summary>
        private void FrameFrameHost(FramingHost frameHost, CompoundStructureLayerInfo layer, DefaultFrameInfo defaultSettings)
        {
            if (frameHost != null)
            {
                WallFramingManager wfManager = new WallFramingManager(frameHost, layer, defaultSettings);
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return;
                }

                // Assure outer or inner layer is valid
                if (wfManager.FrameHostProfile.ValidateSingleSides())
                {
                    if (defaultSettings.DefaultCommonFramingSettings.ConfigType == ConfigurationType.Wood)
                    {
                        // Openings are auto-joined only for wood configurations, and before the
                        // group framer starts.
                        JoinedOpeningManager.AutoJoinFrameHostOpenings(frameHost, _uiDoc);
                    }

                    // Add framing to group
                    GroupFramer groupUpdater = new GroupFramer(wfManager, Localization.GetString("messageCreatingFrame"));
                    // On a cancel the method returns without calling AfterFrame, unlike the
                    // deleter, which always calls AfterUpdate.
                    bool canceled = groupUpdater.BeforeFrame();
                    if (canceled)
                    {
                        return;
                    }
                    // Frame
                    wfManager.FrameWall();

                    groupUpdater.AfterFrame();
                }
            }
        }

        /// <summary>
        /// Any exception from the refresh is swallowed.
        /// </summary>
        static public void RefreshCheckFreamingsForm(Document doc)
        {
            try
            {
                CheckWallFramingsForm.RefreshWallframingsForm(doc);
            }
            catch { }
        }
                /// <summary>
                /// Returns true for any host that is not a CeilingAndFloor and false for a ceiling.
                /// For a Floor it returns true only when the top faces number more than one and, if
                /// bottom faces are allowed, the bottom faces do too; one top face gives false.
                /// allowSloped is not read.
                /// </summary>
                bool IsFloorUnSuportedByThisTool(HostObject frameHost, bool allowSloped)
                {
                    if (frameHost is CeilingAndFloor)
                    {
                        if (frameHost is Floor)
                        {
                            bool notSloped = RoofUtilities.GetTopOrBottomFaces(frameHost, true).Size > 1;
                            if (notSloped && HostObjectUtilities.Is_BottomFaceAllowedInVectorCalculations)
                            {
                                notSloped = RoofUtilities.GetTopOrBottomFaces(frameHost, false).Size > 1;
                            }


                            return (notSloped);
                        }
                        else
                        {
                            return false;
                        }
                    }

                    return true;
                }

                /// <summary>
                /// Returns false for any host that is not a RoofBase. A roof with more than one top
                /// face returns true, and when bottom faces are allowed it also needs more than one
                /// bottom face.
                /// </summary>
                bool IsRoofUnSuportedByThisTool(HostObject frameHost)
                {
                    if (frameHost is RoofBase)
                    {
                        RoofBase roof = frameHost as RoofBase;
                        bool notSloped = RoofUtilities.GetTopOrBottomFaces(roof, true).Size > 1;
                        if (notSloped && HostObjectUtilities.Is_BottomFaceAllowedInVectorCalculations)
                        {
                            notSloped = RoofUtilities.GetTopOrBottomFaces(roof, false).Size > 1;
                        }
                        return (notSloped);
                    }

                    return false;
                }
    }
}
