/*
 * Runs the sheathing commands over selected framed hosts and chooses per-part connection settings.
 * ApplySheathing walks the selected hosts under a cancellable progress window and gives each host
 * a fresh SheathingManager. That manager's ApllySheathing resets the host's parts, loads the layer
 * config for the host type, lets InitData fill the external, internal and non-sheathing layer
 * lists, and then applies each list. The reset commands and the mark setters repeat the same
 * sequence: load the config, then call InitData. SelectedFrameHostLayersConfig and FrameHost must
 * therefore be set before the layer lists are read. OffsetPart reads layout, start and end
 * connection settings and opening offsets from a part's configuration; SheatingSettingsByJoin
 * holds static lookups that choose settings by layer side, layer position and the join type at
 * each part end.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

using BelveTra.Geometry;
using BelveTra.Repository;
using BelveTra.Revit.Extentions;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.SplitExtentions;
using BelveTra.GeometryAnalyzer.Services;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.UnitUtilities;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using BelveTra.GeometryAnalyzer;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing
{
    /// <summary>
    /// Applies sheathing to framed hosts: resets parts to original, splits and offsets them by
    /// layer side and join type, and sets part marks.
    /// </summary>
    public class SheathingManager : SheatingPartManagerBase
    {
        /// <summary>
        /// The layer lists, SelectedFrameHostLayersConfig and FrameHost are not set here; the
        /// methods below assign them.
        /// </summary>
        public SheathingManager(Document doc) : base(doc)
        {
        }

        /// <summary>
        /// Returns Cancelled as soon as one host reports cancel or the user stops the progress
        /// window; hosts already processed keep their changes.
        /// </summary>
        public Result ApplySheathing(UIDocument uiDoc, string progressCaption)
        {
            // Both selection flags are false here, whereas the three reset commands pass true for
            // both.
            List<WallAndFrames> wallsWithFrames = GetWallsAndFrames(uiDoc, false, false);

            // With no selected hosts, no progress window is shown and the method returns Succeeded
            // straight away.
            if (wallsWithFrames.Count > 0)
            {
                Ac.ProgressBar.Progress.Show(progressCaption, true);
                Ac.ProgressBar.Progress.ShowCancelButton();

                // Counts hosts only for the status text.
                int i = 0;

                try
                {
                    foreach (WallAndFrames wallWithFrames in wallsWithFrames)
                    {
                        // The pre-increment makes the count 1-based, so the second of five hosts
                        // shows 2 and 5, with the parent host mark as the third argument.
                        Ac.ProgressBar.Progress.SetStatus(string.Format(Ac.Mui.Localization.GetString("messageSplitingframeHostParts"), ++i, wallsWithFrames.Count, wallWithFrames.FrameHost.ParentHost.GetMark()));

                        // A new manager per host, so layer lists and config from the previous host
                        // never carry over.
                        SheathingManager shim = new SheathingManager(uiDoc.Document);

                        // ApllySheathing returns only Cancelled or Succeeded, and Cancelled comes
                        // only from the cancel check after the reset, so only that result stops
                        // the loop.
                        if (shim.ApllySheathing(wallWithFrames) == Result.Cancelled)
                        {
                            return Result.Cancelled;
                        }

                        // Checked after each host, so a user stop is noticed only once the current
                        // host has finished.
                        if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                        {
                            return Result.Cancelled;
                        }
                    }
                }
                catch
                {
                    // Any exception from a host ends the whole run with Failed, and hosts handled
                    // before it keep their changes.
                    return Result.Failed;
                }
                finally
                {
                    // Hides the progress window on every exit path, including the early Cancelled
                    // returns.
                    if (Ac.ProgressBar.Progress.IsShown)
                    {
                        Ac.ProgressBar.Progress.Hide(true);
                    }
                }
            }

            // Also reached when nothing was selected.
            return Result.Succeeded;
        }


        /// <summary>
        /// Order matters: parts are reset first, then the layer config is loaded, then external,
        /// internal and non-sheathing layers are applied in that order.
        /// </summary>
        public Result ApllySheathing(WallAndFrames wallWithFrames)
        {


            // The same list decides whether there is anything to do and is then passed to InitData
            // below.
            List<Part> frameHostPartsAllWithPartsResetedToOriginal = ResetPartsManager.GetAllPartsWithSheathingPartsResetedToOriginal(wallWithFrames.FrameHost);


            // Checked right after the reset so a cancel during reset stops before any offsets are
            // applied.
            if (ResetPartsManager.IsCanceled()) return Result.Cancelled;


            // A host with no parts is left untouched and still reports Succeeded.
            if (frameHostPartsAllWithPartsResetedToOriginal.Count > 0)
            {


                // The config is looked up by the ParentHost type, not by FrameHost itself, with
                // null as the second argument.
                SelectedFrameHostLayersConfig = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(wallWithFrames.FrameHost.ParentHost), null);


                // Without a layer config for the host type nothing is applied, and the reset parts
                // stay as they are.
                if (SelectedFrameHostLayersConfig != null)
                {
                    // The reset part list is passed for both part arguments; InitData returns the
                    // framing host and fills the layer lists that the Apply calls read next.
                    FrameHost = InitData(frameHostPartsAllWithPartsResetedToOriginal, frameHostPartsAllWithPartsResetedToOriginal, wallWithFrames.FrameHost);

                    // Loaded after InitData and before any Apply call.
                    FramesInHost = TotalFrameUtils.GetTotalFramesFromElement(wallWithFrames.FrameHost);



                    // Runs on the full reset part list before any layer is applied.
                    HideNonSheathingParts(frameHostPartsAllWithPartsResetedToOriginal);

                    // The boolean marks internal sheathing; the non-sheathing layers are passed as
                    // not internal.
                    Apply(FrameHost, ExternalSheathingLayersAndParts, false);
                    Apply(FrameHost, InternalSheathingLayersAndParts, true);

                    Apply(FrameHost, NonSheathingLayersAndParts, false);

                    // Regenerates so the split and offset geometry is current before the next host
                    // is read.
                    DocumentRefreshUtils.RegenerateDocument(Doc);
                }
            }


            // Succeeded also covers a host with no parts and a host type with no layer config.
            return Result.Succeeded;
        }

        /// <summary>
        /// Resets sheathing parts to original and then re-marks them, without applying new
        /// sheathing.
        /// </summary>
        public Result ResetParts(UIDocument uiDoc)
        {
            List<WallAndFrames> wallsWithFrames = GetWallsAndFrames(uiDoc, true, true);

            if (wallsWithFrames.Count > 0)
            {
                foreach (WallAndFrames wallWithFrames in wallsWithFrames)
                {
                    // Each host is reset and then checked for cancel, so hosts handled before a
                    // cancel stay reset.
                    List<Part> frameHostPartsAllWithPartsResetedToOriginal = ResetPartsManager.GetAllPartsWithSheathingPartsResetedToOriginal(wallWithFrames.FrameHost);

                    if (ResetPartsManager.IsCanceled()) return Result.Cancelled;
                    
                    // Marks are set right after each host's reset, so a cancel on a later host
                    // leaves earlier hosts both reset and marked.
                    SetPartMarkParameters(wallWithFrames); 
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Resets every part of each ParentHost through ResetPartsManager.ResetAllParts and, unlike
        /// ResetParts, sets no marks afterwards; the first host that reports Cancelled ends the
        /// loop.
        /// </summary>
        public Result ResetAllParts(UIDocument uiDoc) 
        {
            List<WallAndFrames> wallsWithFrames = GetWallsAndFrames(uiDoc, true, true);

            if (wallsWithFrames.Count > 0)
            {
                foreach (WallAndFrames wallWithFrames in wallsWithFrames)
                {
                    // Takes the ParentHost, while the other reset commands pass FrameHost.
                    if (ResetPartsManager.ResetAllParts(wallWithFrames.FrameHost.ParentHost) == Result.Cancelled)
                    {
                        return Result.Cancelled;
                    }
                }
            }

            return Result.Succeeded;
        }
       
        /// <summary>
        /// Works like ResetParts, but only parts not predefined to be framed are reset before each
        /// host is re-marked.
        /// </summary>
        public Result ResetPartsNotPredefinedToBeFramed(UIDocument uiDoc)
        {
            List<WallAndFrames> wallsWithFrames = GetWallsAndFrames(uiDoc, true, true);

            if (wallsWithFrames.Count > 0)
            {
                foreach (WallAndFrames wallWithFrames in wallsWithFrames)
                {
                    List<Part> resetedParts = ResetPartsManager.GetAllResetPartsNotPredefinedToBeFramedToOriginal(wallWithFrames.FrameHost);

                    if (ResetPartsManager.IsCanceled()) return Result.Cancelled;

                    SetPartMarkParameters(wallWithFrames);
                }
            }

            return Result.Succeeded;
        }

       
        /// <summary>
        /// Rebuilds the four layer lists from scratch, so stale entries from earlier calls are
        /// dropped before InitData fills them.
        /// </summary>
        public void CalculateExternalInternalParts(HostObject frameHost)
        {
            try
            {
                // New empty lists replace the old ones rather than clearing them, so a list
                // reference taken earlier keeps its old contents.
                ExternalSheathingLayersAndParts = new List<LayerAndParts>();
                InternalSheathingLayersAndParts = new List<LayerAndParts>();
                NonSheathingLayersAndParts = new List<LayerAndParts>();
                SheathingLayersAndParts = new List<LayerAndParts>();

                // Wraps the bare host so that its FrameHost and ParentHost can be read.
                WallAndFrames selectedFrameHost = new WallAndFrames(frameHost);

                // Parts come from ParentHost here, while the mark setters read them from
                // DirectFrameHost.
                List<Part> frameHostParts = selectedFrameHost.FrameHost.ParentHost.GetAllParts();

                // Same lookup by ParentHost type as in ApllySheathing.
                SelectedFrameHostLayersConfig = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.
                    GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(selectedFrameHost.FrameHost.ParentHost), null);

                // As in ApllySheathing, one part list is passed for both part arguments.
                FrameHost = InitData(frameHostParts, frameHostParts, selectedFrameHost.FrameHost);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Wraps one frame and its host into a WallAndFrames, adding the frame to its Frames, and
        /// sets marks through the overload below; exceptions are caught, so the caller gets no
        /// error.
        /// </summary>
        public void SetPartMarkParameters(TotalFrame frame, HostObject frameHost)
        {
            try
            {
                WallAndFrames selectedFrameHost = new WallAndFrames(frameHost);

                selectedFrameHost.Frames.Add(frame);
                SetPartMarkParameters(selectedFrameHost);
            }
            catch
            {

            }
        }
        
        /// <summary>
        /// Parts are read from DirectFrameHost, while the layer config comes from the ParentHost
        /// type.
        /// </summary>
        public void SetPartMarkParameters(WallAndFrames wallWithFrames)
        {
            try
            {
               

                List<Part> frameHostParts = wallWithFrames.FrameHost.DirectFrameHost.GetAllParts();

                SelectedFrameHostLayersConfig = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(wallWithFrames.FrameHost.ParentHost), null);

                // InitData must run before the three calls below, since it fills the lists they
                // read.
                FrameHost = InitData(frameHostParts, frameHostParts, wallWithFrames.FrameHost);

                // The bool marks internal sheathing, as in Apply.
                SetPartMarkParameters(ExternalSheathingLayersAndParts, false);
                SetPartMarkParameters(InternalSheathingLayersAndParts, true);

                // Non-sheathing parts are passed as internal and as core parts.
                SetPartMarkParameters(NonSheathingLayersAndParts, true, true);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs the same mark sequence as SetPartMarkParameters(WallAndFrames), but for a
        /// FramingHost given directly, and then updates dimensions for all three lists.
        /// </summary>
        public void SetPartMarkParametersAndRecalculateDimensions(FramingHost framingHost)
        {
            try
            {
                List<Part> frameHostParts = framingHost.DirectFrameHost.GetAllParts();

                SelectedFrameHostLayersConfig = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(framingHost.ParentHost), null);

                FrameHost = InitData(frameHostParts, frameHostParts, framingHost);

                SetPartMarkParameters(ExternalSheathingLayersAndParts, false);
                SetPartMarkParameters(InternalSheathingLayersAndParts, true);

                SetPartMarkParameters(NonSheathingLayersAndParts, true, true);

                // Dimensions are set after the marks, and RecalculateDimensions does nothing for
                // walls.
                RecalculateDimensions(ExternalSheathingLayersAndParts);
                RecalculateDimensions(InternalSheathingLayersAndParts);
                RecalculateDimensions(NonSheathingLayersAndParts);


            }
            catch
            {

            }
        }

        /// <summary>
        /// Despite its parameter name, this method is called with each of the three layer lists.
        /// </summary>
        void RecalculateDimensions(List<LayerAndParts> externalSheathingLayersAndParts)
        {
            // Walls are skipped; only other host kinds get part dimensions updated here.
            if(GLOBAL_STATE.IsWall())
            {
                return;
            }

            try
            {
                // One setter serves every layer in the list.
                PartGabaritSetter partDimsSetter = new PartGabaritSetter();

                // Each layer's parts are given the current FrameHost's Fv value.
                foreach (LayerAndParts item in externalSheathingLayersAndParts)
                {
                    // Fv is passed as null when FrameHost is not set.
                    partDimsSetter.SetDimensions(item.Parts, this.FrameHost?.Fv);
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Marks are set one part at a time, since each part gets its own join info and so its own
        /// mark parameters.
        /// </summary>
        void SetPartMarkParameters(List<LayerAndParts> externalSheathingLayersAndParts, bool internalSheathing, bool isCoreParts = false)
        {
            try
            {
                // Each layer is handled on its own, so a skipped layer does not stop the rest.
                foreach (LayerAndParts item in externalSheathingLayersAndParts)
                {
                    // Layers with no entry in the host config, or with no usable sheathing config,
                    // are skipped without setting marks.
                    HostObjectLayerConfigVM layerConfig = SelectedFrameHostLayersConfig.FindInConfig(Doc, item.Layer);


                    if (layerConfig != null)
                    {
                        PartOrSheathingConfiguration sheathingConfig = GetSheathingConfiguration(layerConfig, item);

                        if (sheathingConfig != null)
                        {
                            // A config object can exist without settings, and HasConfig decides
                            // whether any part in the layer is marked.
                            if (sheathingConfig.HasConfig())
                            {
                                foreach (Part sheetingPart in item.Parts)
                                {
                                    // Join info is built anew for each part from the host, the
                                    // full layer list, the side flag, the layer and the part
                                    // itself.
                                    PartJoinInfo partJoinInfo = GetPartJoinInfo(FrameHost, externalSheathingLayersAndParts, internalSheathing, item, sheetingPart, true);

                                    // The same join info chooses the mark parameters and is passed
                                    // with a one-part list; isCoreParts is true only for the
                                    // non-sheathing call.
                                    SetPartMarkParameters(partJoinInfo, new List<Part>() { sheetingPart }, sheathingConfig.GetStudMarkParameters(partJoinInfo), isCoreParts);

                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Start and end settings are looked up separately from each join's wall0 join type, so the
        /// two board ends can be offset differently.
        /// </summary>
        public override void OffsetPart(Part sheetingPart, PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo, XYZ starToEndDirection)
        {
            try
            {
                // All four settings are read from the same join info before any offset is applied.
                SheathingLayout sheathingLayout1 = sheathingConfig.GetSheathingLayout(partJoinInfo);
                
                // The start settings use the start join's wall0 join type with isStartJoin true,
                // and the end settings use the end join's type with false. If either join is null,
                // the access throws and SetPartOffsets is never reached.
                PartConnectionSettings partEnds1 = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.StartJoinInfo._wall0JoinType, true);
                PartConnectionSettings partEnds2 = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.EndJoinInfo._wall0JoinType, false);
                SheathingOpeningOffset sheathingOpeningOffset = sheathingConfig.GetSheathingOpeningOffsetAdditional(partJoinInfo);


                // The mark parameters come from the same join info, as in the mark setters.
                sheetingPart = this.SetPartOffsets(sheetingPart, starToEndDirection, sheathingLayout1, partEnds1, partEnds2, partJoinInfo, sheathingOpeningOffset, sheathingConfig.GetStudMarkParameters(partJoinInfo));
            }
            catch
            {

            }
        }


     
    }

    /// <summary>
    /// Picks the settings for a part by layer side (outer/inner), layer position (first/second) and
    /// join type. Each lookup returns null if a settings node is missing.
    /// </summary>
    public static class SheatingSettingsByJoin
    {
        /// <summary>
        /// Chooses one of four layout nodes, first by IsFirst and then by IsOuter; for example, a
        /// second inner layer (IsFirst false, IsOuter false) gets InnerSheathing.SecondLayer.
        /// </summary>
        internal static SheathingLayout GetSheathingLayout(SheathingConfigurationVM sheathingConfig, PartJoinInfo partJoinInfo)
        {
            SheathingLayout sheathingLayout = null;

            try
            {
                if (partJoinInfo.IsFirst)
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingLayout = sheathingConfig.SheatingLayoutSettings.OuterSheathing.FirstLayer;
                    }
                    else
                    {
                        sheathingLayout = sheathingConfig.SheatingLayoutSettings.InnerSheathing.FirstLayer;
                    }

                }
                else
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingLayout = sheathingConfig.SheatingLayoutSettings.OuterSheathing.SecondLayer;
                    }
                    else
                    {
                        sheathingLayout = sheathingConfig.SheatingLayoutSettings.InnerSheathing.SecondLayer;
                    }

                }
            }
            catch
            {

            }


            return sheathingLayout;
        }

        /// <summary>
        /// Makes the same four-way choice as GetSheathingLayout but reads AdditionalOpeningOffsets;
        /// a first outer layer gets OuterSheathing.FirstLayer.
        /// </summary>
        internal static SheathingOpeningOffset GetSheathingOpeningOffsetAdditional(SheathingConfigurationVM sheathingConfig, PartJoinInfo partJoinInfo)
        {
            SheathingOpeningOffset sheathingOpeningOffset = null;

            try
            {
                if (partJoinInfo.IsFirst)
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingOpeningOffset = sheathingConfig.AdditionalOpeningOffsets.OuterSheathing.FirstLayer;
                    }
                    else
                    {
                        sheathingOpeningOffset = sheathingConfig.AdditionalOpeningOffsets.InnerSheathing.FirstLayer;
                    }

                }
                else
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingOpeningOffset = sheathingConfig.AdditionalOpeningOffsets.OuterSheathing.SecondLayer;
                    }
                    else
                    {
                        sheathingOpeningOffset = sheathingConfig.AdditionalOpeningOffsets.InnerSheathing.SecondLayer;
                    }

                }
            }
            catch
            {

            }


            return sheathingOpeningOffset;
        }

        /// <summary>
        /// Start and end free ends (F, FTS) use different settings sets, chosen by isStartJoin.
        /// FWS, FWE, FSplitted and unknown types get null, meaning no end setting.
        /// </summary>
        internal static PartConnectionSettings GetPartEndConnectionSettings(SheathingConfigurationVM sheathingConfig, PartJoinInfo partJoinInfo, WallJoinType joinType, bool isStartJoin)
        {
            try
            {
                // isStartJoin is read only in the F and FTS case, and every other join type
                // ignores it.
                switch (joinType)
                {

                    // L and LI pick the outer-corner and inner-corner sets of LConnectionSettings,
                    // and within each set IsOuter picks the outer- or inner-sheathing variant.
                    case WallJoinType.L:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.LConnectionSettings.OuterCornerOuterSheatingSettings.GetSettings(partJoinInfo, false);
                        }
                        else
                        {
                            return sheathingConfig.LConnectionSettings.OuterCornerInnerSheatingSettings.GetSettings(partJoinInfo, false);
                        }

                    case WallJoinType.LI:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.LConnectionSettings.InnerCornerOuterSheatingSettings.GetSettings(partJoinInfo, false);
                        }
                        else
                        {
                            return sheathingConfig.LConnectionSettings.InnerCornerInnerSheatingSettings.GetSettings(partJoinInfo, false);
                        }

                    // V and VI mirror L and LI, using VConnectionSettings.
                    case WallJoinType.V:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.VConnectionSettings.OuterCornerOuterSheatingSettings.GetSettings(partJoinInfo, false);
                        }
                        else
                        {
                            return sheathingConfig.VConnectionSettings.OuterCornerInnerSheatingSettings.GetSettings(partJoinInfo, false);
                        }

                    case WallJoinType.VI:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.VConnectionSettings.InnerCornerOuterSheatingSettings.GetSettings(partJoinInfo, false);
                        }
                        else
                        {
                            return sheathingConfig.VConnectionSettings.InnerCornerInnerSheatingSettings.GetSettings(partJoinInfo, false);
                        }

                    case WallJoinType.T:
                        // T joins use one settings set, whatever the layer side.
                        return sheathingConfig.TConnectionSettings.Settings.GetSettings(partJoinInfo, false);

                    // Outer free ends pass true to GetSettings and inner ones pass false, unlike
                    // the corner cases, where the flag follows the join type.
                    case WallJoinType.F:
                    // FTS shares the F settings. Example: an outer part whose end join is F, with
                    // isStartJoin false, gets FreeEndEndConnectionSheatingSettings called with
                    // true.
                    case WallJoinType.FTS:
                        if (!isStartJoin)
                        {
                            if (partJoinInfo.IsOuter)
                            {
                                return sheathingConfig.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings.GetSettings(partJoinInfo, true);
                            }
                            else
                            {
                                return sheathingConfig.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings.GetSettings(partJoinInfo, false);
                            }
                        }
                        else
                        {
                            if (partJoinInfo.IsOuter)
                            {
                                return sheathingConfig.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings.GetSettings(partJoinInfo, true);
                            }
                            else
                            {
                                return sheathingConfig.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings.GetSettings(partJoinInfo, false);
                            }
                        }
                    // FE and FS share the StartEndConnection sets for each side and differ only in
                    // the flag, true for FE and false for FS.
                    case WallJoinType.FE:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionOuterSheatingSettings.GetSettings(partJoinInfo, true);
                        }
                        else
                        {
                            return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionInnerSheatingSettings.GetSettings(partJoinInfo, true);
                        }

                    case WallJoinType.FS:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionOuterSheatingSettings.GetSettings(partJoinInfo, false);
                        }
                        else
                        {
                            return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionInnerSheatingSettings.GetSettings(partJoinInfo, false);
                        }

                    // The F-prefixed corner types reuse the plain corner settings but pass true to
                    // GetSettings; the plain L, LI, V and VI types pass false.
                    case WallJoinType.FLI:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.LConnectionSettings.InnerCornerOuterSheatingSettings.GetSettings(partJoinInfo, true);
                        }
                        else
                        {
                            return sheathingConfig.LConnectionSettings.InnerCornerInnerSheatingSettings.GetSettings(partJoinInfo, true);
                        }

                    case WallJoinType.VFI:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.VConnectionSettings.InnerCornerOuterSheatingSettings.GetSettings(partJoinInfo, true);
                        }
                        else
                        {
                            return sheathingConfig.VConnectionSettings.InnerCornerInnerSheatingSettings.GetSettings(partJoinInfo, true);
                        }

                    case WallJoinType.FLE:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.LConnectionSettings.OuterCornerOuterSheatingSettings.GetSettings(partJoinInfo, true);
                        }
                        else
                        {
                            return sheathingConfig.LConnectionSettings.OuterCornerInnerSheatingSettings.GetSettings(partJoinInfo, true);
                        }

                    case WallJoinType.VFE:
                        if (partJoinInfo.IsOuter)
                        {
                            return sheathingConfig.VConnectionSettings.OuterCornerOuterSheatingSettings.GetSettings(partJoinInfo, true);
                        }
                        else
                        {
                            return sheathingConfig.VConnectionSettings.OuterCornerInnerSheatingSettings.GetSettings(partJoinInfo, true);
                        }

                    case WallJoinType.FTI:
                        return sheathingConfig.TConnectionSettings.Settings.GetSettings(partJoinInfo, true);

                    // These three types leave the switch and reach the final null return.
                    case WallJoinType.FWS:
                    case WallJoinType.FWE:
                    case WallJoinType.FSplitted:

                        break;

                    default:
                        break;
                }

            }
            catch
            {

            }


            // Also returned for any type without a case and when a lookup throws.
            return null;
        }

        /// <summary>
        /// Part-configuration variant with no outer/inner split; otherwise it keeps the same
        /// mapping from join type to settings as the sheathing overload.
        /// </summary>
        internal static PartConnectionSettings GetPartEndConnectionSettings(PartConfigurationVM sheathingConfig, PartJoinInfo partJoinInfo, WallJoinType joinType, bool isStartJoin)
        {
            try
            {
                switch (joinType)
                {

                    // With no side split, each corner type maps straight to one OuterCorner or
                    // InnerCorner node.
                    case WallJoinType.L:
                        return sheathingConfig.LConnectionSettings.OuterCorner.GetSettings(partJoinInfo, false);


                    case WallJoinType.LI:
                        return sheathingConfig.LConnectionSettings.InnerCorner.GetSettings(partJoinInfo, false);

                    case WallJoinType.V:
                        return sheathingConfig.VConnectionSettings.OuterCorner.GetSettings(partJoinInfo, false);

                    case WallJoinType.VI:
                        return sheathingConfig.VConnectionSettings.InnerCorner.GetSettings(partJoinInfo, false);

                    case WallJoinType.T:
                        return sheathingConfig.TConnectionSettings.GetSettings(partJoinInfo, false);

                    case WallJoinType.F:
                    case WallJoinType.FTS:
                        // As in the sheathing overload, isStartJoin matters only in this case.
                        if (!isStartJoin)
                        {
                            // Free-end settings are returned directly here, without a GetSettings
                            // call on the part.
                            return sheathingConfig.FreeEndConnectionSettings.FreeEndEndConnectionSheatingSettings;
                        }
                        else
                        {
                            return sheathingConfig.FreeEndConnectionSettings.FreeEndConnectionSheatingSettings;
                        }


                    // FE and FS share StartEndConnectionSheatingSettings, with true for FE and
                    // false for FS.
                    case WallJoinType.FE:
                        return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionSheatingSettings.GetSettings(partJoinInfo, true);

                    case WallJoinType.FS:
                        return sheathingConfig.FreeEndConnectionSettings.StartEndConnectionSheatingSettings.GetSettings(partJoinInfo, false);

                    // The F-prefixed corner types pass true, as in the sheathing overload.
                    case WallJoinType.FLI:
                        return sheathingConfig.LConnectionSettings.InnerCorner.GetSettings(partJoinInfo, true);

                    case WallJoinType.VFI:
                        return sheathingConfig.VConnectionSettings.InnerCorner.GetSettings(partJoinInfo, true);

                    case WallJoinType.FLE:
                        return sheathingConfig.LConnectionSettings.OuterCorner.GetSettings(partJoinInfo, true);

                    case WallJoinType.VFE:
                        return sheathingConfig.VConnectionSettings.OuterCorner.GetSettings(partJoinInfo, true);

                    case WallJoinType.FTI:
                        return sheathingConfig.TConnectionSettings.GetSettings(partJoinInfo, true);

                    // FWS, FWE and FSplitted break out of the switch and reach the null return.
                    case WallJoinType.FWS:
                       

                        break;
                    case WallJoinType.FWE:
                       

                        break;

                    case WallJoinType.FSplitted:
                      

                        break;

                    default:
                        break;
                }

            }
            catch
            {

            }


            return null;
        }

        /// <summary>
        /// Makes the same four-way choice by IsFirst and IsOuter but reads SheatingMarkSettings;
        /// for example, a first inner layer gets InnerSheathing.FirstLayer.
        /// </summary>
        internal static SheathingMarks GetSheathingMarks(SheathingConfigurationVM sheathingConfig, PartJoinInfo partJoinInfo)
        {
            SheathingMarks sheathingMarks = null;

            try
            {
                if (partJoinInfo.IsFirst)
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingMarks = sheathingConfig.SheatingMarkSettings.OuterSheathing.FirstLayer;
                    }
                    else
                    {
                        sheathingMarks = sheathingConfig.SheatingMarkSettings.InnerSheathing.FirstLayer;
                    }

                }
                else
                {
                    if (partJoinInfo.IsOuter)
                    {
                        sheathingMarks = sheathingConfig.SheatingMarkSettings.OuterSheathing.SecondLayer;
                    }
                    else
                    {
                        sheathingMarks = sheathingConfig.SheatingMarkSettings.InnerSheathing.SecondLayer;
                    }

                }
            }
            catch
            {

            }


            return sheathingMarks;
        }
      

    }
}
