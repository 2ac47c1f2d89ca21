/*
 * Divides the parts of walls and other frame hosts into sheathing pieces, either in a batch over
 * the selected hosts or for parts the user picks one at a time. Both paths reset existing parts to
 * their undivided originals and load the host's layer configuration into state inherited from
 * SheatingPartManagerBase (FrameHost, FramesInHost, SelectedFrameHostLayersConfig and the three
 * layer lists). They then call Apply for external, internal and non-sheathing layers. The
 * OffsetPart override offsets one sheathing part and passes it to Split, which picks a split
 * priority and dividing strategy, builds division curves and divides the part. PostSplit then cuts
 * the pieces with beams, records the applied configuration and commits. Most steps catch and
 * ignore exceptions.
 */
using Ac.Mui;
using Ac.ProgressBar;
using Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes;
using Autodesk.Revit.UI;
using BelveTra.CollectionExtensions;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.CutUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Repository.Repositories;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.Revit.FramingExtensions4D.Classes;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Dimensions;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Merge;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Modify;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split
{
    /// <summary>
    /// Represents a part splitter that inherits from SheatingPartManagerBase.
    /// </summary>
    public class PartSplitter : SheatingPartManagerBase
    {
        /// <summary>
        /// Document passed to the constructor; the code below reaches the model through the
        /// inherited Doc and through FrameHost.Document.
        /// </summary>
        private Document _doc;

        /// <summary>
        /// Initializes a new instance of the PartSplitter class.
        /// </summary>
        /// <param name="doc">The document associated with the part splitter.</param>
        public PartSplitter(Document doc) : base(doc)
        {
            _doc = doc;
        }

        /// <summary>
        /// Splits the parts of the walls and frames in the specified UI document.
        /// </summary>
        /// <param name="uiDoc">The UI document containing the walls and frames.</param>
        /// <param name="progressCaption">The caption to display in the progress bar.</param>
        /// <returns>The result of the split operation.</returns>
        public Result SplitParts(UIDocument uiDoc, string progressCaption)
        {
            // Get the list of selected walls and frames, and remove duplicates based on their element IDs
            var selectedWalls = GetWallsAndFrames(uiDoc, false, true, "", true).DistinctByExt(x => x.FrameHost.ParentHost.Id).ToList();

            // Call the overloaded SplitParts method with the progress caption and the selected walls
            return SplitParts(progressCaption, selectedWalls);
        }

        /// <summary>
        /// Splits the parts of the selected walls and frames into smaller sections.
        /// </summary>
        /// <param name="progressCaption">The caption to display in the progress bar.</param>
        /// <param name="selectedWalls">The list of selected walls and frames.</param>
        /// <returns>The result of the split operation.</returns>
        public Result SplitParts(string progressCaption, List<WallAndFrames> selectedWalls)
        {
            // A null list and an empty list both skip all work and fall through to Succeeded.
            if (selectedWalls?.Count > 0)
            {
                // Recorded before anything is shown, so the finally block closes the progress bar
                // only when this call opened it; a caller that already shows progress keeps it
                // open across nested calls.
                bool wasAlreadyShown = Progress.IsShown;
                try
                {
                    // Show the progress bar if not already shown
                    if (!wasAlreadyShown)
                    {
                        Progress.Show(progressCaption, true);
                        Progress.ShowCancelButton();
                    }

                    int cnn = 0;

                    // Each host is processed in full (T-connected parts, reset, part creation,
                    // layer application) before the cancel check at the end of its iteration.
                    foreach (WallAndFrames frameHostAndFrames in selectedWalls)
                    {
                        // Create parts for T-connected walls to this wall
                        TConnectedWallsPartCreator.CreatePartsForTConnectedWallToThisWall(frameHostAndFrames);

                        // The pre-increment makes the first host report 1, then 2 and so on,
                        // against selectedWalls.Count as the total, followed by the parent host's
                        // mark.
                        Progress.SetStatus(progressCaption + Environment.NewLine + string.Format(Localization.GetString("messageSplitingframeHostParts"), ++cnn, selectedWalls.Count, frameHostAndFrames.FrameHost.ParentHost.GetMark()));

                        // Get all parts with sheathing parts reset to original
                        List<Autodesk.Revit.DB.Part> parts = ResetPartsManager.GetAllPartsWithSheathingPartsResetedToOriginal(frameHostAndFrames.FrameHost);
                        // Checked right after the reset, so a cancel inside the reset stops the
                        // loop before anything is divided; the finally block still runs on this
                        // early return.
                        if (ResetPartsManager.IsCanceled())
                        {
                            return Result.Cancelled;
                        }

                        // Generate parts if no parts exist
                        if (!parts.Any())
                        {
                            // Part creation is guarded on its own: any failure here is ignored and
                            // the host is queried again below, where an empty result skips the
                            // layer work for this host.
                            try
                            {
                                PartMaker pm = PartUtils.GetAssociatedPartMaker(frameHostAndFrames.FrameHost.Document, frameHostAndFrames.FrameHost.ParentHost.Id);
                                // Parts are created only when Revit has no PartMaker for the host
                                // yet, so an existing maker is not duplicated; in both cases the
                                // document is regenerated before the parts are read again.
                                if (pm == null)
                                {
                                    PartUtils.CreateParts(frameHostAndFrames.FrameHost.Document, new List<ElementId>() { frameHostAndFrames.FrameHost.ParentHost.Id });
                                }

                                frameHostAndFrames.FrameHost.Document.RegenerateDocument();
                            }
                            catch { }
                            // Read again, this time from DirectFrameHost, after creation and
                            // regeneration; the reset above went through FrameHost instead.
                            parts = PartUtilities.GetAllParts(frameHostAndFrames.FrameHost.DirectFrameHost);
                        }
                        else
                        {
                            // Existing parts were reset above, so that reset is committed before
                            // the parts are changed again.
                            GlobalTransaction.CommitTransactionWallPlus();
                        }

                        if (parts.Count > 0)
                        {
                            // Layer configuration is looked up by the parent host's type; a null
                            // result leaves this host unsplit and the loop moves on.
                            SelectedFrameHostLayersConfig = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(frameHostAndFrames.FrameHost.ParentHost.GetHostObjectType(), null);
                            if (SelectedFrameHostLayersConfig != null)
                            {
                                // Both arguments are the full part list here, whereas the
                                // single-part path passes only the picked part first and all of
                                // the host's parts second.
                                FrameHost = InitData(parts, parts, frameHostAndFrames.FrameHost);
                                // FramesInHost is filled after InitData assigns FrameHost; both
                                // live on the instance and are overwritten for every host in the
                                // loop.
                                FramesInHost = frameHostAndFrames.FrameHost.GetTotalFramesFromElement();

                                HideNonSheathingParts(parts);

                                // The three Apply calls run in a fixed order: external sheathing,
                                // internal sheathing (the only one passed true), then
                                // non-sheathing layers; the single-part path uses the same order.
                                Apply(FrameHost, ExternalSheathingLayersAndParts, false);
                                Apply(FrameHost, InternalSheathingLayersAndParts, true);
                                Apply(FrameHost, NonSheathingLayersAndParts, false);
                            }
                        }

                        // Check if the progress bar was terminated by the user
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            // The cancel button is checked once per host, after that host is
                            // finished, so a cancel takes effect only between hosts.
                            return Result.Cancelled;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Hide the progress bar if it was not already shown
                    if (Progress.IsShown && !wasAlreadyShown)
                    {
                        // Progress opened by an outer caller is left for that caller to close.
                        Progress.Hide(true);
                    }
                }
            }

            // Reached after normal completion, after an empty input and after any exception caught
            // above; only the two cancel checks return Cancelled.
            return Result.Succeeded;
        }

        /// <summary>
        /// Splits the selected part of the UI document.
        /// </summary>
        /// <param name="uiDoc">The UI document containing the part to be split.</param>
        /// <returns>The result of the split operation.</returns>
        public Result SplitSelectedPart(UIDocument uiDoc)
        {
            // The form view model decides whether to start at all; its static IsFormShowing then
            // drives the picking loop below.
            var splitVM = new BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SpliSinglePart.SplitSingleVM();

            // Check if the user wants to split the part
            if (splitVM.ShowSpliPartForm())
            {
                // Create an element category filter for parts
                var filter = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(BuiltInCategory.OST_Parts);

                // Clear the selection in the UI document
                SelectionUtils.ClearSelection(uiDoc);

                // Loop while the split form is showing
                while (BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SpliSinglePart.SplitSingleVM.IsFormShowing())
                {
                    // Get the selected parts from the UI document and prompt the user if no parts are selected
                    List<Autodesk.Revit.DB.Part> ps = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, filter, Localization.GetString("globalMessageSelectPartToSplit")).Cast<Autodesk.Revit.DB.Part>().ToList();

                    // An empty selection does nothing, and the loop prompts again for as long as
                    // the form stays open.
                    if (ps.Count > 0)
                    {
                        // Loop through each selected part
                        foreach (Autodesk.Revit.DB.Part p in ps)
                        {
                            // Reset and split the selected part, and check if the result is user canceled
                            if (ResetAndSplitSelectedPart(p, uiDoc.Document) == Result.Cancelled)
                            {
                                // Close the split form and return the result
                                splitVM.Close();
                                // The first part whose reset is cancelled or skipped closes the
                                // form and stops the method; parts picked after it in the same
                                // selection are not processed.
                                return Result.Cancelled;
                            }
                        }
                    }
                }
            }

            // Returned when the form is declined, or when the form is closed and the picking loop
            // ends.
            return Result.Succeeded;
        }

        /// <summary>
        /// Resets and splits the selected part.
        /// </summary>
        /// <param name="part">The part to be reset and split.</param>
        /// <param name="document">The document containing the part.</param>
        /// <returns>The result of the reset and split operation.</returns>
        public Result ResetAndSplitSelectedPart(Autodesk.Revit.DB.Part part, Document document)
        {
            // Get the most parent part of the selected part and reset it
            Autodesk.Revit.DB.Part l4 = ResetPartsManager.ResetSinglePart(part.GetPartsMostParentPart());

            // Check if the reset operation was canceled or skipped
            if (ResetPartsManager.IsCanceled() || ResetPartsManager.IsSkip())
            {
                // Skip is reported as Cancelled too, so in the interactive loop skipping a reset
                // also closes the form.
                return Result.Cancelled;
            }
            else
            {
                // A null reset result divides nothing, yet the method still returns Succeeded.
                if (l4 != null)
                {
                    // The reset is committed and the view regenerated before splitting, so the
                    // split works on the regenerated undivided part; the second commit saves the
                    // split.
                    GlobalTransaction.CommitTransactionWallPlus();

                    // Regenerate the document with refresh active view
                    document.RegenerateWithRefreshActiveView();

                    // Split the selected part
                    SplitSelectedPart(l4);

                    // Regenerate the document with refresh active view again
                    document.RegenerateWithRefreshActiveView();

                    GlobalTransaction.CommitTransactionWallPlus();
                }
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Splits one picked part by building the same host-level state the batch path builds, but
        /// with only this part as the split target.
        /// </summary>
        private void SplitSelectedPart(Autodesk.Revit.DB.Part part)
        {
            Element element = part.GetPartParent();
            // Parts whose parent element is not a HostObject are left as they are.
            if (element is HostObject)
            {
                WallAndFrames wallAndFrames = new WallAndFrames(element as HostObject);
                // Frames are read here straight from the host, whereas the batch path reads
                // FramesInHost from FrameHost after InitData.
                wallAndFrames.Frames = (element as HostObject).GetTotalFramesFromElement();
                // Same lookup by host type as the batch path; a null configuration leaves the
                // picked part unsplit.
                SelectedFrameHostLayersConfig = HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(wallAndFrames.FrameHost.ParentHost.GetHostObjectType(), null);
                if (SelectedFrameHostLayersConfig != null)
                {
                    FrameHost = InitData(new List<Autodesk.Revit.DB.Part>() { part }, element.GetAllParts(), wallAndFrames.FrameHost);
                    FramesInHost = wallAndFrames.Frames;

                    // Forces SplitParts on every layer, so each Apply call below gets the split
                    // flag set whatever value each layer had before.
                    SetSplitPartForAllPartAsModifyPartIsInProgress();

                    Apply(FrameHost, ExternalSheathingLayersAndParts, false);
                    Apply(FrameHost, InternalSheathingLayersAndParts, true);
                    Apply(FrameHost, NonSheathingLayersAndParts, false);
                }
            }
        }

        /// <summary>
        /// Sets SplitParts to true on every entry of the three layer lists; a null list is skipped
        /// and any failure is ignored.
        /// </summary>
        private void SetSplitPartForAllPartAsModifyPartIsInProgress()
        {
            try
            {
                ExternalSheathingLayersAndParts?.ForEach(x => x.SplitParts = true);
                InternalSheathingLayersAndParts?.ForEach(x => x.SplitParts = true);
                NonSheathingLayersAndParts?.ForEach(x => x.SplitParts = true);
            }
            catch { }
        }

        /// <summary>
        /// Offsets the specified sheeting part based on the provided configuration.
        /// </summary>
        /// <param name="sheetingPart">The sheeting part to be offset.</param>
        /// <param name="sheathingConfig">The sheathing configuration.</param>
        /// <param name="partJoinInfo">The part join information.</param>
        /// <param name="starToEndDirection">The direction from start to end.</param>
        public override void OffsetPart(Autodesk.Revit.DB.Part sheetingPart, PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo, XYZ starToEndDirection)
        {
            // The whole method is guarded: on any exception the offsets already made by
            // SetPartOffsets are not undone, and the method returns without error.
            try
            {
                // Get the sheathing layout, sheathing opening offset, end connection settings, and start connection settings from the configuration
                SheathingLayout sheathingLayout = sheathingConfig.GetSheathingLayout(partJoinInfo);
                SheathingOpeningOffset sheathingOpeningOffset = sheathingConfig.GetSheathingOpeningOffsetAdditional(partJoinInfo);
                PartConnectionSettings endConnectionSettings = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.StartJoinInfo._wall0JoinType, true);
                PartConnectionSettings startConnectionSettings = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.EndJoinInfo._wall0JoinType, false);

                // Find the current layer with parts that match the sheeting part
                LayerAndParts currentLayerWithParts = SheathingLayersAndParts.Find(x => x.Parts.Any(y => y.Id == sheetingPart.Id));

                // Set the part offsets based on the specified parameters
                sheetingPart = SetPartOffsets(sheetingPart, starToEndDirection, sheathingLayout, endConnectionSettings, startConnectionSettings, partJoinInfo, sheathingOpeningOffset, sheathingConfig.GetStudMarkParameters(partJoinInfo));

                // SetPartOffsets returns the part to continue with, and it is that part's Id, not
                // the incoming one, that Revit is asked about.
                List<ElementId> partsToDivideIds = new List<ElementId>() { sheetingPart.Id };
                // Revit's ArePartsValidForDivide decides whether anything else happens: if it
                // rejects the part, the offsets stay but no division, beam cut or split info is
                // written.
                if (PartUtils.ArePartsValidForDivide(this.Doc, partsToDivideIds))
                {
                    // The layer was found by matching this part's Id among each layer's parts; a
                    // part not listed in any SheathingLayersAndParts entry is offset only.
                    if (currentLayerWithParts != null)
                    {
                        // Split reports the frames it chose through closestFrameToSplitBy, so
                        // PostSplit can cut the resulting pieces with the beams of those same
                        // frames.
                        Split(sheetingPart, sheathingConfig, partJoinInfo, starToEndDirection, currentLayerWithParts, sheathingLayout, partsToDivideIds, endConnectionSettings, startConnectionSettings, out var closestFrameToSplitBy);
                        PostSplit(sheetingPart, closestFrameToSplitBy, sheathingLayout, sheathingConfig);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Finishes a divided part: optional void cuts with frame beams, a clone of the applied
        /// configuration stored on the topmost parent part, build-in-place and, outside wall mode,
        /// dimension setting, ending with a commit. Any exception ends the method quietly.
        /// </summary>
        private void PostSplit(Autodesk.Revit.DB.Part sheetingPart, List<SplitByFrame> splitByFrames, SheathingLayout sheathingLayout, PartOrSheathingConfiguration sheathingConfig)
        {
            try
            {
                // An undivided part has no child parts, so the part itself becomes the single
                // piece to finish.
                List<Autodesk.Revit.DB.Part> parts = sheetingPart.GetAllParts();

                if (parts.Count == 0)
                {
                    parts.Add(sheetingPart);
                }

                // Cutting happens only when at least one of the two cut options is on and Split
                // found frames; Split leaves the list null when no closest frame was found.
                if (sheathingLayout.CutPartsWithVerticalFrameElements || sheathingLayout.CutPartsWithHorizontalFrameElements)
                {
                    if (splitByFrames != null && splitByFrames.Any())
                    {
                        // Frames in the same layer as the parts are preferred; when none is, every
                        // frame Split returned is used instead.
                        List<SplitByFrame> sbfCurrentLayer = splitByFrames.FindAll(x => x.FrameIsInSameLayerAsParts);
                        if (!sbfCurrentLayer.Any())
                        {
                            sbfCurrentLayer = splitByFrames;
                        }

                        // Each chosen frame contributes all of its beams.
                        IEnumerable<FamilyInstance> beams = sbfCurrentLayer.
                                                            SelectMany(x => x.Frame.GetAllFrameBeams(Doc, false, false));

                        if (beams.Any())
                        {
                            // Directions are taken from the host of the first entry in the
                            // unfiltered frame list.
                            FrameVectors fv = splitByFrames[0].FrameHost.Fv;

                            // A beam counts as vertical when its location curve runs along
                            // BottomToTop in either direction. With only horizontal cutting on,
                            // vertical beams are dropped; with only vertical cutting on, the next
                            // filter keeps only vertical beams; with both on, all beams stay.
                            if (!sheathingLayout.CutPartsWithVerticalFrameElements)
                            {
                                beams = beams.Where(x => !x.GetVectorOfElementLocationCurve().IsVectorsEqualAnySide(fv.BottomToTop));
                            }
                            if (!sheathingLayout.CutPartsWithHorizontalFrameElements)
                            {
                                beams = beams.Where(x => x.GetVectorOfElementLocationCurve().IsVectorsEqualAnySide(fv.BottomToTop));
                            }

                            // Materialised once, so the filtered query is not evaluated again for
                            // every part.
                            List<FamilyInstance> beamsToCutWith = beams.ToList();

                            foreach (Autodesk.Revit.DB.Part p in parts)
                            {
                                CutPartWithBeams(p, beamsToCutWith);
                            }
                        }
                    }
                }

                // Both sheathing dimension directions are flipped with false before the
                // configuration is cloned, so the clone holds dimensions in that state.
                sheathingConfig.GetSheathingDimensions().Vertical.Flip(false);
                sheathingConfig.GetSheathingDimensions().Horizontal.Flip(false);

                // The configuration is cloned through ObjectCopier.CloneXML, and the clone, not
                // the live object, is renamed and stored.
                PartOrSheathingConfiguration cloned = ObjectCopier.CloneXML<PartOrSheathingConfiguration>(sheathingConfig);
                cloned.MakePartOrSheatingConfigInstanceNaming(cloned.SheathingConfiguration);
                cloned.MakePartOrSheatingConfigInstanceNaming(cloned.PanelingConfiguration);

                // Split info goes to the topmost parent part, the same part
                // ResetAndSplitSelectedPart resets later, with the identity computed from the
                // renamed clone.
                new PartSplitInfoProvider().SetValue(sheetingPart.GetPartsMostParentPart(),
                                                                  new PartSplitInfo()
                                                                  {
                                                                      AppliedSplitConfiguration = cloned.GetConfgiurationIdentity(),
                                                                      Configuration = cloned
                                                                  });


                // Only a true BuildInPlace is pushed to the pieces; a false layout value leaves
                // each piece's current setting as it is.
                if (sheathingLayout.BuildInPlace)
                {
                    parts.ForEach(part => BeamCreator.SetBuildInPlace(part, sheathingLayout.BuildInPlace));
                }

                // Outside wall mode the pieces also get their dimensions set; if void cuts may
                // have been made they are committed first, before the dimension setter runs.
                if (!GLOBAL_STATE.IsWall())
                {
                    if (sheathingLayout.CutPartsWithVerticalFrameElements || sheathingLayout.CutPartsWithHorizontalFrameElements)
                    {
                        GlobalTransaction.CommitTransactionWallPlus();
                    }

                    PartGabaritSetter gabaritSetter = new PartGabaritSetter();
                    // FrameHost may be null here, in which case null frame vectors are passed on.
                    parts.ForEach(part => gabaritSetter.SetDimensions(part, this.FrameHost?.Fv));
                }

                GlobalTransaction.CommitTransactionWallPlus();
            }
            catch { }
        }
        /// <summary>
        /// Cuts one part with each beam's void in turn. Nothing is cut when the part does not
        /// accept void cuts, and the first failing cut ends the loop for this part with the
        /// exception ignored.
        /// </summary>
        public static void CutPartWithBeams(Autodesk.Revit.DB.Part part, List<FamilyInstance> beamsToCutWith)
        {
            try
            {
                if (InstanceVoidCutUtils.CanBeCutWithVoid(part))
                {
                    foreach (FamilyInstance familyInstance in beamsToCutWith)
                    {
                        part.CutWithVoid(familyInstance);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Static, so its value is shared by every PartSplitter in the process.
        /// </summary>
        public static bool NewNRoundSplitingAlgorithm = true;
        /// <summary>
        /// Chooses a split priority and dividing strategy for one sheathing part, builds its
        /// division curves and divides it. closestFrameToSplitBy is always assigned; when it is
        /// null nothing is divided or committed.
        /// </summary>
        private void Split(Autodesk.Revit.DB.Part sheetingPart, PartOrSheathingConfiguration sheathingConfig, PartJoinInfo partJoinInfo, XYZ starToEndDirection, LayerAndParts currentLayerWithParts, SheathingLayout sheathingLayout, List<ElementId> partsToDivideIds, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings, out List<SplitByFrame> closestFrameToSplitBy)
        {
            var currentLayer = currentLayerWithParts.Layer;
            // The frames nearest to the part's layer are looked up among AllLayers from the
            // inherited state.
            closestFrameToSplitBy = FindClosestFarmeToLayerA(this.FrameHost, AllLayers, currentLayer);
            if (closestFrameToSplitBy != null)
            {
                // GetSplitPriorityMode yields only VerticaFirst or HorizontalFirst, and
                // SplitInSingleRound then overrides either with TwoRoundsByPriority, so
                // HorizontalAndVerticalTogether never reaches the code below.
                SplitPriorityMode splitPriority = GetSplitPriorityMode(sheathingLayout);

                if (sheathingLayout.SplitInSingleRound)
                {
                    splitPriority = SplitPriorityMode.TwoRoundsByPriority;
                }

                IPartDividingStrategy partDividingStrategy = null;
                // Opening profile curves are kept in two cases: TwoRoundsByPriority, or
                // VerticaFirst when no frame is in the part's layer and the layout aligns with
                // studs or includes the secondary stud system. Otherwise an empty list is passed.
                // Example: AllignWithStuds on, no same-layer frame and VerticaFirst keep the
                // curves; HorizontalFirst with the same layout clears them.
                List<SplittingCurve> spc = OpeningProfileSplitCurves;
                if ((closestFrameToSplitBy.Any(x => x.FrameIsInSameLayerAsParts) || (!sheathingLayout.AllignWithStuds && !sheathingLayout.IncludeSecondaryStudSystemToPartSplitAsBlockCenter) || splitPriority == SplitPriorityMode.HorizontalFirst) && splitPriority != SplitPriorityMode.TwoRoundsByPriority)
                {
                    spc = new List<SplittingCurve>();
                }

                SplitLinesGenerator splitLinesGenerator = null;
                List<SplittingCurve> divisionCurves;
                // When a division symbol exists for the leading direction, both special start/end
                // split line flags are switched on in the layout before the strategies and the
                // splitter receive it. Under TwoRoundsByPriority neither symbol is checked.
                if (splitPriority == SplitPriorityMode.VerticaFirst)
                {
                    var symb = sheathingLayout.GetVerticalDivisionSymbol() != null;
                    if (symb)
                    {
                        sheathingLayout.SpecialStartEndSplitLinesEnd = true;
                        sheathingLayout.SpecialStartEndSplitLines = true;
                    }
                }
                else if (splitPriority == SplitPriorityMode.HorizontalFirst)
                {
                    var symb = sheathingLayout.GetHorizontalDivisionSymbol() != null;
                    if (symb)
                    {
                        sheathingLayout.SpecialStartEndSplitLinesEnd = true;
                        sheathingLayout.SpecialStartEndSplitLines = true;
                    }
                }

                // One line generator, built from the part and the host's frame vectors, is shared
                // by whichever strategy is chosen.
                splitLinesGenerator = new SplitLinesGenerator(sheetingPart,
                                                              this.FrameHost.Fv
                                                              );
                // TwoRoundsByPriority uses PartSplitByBeamsOneGo; otherwise aligning with studs or
                // including the secondary stud system uses PartDividingAttachToStuds, and every
                // other layout uses PartDividingFreeLinesVertically. All three get the same
                // arguments.
                if (splitPriority == SplitPriorityMode.TwoRoundsByPriority)
                {
                    partDividingStrategy = new PartSplitByBeamsOneGo(splitLinesGenerator,
                                                              this.FrameHost,
                                                              closestFrameToSplitBy,
                                                              sheathingConfig,
                                                              partJoinInfo,
                                                              spc,
                                                              splitPriority);
                }
                else
                {
                    if (sheathingLayout.AllignWithStuds || sheathingLayout.IncludeSecondaryStudSystemToPartSplitAsBlockCenter)
                    {
                        partDividingStrategy = new PartDividingAttachToStuds(splitLinesGenerator,
                                                                  this.FrameHost,
                                                                  closestFrameToSplitBy,
                                                                  sheathingConfig,
                                                                  partJoinInfo,
                                                                  spc,
                                                                  splitPriority);
                    }
                    else
                    {
                        partDividingStrategy = new PartDividingFreeLinesVertically(splitLinesGenerator,
                                                                  this.FrameHost,
                                                                  closestFrameToSplitBy,
                                                                  sheathingConfig,
                                                                  partJoinInfo,
                                                                  spc,
                                                                  splitPriority);
                    }
                }

                (partDividingStrategy as PartDividingAttachToStuds).SplitOutVerticalCurvesIntersectingHeaderSill = splitPriority != SplitPriorityMode.HorizontalFirst;

                (partDividingStrategy as PartDividingAttachToStuds).AddJoinedOpeningTopBottomLines = sheathingConfig.IsSheathingConfiguration();


                // Curves are generated only after both options above are set: header/sill-crossing
                // vertical curves are split out unless the priority is HorizontalFirst, and
                // opening top/bottom lines are joined in only for a sheathing configuration.
                divisionCurves = partDividingStrategy.GenerateDivisionCurves(sheetingPart);

                // TwoRoundsByPriority hands the curves to PartSplitTwoRoundsByPriority, which does
                // the dividing itself; merging, overlap staggering and the N-round splitter are
                // used only on the other path.
                if (splitPriority == SplitPriorityMode.TwoRoundsByPriority)
                {
                    PartSplitTwoRoundsByPriority twoRounds = new BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartSplitTwoRoundsByPriority(this.FrameHost);
                    twoRounds.TwoRoundsByPriority(sheetingPart, partJoinInfo,
                    starToEndDirection, sheathingLayout, startConnectionSettings, endConnectionSettings,
                    divisionCurves,
                    sheathingConfig);
                }
                else
                {
                    // With merging enabled, the curves are replaced by the merger's result before
                    // any overlap is applied, so staggering works on merged curves.
                    if (sheathingLayout.PartMergeType.IsMergeEnabled())
                    {
                        divisionCurves = SplitCurvesAfterMergerProvider.MergeAtDivisionCurvesLevel(sheetingPart,
                                                                                                  this.FrameHost,
                                                                                                  sheathingConfig,
                                                                                                  partJoinInfo,
                                                                                                  starToEndDirection,
                                                                                                  sheathingLayout,
                                                                                                  startConnectionSettings,
                                                                                                  endConnectionSettings,
                                                                                                  divisionCurves,
                                                                                                  splitPriority);
                    }

                    // Horizontal joints are staggered only when a positive second-row overlap is
                    // set and the layout is parallel to studs/joists; a positive overlap alone has
                    // already made the priority HorizontalFirst.
                    if (sheathingLayout.SecondRowOverlapDistance.IsMoreThenZero() && sheathingLayout.ParallelToStudJoist)
                    {
                        // Horizontal means parallel to the host's LeftToRight vector, and raised
                        // segments move along its BottomToTop vector.
                        divisionCurves = this.GetVerticalOverlapDivisionCurves(divisionCurves,
                                                                               sheathingLayout.SecondRowOverlapDistance,
                                                                               this.FrameHost.Fv.BottomToTop,
                                                                               this.FrameHost.Fv.LeftToRight);
                    }

                    var splitter = new NRoundsPartSpliter(FrameHost, startConnectionSettings, endConnectionSettings,
                                                          partJoinInfo,
                                                          starToEndDirection,
                                                          sheathingLayout);

                    // The N-round splitter divides the part with the final curve list, following
                    // the chosen priority.
                    splitter.SplitNRounds(sheetingPart, divisionCurves, splitPriority);
                }

                // Commit, regenerate with a refreshed active view, then commit again, so the
                // divided pieces are saved on both sides of the regeneration and PostSplit reads
                // them from the regenerated model.
                GlobalTransaction.CommitTransactionWallPlus();
                FrameHost.Document.RegenerateWithRefreshActiveView();

                GlobalTransaction.CommitTransactionWallPlus();
            }
        }
        /// <summary>
        /// Staggers horizontal joints for a second-row overlap: horizontal segments between
        /// neighbouring vertical joints are kept and raised by secondRowOverlapDistance along
        /// bottomToTopDirection in turn. Any exception, or a layout with no usable vertical joint,
        /// returns the input list unchanged.
        /// </summary>
        private List<SplittingCurve> GetVerticalOverlapDivisionCurves(List<SplittingCurve> divisionCurves, double secondRowOverlapDistance, XYZ bottomToTopDirection, XYZ leftToRightDirection)
        {
            // result keeps the input list; it is what every early exit and every caught exception
            // returns.
            List<SplittingCurve> result = divisionCurves;
            try
            {
                // Tagged horizontal curves, apart from those tagged HoriznotalSplit, are held
                // aside and added back unmoved at the end; untagged curves and HoriznotalSplit
                // ones are the ones that can be staggered. Parallel means within 0.01 of
                // leftToRightDirection.
                List<SplittingCurve> horizontalSplittingCurves = divisionCurves.Where(x => x.SplitCurve.AreParallel(leftToRightDirection, 0.01) && x.Tag != "HoriznotalSplit" && !string.IsNullOrEmpty(x.Tag)).ToList();
                // Tagged non-horizontal curves are collected but stay in the working list, so they
                // still help locate the vertical joints; they are added back once, in their
                // original form, at the end.
                List<SplittingCurve> vertical = divisionCurves.Where(x => !x.SplitCurve.AreParallel(leftToRightDirection, 0.01) && !string.IsNullOrEmpty(x.Tag)).ToList();
                divisionCurves = divisionCurves.Except(horizontalSplittingCurves).ToList();

                List<Curve> splitCurves = new List<Curve>();
                divisionCurves.ForEach(x => splitCurves.Add(x.SplitCurve));
                // Connected parallel pieces are joined first, so a horizontal joint made of
                // several touching segments becomes one curve before it is cut at the vertical
                // joints.
                splitCurves = splitCurves.ConnectecConnectedParallelCurves();
                List<Curve> horizontalCurves = splitCurves.Where(x => x.AreParallel(leftToRightDirection, 0.01)).ToList();

                List<Curve> verticalSplitCurves = splitCurves.Where(x => !x.AreParallel(leftToRightDirection, 0.01)).ToList();

                // Every point where a vertical curve meets a horizontal curve; these are both the
                // cut points for the horizontals and the markers used to order the verticals.
                List<XYZ> points = new List<XYZ>();
                horizontalCurves.ForEach(x => points.AddRange(verticalSplitCurves.GetIntersectionsWithCurves(x)));

                List<Curve> splittedHorizontalCurves = new List<Curve>();
                // Each horizontal curve is cut at all intersection points. Example: a horizontal
                // joint from x=0 to x=12 met by verticals at x=4 and x=8 yields segments 0–4, 4–8
                // and 8–12.
                horizontalCurves.ForEach(x => splittedHorizontalCurves.AddRange(this.SplitCurve(x, points)));

                List<XYZ> pointsOrdered = points.SortPointsInDirection(leftToRightDirection);

                // Collects the vertical joints in left-to-right order, each once: points on the
                // same vertical share its left-to-right position, and a matched vertical is
                // removed before the next point is tested, so later points on it match nothing.
                List<Curve> verticalCurvesFromLeftToRigt = new List<Curve>();
                Curve lastVert = null;
                foreach (XYZ point in pointsOrdered)
                {
                    if (lastVert != null)
                    {
                        int indx = verticalSplitCurves.IndexOf(lastVert);
                        if (indx != -1)
                        {
                            verticalSplitCurves.RemoveAt(indx);
                        }
                        lastVert = null;
                    }
                    foreach (Curve v in verticalSplitCurves)
                    {
                        if (v.IsPointOnCurve(point))
                        {
                            verticalCurvesFromLeftToRigt.Add(v);
                            lastVert = v;
                            break;
                        }
                    }
                }

                List<List<Curve>> horizontalAndVerticalCombinations = new List<List<Curve>>();

                List<List<Curve>> horizontalCurvesToGetProcessed = new List<List<Curve>>();

                // With no vertical joint there are no columns to stagger, so the original curves
                // are returned untouched.
                if (!verticalCurvesFromLeftToRigt.Any())
                {
                    return result;
                }

                // With a single vertical joint, the segments are split into a left group and a
                // right group.
                if (verticalCurvesFromLeftToRigt.Count() == 1)
                {
                    Line verticalC = verticalCurvesFromLeftToRigt[0] as Line;
                    // The vertical is shifted by 0.05 toward leftToRightDirection so it meets only
                    // segments to its right, not those ending on the joint from the left. Example:
                    // a vertical at x=4 over 0–12 gives a left group [0–4] and a right group
                    // [4–12]; the right group lands on the odd index and is raised.
                    Line verticalTMP = verticalC.MoveLine(leftToRightDirection * 0.05);
                    List<Curve> curves = splittedHorizontalCurves.Where(x => x.IsCurvesIntersectingInAnyWay(verticalTMP)).ToList();
                    List<Curve> otherCurves = splittedHorizontalCurves.Except(curves).ToList();

                    // If either side has no segment there is nothing to stagger, and the input is
                    // returned.
                    if ((!otherCurves.Any() || !curves.Any()))
                    {
                        return result;
                    }

                    horizontalAndVerticalCombinations.Add(otherCurves);
                    horizontalAndVerticalCombinations.Add(curves);
                }
                else
                {
                    // For two or more verticals, each vertical gets every segment that touches it,
                    // so a middle segment is listed under both of its neighbours.
                    foreach (Curve verticalCurveFromLeftToRigt in verticalCurvesFromLeftToRigt)
                    {
                        List<Curve> singleHorizontallist = new List<Curve>();
                        foreach (Curve splittedHorizontalCurve in splittedHorizontalCurves)
                        {
                            if (verticalCurveFromLeftToRigt.IsCurvesIntersectingInAnyWay(splittedHorizontalCurve))
                            {
                                singleHorizontallist.Add(splittedHorizontalCurve);
                            }
                        }
                        horizontalCurvesToGetProcessed.Add(singleHorizontallist);
                    }

                    // Every vertical but the last contributes the segments it does not share with
                    // the next vertical, giving one group per column. Example with verticals at 3,
                    // 6 and 9 over 0–12: index 0 is [0–3], index 1 is [3–6], and the last vertical
                    // adds [6–9] at index 2 and [9–12] at index 3.
                    for (int i = 0; i < horizontalCurvesToGetProcessed.Count(); i++)
                    {
                        if (i == horizontalCurvesToGetProcessed.Count() - 1)
                        {
                            // ownSegments holds the last column's own segments. sharedSegments holds the ones it
                            // shares with the previous column. sharedSegments is added first, so the two
                            // land on alternating indices.
                            List<Curve> ownSegments = horizontalCurvesToGetProcessed[i].Except(horizontalCurvesToGetProcessed[i - 1]).ToList();
                            List<Curve> sharedSegments = horizontalCurvesToGetProcessed[i].Except(ownSegments).ToList();
                            horizontalAndVerticalCombinations.Add(sharedSegments);
                            horizontalAndVerticalCombinations.Add(ownSegments);
                        }
                        else
                        {
                            horizontalAndVerticalCombinations.Add(horizontalCurvesToGetProcessed[i].Except(horizontalCurvesToGetProcessed[i + 1]).ToList());
                        }
                    }
                }

                // Groups at odd indices are raised by secondRowOverlapDistance along
                // bottomToTopDirection; in the 3, 6, 9 example segments 3–6 and 9–12 move up while
                // 0–3 and 6–9 stay, so the joints alternate from column to column.
                for (int i = 0; i < horizontalAndVerticalCombinations.Count(); i++)
                {
                    if (i % 2 != 0)
                    {
                        List<Curve> raisedCurves = new List<Curve>();
                        foreach (Curve cv in horizontalAndVerticalCombinations[i])
                        {
                            raisedCurves.Add((cv as Line).MoveLine(bottomToTopDirection * secondRowOverlapDistance));
                        }
                        horizontalAndVerticalCombinations[i] = raisedCurves;
                    }
                }

                // Verticals equal to a tagged vertical curve are removed from the untagged set,
                // because the tagged originals are added back below and would otherwise appear
                // twice.
                List<Curve> taggedVerticalCurves = new List<Curve>();
                vertical.ForEach(x => taggedVerticalCurves.Add(x.SplitCurve));
                List<Curve> verticalsEqualToTagged = new List<Curve>();
                foreach (Curve verticalCurve in verticalCurvesFromLeftToRigt)
                {
                    if (verticalCurve.IsCurvesEqualAnyDirection(taggedVerticalCurves))
                    {
                        verticalsEqualToTagged.Add(verticalCurve);
                    }
                }
                verticalCurvesFromLeftToRigt = verticalCurvesFromLeftToRigt.Except(verticalsEqualToTagged).ToList();
                splittedHorizontalCurves.AddRange(verticalCurvesFromLeftToRigt);

                // Output order: staggered horizontal segments and the remaining verticals, all
                // with an empty tag, then the held-aside tagged horizontals, then the tagged
                // verticals.
                List<Curve> horizontalCurvesFinal = horizontalAndVerticalCombinations.SelectMany(x => x.ToList()).ToList();
                horizontalCurvesFinal.AddRange(verticalCurvesFromLeftToRigt);
                divisionCurves = new List<SplittingCurve>();
                horizontalCurvesFinal.ForEach(x => divisionCurves.Add(new SplittingCurve(x, string.Empty)));
                divisionCurves.AddRange(horizontalSplittingCurves);
                divisionCurves.AddRange(vertical);
                result = divisionCurves;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Splits a curve into multiple curves based on the given points.
        /// </summary>
        /// <param name="curve">The curve to be split.</param>
        /// <param name="points">The list of points used to split the curve.</param>
        /// <returns>A list of curves resulting from splitting the original curve.</returns>
        private List<Curve> SplitCurve(Curve curve, List<XYZ> points)
        {
            // Initialize the list of split curves with the original curve
            List<Curve> splitCurves = new List<Curve>();
            // lastCurve and splittedCurves carry one split from a pass to the start of the next,
            // where the split curve is replaced by its pieces.
            Curve lastCurve = null;
            List<Curve> splittedCurves = new List<Curve>();
            splitCurves.Add(curve);

            bool splitFound = true;
            while (splitFound)
            {
                // Remove the last split curve if it exists
                if (lastCurve != null)
                {
                    int indx = splitCurves.IndexOf(lastCurve);
                    if (indx >= 0)
                    {
                        splitCurves.RemoveAt(indx);
                    }
                }

                // Add splitted curves if any
                if (splittedCurves.Any())
                {
                    splitCurves.AddRange(splittedCurves);
                }

                splitFound = false;

                // Iterate over each point and split the curves accordingly
                foreach (XYZ point in points)
                {
                    foreach (Curve spListCurve in splitCurves)
                    {
                        // Split the curve at the current point
                        splittedCurves = spListCurve.SplitCurve(point, Constants.DefaultShortCurveTolerance, true, false) ?? new List<Curve>();

                        // Check if any split curves were generated
                        if (splittedCurves.Any())
                        {
                            // The enumeration is left at once because splitCurves must not change
                            // while it is being iterated; the replacement happens at the top of
                            // the next pass.
                            lastCurve = spListCurve;
                            splitFound = true;
                            break;
                        }
                    }

                    if (splitFound)
                    {
                        break;
                    }
                }
            }
            return splitCurves;
        }

        /// <summary>
        /// Determines the split priority mode based on the sheathing layout.
        /// </summary>
        /// <param name="sheathingLayout">The sheathing layout.</param>
        /// <returns>The split priority mode.</returns>
        private static SplitPriorityMode GetSplitPriorityMode(SheathingLayout sheathingLayout)
        {
            // Default is VerticaFirst; either ParallelToStudJoist or a positive
            // SecondRowOverlapDistance switches to HorizontalFirst, and having both set gives the
            // same result.
            SplitPriorityMode splitPriority = SplitPriorityMode.VerticaFirst;
            if (sheathingLayout.ParallelToStudJoist)
            {
                splitPriority = SplitPriorityMode.HorizontalFirst;
            }
            if (sheathingLayout.SecondRowOverlapDistance.IsMoreThenZero())
            {
                splitPriority = SplitPriorityMode.HorizontalFirst;
            }

            return splitPriority;
        }

        /// <summary>
        /// Splits the sheeting part vertically in the second round.
        /// </summary>
        /// <param name="sheetingPart">The sheeting part to split.</param>
        /// <param name="starToEndDirection">The direction from start to end.</param>
        /// <param name="sheathingLayout">The sheathing layout.</param>
        /// <param name="startConnectionSettings">The start connection settings for the part.</param>
        /// <param name="endConnectionSettings">The end connection settings for the part.</param>
        /// <param name="divisionCurves">The list of division curves.</param>
        /// <param name="boundingPlanes">The list of two bounding planes, which correspond to individual bays</param>
        /// <param name="partJoinInfo">The part join information of the Frame Host</param>
        private void SplitVerticallySecond(Autodesk.Revit.DB.Part sheetingPart, XYZ starToEndDirection,
            SheathingLayout sheathingLayout, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            List<SplittingCurve> divisionCurves,
            List<TwoBoundingPlanes> boundingPlanes,
            PartJoinInfo partJoinInfo)
        {
            // intersects is passed by reference to IsLineBetweenBounds on every curve test below
            // and read right after each call.
            bool intersects = false;
            try
            {
                // We need sheeting parts of the Frame Host
                IEnumerable<Autodesk.Revit.DB.Part> wallHostParts = PartUtilities.GetAllParts(this.FrameHost.ParentHost).Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);

                // We need the vertical divisionCurves, which will be used to split sheeting parts
                List<SplittingCurve> verticalDivisionCurves = divisionCurves.FindAll(x => x.SplitCurve.GetVectorOfCurve().IsVectorsEqualAnySide(this.FrameHost.Fv.BottomToTop));

                // We need to reset the bounds of all the the Bays, so that the first and the last one also get middle overlaping division curves
                boundingPlanes.ForEach(x =>
                {
                    x.Plane1IsBottomOfOriginal = true;
                    x.Plane2IsTopOfOriginal = true;
                });

                // With this option the vertical curves are first filtered by SplitChecker against
                // the bays; otherwise every vertical curve is tested against each part's bay.
                if (sheathingLayout.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds)
                {
                    SplitChecker splitChecker = new SplitChecker();
                    verticalDivisionCurves = splitChecker.ProcessDivisionCurves(verticalDivisionCurves, boundingPlanes);
                }
                // Each part is divided on its own; a failure on one part is ignored and the next
                // part is still processed.
                foreach (Autodesk.Revit.DB.Part p in wallHostParts)
                {
                    try
                    {
                        List<ElementId> partsToDivideIds = new List<ElementId>() { p.Id };

                        // We need to select the center point of the current part, so that we check out in which Bay does this part lie
                        XYZ partMid = p.GetBoundingBoxMidPoint();

                        // Select the bounding box of this sheeing part 
                        TwoBoundingPlanes bp = boundingPlanes.Find(x => x.IsPointBetweenBounds(partMid, true));

                        // A part whose bounding-box midpoint lies in no bay is not divided.
                        if (bp != null)
                        {
                            // Get the vertical SplittingCurves which are intersecting the Bounds of this part
                            List<SplittingCurve> crossingVertical = new List<SplittingCurve>();
                            List<SplittingCurve> notCrossingVertical = new List<SplittingCurve>();
                            foreach (SplittingCurve v in verticalDivisionCurves)
                            {
                                // Curves between the bay's bounds are sorted by the intersects
                                // flag: those crossing a bound are rebuilt below to span the bay
                                // exactly, the others are used as they are; curves outside the bay
                                // are dropped.
                                bool crosses = bp.IsLineBetweenBounds(v.SplitCurve as Line, ref intersects, false);
                                if (crosses)
                                {
                                    if (intersects)
                                    {
                                        crossingVertical.Add(v);
                                    }
                                    else
                                    {
                                        notCrossingVertical.Add(v);
                                    }
                                }
                            }

                            // vertical refers to the same list as notCrossingVertical, so the
                            // AddRange below appends the rebuilt curves into that list.
                            List<SplittingCurve> vertical = notCrossingVertical;

                            // Create a new vertical curve with right length
                            crossingVertical = crossingVertical.Select(x => new SplittingCurve(bp.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0)), x.OriginalCurve, x.Tag)).ToList();
                            vertical.AddRange(crossingVertical);

                            XYZ minPoint = null;
                            XYZ maxPoint = null;
                            XYZ min2Point = null;
                            XYZ max2Point = null;

                            // get the most distant points of the sheathing part
                            p.GetMostDistantPointsOfElement(this.FrameHost.Fv.LeftToRight, this.FrameHost.Fv.Normal, this.FrameHost.Fv.BottomToTop,
                                out minPoint, out maxPoint, out min2Point, out max2Point);

                            // Planes through the part's two extreme points, both with
                            // starToEndDirection as normal, bound the part's width; only curves
                            // whose start point lies between them can cut this part.
                            TwoBoundingPlanes bpPartWidth = new TwoBoundingPlanes()
                            {
                                Plane1 = PlaneUtils.NewPlane(starToEndDirection, minPoint),
                                Plane2 = PlaneUtils.NewPlane(starToEndDirection, maxPoint),
                                Plane1IsBottomOfOriginal = true,
                                Plane2IsTopOfOriginal = true
                            };
                            // get the vertical split curves which are belonging to the bounds of the sheathing part
                            vertical = vertical.Where(x => bpPartWidth.IsPointBetweenBounds(x.SplitCurve.GetEndPoint(0), true)).ToList();

                            if (vertical.Any())
                            {
                                IList<ElementId> resultPartsIds = new List<ElementId>();

                                // A new sketch plane through the host origin, normal to the frame
                                // vectors' Normal, is created for every division and passed to
                                // DivideParts with the curves.
                                SketchPlane sp = Autodesk.Revit.DB.SketchPlane.Create(Doc, PlaneUtils.NewPlane(this.FrameHost.Fv.Normal, this.FrameHost.ParentHost.GetHostObjectOrigin()));
                                // GetDivisionCurves removes duplicate curves before they reach
                                // DivideParts.
                                PartMaker pm = PartUtils.DivideParts(Doc, partsToDivideIds, resultPartsIds, GetDivisionCurves(vertical), sp.Id);

                                // Regenerated before build-in-place and the gap profile are
                                // applied, so both act on the pieces from this division.
                                Doc.RegenerateDocument();

                                // BUILD IN PLACE
                                SetBuildInPlaceForSplitterPart(sheetingPart, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);
                                PartSplittingUtils.SetVerticalGapAndDivisionProfile(pm, sheathingLayout);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Extracts the split curves and keeps one of each set of curves that CurveComparer treats
        /// as equal.
        /// </summary>
        public static List<Curve> GetDivisionCurves(List<SplittingCurve> verticalDivisionCurvesBelongingToBounds)
        {
            return verticalDivisionCurvesBelongingToBounds.Select(x => x.SplitCurve).DistinctByExt(x => x, new CurveComparer()).ToList();
        }

        /// <summary>
        /// Splits the sheeting part vertically.
        /// </summary>
        /// <param name="sheetingPart">The sheeting part.</param>
        /// <param name="starToEndDirection">The direction from start to end.</param>
        /// <param name="sheathingLayout">The sheathing layout.</param>
        /// <param name="startConnectionSettings">The start connection settings for the part.</param>
        /// <param name="endConnectionSettings">The end connection settings for the part.</param>
        /// <param name="divisionCurves">The list of division curves.</param>
        private void SplitVerticallyFirst(Autodesk.Revit.DB.Part sheetingPart, XYZ starToEndDirection,
            SheathingLayout sheathingLayout, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            List<SplittingCurve> divisionCurves,
            TwoBoundingPlanes firstFromBotromBoundingPlane,
            TwoBoundingPlanes totalHeightBoundingPlane,
            PartJoinInfo partJoinInfo)
        {
            // Same flow as SplitVerticallySecond, but one bounding pair, the lowest bay, decides
            // which vertical curves apply to every part, and each chosen curve is stretched to the
            // full height bounds.
            bool intersects = false;
            try
            {
                // We need sheeting parts of the Frame Host
                IEnumerable<Autodesk.Revit.DB.Part> wallHostParts = PartUtilities.GetAllParts(this.FrameHost.ParentHost).Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);

                // We need the vertical divisionCurves, which will be used to split sheeting parts
                List<SplittingCurve> verticalDivisionCurves = divisionCurves.FindAll(x => x.SplitCurve.GetVectorOfCurve().IsVectorsEqualAnySide(this.FrameHost.Fv.BottomToTop));

                foreach (Autodesk.Revit.DB.Part p in wallHostParts)
                {
                    try
                    {
                        List<ElementId> partsToDivideIds = new List<ElementId>() { p.Id };

                        // Without a lowest bay no part is divided.
                        if (firstFromBotromBoundingPlane != null)
                        {
                            // Get the vertical SplittingCurves which are intersecting the Bounds of this part
                            List<SplittingCurve> crossingVertical = new List<SplittingCurve>();
                            List<SplittingCurve> notCrossingVertical = new List<SplittingCurve>();
                            foreach (SplittingCurve v in verticalDivisionCurves)
                            {
                                bool crosses = firstFromBotromBoundingPlane.IsLineBetweenBounds(v.SplitCurve as Line, ref intersects, false);
                                if (crosses)
                                {
                                    if (intersects)
                                    {
                                        crossingVertical.Add(v);
                                    }
                                    else
                                    {
                                        notCrossingVertical.Add(v);
                                    }
                                }
                            }

                            // Create a new vertical curve with right length
                            crossingVertical = crossingVertical.Select(x => new SplittingCurve(totalHeightBoundingPlane.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0)), x.OriginalCurve, x.Tag)).ToList();
                            // Unlike SplitVerticallySecond, both crossing and non-crossing curves
                            // are rebuilt between totalHeightBoundingPlane, so every cut runs the
                            // full height; a curve found in the lowest bay still cuts from the
                            // bottom bound to the top bound.
                            notCrossingVertical = notCrossingVertical.Select(x => new SplittingCurve(totalHeightBoundingPlane.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0)), x.OriginalCurve, x.Tag)).ToList();

                            List<SplittingCurve> vertical2 = new List<SplittingCurve>();
                            vertical2.AddRange(notCrossingVertical);
                            vertical2.AddRange(crossingVertical);

                            XYZ minPoint = null;
                            XYZ maxPoint = null;
                            XYZ min2Point = null;
                            XYZ max2Point = null;

                            // get the most distant points of the sheathing part
                            p.GetMostDistantPointsOfElement(this.FrameHost.Fv.LeftToRight, this.FrameHost.Fv.Normal, this.FrameHost.Fv.BottomToTop,
                                out minPoint, out maxPoint, out min2Point, out max2Point);

                            TwoBoundingPlanes bpPartWidth = new TwoBoundingPlanes()
                            {
                                Plane1 = PlaneUtils.NewPlane(starToEndDirection, minPoint),
                                Plane2 = PlaneUtils.NewPlane(starToEndDirection, maxPoint),
                                Plane1IsBottomOfOriginal = true,
                                Plane2IsTopOfOriginal = true
                            };

                            // Only curves whose start point lies within this part's width are
                            // kept, the same width test as in SplitVerticallySecond.
                            vertical2 = vertical2.Where(x => bpPartWidth.IsPointBetweenBounds(x.SplitCurve.GetEndPoint(0), true)).ToList();

                            if (vertical2.Any())
                            {
                                IList<ElementId> resultPartsIds = new List<ElementId>();

                                SketchPlane sp = Autodesk.Revit.DB.SketchPlane.Create(Doc, PlaneUtils.NewPlane(this.FrameHost.Fv.Normal, this.FrameHost.ParentHost.GetHostObjectOrigin()));
                                PartMaker pm = PartUtils.DivideParts(Doc, partsToDivideIds, resultPartsIds, GetDivisionCurves(vertical2), sp.Id);

                                Doc.RegenerateDocument();

                                // BUILD IN PLACE
                                SetBuildInPlaceForSplitterPart(sheetingPart, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);
                                PartSplittingUtils.SetVerticalGapAndDivisionProfile(pm, sheathingLayout);
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Splits the horizontal parts of a given Revit part into smaller parts.
        /// </summary>
        /// <param name="sheetingPart">The Revit part to be split.</param>
        /// <param name="starToEndDirection">The direction from the start to the end of the part.</param>
        /// <param name="sheathingLayout">The sheathing layout of the part.</param>
        /// <param name="startConnectionSettings">The connection settings for the start of the part.</param>
        /// <param name="endConnectionSettings">The connection settings for the end of the part.</param>
        /// <param name="divisionCurves">The division curves used for splitting the part.</param>
        private void SplitHorizontalySecond(Autodesk.Revit.DB.Part sheetingPart, XYZ starToEndDirection,
            SheathingLayout sheathingLayout, PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            List<SplittingCurve> divisionCurves,
            PartJoinInfo partJoinInfo)
        {
            // Divides the parts that share sheetingPart as topmost parent along horizontal curves,
            // judging each curve against the part's own width bounds rather than against bays.
            bool intersects = false;
            try
            {
                // We need sheeting parts of the Frame Host
                IEnumerable<Autodesk.Revit.DB.Part> wallHostParts = PartUtilities.GetAllParts(this.FrameHost.ParentHost).
                    Where(x => x.GetPartsMostParentPart().Id == sheetingPart.Id);

                // We need the horizontal divisionCurves, which will be used to split sheeting parts
                List<SplittingCurve> horizontalDivisionCurves = divisionCurves.FindAll(x => x.SplitCurve.GetVectorOfCurve().IsVectorsEqualAnySide(this.FrameHost.Fv.LeftToRight));

                // Get how big each part is using XYZ of its Min and Max boundingBox values
                List<PartAndItsBounds> partsAndBounds = new List<PartAndItsBounds>();
                // Bounds are measured for every part before any division, so all parts are judged
                // against the same geometry from before this round.
                foreach (Autodesk.Revit.DB.Part p in wallHostParts)
                {
                    try
                    {
                        XYZ minPoint = null;
                        XYZ maxPoint = null;
                        XYZ min2Point = null;
                        XYZ max2Point = null;

                        // get the most distant points of the sheathing part
                        p.GetMostDistantPointsOfElement(this.FrameHost.Fv.LeftToRight, this.FrameHost.Fv.Normal, this.FrameHost.Fv.BottomToTop,
                            out minPoint, out maxPoint, out min2Point, out max2Point);

                        TwoBoundingPlanes bp = new TwoBoundingPlanes()
                        {
                            Plane1 = PlaneUtils.NewPlane(starToEndDirection, minPoint),
                            Plane2 = PlaneUtils.NewPlane(starToEndDirection, maxPoint),
                            Plane1IsBottomOfOriginal = true,
                            Plane2IsTopOfOriginal = true
                        };
                        partsAndBounds.Add(new PartAndItsBounds(p, bp));
                    }
                    catch { }
                }

                if (sheathingLayout.SplitByParameterOnlyIfCurveIsCrossingOrOnPartBounds)
                {
                    SplitChecker splitChecker = new SplitChecker();
                    // With this option SplitChecker filters the horizontal curves against all part
                    // bounds at once.
                    horizontalDivisionCurves = splitChecker.ProcessDivisionCurves(horizontalDivisionCurves, partsAndBounds.Select(x => x.Bounds).ToList());
                }
                else
                {
                    // all the others, which are not original, override with original, intentionally !!
                    List<SplittingCurve> horizontalDivisionCurvesOriginalOnSingleBound = horizontalDivisionCurves.FindAll(c => IsOriginalOnSingleBound(partsAndBounds, c, sheathingLayout.VerticalGap / 2));
                    // Otherwise a curve whose original reaches both side bounds of one part,
                    // within half the vertical gap, gets its original back as split curve, and
                    // curves that then match are reduced to one by SplittingCurveComparer.
                    // Example: VerticalGap 0.02 gives a tolerance of 0.01.
                    horizontalDivisionCurvesOriginalOnSingleBound.ForEach(x => x.SplitCurve = x.OriginalCurve);
                    horizontalDivisionCurves = horizontalDivisionCurves.Distinct(new SplittingCurveComparer()).ToList();
                }

                foreach (PartAndItsBounds partAndItsBound in partsAndBounds)
                {
                    try
                    {
                        List<ElementId> partsToDivideIds = new List<ElementId>() { partAndItsBound.Part.Id };

                        // Get the horizontal SplittingCurves which are intersecting the Bounds of this part
                        List<SplittingCurve> crossingVertical = new List<SplittingCurve>();
                        List<SplittingCurve> notCrossingVertical = new List<SplittingCurve>();
                        foreach (SplittingCurve v in horizontalDivisionCurves)
                        {
                            // Curves are tested against this part's width bounds; both groups are
                            // then rebuilt to span exactly that width, so a horizontal cut never
                            // runs past the part's sides.
                            bool crosses = partAndItsBound.Bounds.IsLineBetweenBounds(v.SplitCurve as Line, ref intersects, true);
                            if (crosses)
                            {
                                if (intersects)
                                {
                                    crossingVertical.Add(v);
                                }
                                else
                                {
                                    notCrossingVertical.Add(v);
                                }
                            }
                        }

                        // Create a new curve with right length
                        crossingVertical = crossingVertical.Select(x => new SplittingCurve(partAndItsBound.Bounds.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0)), x.OriginalCurve, x.Tag)).ToList();
                        notCrossingVertical = notCrossingVertical.Select(x => new SplittingCurve(partAndItsBound.Bounds.GetLineBetweenBounds(x.SplitCurve.GetEndPoint(0)), x.OriginalCurve, x.Tag)).ToList();

                        List<SplittingCurve> vertical3 = new List<SplittingCurve>();
                        vertical3.AddRange(notCrossingVertical);
                        vertical3.AddRange(crossingVertical);

                        // Parts with no applicable horizontal curve are left whole.
                        if (vertical3.Any())
                        {
                            IList<ElementId> resultPartsIds = new List<ElementId>();

                            SketchPlane sp = Autodesk.Revit.DB.SketchPlane.Create(Doc, PlaneUtils.NewPlane(this.FrameHost.Fv.Normal, this.FrameHost.ParentHost.GetHostObjectOrigin()));
                            PartMaker pm = PartUtils.DivideParts(Doc, partsToDivideIds, resultPartsIds, GetDivisionCurves(vertical3), sp.Id);

                            Doc.RegenerateDocument();

                            // BUILD IN PLACE
                            SetBuildInPlaceForSplitterPart(sheetingPart, starToEndDirection, startConnectionSettings, endConnectionSettings, partJoinInfo);
                            // The horizontal gap and division profile are applied here, where the
                            // vertical methods apply the vertical ones.
                            PartSplittingUtils.SetHorizontalGapAndDivisionProfile(pm, sheathingLayout);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        // Used for HorizontalFirst strategi
        private static bool IsOriginalOnSingleBound(List<PartAndItsBounds> partsAndBounds, SplittingCurve c, double boundOffset)
        {
            // A null list makes the inner call fail on Any; that failure is caught there and the
            // answer is false.
            return IsOriginalOnSingleBound(partsAndBounds?.Select(x => x.Bounds), c, boundOffset);
        }
        /// <summary>
        /// True when the original curve reaches both planes of some bound: first tested exactly
        /// against all bounds, then with boundOffset against only the bounds the original line lies
        /// between. A missing original curve gives false.
        /// </summary>
        private static bool IsOriginalOnSingleBound(IEnumerable<TwoBoundingPlanes> bounds, SplittingCurve c, double boundOffset)
        {
            try
            {
                if (c.OriginalCurve is object)
                {
                    XYZ startPoint = c.OriginalCurve.GetEndPoint(0);
                    XYZ endPoint = c.OriginalCurve.GetEndPoint(1);
                    // Either end may sit on either plane, so the test does not depend on which way
                    // the curve runs.
                    bool onBothPlanes = bounds.Any(x => (startPoint.IsPointOnPlane(x.Plane1) || endPoint.IsPointOnPlane(x.Plane1)) &&
                                              (startPoint.IsPointOnPlane(x.Plane2) || endPoint.IsPointOnPlane(x.Plane2)));
                    if (onBothPlanes)
                    {
                        return true;
                    }
                    else
                    {
                        bool intersectsBothPlanes = false;
                        var boundsAroundLine = bounds.Where(x => x.IsLineBetweenBounds(c.OriginalCurve as Line, ref intersectsBothPlanes, true));
                        if (boundsAroundLine.Any())
                        {
                            return boundsAroundLine.Any(x => (startPoint.IsPointOnPlane(x.Plane1, boundOffset) || endPoint.IsPointOnPlane(x.Plane1, boundOffset)) &&
                                                (startPoint.IsPointOnPlane(x.Plane2, boundOffset) || endPoint.IsPointOnPlane(x.Plane2, boundOffset)));
                        }


                    }
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Sets the build in place for the splitter part.
        /// </summary>
        /// <param name="sheetingPart">The sheeting part.</param>
        /// <param name="starToEndDirection">The start to end direction.</param>
        /// <param name="startConnectionSettings">The start connection settings for the part.</param>
        /// <param name="endConnectionSettings">The end connection settings for the part.</param>
        /// <param name="partJoinInfo">The part join information of the FrameHost.</param>
        public static void SetBuildInPlaceForSplitterPart(Autodesk.Revit.DB.Part sheetingPart, XYZ starToEndDirection,
            PartConnectionSettings startConnectionSettings, PartConnectionSettings endConnectionSettings,
            PartJoinInfo partJoinInfo)
        {
            // Every piece of sheetingPart is inspected face by face; offsettable planar faces at
            // the part's ends decide which connection settings the piece gets. Any exception stops
            // the remaining pieces.
            try
            {
                // Set build in place
                List<Autodesk.Revit.DB.Part> parts = sheetingPart.GetAllParts();

                foreach (Autodesk.Revit.DB.Part p in parts)
                {
                    Autodesk.Revit.DB.Transform trans;
                    // Faces are handled in order and each match overwrites the last, so a piece
                    // with matching faces at both ends keeps the settings of whichever face comes
                    // later.
                    List<Face> footFaces = p.GetFacesAll(out trans);
                    foreach (Face footFace in footFaces)
                    {
                        if (p.CanOffsetFace(footFace) && footFace is PlanarFace)
                        {
                            PlanarFace pf = footFace as PlanarFace;
                            // A planar face has one normal everywhere, so the UV built from the
                            // origin's X and Y does not change the result.
                            XYZ faceNormals = pf.ComputeNormal(new UV(pf.Origin.X, pf.Origin.Y));
                            if (SheatingPartManagerBase.IsFaceOnPartEnds(pf, partJoinInfo))
                            {
                                // A face whose normal points along starToEndDirection takes the
                                // end settings, and one pointing the opposite way takes the start
                                // settings; both set build-in-place and the DPART_EXCLUDED
                                // parameter.
                                if (faceNormals.IsVectorsEqual(starToEndDirection))
                                {
                                    BeamCreator.SetBuildInPlace(p, endConnectionSettings.BuildInPlace);
                                    FramingParameterUtils.SetParameterValue(p, BuiltInParameter.DPART_EXCLUDED, endConnectionSettings.Excluded);
                                }
                                else if (faceNormals.IsVectorsEqual(starToEndDirection.Negate()))
                                {
                                    BeamCreator.SetBuildInPlace(p, startConnectionSettings.BuildInPlace);
                                    FramingParameterUtils.SetParameterValue(p, BuiltInParameter.DPART_EXCLUDED, startConnectionSettings.Excluded);
                                }
                                else
                                {
                                    // Other end faces count only when IsFaceOnPartEndsAndIsVFace
                                    // accepts them and wall mode is on; then the side the normal
                                    // points to, tested with a zero argument, picks end or start
                                    // settings.
                                    if (SheatingPartManagerBase.IsFaceOnPartEndsAndIsVFace(pf, partJoinInfo, starToEndDirection, faceNormals))
                                    {
                                        if (GLOBAL_STATE.IsWall())
                                        {
                                            if (faceNormals.IsVectorPointingToSide(starToEndDirection, 0))
                                            {
                                                BeamCreator.SetBuildInPlace(p, endConnectionSettings.BuildInPlace);
                                                FramingParameterUtils.SetParameterValue(p, BuiltInParameter.DPART_EXCLUDED, endConnectionSettings.Excluded);
                                            }
                                            else if (faceNormals.IsVectorPointingToSide(starToEndDirection.Negate(), 0))
                                            {
                                                BeamCreator.SetBuildInPlace(p, startConnectionSettings.BuildInPlace);
                                                FramingParameterUtils.SetParameterValue(p, BuiltInParameter.DPART_EXCLUDED, startConnectionSettings.Excluded);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// TwoRoundsByPriority comes only from SplitInSingleRound in Split, and
        /// HorizontalAndVerticalTogether is not assigned anywhere in this class.
        /// </summary>
        public enum SplitPriorityMode
        {
            HorizontalAndVerticalTogether = 0,
            HorizontalFirst = 1,
            VerticaFirst = 2,
            TwoRoundsByPriority = 3,
        }
    }
}
