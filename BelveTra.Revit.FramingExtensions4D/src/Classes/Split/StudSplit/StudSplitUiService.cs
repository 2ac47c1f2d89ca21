/*
 * Runs the stud split commands: splitting selected studs of one frame with a settings dialog,
 * removing existing splits, and auto-splitting one frame or every frame in the project. The
 * interactive path selects studs, rejects selections that span frames or lie on arc hosts, loads
 * the frame's default settings and shows the dialog. It then registers each selected stud with a
 * StudSplitter and lets the frame's updater rebuild the frame. The fields _frame, _selectedStud
 * and _splitSettings are set by PromptToSplitStud and then read by the dialog callbacks. That is
 * why picking a reference element from the dialog only works once PromptToSplitStud has set those
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.Revit.WPFStyles.Base;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Split.StudSplit
{
    public class StudSplitUiService
    {
        private readonly UIDocument _uiDoc;
        private readonly string _formCaption;
        private MainWindow _form;
        private SplitStudSettingsVm _splitStudSettingsVm;
        private TotalFrame _frame;
        private FamilyInstance _selectedStud;
        private StudSplitSettings _splitSettings = new StudSplitSettings();

        public StudSplitUiService(UIDocument uiDoc, string formCaption)
        {
            _uiDoc = uiDoc;
            _formCaption = formCaption;
        }

        public Result PromptToSplitStud()
        {
            var studs = WallStudSelectionManager.GetSelectedStudsWithFramePairs(_uiDoc, new StudSelectionFilter(), FramingLocalizationUtils.GetString("messageSelectStud"));
            // Each entry pairs a frame host with the frames containing the picked studs, so a
            // second entry, or a second frame in any entry, means the studs belong to different
            // frames.
            if (studs.Count > 1 || studs.Any(x => x.StudsInFrames.Count > 1))
            {
                MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageElementsFromDifferentFramesSelected"));
                return Result.Cancelled;
            }
            // With an empty selection this ends up null and the command is cancelled below.
            _frame = studs?.FirstOrDefault()?.StudsInFrames?.FirstOrDefault()?.Item2;
            // Studs on arc hosts are not split here; they fall through to Cancelled.
            if (_frame != null && !studs.FirstOrDefault().FrameHost.IsArc())
            {
                var allSelectedStyds = studs.FirstOrDefault().StudsInFrames.FirstOrDefault().Item1;
                // The first stud seeds _selectedStud so that RecalculateOffset, reachable from the
                // dialog, has a stud to measure from.
                _selectedStud = allSelectedStyds.FirstOrDefault();
                // _splitSettings now refers to the object DefaultSplitSettings returns, and
                // RecalculateOffset writes Offset into that same object.
                _splitSettings = _frame.SplitsOfFrame.StudSplits.DefaultSplitSettings;
                var userAccepted = LetUserModifySplitSettings(_splitSettings);
                if (userAccepted)
                {
                    foreach (var stud in allSelectedStyds)
                    {
                        // Kept in the field as well, since the loop reads the stud through
                        // _selectedStud.
                        _selectedStud = stud;
                        var verticalStud = _frame?.FindVerticalSegmentByBeamUid(_selectedStud.UniqueId);
                        // Studs with no vertical segment found in the frame are skipped without
                        // any message.
                        if (verticalStud != null)
                        {
                            // The stud's number within its segment is stored on the segment before
                            // it is handed to the splitter.
                            verticalStud.TMP_TAG2 = _frame.GetBeamNumberInSegment(_selectedStud.UniqueId, _uiDoc.Document);
                            var splitter = new StudSplitter(_frame, _uiDoc.Document);
                            // Every stud is registered with the same settings object, so all of
                            // them get the same split layout.
                            splitter.AddStudToSplitedStuds(verticalStud, _splitSettings);
                        }
                    }
                    // A true result from UpdateFrame is reported as Cancelled; false counts as
                    // success.
                    if (FramingUpdater.GetUpdaterForFrame(studs.FirstOrDefault().FrameHost, _frame).UpdateFrame(_frame))
                    {
                        return Result.Cancelled;
                    }
                    else
                    {
                        return Result.Succeeded;
                    }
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

        public Result PromptToDeleteStudSplit()
        {
            var studFilter = new StudSelectionFilter();
            // Wraps the plain stud filter so that only studs already produced by a split can be
            // picked.
            var splittedStudFilter = new SplitedStudSelectionFilter(studFilter);
            var studs = WallStudSelectionManager.GetSelectedStudsWithFramePairs(_uiDoc, splittedStudFilter, FramingLocalizationUtils.GetString("messageSelectStud"));
            foreach (var item in studs)
            {
                // Only the first frame of each host entry is processed.
                _frame = item.StudsInFrames?.FirstOrDefault()?.Item2;
                if (_frame != null)
                {
                    var allSelectedStyds = item.StudsInFrames.FirstOrDefault().Item1;
                    // Tracks whether any split was removed, so frames where nothing matched are
                    // not updated.
                    bool changed = false;
                    foreach (var stud in allSelectedStyds)
                    {
                        // Maps the split stud instance back to its original vertical segment and
                        // returns the segment uid through segUid; null means the stud is not
                        // recognised as a split piece.
                        var vFrBeam = VerticalFreeNoggingsFromHorSplitter.GetVerticalOriginalSegmentFromSplitedStudInstaceUid(_frame, _uiDoc.Document, stud.UniqueId, out string segUid);
                        if (vFrBeam != null)
                        {
                            changed = true;
                            _frame.SplitsOfFrame.StudSplits.RemoveAllSplitsForOriginalStud(StudSplitter.GetStudSegmentUid(vFrBeam), segUid);
                        }
                    }
                    if (changed)
                    {
                        if (FramingUpdater.GetUpdaterForFrame(item.FrameHost, _frame).UpdateFrame(_frame))
                        {
                            // Returning here skips any remaining host entries; frames already
                            // updated keep their changes.
                            return Result.Cancelled;
                        }
                    }
                }
            }
            return Result.Succeeded;
        }

        public Result AutoSplitStudsOfFrame()
        {
            try
            {
                var wallFrames = WallStudSelectionManager.GetSingleFrameFromStud(_uiDoc);
                // A null result is treated like an arc host, so it falls through to Cancelled.
                if (!(wallFrames?.IsArc() ?? true))
                {
                    TotalFrame frame = wallFrames.Frames.First();
                    // Only the first frame of the host is split; any exception in this block also
                    // ends as Cancelled.
                    var splitter = new AllFrameStudSplitter(frame, wallFrames.FrameHost, splittedHorSegmentsOnly: true);
                    splitter.Split();
                    return Result.Succeeded;
                }
            }
            catch
            {

            }
            return Result.Cancelled;
        }

        public static Result AutoSplitAllFramesStuds(UIDocument uiDoc)
        {
            try
            {
                string caption = FramingLocalizationUtils.GetString("globalCaptionAutoSplittingFrames");
                // The progress window is shown before the frames are collected, so the collection
                // step also shows a status.
                Progress.Show(caption, executeCancel: true);
                ProgressUtilities.SetStatus(FramingLocalizationUtils.GetString("globalCaptionCollectingFrames"));
                Progress.ShowCancelButton();
                List<WallAndFrames> allFramesGrouped = AllProjectFrames.GetAllProjectFramesGroupedByHost(uiDoc.Document);
                // This 1-based counter runs across all hosts and feeds the title, e.g. "caption. 3
                // of 10".
                int id = 1;
                int allFramesCount = allFramesGrouped.Sum(x => x.Frames.Count);
                bool changed = false;
                // The user confirms based on the total frame count; if they decline, the method
                // still returns Succeeded.
                var userAccepted = AutoPlateSplitter.UserAllowsToContinue(allFramesCount);
                if (userAccepted)
                {
                    ProgressUtilities.SetStatus(caption);
                    foreach (var hostFrames in allFramesGrouped)
                    {
                        // The changed flag passed in becomes true after the first arc host has
                        // been met.
                        if (!hostFrames.IsArc(changed))
                        {
                            foreach (TotalFrame fr in hostFrames.Frames)
                            {
                                Progress.SetTitle(string.Format("{0}. {1} of {2}", caption, id++, allFramesCount));

                                var splitter = new AllFrameStudSplitter(fr, hostFrames.FrameHost, splittedHorSegmentsOnly: true);
                                var frameRes = splitter.Split();
                                // A true result from Split stops the whole run with Cancelled;
                                // frames committed earlier stay committed.
                                if (frameRes)
                                {
                                    return Result.Cancelled;
                                }
                                else
                                {
                                    // Each frame is committed as soon as it is split, rather than
                                    // once at the end.
                                    GlobalTransaction.CommitTransactionWallPlus();
                                }
                            }
                        }
                        else
                        {
                            changed = true;
                        }
                    }
                }
            }
            catch
            {
                // Any exception ends the run as Failed; the finally block still hides the progress
                // window on every return path.
                return Result.Failed;
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
            return Result.Succeeded;
        }

        private bool LetUserModifySplitSettings(StudSplitSettings splitSettings)
        {
            try
            {
                // A new window is built on each call, and InitForm assigns _splitStudSettingsVm
                // from it.
                _form = new MainWindow(GLOBAL_STATE.FRAME_HOST_TYPE);
                this.InitForm(splitSettings);
                _form.buttonCancel.Content = Localization.GetString("globalCaptionClose");
                _form.SetTitle(_formCaption);
                _form.configGrid.Visibility = System.Windows.Visibility.Collapsed;
                _form.configBorder.Visibility = System.Windows.Visibility.Collapsed;
                _form.Width = 770;
                _form.Height = 370;
                try
                {
                    // If the "pickElementToOffsetFrom" rule parameter exists and supports a
                    // command, its button is wired to the pick-and-recalculate flow; a failure
                    // here still lets the dialog open.
                    var pickElementToOffsetFromPar = _splitStudSettingsVm.RuleParameters.FindParameter("pickElementToOffsetFrom") as RuleParameterExtendedWithCommand;
                    if (pickElementToOffsetFromPar != null)
                    {
                        pickElementToOffsetFromPar.Command = new RelayCommandWithRS((param) => this.CommandClickedPickElementAdditionalHorizontal(), param => true);
                    }
                }
                catch
                {

                }
                _form.ShowDialog();
                // Only an explicit true DialogResult counts as accepted; the rule-parameter values
                // are applied before returning. Close, cancel or any exception gives false.
                if (_form.DialogResult.HasValue && _form.DialogResult.Value)
                {
                    _splitStudSettingsVm.UpdateFromRuleParameters(_uiDoc.Document);
                    return _form.DialogResult.Value;
                }
            }
            catch
            {

            }
            return false;
        }

        private void InitForm(StudSplitSettings splitSettings)
        {
            // Each call replaces _splitStudSettingsVm through the out parameter, so after the form
            // is re-initialised the old view model is no longer used.
            _form.Init(splitSettings,
                        _frame,
                        _uiDoc.Document,
                        99,
                        FormShowReason.ModifyTypeBeforePlacingInstanceConfiguration,
                        _formCaption,
                        out _splitStudSettingsVm);
        }

        private void CommandClickedPickElementAdditionalHorizontal()
        {
            try
            {
                // The dialog is hidden so the user can pick in the model. The current
                // rule-parameter values are applied first, because the form is then rebuilt from
                // _splitSettings and shown again modally.
                _form.Visibility = System.Windows.Visibility.Hidden;
                _splitStudSettingsVm.UpdateFromRuleParameters(_uiDoc.Document);
                this.SelectElementRecalculateOffset();
                InitForm(_splitSettings);
                _form.ShowDialog();
            }
            catch
            {

            }
        }

        public void SelectElementRecalculateOffset()
        {
            try
            {
                // The selection filter is built from the frame's left-to-right vector; if the user
                // cancels, selection is null and Offset is left unchanged.
                var selection = SelectionUtils.PromptUserToSelectInModel(
                                _uiDoc,
                                ObjectType.Element,
                                new LocationLineByVectorSelectionFilter(_frame.CommonWallFrameInfo.FrameV.LeftToRight),
                                FramingLocalizationUtils.GetString("globalCaptionSelectLineBasedElement"),
                                allowCancel: true);
                if (selection != null)
                {
                    RecalculateOffset(
                            selection.GetLocationCurveLineAsCopy());
                }
            }
            catch
            {

            }
        }

        private void RecalculateOffset(Line selectedLineToRecalculateFrom)
        {
            try
            {
                // The base point depends on the array direction, so the offset is measured from
                // the same end the split array starts from.
                var meausrePoint = StudSplitter.GetMeasureBasePoint(_selectedStud, _frame, out _, _splitSettings.ArrayDirection);
                // If no base point can be found, Offset is left unchanged.
                if (meausrePoint != null)
                {
                    // The picked line is made unbound so that the projection works even when the
                    // base point lies beyond the element's ends.
                    var projLine = LineUtils.MakeLineUnbound(selectedLineToRecalculateFrom);
                    var meashurePointProjOnLine = ProjectionUtils.GetPointProjected(projLine, meausrePoint);
                    var distToLineFromBaseFromSign = PointUtils.GetDistanceInVerctorWithSign(meausrePoint, meashurePointProjOnLine, _frame.CommonWallFrameInfo.FrameV.BottomToTop);
                    // For arrays started from the top, the distance is measured along the reversed
                    // bottom-to-top vector, so its sign follows the array direction.
                    if (ArrayFromTopBottomUtils.IsFromTop(_splitSettings.ArrayDirection))
                    {
                        distToLineFromBaseFromSign = PointUtils.GetDistanceInVerctorWithSign(meausrePoint, meashurePointProjOnLine, _frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate());
                    }
                    // For example, a signed distance of 3 with OffsetFromSelectedElement 0.5 gives
                    // an Offset of 3.5.
                    _splitSettings.Offset = distToLineFromBaseFromSign + _splitSettings.OffsetFromSelectedElement;
                }
            }
            catch
            {

            }
        }
    }
}
