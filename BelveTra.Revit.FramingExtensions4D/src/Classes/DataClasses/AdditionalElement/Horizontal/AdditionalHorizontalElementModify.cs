/*
 * Lets the user edit the additional framing element that a selected stud belongs to, then rebuilds
 * the affected framing of the first frame in the selection. PromptToAdditionalElement finds what
 * the stud belongs to: a horizontal additional group, a vertical or support-stud element, a
 * vertical block or an end segment. It opens a MainWindow dialog set up for that kind. If the
 * dialog is accepted, it persists the frame and runs either a targeted update or a full
 * FramingUpdater.UpdateFrame. The two UpdateSingleHorAdditionalGroup overloads hold the horizontal
 * path: the five-argument one chooses between a targeted and a full update, and the four-argument
 * one performs the targeted rebuild under a progress bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;
using BelveTra.Revit.FramingExtensions4D.Forms;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal
{
    /// <summary>
    /// Модификация дополнительного элемента.
    /// </summary>
    public static class AdditionalHorizontalElementModify
    {
        /// <summary>
        /// Returns Succeeded when an edit is accepted and its update reports success. It also
        /// returns Succeeded when the dialog is closed without accepting. Every other outcome is
        /// Cancelled, including a vertical block the user declines to modify.
        /// </summary>
        public static Result PromptToAdditionalElement(WallAndFrames selectedFrame, Element selectedStud, MultiHostMiscServices.ModifyAdditionalCaptions captions, BeamTypesCahce beamCache, FrameHostType frameHostType)
        {
            try
            {
                // Only Frames[0] is used throughout, so at least one frame with
                // CommonWallFrameInfo is required; otherwise the method goes straight to
                // Cancelled.
                if (selectedFrame != null && selectedFrame.Frames != null && selectedFrame.Frames.Count > 0 && selectedFrame.Frames[0].CommonWallFrameInfo != null)
                {
                    // This generic title is overwritten below for horizontal and vertical
                    // elements; vertical blocks pass their own title to their service.
                    string title = Ac.Mui.Localization.GetString("cChageAdditionalElements");
                    Document doc = selectedStud.Document;
                    string uniqueId = selectedStud.UniqueId;
                    AdditionalElementType additionalElementType;
                    AdditionalElementCreateData hor = null;
                    AdditionalVerticalCreateData additionalVerticalCreateData = null;
                    // The returned object's runtime type picks the branch below, and
                    // additionalElementType is passed on to the vertical dialog's Init.
                    object additionalElement = selectedFrame.Frames[0].FindAdditionalElementByStud(uniqueId, out additionalElementType);
                    if (additionalElement is AdditionalElementCreateData)
                    {
                        hor = (additionalElement as AdditionalElementCreateData);
                        // The clicked element is replaced by the one that
                        // GetMainGroupElementAdditionHorizontal returns for the frame. The dialog
                        // and the later group update therefore work on that element, and the
                        // update uses its GroupUid.
                        hor = AdditionalHorizontalGroupUpdater.GetMainGroupElementAdditionHorizontal(hor, selectedFrame.Frames[0]);
                        title = captions.ModifyAdditionalHorizontal;
                    }
                    else if (additionalElement is AdditionalVerticalCreateData)
                    {
                        additionalVerticalCreateData = (additionalElement as AdditionalVerticalCreateData);
                        title = captions.ModifyAdditionalStud;
                        // For grouped verticals, the dialog opens on the member with the smallest
                        // NumberInGroup. For example, members numbered 2, 0 and 1 lead to the
                        // member numbered 0. A vertical without a GroupUid is edited as found.
                        bool hasGroupUid = !string.IsNullOrWhiteSpace(additionalVerticalCreateData.GroupUid);
                        if (hasGroupUid)
                        {
                            List<AdditionalVerticalCreateData> groupVerticals = selectedFrame.Frames[0].AdditionalElementsManager.Vertical.FindAll((AdditionalVerticalCreateData x) => x.GroupUid == additionalVerticalCreateData.GroupUid);
                            bool severalVerticalsInGroup = groupVerticals.Count > 1;
                            if (severalVerticalsInGroup)
                            {
                                int minNumber = groupVerticals.Min((AdditionalVerticalCreateData x) => x.NumberInGroup);
                                additionalVerticalCreateData = groupVerticals.Find((AdditionalVerticalCreateData x) => x.NumberInGroup == minNumber);
                            }
                            else
                            {
                                // When the group holds only one regular vertical, the same
                                // GroupUid is looked up among the support studs instead.
                                List<AdditionalVerticalAdditionalStudCreateData> groupSupportStuds = selectedFrame.Frames[0].AdditionalElementsManager.VerticalSupportStuds.FindAll((AdditionalVerticalAdditionalStudCreateData x) => x.GroupUid == additionalVerticalCreateData.GroupUid);
                                bool severalSupportStudsInGroup = groupSupportStuds.Count > 1;
                                if (severalSupportStudsInGroup)
                                {
                                    int minNumber = groupSupportStuds.Min((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup);
                                    // A support stud is stored in the vertical variable, and the
                                    // assignment compiles because it derives from
                                    // AdditionalVerticalCreateData. The type check before the
                                    // short update later routes it to the support-stud updater.
                                    additionalVerticalCreateData = groupSupportStuds.Find((AdditionalVerticalAdditionalStudCreateData x) => x.NumberInGroup == minNumber);
                                }
                                // The support-stud caption is used if even one support stud shares
                                // the GroupUid. With exactly one, the element being edited stays
                                // the vertical found first.
                                bool anySupportStudInGroup = groupSupportStuds.Any<AdditionalVerticalAdditionalStudCreateData>();
                                if (anySupportStudInGroup)
                                {
                                    title = captions.ModifyAdditionalSupportStud;
                                }
                            }
                        }
                    }
                    else if (additionalElement is AdditionalVerticalBlock.AdditionalVerticalBlock)
                    {
                        // Vertical blocks are edited and updated entirely by their own service,
                        // and this method returns as soon as it finishes.
                        bool blockModified = AdditionalVerticalBlock.AdditionalVerticalBlockServices.Modify(additionalElement as AdditionalVerticalBlock.AdditionalVerticalBlock, selectedFrame, beamCache, doc, Ac.Mui.Localization.GetString("cChageVerticalBlockElements"));
                        if (blockModified)
                        {
                            return Result.Succeeded;
                        }
                        return Result.Cancelled;
                    }
                    if (additionalElement != null)
                    {
                        bool succeeded = false;
                        // The updater is taken before the dialog opens and is reused for
                        // persisting and updating after it closes.
                        FramingUpdater updaterForFrame = FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost, selectedFrame.Frames[0]);
                        MainWindow mainWindow = new MainWindow(frameHostType);
                        if (hor != null)
                        {
                            mainWindow.Init(hor, selectedFrame.Frames[0], doc, 99, beamCache, FormShowReason.ModifyInstanceConfiguration);
                        }
                        else
                        {
                            mainWindow.Init(additionalVerticalCreateData, selectedFrame.Frames[0], doc, 999, beamCache, true, additionalElementType, true);
                        }
                        mainWindow.SetTitle(title, doc, selectedFrame.Frames[0], null);
                        // Computed before the dialog opens, so it reflects the framing as it was
                        // before the edit. It counts as splitting when horizontals split vertical
                        // free noggings or any stud split instance exists.
                        bool anyStudSplit = VerticalFreeNoggingsFromHorSplitter.HasSplitingHorizontals(selectedFrame.Frames[0]) || selectedFrame.Frames[0].SplitsOfFrame.StudSplits.Splits.Any<StudSplitInstance>();
                        // Together with the global short-update setting, this flag decides later
                        // whether the horizontal group can use a targeted update. For example, any
                        // existing stud split forces a full frame update.
                        bool horAdditionalIsSplittingStudsPriorToModify = hor != null && hor.SplitCrossedStuds || anyStudSplit;
                        if (hor != null)
                        {
                            // The dialog gets a delegate that repeats the same Init call with the
                            // same arguments used above.
                            mainWindow.ShowDialogModifyAdditional(delegate
                            {
                                mainWindow.Init(hor, selectedFrame.Frames[0], doc, 99, beamCache, FormShowReason.ModifyInstanceConfiguration);
                            });
                        }
                        else
                        {
                            mainWindow.ShowDialogModifySupportStud(delegate
                            {
                                mainWindow.Init(additionalVerticalCreateData, selectedFrame.Frames[0], doc, 999, beamCache, true, additionalElementType, true);
                            });
                        }
                        // A null DialogResult is treated the same as a declined dialog.
                        bool dialogResult = mainWindow.DialogResult ?? false;
                        if (dialogResult)
                        {
                            // The edited configuration is written to the host on the updater's
                            // main layer before any rebuild starts.
                            selectedFrame.Frames[0].PersistOn(selectedFrame.FrameHost, updaterForFrame.MainLayer);
                            if (hor != null)
                            {
                                try
                                {
                                    UpdateSingleHorAdditionalGroup(updaterForFrame, hor, selectedFrame.Frames[0], selectedFrame.FrameHost, horAdditionalIsSplittingStudsPriorToModify);
                                    succeeded = (Progress.IsShown && Progress.WasTerminatedByUser);
                                }
                                finally
                                {
                                    // The progress bar may have been started inside the update, so
                                    // it is closed here even if the update throws.
                                    if (Progress.IsShown)
                                    {
                                        Progress.Hide(true);
                                    }
                                }
                            }
                            else if (additionalVerticalCreateData != null)
                            {
                                try
                                {
                                    // When short updates are enabled, only the edited vertical
                                    // element is rebuilt; otherwise the whole frame is updated, as
                                    // at 171.
                                    bool useShortUpdateWerePossible = GLOBAL_SETTINGS.UseShortUpdateWerePossible;
                                    if (useShortUpdateWerePossible)
                                    {
                                        // The progress bar is opened here and closed in the
                                        // finally block below.
                                        FramingUpdater.StartProgress(true, "", false);
                                        Progress.SetComment(Ac.Mui.Localization.GetString("messageUpdatingAdditionalElements"));
                                        // The updater is initialised with the frame before the
                                        // targeted updaters read its _frameManager and opening
                                        // boxes.
                                        updaterForFrame.Init(selectedFrame.Frames[0]);
                                        // A support stud uses the support-stud group updater; any
                                        // other vertical uses AdditionalStudUpdater with the same
                                        // opening-box inputs.
                                        bool isSupportStud = additionalVerticalCreateData is AdditionalVerticalAdditionalStudCreateData;
                                        if (isSupportStud)
                                        {
                                            new AdditionalVerticalSupportStudGroupUpdater(updaterForFrame).UpdateSingleAdditionalVerticalSupportStudAdditionalElement(additionalVerticalCreateData as AdditionalVerticalAdditionalStudCreateData, FrameBoxes.GetOpeningBoxesNoHeightWidth(updaterForFrame._frameManager), updaterForFrame.GetOpeningBoxesFromElements(true));
                                        }
                                        else
                                        {
                                            new AdditionalStudUpdater(updaterForFrame._frameManager.FrameHost.Document).UpdateSingleAdditionalVerticalAdditionalElement(updaterForFrame, additionalVerticalCreateData, selectedFrame.Frames[0], updaterForFrame._frameManager, FrameBoxes.GetOpeningBoxesNoHeightWidth(updaterForFrame._frameManager), updaterForFrame.GetOpeningBoxesFromElements(true));
                                        }
                                        // When no segment was created, the null-conditional skips
                                        // the loop. Otherwise, each created beam receives the
                                        // frame's current layer width.
                                        additionalVerticalCreateData.CreatedSegment?.GetAllBeams(doc).ForEach(delegate (FamilyInstance x)
                                        {
                                            BeamCreator.SetCurentLayerWidth(x, selectedFrame.Frames[0].GetCurrentLayerWidth());
                                        });
                                        // The frame is persisted a second time so that the results
                                        // of the targeted update are stored on the host.
                                        selectedFrame.Frames[0].PersistOn(selectedFrame.FrameHost, updaterForFrame.MainLayer);
                                        succeeded = (Progress.IsShown && Progress.WasTerminatedByUser);
                                    }
                                    else
                                    {
                                        succeeded = updaterForFrame.UpdateFrame(selectedFrame.Frames[0], true, null, false, null, false);
                                    }
                                }
                                finally
                                {
                                    if (Progress.IsShown)
                                    {
                                        Progress.Hide(true);
                                    }
                                }
                            }
                            else
                            {
                                succeeded = updaterForFrame.UpdateFrame(selectedFrame.Frames[0], true, null, false, null, false);
                            }
                            if (succeeded)
                            {
                                return Result.Succeeded;
                            }
                        }
                        else
                        {
                            // Closing the dialog without accepting leaves the model untouched, and
                            // the method still reports Succeeded.
                            return Result.Succeeded;
                        }
                        return Result.Cancelled;
                    }
                    int intRes;
                    // Reached only when the stud belongs to no additional element; the stud is
                    // then checked against the frame's end segments.
                    EndFrameSegment endFrameSegment = selectedFrame.Frames[0].FindEndSegmentByStud(uniqueId, out intRes);
                    bool isEndSegmentStud = endFrameSegment != null;
                    if (isEndSegmentStud)
                    {
                        bool endSegmentSucceeded = false;
                        FramingUpdater updaterForFrame2 = FramingUpdater.GetUpdaterForFrame(selectedFrame.FrameHost, selectedFrame.Frames[0]);
                        MainWindow mainWindow2 = new MainWindow(frameHostType);
                        mainWindow2.Init(endFrameSegment, selectedFrame.Frames[0], doc, 4, beamCache);
                        // The end-segment dialog uses a fixed width and hides the configuration
                        // grid and border, so only the segment settings are shown.
                        mainWindow2.Width = 1065.0;
                        mainWindow2.configGrid.Visibility = Visibility.Collapsed;
                        mainWindow2.configBorder.Visibility = Visibility.Collapsed;
                        mainWindow2.ShowDialog();
                        bool dialogResult2 = mainWindow2.DialogResult ?? false;
                        if (dialogResult2)
                        {
                            selectedFrame.Frames[0].PersistOn(selectedFrame.FrameHost, updaterForFrame2.MainLayer);
                            // End segments have no targeted update path; after persisting, the
                            // whole frame is rebuilt.
                            endSegmentSucceeded = updaterForFrame2.UpdateFrame(selectedFrame.Frames[0], true, null, false, null, false);
                            if (endSegmentSucceeded)
                            {
                                return Result.Succeeded;
                            }
                        }
                        else
                        {
                            return Result.Succeeded;
                        }
                        return Result.Cancelled;
                    }
                }
            }
            catch
            {
            }
            // Reached when the selection has no usable frame, when the stud matches neither an
            // additional element nor an end segment, or after any exception swallowed by the empty
            // catch.
            return Result.Cancelled;
        }

        /// <summary>
        /// Обновление группы дополнительных элементов при добавлении/удалении/модификации стоек группы.
        /// </summary>
        /// <param name="framingUpdater">Инициализированный апдейтер модели каркаса.</param>
        /// <param name="hor">Группа дополнительных элементов, которую необходимо обновить.</param>
        /// <param name="frame">Каркас.</param>
        /// <param name="frameHost">Элемент хоста.</param>
        /// <param name="horAdditionalIsSplittingStudsPriorToModify">Флаг, указывающий, что до модификации стойки сплитились.</param>
        public static void UpdateSingleHorAdditionalGroup(FramingUpdater framingUpdater, AdditionalElementCreateData hor, TotalFrame frame, FramingHost frameHost, bool horAdditionalIsSplittingStudsPriorToModify)
        {
            // A targeted update is used only when nothing was split before the edit and the global
            // short-update setting is on. For example, with the setting on but SplitCrossedStuds
            // set before the edit, the full UpdateFrame runs instead.
            bool useShortUpdate = !horAdditionalIsSplittingStudsPriorToModify && GLOBAL_SETTINGS.UseShortUpdateWerePossible;
            if (useShortUpdate)
            {
                UpdateSingleHorAdditionalGroup(framingUpdater, hor, frame, frameHost);
                // After the targeted rebuild, every beam of the group, fetched with the true flag,
                // receives the frame's current layer width.
                hor.GetAllBeams(frameHost.Document, true).ForEach(delegate (FamilyInstance x)
                {
                    BeamCreator.SetCurentLayerWidth(x, frame.GetCurrentLayerWidth());
                });
            }
            else
            {
                // The full update rebuilds the frame, so the layer-width loop above is not applied
                // on this path.
                framingUpdater.UpdateFrame(frame, true, null, false, null, false);
            }
        }
    
        /// <summary>
        /// Обновление группы дополнительных элементов при добавлении/удалении/модификации стоек группы.
        /// </summary>
        /// <param name="framingUpdater">Инициализированный апдейтер модели каркаса.</param>
        /// <param name="hor">Группа дополнительных элементов, которую необходимо обновить.</param>
        /// <param name="frame">Каркас.</param>
        /// <param name="frameHost">Элемент хоста.</param>
        public static void UpdateSingleHorAdditionalGroup(FramingUpdater framingUpdater, AdditionalElementCreateData hor, TotalFrame frame, FramingHost frameHost)
        {
            // Opens its own progress bar and closes it in the finally block. The caller's finally
            // block checks Progress.IsShown, so it does not hide the bar a second time.
            try
            {
                FramingUpdater.StartProgress(true, "", false);
                Progress.SetComment(Ac.Mui.Localization.GetString("messageUpdatingAdditionalElements"));
                // The group is rebuilt by its GroupUid, so every element in that group is
                // regenerated, not just the passed instance.
                new AdditionalHorizontalGroupUpdater(framingUpdater).UpdateSingleAdditionalHorizontalAdditionalElement(hor.GroupUid, frame, framingUpdater._frameManager, FrameBoxes.GetOpeningBoxesNoHeightWidth(framingUpdater._frameManager));
                bool splitCrossedStuds = hor.SplitCrossedStuds;
                // When the group splits crossed studs, the vertical free noggings are regenerated
                // from fresh opening boxes. Opening and vertical-block protection bounds are set
                // first, because the nogging update runs after them.
                if (splitCrossedStuds)
                {
                    List<OrientedXYZBox> openingBoxes = Bounding.OrientedXyzBoxUtils.GetOpeningBoxes(framingUpdater._frameManager.Frame, framingUpdater._frameManager.FrameHost.Document, false, true, true, false, null);
                    framingUpdater._frameManager.ProtectionBounds.SetOpeningElementBoxes(openingBoxes, null, null);
                    framingUpdater._frameManager.ProtectionBounds.SetVerticalBlockBoxes(frame, frameHost.Document);
                    new UpdateNoggingsProcessManager(framingUpdater).UpdateVerticalFreeNoggings(openingBoxes, new List<Bounding.OrientedBoundingBoxFromElements>());
                    // Marks are reassigned for the regenerated vertical free nogging studs so they
                    // match the new noggings.
                    framingUpdater.GetFrameMarker().SetFramingMark(frame.VerticalFreeNoggingManager, StudType.VerticalFreeNoggingStud);
                }
                // The frame is persisted after the rebuild, and before the progress bar is closed.
                frame.PersistOn(frameHost, framingUpdater.MainLayer);
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }
        }
    }
}
