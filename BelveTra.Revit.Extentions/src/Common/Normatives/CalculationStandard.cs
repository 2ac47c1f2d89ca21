/*
 * Finds which normative sub-folder a Revit project uses. It reads the folder name from a text
 * parameter on the project information element; when that value is missing or not wanted, it lets
 * the user pick one of the library's sub-folders in a grid dialog. GetDirectory does the work, and
 * its four-argument overload and SetDirectory call it with fixed flags. The static
 * _defaultNormative carries the stored value from GetDirectory into the dialog's after-shown
 * handler, which preselects the matching row. When asked, the picked name is written back to the
 * parameter, which is first created as a shared parameter.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.Normatives
{
    public class CalculationStandard
    {

        /// <summary>
        /// Parameter on the project information element that holds the chosen folder name; the same
        /// name is used to read it, create it and write it.
        /// </summary>
        public static string CalculationStandard_ParameterName = "Calculation Standard";

        private static string _subFolder = "Normatives";

        /// <summary>
        /// Value last read from the parameter by GetDirectory, or null. It is reset at the start of
        /// each call and read by GetDirectory_FormAfterShown to preselect a row; being static, it
        /// is shared by all callers.
        /// </summary>
        private static string _defaultNormative = null;


        /// <summary>
        /// Appends the Normatives sub-folder to a library path, e.g. Lib gives Lib\Normatives. Any
        /// exception from Path.Combine, such as for a null argument, yields null instead.
        /// </summary>
        public static string GetNormativeLibraryPath(string libraryPath)
        {
            try
            {
                return Path.Combine(libraryPath, _subFolder);
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Always opens the picker, because returnProjectInformation is false and a stored value is
        /// ignored, then writes the choice to the project. True means a folder was picked; false
        /// covers cancel, no selection or any error.
        /// </summary>
        public static bool SetDirectory(Document document, string libraryPathNormatives)
        {
            try
            {
                string path = GetDirectory(document, libraryPathNormatives, false, true);
                if (path != null)
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// Overload that keeps getOnlyExisting false, so the dialog is offered whenever no stored
        /// value is returned.
        /// </summary>
        public static string GetDirectory(Document document, string libraryPathNormatives, bool returnProjectInformation, bool writeProjectInformation)
        {
            return CalculationStandard.GetDirectory(document, libraryPathNormatives, returnProjectInformation, writeProjectInformation, false);
        }


        /// <summary>
        /// With returnProjectInformation and a stored value, that value is returned without a
        /// dialog. Otherwise getOnlyExisting stops with null, or the dialog lists folders and
        /// returns the one picked, writing it to the parameter when writeProjectInformation is set.
        /// Every failure, including a missing library folder, returns null.
        /// </summary>
        public static string GetDirectory(Document document, string libraryPathNormatives, bool returnProjectInformation,
            bool writeProjectInformation, bool getOnlyExisting)
        {
            try
            {
                // Cleared first so that a value from an earlier call or document cannot reach the
                // row preselection.
                _defaultNormative = null;
                Parameter parameter = BelveTra.ElementUtils.ParameterUtilsAc.GetParameter(document.ProjectInformation, CalculationStandard_ParameterName);
                if (parameter != null)
                {
                    // Stays null when the project has no such parameter.
                    _defaultNormative = parameter.AsString();
                }

                if (returnProjectInformation)
                {
                    if (_defaultNormative != null)
                    {
                        return _defaultNormative;
                    }
                }

                // With getOnlyExisting, a missing stored value ends here and no dialog is shown,
                // which is how lookups in NormativeData avoid prompting.
                if (getOnlyExisting)
                {
                    return null;
                }

                string[] directories = System.IO.Directory.GetDirectories(libraryPathNormatives);
                DataTable dt = new DataTable();
                dt.Columns.Add("Directories");

                foreach (string dir in directories)
                {
                    string filename = System.IO.Path.GetFileName(dir);
                    // Folders whose name starts with an underscore are hidden from the list, e.g.
                    // _Archive is skipped.
                    if (filename[0] != '_')
                    {
                        dt.Rows.Add(new object[] { filename });
                    }
                }

                // Sorting the default view shows the names alphabetically, whatever order
                // GetDirectories returned them in.
                dt.DefaultView.Sort = "Directories";
                System.GC.Collect();

                Forms.FormShowData form1 = new Forms.FormShowData(dt.DefaultView, "Project Data - Get Folder", DataGridViewSelectionMode.FullRowSelect,
                     new bool[] { true }, new int[] { 250 }, new string[] { "Directories" }, 1, new Size(350, 300));

                // Runs once the dialog is visible and moves the current cell to the stored folder,
                // if it is listed.
                form1.ShowDataAfterShown += new EventHandler(GetDirectory_FormAfterShown);

                form1.ShowDialog();
                if (form1.DialogResult == DialogResult.OK)
                {
                    DataGridViewSelectedRowCollection rows = form1.dataGrid.SelectedRows;
                    if (rows != null)
                    {
                        // Only a single selected row counts; no selection or several selections
                        // fall through to null.
                        if (rows.Count == 1)
                        {
                            string dir = rows[0].Cells["Directories"].Value.ToString();

                            // Writing is best-effort: errors are swallowed and the picked name is
                            // still returned.
                            if (writeProjectInformation)
                            {
                                try
                                {
                                    var definitions = new System.Collections.Generic.Dictionary<string, BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition>();
                                    Autodesk.Revit.DB.CategorySet categorySet = new Autodesk.Revit.DB.CategorySet();
                                    categorySet.Insert(document.Settings.Categories.get_Item(Autodesk.Revit.DB.BuiltInCategory.OST_ProjectInformation));

                                    BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition param1 = new BelveTra.Revit.Extentions.Utilities.SharedParameters.Definition(
                                        CalculationStandard_ParameterName, Autodesk.Revit.DB.SpecTypeId.String.Text, categorySet, true);
                                    definitions.Add(CalculationStandard_ParameterName, param1);

                                    // Ensures the shared parameter exists, bound to the Project
                                    // Information category given in the definition above, before
                                    // its value is set; the document is regenerated after the
                                    // binding and again after the value.
                                    BelveTra.Revit.Extentions.Utilities.SharedParameters.CreateSharedParametersNew(document,
                                        "CalculationStandard.txt", "CalculationStandard", definitions, true, false, false, false, false, false);

                                    BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(document);

                                    bool ok1 = BelveTra.ElementUtils.ParameterUtilsAc.SetParameterValue(document.ProjectInformation, CalculationStandard_ParameterName, dir);
                                    BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(document);
                                }
                                catch
                                {
                                }
                            }

                            return dir;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Compares each row's folder name with _defaultNormative by exact, case-sensitive equality
        /// and makes the first match the current cell; rows whose value cannot be read are skipped.
        /// </summary>
        private static void GetDirectory_FormAfterShown(object sender, EventArgs e)
        {
            try
            {
                if (_defaultNormative != null)
                {
                    Forms.FormShowData form1 = sender as Forms.FormShowData;
                    if (form1 != null)
                    {
                        foreach (DataGridViewRow gridViewRow in form1.dataGrid.Rows)
                        {
                            try
                            {
                                string nom = gridViewRow.Cells["Directories"].Value.ToString();
                                if (nom == _defaultNormative)
                                {
                                    form1.dataGrid.CurrentCell = gridViewRow.Cells["Directories"];
                                    break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

    }
}
