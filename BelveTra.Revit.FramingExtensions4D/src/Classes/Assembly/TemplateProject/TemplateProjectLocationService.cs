/*
 * Static entry points for template-project settings: a dialog bound to the stored template-file
 * configuration, the standards transfer, and loading annotation symbols into a document. Every
 * method catches its exceptions and returns Result.Succeeded, so callers cannot tell a failure
 * from success. The dialog's Import command saves the settings and then runs the same transfer
 * that TransferProjectStandarts starts.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject.CopyStandarts;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using System;
using BelveTra.Utilities.AppDomainUtils;
using BelveTra.Revit.WPFStyles.Base;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.TemplateProject {
    public class TemplateProjectLocationService {
        public static Result TempalteFilesPathConfiguration(UIApplication uiApp, string formTitle) {
            try {
                ConfigureFilePaths dialog = new ConfigureFilePaths(ConfigAppDomain.GetHelpUrl());
                dialog.Icon = new BitmapImage(new Uri("pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/Assembly/TemplateProject/Resources/FileLocation_16x16.png"));
                ConfigureRevitTemplateFilesConfig conf = ConfigureRevitTemplateFilesConfig.GetSettings(false);
                // Import runs while the modal dialog is still open, so the transfer window appears
                // with the dialog still shown.
                conf.Import = new RelayCommandWithRS(x => {
                    conf.Persist();
                    TransferProjectStandarts(uiApp);
                }, x => true);
                dialog.DataContext = conf;
                dialog.Title = formTitle;
                dialog.ShowDialog();
            }
            catch { }
            return Result.Succeeded;
        }

        public static Result TransferProjectStandarts(UIApplication uiApp, bool checkIfFramingBeamsArePressent = true) {
            try {
                OpenTransferProjectStandartsWindow.Open(uiApp);
            }
            catch { }
            return Result.Succeeded;
        }

        /// <summary>
        /// Hands the whole job, with its progress title, to CopyStandartsFromTemplate.CopyStandart
        /// for the given document.
        /// </summary>
        public static Result LoadAnnotationSymbols(Document doc, string progressTitle, bool checkIfFramingBeamsArePressent = true) {
            try {
                new CopyStandartsFromTemplate().CopyStandart(doc, progressTitle);
            }
            catch { }
            return Result.Succeeded;
        }
    }
}
