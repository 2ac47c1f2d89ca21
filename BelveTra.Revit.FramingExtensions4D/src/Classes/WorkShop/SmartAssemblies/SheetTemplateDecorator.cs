using System.IO;
using System.Windows;
using Autodesk.Revit.DB;
using BelveTra.Utilities.FileUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.SmartAssemblies
{
    /// <summary>
    /// Sheet template decorator returns sheet template that is depending on installed revit version.
    /// </summary>
    public class SheetTemplateDecorator
    {
        public SheetTemplateDecorator()
        {
        }
        /// <summary>
        /// Geting sheet template. 
        /// </summary>
        /// <param name="it">IViewConfigItem</param>
        /// <param name="doc">doc</param>
        /// <param name="newSheet">newSheet</param>
        /// <returns></returns>
        public static ViewSheet GetSheetTemplate(IViewConfigItem it, Document doc, ViewSheet newSheet = null)
        {
            // The current document's template is the fallback, kept whenever no usable template
            // project exists or it yields nothing.
            var sheetTemplate = it.ViewTemplate.GetViewTemplate(doc, newSheet) as ViewSheet;

            var templateDocument = GetTemplateDocument(doc);
            if (templateDocument != null)
            {
                // Skipped when the template project is the document itself, so the lookup does not
                // run twice against one source.
                if (!templateDocument.IsDocumentsEqual(doc))
                {
                    // A template found in the template project wins over the one from the current
                    // document.
                    var sheetTempplateTemp = it.ViewTemplate.GetViewTemplate(templateDocument, newSheet) as ViewSheet;
                    if (sheetTempplateTemp != null)
                    {
                        sheetTemplate = sheetTempplateTemp;
                    }
                }
            }

            return sheetTemplate;
        }
        /// <summary>
        /// Gets existing template document. If this file exsits it will be used. If not we will use current opend document as template source
        /// </summary>
        /// <param name="doc">doc</param>
        /// <returns></returns>
        public static Document GetTemplateDocument(Document doc)
        {
            Document templateDoc = null;
            try
            {
                if (doc != null)
                {
                    string templateDocumentFullPath = ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();
                    if (File.Exists(templateDocumentFullPath))
                    {

                        var info = BasicFileInfo.Extract(templateDocumentFullPath);
                        // Opening a file from another version would upgrade or reject it, so only
                        // a matching version is opened.
                        if (info.IsSavedInCurrentVersion)
                        {
                            templateDoc = doc.Application.OpenDocumentFile(templateDocumentFullPath);
                        }
                    }
                }
            }
            catch { }
            return templateDoc;
        }

        /// <summary>
        /// Validate the template files Revit version is not lower than currently opened Revit version
        /// </summary>
        /// <returns></returns>
        public static Autodesk.Revit.UI.Result CheckIfTempleteProjectIsInCurrentRevitVersion()
        {
            try
            {
                string templateDocumentFullPath = ConfigureRevitTemplateFilesConfig.GetTemplateFileIfExists();
                if (File.Exists(templateDocumentFullPath))
                {
                    var info = BasicFileInfo.Extract(templateDocumentFullPath);
                    if (!info.IsSavedInCurrentVersion)
                    {
                        MessageBoxUtilities.ShowMessage1(
                            "Template file - " + templateDocumentFullPath + " is not saved in current Revit version.\n\n" + 
                            " Template file Revit version - "+info.GetSavedInVersion() + 
                            "\n\nPlease change Template File to proceed further.", 
                            System.Windows.Forms.MessageBoxIcon.Warning, true, false);
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                }
            }
            catch { }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    /// <summary>
    ///     Static class RvtFileInCurrentRevitVersionValidator. Validates if rvt file is in the same Revit version as executing assembly
    /// </summary>
    public static class RvtFileInCurrentRevitVersionValidator
    {
        /// <summary>
        /// Returns validation results. If false file cannot be oppend.
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static bool Validate(string fullPath)
        {

            try
			{
                var info = BasicFileInfo.Extract(fullPath);
                if(!info.IsSavedInCurrentVersion)
				{
                    MessageBoxUtilities.ShowMessage1(
                        "Template file - " + fullPath + " is not saved in current Revit version.\n\n" +
                        " Template file Revit version - " + info.GetSavedInVersion() +
                        "\n\nPlease change Template File to proceed further.",
                        System.Windows.Forms.MessageBoxIcon.Warning, true, false);
                    return false;
                }
			}
            catch 
            {
            }
            return true;
        }
    }
}
