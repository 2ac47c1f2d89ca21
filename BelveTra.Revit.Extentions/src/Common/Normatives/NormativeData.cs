/*
 * Gives access to the files in a project's normative folder inside a library directory. It lists
 * them as DataTables, opens the parameter-creator wizard on them inside a sub-transaction, and
 * reads monthly values from a single-row data file. The folder comes from
 * CalculationStandard.GetDirectory, which reads the project information parameter or asks the
 * user, so ManageData can show two dialogs in a row. The public CategoryId and Elements fields are
 * set before ManageData to filter files by category and to target given elements. Init_PV_A builds
 * an instance whose GetMonthValue reads columns named after a parameter plus a two-digit month.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using BelveTra.Revit.Extentions.Common.Controls;
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using BelveTra.Utilities;

namespace BelveTra.Revit.Extentions.Common.Normatives
{
    public class NormativeData
    {

        /// <summary>
        /// File name prefixes that select a file group; PV_A_ files are the ones Init_PV_A loads.
        /// </summary>
        public static string PV_A_FileNamePrefix = "PV_A_";
        public static string CP_FileNamePrefix = "CP_";

        private UIApplication _uiApp;
        private Document _document;

        private string _libraryPath;
        private string _libraryPathNormatives;
        /// <summary>
        /// Single-row table loaded by Init_PV_A; it stays null for instances built directly with
        /// the constructor.
        /// </summary>
        private DataTable _dt_PV_A;
        /// <summary>
        /// Base column name for GetMonthValue, set only by Init_PV_A.
        /// </summary>
        private string _PV_A_ParameterName;

        /// <summary>
        /// When not -1, GetNormativeFilesDataTable keeps only files whose parsed file name has this
        /// category number.
        /// </summary>
        public int CategoryId = -1;
        /// <summary>
        /// When null, the wizard works on project data; otherwise it is given these elements.
        /// </summary>
        public List<Element> Elements = null;

        private string _subFolder = "Normatives";

        /// <summary>
        /// Requires an active UI document. normativeFolderName replaces the default sub-folder,
        /// e.g. library Lib with null gives Lib\Normatives.
        /// </summary>
        public NormativeData(UIApplication uiApp, string libraryPath, string normativeFolderName = null)
        {
            if (normativeFolderName != null)
            {
                _subFolder = normativeFolderName;
            }

            _uiApp = uiApp;
            _document = _uiApp.ActiveUIDocument.Document;
            _libraryPath = libraryPath;
            _libraryPathNormatives = System.IO.Path.Combine(_libraryPath, _subFolder);
        }


        /// <summary>
        /// Gets the folder (stored value, or dialog with the choice written back), then runs the
        /// wizard on its files. Cancel at either step, or any exception, gives Cancelled.
        /// </summary>
        public Autodesk.Revit.UI.Result ManageData(string filePrefix, string formCaption)
        {
            try
            {
                string dirNorm = CalculationStandard.GetDirectory(_document, _libraryPathNormatives, true, true);
                if (dirNorm != null)
                {
                    return ProceedFiles(dirNorm, filePrefix, formCaption);
                }
            }
            catch (System.Exception)
            {
            }
            return Autodesk.Revit.UI.Result.Cancelled;
        }


        /// <summary>
        /// Lists the files in the named sub-folder whose name begins with filePrefix, giving full
        /// path, file name and a wizard-step label. Returns null when the folder has no files or
        /// cannot be read. A file whose name is shorter than the prefix makes Substring throw, and
        /// the inner catch skips that file.
        /// </summary>
        public DataTable GetNormativeFilesDataTable(string dirNorm, string filePrefix)
        {
            DataTable dt = null;
            try
            {
                string dirNormative = Path.Combine(_libraryPathNormatives, dirNorm);

                string[] files = System.IO.Directory.GetFiles(dirNormative);
                if (files.Length == 0)
                {
                    return null;
                }

                dt = new DataTable();
                dt.Columns.Add("FullPath");
                dt.Columns.Add("Files");
                dt.Columns.Add("WizzardStep", typeof(string));
                foreach (string file1 in files)
                {
                    try
                    {
                        string filename = Path.GetFileName(file1);
                        // Case-sensitive prefix check, e.g. prefix CP_ matches CP_Heat.txt but not
                        // cp_heat.txt.
                        if (filename.Substring(0, filePrefix.Length) == filePrefix)
                        {
                            if (this.CategoryId != -1)
                            {
                                // The category is parsed from the file name; any exception while
                                // parsing skips just that file.
                                if ((int)DataReaderData.FileNameInfoData.Init(filename).Category == CategoryId)
                                {
                                    dt.Rows.Add(new object[] { file1, filename, GetWizzardStepName(filename) });
                                }
                            }
                            else
                            {
                                dt.Rows.Add(new object[] { file1, filename, GetWizzardStepName(filename) });
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // Only the DefaultView is sorted; dt.Rows keeps directory order, which is the
                // order ProceedFiles uses when it takes Rows[0].
                dt.DefaultView.Sort = "Files";
                System.GC.Collect();
            }
            catch (System.Exception)
            {
            }
            return dt;
        }


        /// <summary>
        /// Lists files lying directly in the normative library folder, not in a sub-folder, as
        /// FullPath plus Name without extension. addNone adds a first row with an empty path and
        /// the localized None caption, and justStructure returns right after that step. A missing
        /// folder gives the table without file rows.
        /// </summary>
        public DataTable GetNormativeFilesDataTable(bool addNone = false, bool justStructure = false)
        {
            DataTable dt = null;
            try
            {
                dt = new DataTable();

                dt.Columns.Add("FullPath");
                dt.Columns.Add("Name");

                if (addNone)
                {
                    dt.Rows.Add(new object[] { "", Localization.GetString("globalCaptionNone") });
                }

                if (justStructure)
                {
                    return dt;
                }

                string dirNormative = _libraryPathNormatives;
                string[] files = InputOutputUtilities.DirectoryExists(dirNormative) ? System.IO.Directory.GetFiles(dirNormative) : null;

                if (files == null || files.Length == 0)
                {
                    return dt;
                }

                // Full paths share the same folder, so ordering them by string comparison orders
                // them by file name.
                var fileList = files.OrderBy(f => f);

                foreach (string file1 in fileList)
                {
                    try
                    {
                        string filename1 = Path.GetFileNameWithoutExtension(file1);
                        dt.Rows.Add(new object[] { file1, filename1 });
                    }
                    catch
                    {
                    }
                }

                System.GC.Collect();
            }
            catch (System.Exception)
            {
            }
            return dt;
        }


        /// <summary>
        /// Lists the sub-folders of the normative library folder, sorted by full path, with the
        /// bare folder name in Name. An existing folder with no sub-folders returns null even when
        /// addNone added a row; if GetDirectories throws, the table built so far is returned.
        /// </summary>
        public DataTable GetNormativeFoldersDataTable(bool addNone = false)
        {
            DataTable dt = null;
            try
            {
                dt = new DataTable();

                dt.Columns.Add("FullPath");
                dt.Columns.Add("Name");

                if (addNone)
                {
                    dt.Rows.Add(new object[] { "", Localization.GetString("globalCaptionNone") });
                }

                string dirNormative = _libraryPathNormatives;
                string[] folders = System.IO.Directory.GetDirectories(dirNormative);

                if (folders.Length == 0)
                {
                    return null;
                }

                var folderList = folders.OrderBy(f => f);

                foreach (string folder in folderList)
                {
                    try
                    {
                        string foldername1 = Path.GetFileName(folder);
                        dt.Rows.Add(new object[] { folder, foldername1 });
                    }
                    catch
                    {
                    }
                }

                System.GC.Collect();
            }
            catch (System.Exception)
            {
            }
            return dt;
        }


        /// <summary>
        /// Builds the file table and shows a message and cancels when it is empty. Otherwise it
        /// opens the wizard inside a SubTransaction, so OK commits the wizard's changes and any
        /// other result or exception rolls them back. A Revit SubTransaction needs an open
        /// Transaction on the document, so callers must already be inside one.
        /// </summary>
        private Autodesk.Revit.UI.Result ProceedFiles(string dirNorm, string filePrefix, string formCaption)
        {
            try
            {
                DataTable dt = GetNormativeFilesDataTable(dirNorm, filePrefix);

                // A null table means the folder was empty or unreadable; zero rows means no file
                // matched the prefix or category.
                if (dt == null || (dt != null && dt.Rows.Count == 0))
                {
                    MessageBox.Show(String.Format(Localization.GetString("messageFilesForNormativeNotFound"), dirNorm),
                        Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return Autodesk.Revit.UI.Result.Cancelled;
                }

                SubTransaction subTrans1 = new SubTransaction(_document);
                subTrans1.Start();

                try
                {
                    GeneralParameterCreatorFormWithWizzard form1 = null;
                    if (Elements == null)
                    {
                        form1 = new GeneralParameterCreatorFormWithWizzard(_uiApp, Localization.GetString("globalCaptionProjectData"), dt);
                    }
                    else
                    {
                        form1 = new GeneralParameterCreatorFormWithWizzard(_uiApp, Localization.GetString("globalCaptionProjectData"), Elements, dt);
                    }
                    form1.dataReader.UseProjectInfoFilter = true;
                    form1.dataReader.InsertOnlyYellowFieldsToConfigure = true;
                    form1.dataReader.LibraryDirectory = _libraryPath;

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The wizard starts on the first row in directory order, not on the first
                        // row of the sorted view.
                        form1.dataReader.InitialFilePath = dt.Rows[0]["FullPath"].ToString();
                    }

                    if (!string.IsNullOrEmpty(formCaption))
                    {
                        form1.Text = formCaption;
                    }

                    form1.CenterForm = true;
                    DialogResult dr1 = form1.ShowDialog();

                    if (dr1 == DialogResult.OK)
                    {
                        subTrans1.Commit();
                        return Autodesk.Revit.UI.Result.Succeeded;
                    }
                    else
                    {
                        subTrans1.RollBack();
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                }
                catch
                {
                    subTrans1.RollBack();
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }
            catch (System.Exception)
            {
            }
            return Autodesk.Revit.UI.Result.Cancelled;
        }


        /// <summary>
        /// Builds the wizard-step label by splitting the file name on dots, finding the first part
        /// that starts with SN_ (any case), and returning the part before it. For example,
        /// CP_Heat.Walls.SN_02.txt gives Walls. When nothing matches, or the match is the first
        /// part, index 0 is used, e.g. CP_Heat.txt gives CP_Heat.
        /// </summary>
        private string GetWizzardStepName(string file)
        {
            if (!string.IsNullOrEmpty(file))
            {
                string[] fileInfoList = file.Split('.');

                int fileIndex = 0;
                for (int i = 0; i < fileInfoList.Length; i++)
                {
                    if (fileInfoList[i].ToLower().StartsWith("SN_".ToLower()))
                    {
                        fileIndex = i;
                        break;
                    }
                }

                if (fileIndex != 0)
                {
                    fileIndex--;
                }

                return fileInfoList[fileIndex];
            }
            else
            {
                return "Undefined Step";
            }
        }


        /// <summary>
        /// Opens the non-wizard creator on the FullPath of the double-clicked row inside its own
        /// SubTransaction. On OK it commits and regenerates, and when the form created project
        /// parameters it colours the current cell light green; any other result or exception rolls
        /// back.
        /// </summary>
        private void ProceedFiles_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                DataGridView dg = sender as DataGridView;
                if (dg != null)
                {
                    SubTransaction subTrans1 = new SubTransaction(_document);
                    subTrans1.Start();

                    try
                    {                        
                        GeneralParameterCreatorForm form1 = null;
                        if (Elements == null)
                        {
                            form1 = new GeneralParameterCreatorForm(_uiApp, Localization.GetString("globalCaptionProjectData"));
                        }
                        else
                        {
                            form1 = new GeneralParameterCreatorForm(_uiApp, Localization.GetString("globalCaptionProjectData"), Elements);
                        }

                        form1.dataReader.UseProjectInfoFilter = true;
                        form1.dataReader.InsertOnlyYellowFieldsToConfigure = true;
                        form1.dataReader.LibraryDirectory = _libraryPath;
                        form1.dataReader.InitialFilePath = dg.Rows[e.RowIndex].Cells["FullPath"].Value.ToString();

                        DialogResult dr1 = form1.ShowDialog();

                        if (dr1 == DialogResult.OK)
                        {
                            subTrans1.Commit();

                            BelveTra.ElementUtils.DocumentRefreshUtils.RegenerateDocument(_document);
                            if (form1.CreateProjectParametersRun)
                            {
                                dg.CurrentCell.Style.BackColor = System.Drawing.Color.LightGreen;
                            }
                        }
                        else
                        {
                            subTrans1.RollBack();
                        }
                    }
                    catch
                    {
                        subTrans1.RollBack();
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Finds the data file for parameterName in the project's stored normative folder and loads
        /// it with DataReaderData. Returns null when there is no stored folder or file, when the
        /// file is not in good format, or when it yields no rows.
        /// </summary>
        public DataTable GetDataTableByCalculationParameterName(string fileGroupPrefix, string parameterName)
        {
            try
            {
                string fileName = GetFileNameByCalculationParameterName(fileGroupPrefix, parameterName);
                if (fileName == null)
                {
                    return null;
                }

                DataTable dtPV_A = null;
                DataReaderData plantillaData = new DataReaderData(_document, fileName);
                if (plantillaData.GoodFormat)
                {
                    dtPV_A = plantillaData.ToDataTable(_document);
                }
                else
                {
                    return null;
                }

                if (dtPV_A.Rows.Count == 0)
                {
                    return null;
                }

                return dtPV_A;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Uses only the folder already stored in the project: getOnlyExisting is true, so no
        /// dialog appears and a project without the parameter gives null. The search covers *.txt
        /// files with the given group prefix.
        /// </summary>
        public string GetFileNameByCalculationParameterName(string fileGroupPrefix, string parameterName)
        {
            try
            {
                // This path always uses the Normatives sub-folder from CalculationStandard,
                // whatever _subFolder this instance was given.
                string libraryPathNormatives = CalculationStandard.GetNormativeLibraryPath(_libraryPath);
                string dirNorm = CalculationStandard.GetDirectory(_document, libraryPathNormatives, true, true, true);

                if (dirNorm == null)
                {
                    return null;
                }

                string dirNormative = Path.Combine(libraryPathNormatives, dirNorm);
                return DataReaderData.FileNameInfoData.GetFileNameByCalculationParameterName(dirNormative, "*.txt", fileGroupPrefix, parameterName);
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Factory that succeeds only when PV_A_ data for parameterName exists and has exactly one
        /// row. Any other outcome returns null, so a non-null result is ready for GetMonthValue.
        /// </summary>
        public static NormativeData Init_PV_A(UIApplication _uiApp, string _libraryLocation, string parameterName)
        {
            try
            {
                NormativeData data = new NormativeData(_uiApp, _libraryLocation);
                data._PV_A_ParameterName = parameterName;
                data._dt_PV_A = data.GetDataTableByCalculationParameterName(NormativeData.PV_A_FileNamePrefix, data._PV_A_ParameterName);

                if (data._dt_PV_A == null)
                {
                    return null;
                }

                // Several rows are rejected just like none, since GetMonthValue reads only row 0.
                if (data._dt_PV_A.Rows.Count != 1)
                {
                    return null;
                }

                return data;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Reads the column named parameter plus two-digit month from the single row, e.g.
        /// parameter Temp and month 3 read Temp03. The cell is cast straight to double, so that
        /// column must hold double values.
        /// </summary>
        public double GetMonthValue(int month)
        {
            string parName = _PV_A_ParameterName + string.Format("{0:00}", month);
            return (double)_dt_PV_A.Rows[0][parName];
        }


        /// <summary>
        /// The same folder picker as CalculationStandard.GetDirectory, but it neither reads nor
        /// writes the project parameter and preselects no row.
        /// </summary>
        private string GetDirectory_00()
        {
            try
            {
                string[] directories = System.IO.Directory.GetDirectories(_libraryPathNormatives);
                DataTable dt = new DataTable();
                dt.Columns.Add("Directories");

                foreach (string dir in directories)
                {
                    string filename = System.IO.Path.GetFileName(dir);
                    if (filename[0] != '_')
                    {
                        dt.Rows.Add(new object[] { filename });
                    }
                }

                dt.DefaultView.Sort = "Directories";
                System.GC.Collect();

                Forms.FormShowData form1 = new Forms.FormShowData(dt.DefaultView, "Project Data - Get Folder", DataGridViewSelectionMode.FullRowSelect,
                     new bool[] { true }, new int[] { 250 }, new string[] { "Directories" }, 1, new System.Drawing.Size(350, 300));

                form1.ShowDialog();
                if (form1.DialogResult == DialogResult.OK)
                {
                    DataGridViewSelectedRowCollection rows = form1.dataGrid.SelectedRows;
                    if (rows != null)
                    {
                        if (rows.Count == 1)
                        {
                            return rows[0].Cells["Directories"].Value.ToString();
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }
    }
}
