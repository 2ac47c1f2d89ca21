/*
 * Starts Revit's Transfer Project Standards command with the configured template open as its
 * source, then works its dialog from a background thread through UI automation. Open needs a saved
 * project and a template path. It opens the template, reopens the original project so that project
 * is active again, posts the command and starts WaitForTransferStandartsWindow. A posted command
 * runs only after the current API call returns, so the dialog is found by polling on another
 * thread rather than awaited. ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation decides whether
 * documents are opened through Application.OpenDocumentFile or through
 * UIApplication.OpenAndActivateDocument.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TestStack.White;
using TestStack.White.UIItems;
using TestStack.White.UIItems.Finders;
using TestStack.White.UIItems.WindowItems;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using System.Threading;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject {
    public class OpenTransferProjectStandartsWindow {
        public static void Open(UIApplication uiApp) {
            try {
                if (uiApp != null) {
                    var templateFilePathAndName = ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();
                    if (!string.IsNullOrWhiteSpace(templateFilePathAndName)) {
                        var doc = uiApp.ActiveUIDocument.Document;
                        var projectFilePath = doc.PathName;
                        // An unsaved project has no path to reopen it from after the template is
                        // opened, so the method stops with a message.
                        bool isDocNotSaved = string.IsNullOrWhiteSpace(projectFilePath);
                        if (isDocNotSaved) {
                            MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageProjectFileIsNotSaved"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                            return;
                        }
                        if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation()) {
                            uiApp.Application.OpenDocumentFile(templateFilePathAndName);
                        }
                        else {
                            uiApp.OpenAndActivateDocument(templateFilePathAndName);
                        }

                        // Reopening the project brings it back to the front, making it the target
                        // of the transfer rather than the template.
                        OpenAndActivateDocument(uiApp, doc);

                        RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.TransferProjectStandards);
                        // If the command cannot be posted, no watcher thread is started.
                        if (uiApp.CanPostCommand(commandId)) {
                            uiApp.PostCommand(commandId);
                            Thread t = new Thread(WaitForTransferStandartsWindow);
                            t.Start();
                        }
                    }
                    else {
                        MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageNoTemplateDocumentDefined"), System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch { }
        }

        public static void OpenAndActivateDocument(UIApplication uiApp, Document doc) {
            // Cloud models are reopened through their cloud model path rather than PathName.
            if (doc.IsModelInCloud) {
                if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation()) {
                    uiApp.Application.OpenDocumentFile(doc.GetCloudModelPath(), new OpenOptions());
                }
                else {
                    uiApp.OpenAndActivateDocument(doc.GetCloudModelPath(), new OpenOptions(), false);
                }
            }
            else {
                if (ConfigAppDomain.IsWoodFramingCltOrSmartDocumentation()) {
                    uiApp.Application.OpenDocumentFile(doc.PathName);
                }
                else {
                    uiApp.OpenAndActivateDocument(doc.PathName);
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms, searching top-level windows and their modal windows for the dialog
        /// by title, and stops once it is found or the counter reaches 20. It runs off Revit's API
        /// thread and only uses UI automation.
        /// </summary>
        private static void WaitForTransferStandartsWindow() {
            try {
                int iterCount = 0;
                bool found = false;
                while (!found) {
                    try {
                        System.Threading.Thread.Sleep(500);
                        TestStack.White.Application app = TestStack.White.Application.Attach(Process.GetCurrentProcess());
                        Window wnd = null;
                        foreach (var w in app.GetWindows()) {
                            if (w.Title == "Select Items To Copy") {
                                wnd = w;
                                break;
                            }
                            else {
                                // This break leaves only the inner loop, so the scan moves on to
                                // the next top-level window.
                                foreach (var mwnd in w.ModalWindows()) {
                                    if (mwnd.Title == "Select Items To Copy") {
                                        wnd = mwnd;
                                        break;
                                    }
                                }
                            }
                        }

                        if (wnd != null) {
                            found = true;
                            // Both controls are looked up by automation id, and the button is
                            // clicked below once the combo has been handled.
                            var btnYes = wnd.Get<Button>(SearchCriteria.ByAutomationId("2222"));
                            var comboMatchingType = wnd.Get<TestStack.White.UIItems.ListBoxItems.ComboBox>(SearchCriteria.ByAutomationId("2412"));
                            if (comboMatchingType != null) {
                                var templateFilePath = ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();
                                string value = Path.GetFileName(templateFilePath);
                                // The template's file name is chosen only if the combo lists it;
                                // otherwise the combo keeps its current value.
                                if (comboMatchingType.Items.ToList().Any(x => x.Text == value)) {
                                    comboMatchingType.SetValue(value);
                                }
                            }

                            // Clicked whether or not the combo was found.
                            btnYes.Click();
                        }
                        iterCount++;
                        if (iterCount >= 20) {
                            break;
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
