/*
 * Applies one set of opening settings, chosen in a single dialog, to many framed openings across
 * one or more hosts. GetMultipleOpeningsMultiPickAndMainFrames collects the openings from the
 * current selection or by repeated picks, groups them by host and pairs each group with that
 * host's frame for one layer type, asking the user through PickLayerType when several types are
 * shared. PromptToChangeOpeningParameters opens the modify dialog for the first opening of the
 * first group. On OK it copies the edited settings onto every opening it finds and updates each
 * one through OpeningModifyer.UpdateSingleOpening under one progress display that it starts
 * itself.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Util;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ac.ProgressBar;
using BelveTra.Revit.FramingExtensions4D.Forms;
using BelveTra.ElementUtils.ReflectionUtils;
using BelveTra.Common.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Common;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.AdditionalOpeningUpdaters
{
    public class MultipleOpeningModifyer
    {
        private readonly UIDocument _uiDoc;

        public MultipleOpeningModifyer(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
        }

        /// <summary>
        /// Returns Succeeded when nothing is picked or the dialog is not confirmed. Otherwise it
        /// returns the result of the last opening updated, or Cancelled as soon as one update is
        /// cancelled, which skips all remaining openings. Any exception is swallowed, and whatever
        /// res holds at that moment is returned.
        /// </summary>
        public Result PromptToChangeOpeningParameters(BeamTypesCahce beamCache)
        {
            Result res = Result.Succeeded;
            try
            {
                var multiSelect = GetMultipleOpeningsMultiPickAndMainFrames(_uiDoc);
                // The selection is cleared right after it is read, so the next run finds it empty
                // and prompts for picks instead of reusing it.
                SelectionUtils.ClearSelection(_uiDoc);

                if (multiSelect.Any())
                {
                    // Only the first opening of the first group sets up the dialog; its edited
                    // settings become the template that is later copied onto every found opening,
                    // including itself.
                    var selected = multiSelect.First();

                    var dialogFrame = selected.Item2.Frames.First();

                    var host = selected.Item2.FrameHost;

                    var openingToShowConfig = dialogFrame.SearchOpening(selected.Item1.First().UniqueId, host);

                    // The total across all groups feeds the status text. With groups of 3 and 2
                    // openings it is 5, shown as 1/5 through 5/5. count advances for every
                    // element, even when its opening is not found.
                    int numberOfUpdates = multiSelect.Sum(x => x.Item1.Count);

                    var wnd = OpeningModifyer.ShowModifyOpeningForm(openingToShowConfig, dialogFrame, _uiDoc.Document, beamCache);

                    if (wnd.DialogResult.HasValue && wnd.DialogResult.Value)
                    {
                        var count = 1;

                        // Progress is started once here; UpdateSingleOpening is called with
                        // startProgress false so it only sets its comment on this display, and the
                        // finally block hides it.
                        FramingUpdater.StartProgress(true, Localization.GetString("messageUpdatingFrameOpenings"), true);
                        foreach (var sel in multiSelect)
                        {
                            var frame = sel.Item2.Frames.First();
                            var hostFr = sel.Item2.FrameHost;
                            // One FramingUpdater serves all openings of the same host group.
                            var framingUpdater = new FramingUpdater(hostFr, frame);
                            foreach (var opId in sel.Item1)
                            {
                                Progress.SetStatus($"{count++}/{numberOfUpdates}");
                                var foundOp = frame.SearchOpening(opId.UniqueId, hostFr);
                                if (foundOp != null)
                                {
                                    GlobalTransaction.CommitTransactionWallPlus();
                                    // The header types and header flags are not taken from the
                                    // settings here; the next block sets them from the template's
                                    // OpeningHeader and TopSupportHeader objects.
                                    ReflectionUtils.CopyBaseClassValuesToDerivedClass<DefaultOpeningFrameInfoBase, DefaultOpeningFrameInfoBase>(openingToShowConfig.OpeningSettings, foundOp.OpeningSettings);
                                    // An exception here, such as a NullReferenceException when
                                    // either header object is null, is swallowed, and the opening
                                    // keeps the header values it had after the copy.
                                    try
                                    {
                                        foundOp.OpeningSettings.HeaderType = openingToShowConfig.OpeningHeader.HeaderType;
                                        foundOp.OpeningSettings.TopSupportHeaderType = openingToShowConfig.TopSupportHeader.HeaderType;
                                        foundOp.OpeningSettings.HeaderIsSkylightLike = openingToShowConfig.OpeningHeader.IsSkylightLike;
                                        foundOp.OpeningSettings.HeaderRotateBySlope = openingToShowConfig.OpeningHeader.RotateBySlope;
                                    }
                                    catch
                                    {
                                    }
                                    // ApplyDefault gets the opening with its merged settings
                                    // before the opening is rebuilt with them.
                                    FrameOpeningSettingsApplier.ApplyDefault(foundOp, foundOp.OpeningSettings, _uiDoc.Document, frame);
                                    res = OpeningModifyer.UpdateSingleOpening(foundOp, frame, hostFr, framingUpdater, false);

                                    if (res == Result.Cancelled)
                                    {
                                        return res;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide(true);
                }
            }

            return res;
        }

        /// <summary>
        /// Returns one tuple per host: the host's picked openings, re-read from the document by id
        /// with nulls dropped, paired with the WallAndFrames for the chosen layer type. Hosts whose
        /// frame is null or has no frames are left out. An empty list means nothing was picked, the
        /// layer choice was cancelled, no host had frames, or an exception was swallowed.
        /// </summary>
        public static List<Tuple<List<Element>, WallAndFrames>> GetMultipleOpeningsMultiPickAndMainFrames(UIDocument uiDoc)
        {
            var result = new List<Tuple<List<Element>, WallAndFrames>>();
            try
            {
                ISelectionFilter selFilter = new OpeningSelectionFilter();
                // A non-empty current selection is used as it is, without prompting.
                var selected = SelectionUtils.GetElementsFromSelection(uiDoc, selFilter);

                if (!selected.Any())
                {
                    Element element;
                    // Each pick adds one opening; the loop ends only when the prompt returns null.
                    do
                    {
                        element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, selFilter, Localization.GetString("messageSelectMultiOpening"), true);
                        if (element != null)
                        {
                            selected.Add(element);
                        }
                    }
                    while (element != null);
                }

                if (selected.Any())
                {
                    // GroupBy is deferred, so the host lookup runs again each time grouped is
                    // enumerated, which happens twice below.
                    var grouped = selected.GroupBy(x => WallStudSelectionManager.GetFramedHostObjectFromOpening(uiDoc.Document, x).Id);

                    var typesAvailable = new List<List<FrameLayerType>>();

                    foreach (var gr in grouped)
                    {
                        typesAvailable.Add(TotalFrameUtils.GetFramedLayers(new FramingHost(CollectorUtils.GetElement(uiDoc.Document, gr.Key))));
                    }

                    var layersCommon = CollectionUtils.GetCommonList(typesAvailable);
                    // When GetCommonList yields no types, Frame is used, so a single type is
                    // always available to choose.
                    if (!layersCommon.Any())
                    {
                        layersCommon.Add(FrameLayerType.Frame);
                    }

                    var type = layersCommon.FirstOrDefault();

                    // A single common type is used directly; the user is asked only when two or
                    // more are shared.
                    if (layersCommon.Count > 1)
                    {
                        type = PickLayerType(layersCommon);
                    }

                    // PickLayerType returns INVALID when the choice is cancelled or fails, and
                    // that leaves the result empty.
                    if (type != FrameLayerType.INVALID)
                    {
                        foreach (var gr in grouped)
                        {
                            // The chosen layer type is mapped through
                            // ConfigurationTypeToFrameLayerTypeMapper, so every host is paired
                            // with its frame for that same layer.
                            var frame = WallAndFrames.GetFrame(new FramingHost(CollectorUtils.GetElement(uiDoc.Document, gr.Key)), FramingCommonQualifiction.ConfigurationTypeToFrameLayerTypeMapper.MapTo(type));
                            if (frame != null && frame.Frames.Any())
                            {
                                result.Add(new Tuple<List<Element>, WallAndFrames>(gr.Select(x => CollectorUtils.GetElement(uiDoc.Document, x.Id)).Where(x => x != null).ToList(), frame));
                            }
                        }
                    }
                    
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Lets the user pick one of the given layer types in a combobox dialog. Item ids are the
        /// enum names and labels are their localized strings, so the chosen id parses back into the
        /// enum. Returns INVALID when the dialog is not confirmed or anything throws, including
        /// Enum.Parse on a null SelectedId.
        /// </summary>
        private static FrameLayerType PickLayerType(List<FrameLayerType> frameLayerTypes)
        {
            try
            {
                var model = new SelectItemVm()
                {
                    Items = new List<DisplayModel>(frameLayerTypes.Select(x => new DisplayModel(x.ToString(), MultilangEnumerationConv.GetMultilanguageString(x))))
                };

                // Frame is preselected when it is offered; otherwise nothing is preselected.
                if (model.Items.Any(x => x.Id == FrameLayerType.Frame.ToString()))
                {
                    model.SelectedId = FrameLayerType.Frame.ToString();
                }

                var wnd = new SelectValueWithCombobox()
                {
                    Title = Localization.GetString("buttonSelect"),
                    DataContext = model,
                    Width = 300
                };

                var res = wnd.ShowDialog();
                var bres = res.HasValue && res.Value;

                if (bres)
                {
                    return (FrameLayerType)Enum.Parse(typeof(FrameLayerType), model.SelectedId);
                }
            }
            catch
            {
            }

            return FrameLayerType.INVALID;
        }
    }
}
