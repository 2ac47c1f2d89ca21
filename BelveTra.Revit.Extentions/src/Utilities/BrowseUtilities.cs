using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class BrowseUtilities
    {
        /// <summary>
        /// Provides browsing for files
        /// </summary>
        /// <param name="initialPath"> beginning directory  open in.</param>
        /// <param name="filter"> Str expression, which filters the files shown in the list of the dialog.</param>
        /// <param name="returnEmpty"> If set the true, the initial path will not be returned.</param>
        /// <param name="showExceptionMessage">if set to <c>true</c> [show exception message].</param>
        /// <param name="title"> Title of the current file dialog</param>
        /// <returns> Path to the file</returns>
        public static string BrowseForFilePath(string initialPath, string filter, bool returnEmpty = false, bool showExceptionMessage = false, string title = "")
        {
            // Any exception from creating or showing the dialog is swallowed here; the caller then
            // gets an empty string, and the message appears only when showExceptionMessage is set.
            try
            {
                var fDialog = new OpenFileDialog();
                fDialog.Filter = filter;
                fDialog.FilterIndex = 1;
                fDialog.RestoreDirectory = true;
                fDialog.Multiselect = false;
                if (!string.IsNullOrWhiteSpace(title))
                    fDialog.Title = title;

                // FileName is used to preselect the file only when its directory exists, so a
                // stale path does not point the dialog at a missing folder.
                if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(Path.GetDirectoryName(initialPath)))
                    fDialog.FileName = initialPath;

                // A dialog confirmed with OK still has to name a file that exists before it is
                // returned.
                if (fDialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(fDialog.FileName) && File.Exists(fDialog.FileName))
                {
                    var result = fDialog.FileName;
                    fDialog.Dispose();
                    return result;
                }

                // On cancel the initial path is handed back unless returnEmpty is set; an initial
                // path that is blank or only whitespace always ends as an empty string.
                if (!returnEmpty && !string.IsNullOrWhiteSpace(initialPath))
                    return initialPath;
            }
            
            catch(Exception exc)
            {
                if (showExceptionMessage)
                    MessageBox.Show(exc.Message, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return string.Empty;
        }

        /// <summary>
        /// Provides browsing for files
        /// </summary>
        /// <param name="initialDirectory">beginning directory  open in</param>
        /// <param name="filter"> Str expression, which filters the files shown in the list of the dialog</param>
        /// <param name="showExceptionMessage">if set to <c>true</c> [show exception message].</param>
        /// <returns> Path to the file</returns>
        public static string[] BrowseForFilePaths(string initialDirectory, string filter, bool showExceptionMessage = false)
        {
            try
            {
                var fDialog = new OpenFileDialog();
                fDialog.Filter = filter;
                fDialog.FilterIndex = 1;
                fDialog.RestoreDirectory = true;
                // Several files may be selected here, unlike BrowseForFilePath.
                fDialog.Multiselect = true;

                if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                    fDialog.InitialDirectory = initialDirectory;

                // Returns null, not an empty array, when the user cancels, so callers must check
                // for null.
                if (fDialog.ShowDialog() == DialogResult.OK && fDialog.FileNames != null && fDialog.FileNames.Count() > 0)
                {
                    var result = fDialog.FileNames;
                    fDialog.Dispose();
                    return result;
                }
            }
            catch (Exception exc)
            {
                if (showExceptionMessage)
                    MessageBox.Show(exc.Message, ConfigAppDomain.GetComponentDisplayName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return null;
        }
    }
}
