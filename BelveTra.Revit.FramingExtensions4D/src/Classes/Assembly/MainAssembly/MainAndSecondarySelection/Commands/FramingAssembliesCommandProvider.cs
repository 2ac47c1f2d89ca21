/*
 * Builds the command items that isolate host objects a user picks, together with their frame
 * beams, and that show hidden elements again. FramingAssembliesCommandProvider registers tool
 * delegates as named commands on its base provider. Its static helper turns an
 * IdenticalFrameHostIsolateCommands into two command items whose callbacks are that object's
 * Isolate and Unhide methods. Both methods forward to one shared ElementViewControl, so what
 * Unhide restores depends on what that control hid earlier.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using BelveTra.CommonControls.Models.Commands;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.BIDGUI.ElementViewController;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection.Commands {
    public class FramingAssembliesCommandProvider : ActionCommandProvider {
        public FramingAssembliesCommandProvider() {
            InitCommands();
        }

        private void InitCommands() { }

        public void AddToolCommandAction(Func<UIApplication, Result> toolCommandItem, string name, string displayName, string tooltip) {
            // Adapts a delegate that takes a UIApplication to the base callback shape by passing
            // it the callback argument's Application.
            base.AddCommand(name, displayName, tooltip, x => toolCommandItem(x.Application));
        }

        /// <summary>
        /// Returns an empty list when no controller is given; otherwise it returns two items,
        /// isolate first and unhide second, both bound to the same controller instance.
        /// </summary>
        public static List<ActionCommandItem> SetIsolateController(IdenticalFrameHostIsolateCommands isolateController) {
            List<ActionCommandItem> res = new List<ActionCommandItem>();
            if (isolateController != null) {
                res.Add(new ActionCommandItem() {
                    Name = "cIsolateSelectedAssemblies",
                    DisplayName = FramingLocalizationUtils.GetString("globalCaptionIsolateWallFrames"),
                    CommandActionCallback = isolateController.Isolate,
                    Tooltip = FramingLocalizationUtils.GetString("globalCaptionIsolateWallFramesTooltip")
                });
                res.Add(new ActionCommandItem() {
                    Name = "cUnhideAssemblies",
                    DisplayName = FramingLocalizationUtils.GetString("globalCaptionUnhideWallFrames"),
                    CommandActionCallback = isolateController.Unhide,
                    Tooltip = FramingLocalizationUtils.GetString("globalCaptionUnhideWallFramesTooltip")
                });
            }
            return res;
        }
    }

    public class IdenticalFrameHostIsolateCommands {
        private readonly ElementViewControl _isolateController;

        public IdenticalFrameHostIsolateCommands(ElementViewControl isolateController) {
            _isolateController = isolateController;
        }

        /// <summary>
        /// Both unhide calls share one try block, so if the without-task call throws, the with-task
        /// call is skipped and the caller sees no error.
        /// </summary>
        public void Unhide(UIDocument uiDoc) {
            try {
                _isolateController.UnhideHiddenElementsWithoutTask();
                _isolateController.UnhideHiddenElementsWithTask();
            }
            catch { }
        }

        public void UnhideWithoutTask() {
            try {
                _isolateController.UnhideHiddenElementsWithoutTask();
            }
            catch { }
        }

        /// <summary>
        /// When the prompt returns nothing, the selection and view stay as they were; otherwise the
        /// selection is cleared before the chosen elements are isolated.
        /// </summary>
        public void Isolate(UIDocument uiDoc) {
            try {
                var hostObjects = FramedHostObjectSelectionManager.PrompToSelectHostObjects(uiDoc);
                if (!CollectionUtils.IsNullOrEmptyIList(hostObjects)) {
                    BelveTra.ElementUtils.SelectionUtils.ClearSelection(uiDoc);
                    List<Autodesk.Revit.DB.Element> elements = new List<Autodesk.Revit.DB.Element>();
                    foreach (var item in hostObjects) {
                        elements.Add(item);
                        // A host with no main frame is still isolated, just without any beams.
                        TotalFrame totalFrame = TotalFrameUtils.GetMainFrame(new FramingHost(item));
                        if (totalFrame != null) {
                            elements.AddRange(totalFrame.GetAllFrameBeams(uiDoc.Document));
                        }
                    }
                    _isolateController.InitIsolateElements(elements);
                }
            }
            catch { }
        }
    }
}
