/*
 * Loads one or more text data files, or in Excel mode one workbook, into a shared DataTable and
 * hands it to the embedded BidBrowser grid for grouping and editing. Every open path (Open,
 * template directory, OpenFileFromString, the initial file on load) clears the open-file list and
 * the persisted column selection, then FillData builds the table, the tooltips and the controller
 * fields before calling bidBrowser.Init. InitParameters then saves the full column list to an
 * application-data XML file, and the visibility handler reads the selection back from it. The Save
 * items write through the DataReaderData instance from the last file read, and Copy/Paste keep
 * their own cell buffer between clicks.
 */
using BelveTra.Revit.Extentions.Common.Controls.DataReader;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.UI;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AppDomainUtils = BelveTra.Utilities.AppDomainUtils;
using BelveTra.ElementExtentions;
using HelperUtilities = BelveTra.Revit.UnitUtilities.HelperUtilities;

namespace BelveTra.Revit.Extentions.Common.Controls
{
    public partial class DataReaderControl : UserControl
    {
        /// <summary>
        /// Handed to the controller only in FillData, and only when a non-zero PN_ number was taken
        /// from the file name.
        /// </summary>
        public bool InsertOnlyYellowFieldsToConfigure { get; set; }

        /// <summary>
        /// The working table for everything merged so far; rebuilt on each Open and extended in
        /// place by Add.
        /// </summary>
        public DataTable dataTable;
        /// <summary>
        /// Snapshot copy of dataTable, taken once the first file is read and again after each file
        /// merged by Add.
        /// </summary>
        private DataTable InitialDataTable = new DataTable();
        /// <summary>
        /// Reader for the most recently read file; the Save items call SaveToFile on this instance,
        /// so after Add it is the last added file's reader.
        /// </summary>
        private DataReaderData readerData;
        /// <summary>
        /// Rebuilt whenever a file opens, from that file's controller fields and optionally the PN_
        /// number; passed to bidBrowser.Init.
        /// </summary>
        private DataReaderFormControler controler;

        /// <summary>
        /// Names of the visible grid columns; other columns stay visible only if they are grouping
        /// fields of the browser.
        /// </summary>
        private List<string> selectedParameters;

        /// <summary>
        /// One entry per non-Guid column of the current table, all with group "BID Grouping"; used
        /// as the default selection written to XML.
        /// </summary>
        private List<ParameterInfo> _defaultParameters = new List<ParameterInfo>();
        /// <summary>
        /// Filled only with an empty dictionary in InitParameters, then passed to the parameter
        /// selection form.
        /// </summary>
        private Dictionary<string, ParameterInfo> commonParameters;
        private Dictionary<string, ParameterInfo> allParameters;
        /// <summary>
        /// Column name to tooltip text, taken from the reader and applied when the grid data source
        /// changes.
        /// </summary>
        private Dictionary<string, string> columnsToolTipsDictionary;

        /// <summary>
        /// Информация о полях из файла источника.
        /// </summary>
        public Dictionary<string, DataReaderParameterInfo> DataReaderParameterInfo { get => _dataReaderParameterInfo; set => _dataReaderParameterInfo = value; }

        /// <summary>
        /// Строковый номер ячейки с номером. На случай если в файле требуется нумеровать оборудование или балансировочные клапана.
        /// </summary>
        public string PN_NumberString;

        /// <summary>
        /// Числовой номер ячейки с номером. На случай если в файле требуется нумеровать оборудование или балансировочные клапана.
        /// </summary>
        public int PN_NumberInt;

        /// <summary>
        /// Информация о группе параметрв.
        /// </summary>
        public object PG_ParameterGroup;

        /// <summary>
        /// When set, every chosen file name must have this word (case-insensitive) in its
        /// second-to-last dot-separated part, or the whole batch is refused.
        /// </summary>
        public string MustContainWord { get; set; }

        public UIApplication UiApp { get; set; }
        
        /// <summary>
        /// File directory
        /// </summary>
        public string LibraryDirectory;

        /// <summary>
        /// Makes Open behave like "Open template directory..." instead of showing a plain file
        /// dialog.
        /// </summary>
        public bool OnOpenOpenTemplateLibrary = false;
        
        // files
        
        public List<string> _openFiles = new List<string>();
        /// <summary>
        /// Controller field names from the last opened file; InitializeDataTableForInitialFile
        /// reuses them in Excel mode.
        /// </summary>
        public List<string> _controlerFields = new List<string>();
        /// <summary>
        /// Guid values of the rows shown before a grouping configure, used to filter the same rows
        /// again afterwards.
        /// </summary>
        private HashSet<string> _currentDataGridRows = new HashSet<string>();
        public string InitialDirectoryPath = string.Empty;
        public string InitialFilePath = string.Empty;
        /// <summary>
        /// Stays true until InitializeDataTableForInitialFile runs its Excel branch or finds no
        /// usable initial file; the non-Excel branch returns before clearing it.
        /// </summary>
        private bool openInutialFile = true;
        /// <summary>
        /// Switches Open to a single workbook read by ExcelReadFunctions, and on load hides every
        /// File item except Open.
        /// </summary>
        public bool ExcelMode = false;
        /// <summary>
        /// When true, the browser's configure, draw table, Excel export and parameter selection
        /// buttons are disposed on load.
        /// </summary>
        public bool DisableButtons = false;
        /// <summary>
        /// Application-data file holding the persisted column selection; deleted on every new open
        /// so the selection starts from all columns.
        /// </summary>
        string _XmlSelectedParametersFile = GlobalParametersDataReader.XML_DataReaderSelectedParameters_DataFile;
        Dictionary<string, DataReaderParameterInfo> _dataReaderParameterInfo = new Dictionary<string, DataReaderParameterInfo>();

        public bool UseProjectInfoFilter = false;

        /// <summary>
        /// Open-file dialog filter shared by Open, Add and the template directory; the two Save
        /// dialogs always use the TXT filter.
        /// </summary>
        public string Filter = "TXT files (*.txt)|*.txt";

        /// <summary>
        /// Raised by FillData with null sender and arguments once a readable file has been loaded,
        /// before the grid is initialised.
        /// </summary>
        public event EventHandler FileSourceChanged;

        public DataReaderControl()
        {
            // Runs first so the designer menu items and bidBrowser exist before they are
            // relabelled and wired below.
            InitializeComponent();
            // Removes any column selection and filter saved by an earlier instance so this one
            // starts with defaults.
            DeleteXmlDataConfigurationSelectionFiles();
            Localization.SetControlsText(this);
            controler = new DataReaderFormControler();

            menuItemFile.Text = Localization.GetString("menuItemFile");

            //открыть
            menuItemOpen.Text = Localization.GetString("menuItemOpen");

            //сохранить
            menuItemSave.Text = Localization.GetString("menuItemSave");

            //сохранить открытый файл
            menuItemSaveOpendFile.Text = Localization.GetString("menuItemSaveOpendFile");

            //добавить
            menuItemAdd.Text = Localization.GetString("menuItemAdd");

            //сохранить вид
            menuItemSaveView.Text = Localization.GetString("menuItemSaveView");

            //открыть каталог шаблонов
            menuItemOpenTemplateDirectory.Text = Localization.GetString("menuItemOpenTemplateDirectory");

            // Copy and Paste are added to the grid's context menu in code, with Ctrl+C and Ctrl+V
            // shortcuts.
            miCopy = new ToolStripMenuItem();
            miCopy.Name = "menuItemCopy";
            miCopy.Size = new System.Drawing.Size(203, 22);
            miCopy.Text = Localization.GetString("menuItemCopy");
            miCopy.Click += new System.EventHandler(menuItemCopy_Click);
            miCopy.ShortcutKeys = Keys.C | Keys.Control;

            bidBrowser.GridContextMenu.Items.Add(miCopy);

            miPaste = new ToolStripMenuItem();
            miPaste.Name = "menuItemPaste";
            miPaste.Size = new System.Drawing.Size(203, 22);
            miPaste.Text = Localization.GetString("menuItemPaste");
            miPaste.Click += new System.EventHandler(menuItemPaste_Click);
            miPaste.ShortcutKeys = Keys.V | Keys.Control;

            bidBrowser.GridContextMenu.Items.Add(miPaste);

            // Column visibility and tooltips are reapplied each time the grid gets a new data
            // source.
            bidBrowser.DataGridView.DataSourceChanged += new EventHandler(DataGridView_DataSourceChanged);

            bidBrowser.GenericButton.Text = Localization.GetString("buttonSelectParameters");
            bidBrowser.GenericButton.Click += new EventHandler(GenericButton_Click);

            // The configure pair remembers the visible rows before grouping is reconfigured and
            // filters back to them afterwards.
            bidBrowser.BeforeConfigure += new EventHandler(bidBrowser_BeforeConfigure);
            bidBrowser.AfterConfigure += new EventHandler(bidBrowser_AfterConfigure);
        }

        // Открыть
        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            // Text mode can take several files at once; Excel mode takes one workbook and skips
            // FillData entirely.
            if (!ExcelMode)
            {
                if (OnOpenOpenTemplateLibrary)
                {
                    menuItemOpenTemplateDirectory_Click(sender, e);
                }
                else
                {
                    string[] FileNames = BrowseUtilities.BrowseForFilePaths("", Filter, false);
                    if (FileNames != null && FileNames.Count() > 0)
                    {
                        // Reset before FillData so a failed or refused read leaves no stale file
                        // as the target of "Save".
                        _openFiles.Clear();
                        try
                        {
                            // Failure to delete the old selection files is ignored; the open goes
                            // on either way.
                            DeleteXmlDataConfigurationSelectionFiles();
                        }
                        catch
                        {

                        }
                        dataTable = new DataTable();
                        FillData(FileNames.ToList());
                        // Only runs while openInutialFile is still true and an initial file
                        // already exists; the first chosen file then replaces InitialFilePath.
                        if (openInutialFile && !string.IsNullOrEmpty(InitialFilePath) && File.Exists(InitialFilePath))
                        {
                            InitialFilePath = FileNames.ElementAt(0);
                        }
                    }
                }
            }
            else if (ExcelMode)
            {
                string fileName = BrowseUtilities.BrowseForFilePath("", Filter, true, false, "");
                if (!string.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
                {
                    List<string> ControlerFields = new List<string>();
                    Dictionary<string, DataReaderParameterInfo> ___dataReaderParameterInfo = null;
                    // The reader fills ControlerFields and the parameter info through ref, and
                    // returns null when the workbook can't be used, in which case nothing changes.
                    DataTable dataTableExcel = ExcelReadFunctions.OpenExcelFileAndExtractRequiredDataForDataReader(fileName, ref ControlerFields, ref ___dataReaderParameterInfo);
                    if (dataTableExcel != null)
                    {
                        _openFiles.Clear();
                        _openFiles.Add(fileName);
                        try
                        {
                            DeleteXmlDataConfigurationSelectionFiles();
                        }
                        catch
                        {

                        }
                        dataTable = dataTableExcel;
                        // InitParameters runs before the fields and controller are replaced;
                        // unlike FillData, this path does not enable the Save or Add items.
                        InitParameters(dataTable);
                        _dataReaderParameterInfo = ___dataReaderParameterInfo;
                        _controlerFields = ControlerFields;
                        controler = new DataReaderFormControler(ControlerFields);
                        bidBrowser.Init(UiApp, dataTableExcel, controler);
                    }
                }
            }

        }

        // открыть каталог шаблонов
        private void menuItemOpenTemplateDirectory_Click(object sender, EventArgs e)
        {
            // Tries LibraryDirectory, then the user's Personal folder; if neither exists the
            // dialog is not shown.
            string directory = LibraryDirectory;
            try
            {
                if (!Directory.Exists(directory))
                {
                    directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (!Directory.Exists(directory))
                        return;
                }
            }
            catch
            {

            }

            // Falls back to InitialDirectoryPath if directory is still not an existing folder at
            // this point.
            if (!Directory.Exists(directory) && !string.IsNullOrEmpty(InitialDirectoryPath) && Directory.Exists(InitialDirectoryPath))
            {
                directory = InitialDirectoryPath;
            }

            string[] FileNames = BrowseUtilities.BrowseForFilePaths(directory, Filter, false);

            if (FileNames != null && FileNames.Count() > 0)
            {
                _openFiles.Clear();
                dataTable = new DataTable();
                // Unlike Open, a failure here is not caught and propagates out of the click
                // handler.
                DeleteXmlDataConfigurationSelectionFiles();
                FillData(FileNames.ToList());
            }

        }

        // Добавить
        private void menuItemAdd_Click(object sender, EventArgs e)
        {
            // Holds the format result of the last file actually read; a file skipped as already
            // open leaves the previous value, and this value alone decides whether the grid is
            // re-initialised.
            bool GoodFormat = true;
            string[] FileNames = BrowseUtilities.BrowseForFilePaths("", Filter, false);
            if (FileNames != null && FileNames.Count() > 0)
            {
                #region old revit configurator code

                // Name check shared with FillData. Example path ...\a.pn_3.pg_x.word.txt splits on
                // '.' into five parts: "word" must contain MustContainWord, "pg_x" sets the
                // parameter group, "pn_3" sets PN_NumberInt to 3. Dots in folder names also count
                // as parts.
                if (!string.IsNullOrEmpty(MustContainWord))
                {
                    for (int i = 0; i < FileNames.Length; i++)
                    {
                        string[] nameSplit = FileNames[i].Split('.');
                        // A name with two or fewer parts (for example a.txt) is refused like a
                        // name without the word.
                        if (nameSplit.Length > 2)
                        {
                            if (!nameSplit[nameSplit.Length - 2].ToLower().Contains(MustContainWord.ToLower()))
                            {
                                MessageBox.Show(string.Format(Localization.GetString("messageMustContainWord"), MustContainWord), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                return;
                            }
                            else
                            {
                                if (nameSplit.Length > 4)
                                {
                                    if (nameSplit[nameSplit.Length - 3].ToLower().StartsWith("pg_"))
                                    {
                                        var PG_ParameterGroupTemp = HelperUtilities.UnitTypeEnumerator.GetParameterGroup(nameSplit[nameSplit.Length - 3].ToLower());
                                        if (PG_ParameterGroupTemp != null)
                                        {
                                            PG_ParameterGroup = PG_ParameterGroupTemp;
                                        }
                                    }
                                    // The pn_ part must split on '_' into exactly two pieces, so
                                    // pn_3 is used and pn_3_b is ignored.
                                    if (nameSplit[nameSplit.Length - 4].ToLower().StartsWith("pn_"))
                                    {
                                        string[] StringNumberArr = nameSplit[nameSplit.Length - 4].Split('_');
                                        if (StringNumberArr.Length == 2)
                                        {
                                            try
                                            {
                                                // Convert.ToInt16 throws for text that is not a
                                                // number or is outside -32768..32767; the user is
                                                // warned and loading goes on with the previous
                                                // number.
                                                PN_NumberInt = Convert.ToInt16(StringNumberArr[1]);
                                                PN_NumberString = nameSplit[nameSplit.Length - 4];
                                            }
                                            catch (Exception)
                                            {
                                                MessageBox.Show(string.Format(Localization.GetString("messageFailedToConvertStringToInt"), StringNumberArr[1]), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show(string.Format(Localization.GetString("messageMustContainWord"), MustContainWord), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                    }
                }
                #endregion

                for (int i = 0; i < FileNames.Length; i++)
                {
                    // A path already in _openFiles is reported and skipped; the other chosen files
                    // are still processed.
                    if (_openFiles.Contains(FileNames[i]))
                    {
                        MessageBox.Show(string.Format(Localization.GetString("messageAlreadyOpen"), FileNames[i]), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        readerData = new DataReaderData(FileNames[i]);
                        GoodFormat = readerData.GoodFormat;
                        if (readerData.GoodFormat)
                        {
                            // Needs UiApp with an active document; ToDataTable reads values
                            // against that document.
                            DataTable dt = readerData.ToDataTable(UiApp.ActiveUIDocument.Document);
                            columnsToolTipsDictionary = readerData.ColumnsToolTipsDictionary;
                            // Only checks that every column of the new file already exists in the
                            // current table; columns the current table has beyond them are not
                            // compared here.
                            bool SameType = true;
                            foreach (DataColumn dc in dt.Columns)
                            {
                                if (!dataTable.Columns.Contains(dc.ColumnName))
                                {
                                    SameType = false;
                                }
                            }
                            if (SameType)
                            {
                                _openFiles.Add(FileNames[i]);
                                foreach (DataRow dr in dt.Rows)
                                {
                                    var newrow = dataTable.NewRow();
                                    // Rows are copied by column name over the current table's
                                    // columns, so the merged table keeps the first file's column
                                    // set.
                                    foreach (DataColumn dc in dataTable.Columns)
                                    {
                                        newrow[dc.ColumnName] = dr[dc.ColumnName];
                                    }
                                    dataTable.Rows.Add(newrow);
                                }
                                // Refreshed after each merged file so the snapshot includes the
                                // added rows.
                                InitialDataTable = dataTable.Copy();
                            }
                            else
                            {
                                MessageBox.Show(string.Format(Localization.GetString("messageNotSameType"), FileNames[i]), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                        }
                    }
                }
                if (GoodFormat)
                {
                    bidBrowser.Init(UiApp, dataTable, controler);
                }
            }
        }

        // Сохранить
        private void menuItemSave_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "TXT files (*.txt)|*.txt",
                FilterIndex = 1
            };
            // Starts in the Personal folder when it resolves; otherwise the dialog restores its
            // last directory.
            if (!string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
            {
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
                sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Writes the whole table, not just the rows shown after filtering; errors from
                    // the writer are shown and nothing else changes.
                    readerData.SaveToFile(dataTable, sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // Сохранить вид
        private void menuItemSaveView_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "TXT files (*.txt)|*.txt",
                FilterIndex = 1
            };
            if (!string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.Personal)))
            {
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else
                sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                // The grid's current source holds only the rows left by filtering or grouping.
                DataTable dtCurrentView = (DataTable)bidBrowser.DataGridView.DataSource;

                // The result keeps all columns of dataTable in their order and types; a column
                // missing from the view stays empty in every row.
                DataTable resultdt = new DataTable();
                foreach (DataColumn dc in dataTable.Columns)
                {
                    resultdt.Columns.Add(dc.ColumnName, dc.DataType);
                }

                foreach (DataRow dr in dtCurrentView.Rows)
                {
                    var newrow = resultdt.NewRow();
                    foreach (DataColumn dc in dtCurrentView.Columns)
                    {
                        newrow[dc.ColumnName] = dr[dc.ColumnName];
                    }
                    resultdt.Rows.Add(newrow);
                }

                try
                {
                    readerData.SaveToFile(resultdt, sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // Сохранить открытый файл
        private void menuItemSaveOpendFile_Click(object sender, EventArgs e)
        {
            try
            {
                // A row key is every non-guid cell joined with a trailing space, so cells "A" and
                // "1" give "A 1 ". Rows with equal keys are duplicates and block saving.
                HashSet<string> allStr = new HashSet<string>();
                HashSet<string> NotUnicalRow = new HashSet<string>();
                foreach (DataRow item in dataTable.Rows)
                {
                    string rowString = string.Empty;
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        // Compared with the literal "guid" in lower case, so any casing of a Guid
                        // column is left out of the key.
                        if (!column.ColumnName.ToLower().Equals("guid"))
                        {
                            rowString += item[column].ToString() + " ";
                        }
                    }
                    if (!allStr.Contains(rowString))
                    {
                        try
                        {
                            allStr.Add(rowString);
                        }
                        catch { }
                    }
                    else
                    {
                        if (!NotUnicalRow.Contains(rowString))
                        {
                            try
                            {
                                NotUnicalRow.Add(rowString);
                            }
                            catch { }
                        }
                    }
                }
                // Each duplicated key is listed once, however often it repeats, and the file is
                // not written.
                if (NotUnicalRow != null && NotUnicalRow.Count > 0)
                {
                    string str = string.Empty;
                    foreach (string item in NotUnicalRow)
                    {
                        str += "- " + item + "\n";
                    }
                    MessageBox.Show(string.Format(Localization.GetString("messageDublicatedRow"), str), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                // Overwrites the first opened file; the File menu enables this item only when
                // exactly one non-Excel file is open. Any exception, including no open file, ends
                // in the error box.
                readerData.SaveToFile(dataTable, _openFiles[0]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Public entry that opens one path like the Open item; a missing path is ignored without a
        /// message.
        /// </summary>
        public void OpenFileFromString(string filePath)
        {
            if (File.Exists(filePath))
            {
                if (_openFiles != null)
                {
                    _openFiles.Clear();
                }
                try
                {
                    DeleteXmlDataConfigurationSelectionFiles();
                }
                catch
                {

                }
                dataTable = new DataTable();
                FillData(new List<string>() { filePath });
            }
        }

        /// <summary>
        /// Expects at least one path; the first is the main file and decides the columns,
        /// controller and format check, and later paths are merged into it.
        /// </summary>
        private void FillData(List<string> FileNames)
        {
            #region old revit configurator code
            if (!string.IsNullOrEmpty(MustContainWord))
            {
                for (int i = 0; i < FileNames.Count; i++)
                {
                    string[] nameSplit = FileNames[i].Split('.');
                    if (nameSplit.Length > 2)
                    {
                        if (!nameSplit[nameSplit.Length - 2].ToLower().Contains(MustContainWord.ToLower()))
                        {
                            MessageBox.Show(string.Format(Localization.GetString("messageMustContainWord"), MustContainWord), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return;
                        }
                        else
                        {
                            if (nameSplit.Length > 4)
                            {
                                if (nameSplit[nameSplit.Length - 3].ToLower().StartsWith("pg_"))
                                {
                                    var PG_ParameterGroupTemp = HelperUtilities.UnitTypeEnumerator.GetParameterGroup(nameSplit[nameSplit.Length - 3].ToLower());
                                    if (PG_ParameterGroupTemp != null)
                                    {
                                        PG_ParameterGroup = PG_ParameterGroupTemp;
                                    }
                                }
                                if (nameSplit[nameSplit.Length - 4].ToLower().StartsWith("pn_"))
                                {
                                    string[] StringNumberArr = nameSplit[nameSplit.Length - 4].Split('_');
                                    if (StringNumberArr.Length == 2)
                                    {
                                        try
                                        {
                                            PN_NumberInt = Convert.ToInt16(StringNumberArr[1]);
                                            PN_NumberString = nameSplit[nameSplit.Length - 4];
                                        }
                                        catch (Exception)
                                        {
                                            MessageBox.Show(string.Format(Localization.GetString("messageFailedToConvertStringToInt"), StringNumberArr[1]), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Localization.GetString("messageMustContainWord"), MustContainWord), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                }
            }
            #endregion

            // With the project filter on, only the first file is read with the active document;
            // later files use the plain reader.
            if (UseProjectInfoFilter)
            {
                readerData = new DataReaderData(UiApp.ActiveUIDocument.Document, FileNames[0]);
            }
            else
            {
                readerData = new DataReaderData(FileNames[0]);
            }
            

            // An unreadable first file leaves the table, grid and menus as they were, apart from
            // the caller having already cleared _openFiles.
            if (readerData.GoodFormat)
            {
                _dataReaderParameterInfo = readerData.DataReaderParameterInfo;
                dataTable = readerData.ToDataTable(UiApp.ActiveUIDocument.Document); //Основной метод
                columnsToolTipsDictionary = readerData.ColumnsToolTipsDictionary;
                _controlerFields = readerData.ControlerFields;
                // PN_NumberInt is never reset here, so a number taken from an earlier file name
                // still applies to later opens.
                if (PN_NumberInt == 0)
                {
                    controler = new DataReaderFormControler(_controlerFields);
                }
                else
                {
                    controler = new DataReaderFormControler(_controlerFields, PN_NumberInt);
                    controler.InsertToConfigureOnlyYellowFields = InsertOnlyYellowFieldsToConfigure;
                }
                // Snapshot of the first file only, taken before the other files are merged.
                InitialDataTable = dataTable.Copy();
                _openFiles.Add(FileNames[0]);
                for (int i = 1; i < FileNames.Count; i++)
                {
                    // Additional files are not checked for GoodFormat before their table is read.
                    readerData = new DataReaderData(FileNames[i]);
                    DataTable dt = readerData.ToDataTable(UiApp.ActiveUIDocument.Document);
                    bool SameType = true;
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (!dataTable.Columns.Contains(dc.ColumnName))
                        {
                            SameType = false;
                        }
                    }
                    if (SameType)
                    {
                        _openFiles.Add(FileNames[i]);
                        foreach (DataRow dr in dt.Rows)
                        {
                            var newrow = dataTable.NewRow();
                            foreach (DataColumn dc in dataTable.Columns)
                            {
                                newrow[dc.ColumnName] = dr[dc.ColumnName];
                            }
                            dataTable.Rows.Add(newrow);
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format(Localization.GetString("messageNotSameType"), FileNames[i]), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }

                // Raised before InitParameters and bidBrowser.Init, so handlers see the new table
                // but the grid still shows the old data.
                if (FileSourceChanged != null)
                {
                    FileSourceChanged.Invoke(null, null);
                }

                InitParameters(dataTable);
                bidBrowser.Init(UiApp, dataTable, controler);

                // Save As, Save Current View and Add stay disabled until a text file has loaded
                // once.
                menuItemSave.Enabled = true;
                menuItemSaveView.Enabled = true;
                menuItemAdd.Enabled = true;
            }
        }

        //удалить файлы выбора линий и параметров
        private void DeleteXmlDataConfigurationSelectionFiles()
        {
            // Deletes both the saved column selection and the saved configure filter from
            // application data.
            AppDomainUtils.ApplicationData.DeleteFile(this._XmlSelectedParametersFile);
            AppDomainUtils.ApplicationData.DeleteFile(GlobalParametersDataReader.XML_ReadDataConfigureFilter_DataFile);
        }

        // выбор параметров для таблицы конфигуратора
        private void GenericButton_Click(object sender, EventArgs e)
        {
            // The form starts from the persisted selection, or the default list if none is saved
            // yet.
            SelectElementsForm frm = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
            frm.ShowDialog();
            if (frm.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                SaveSelectedParameters(frm.SelectedParameters);
                selectedParameters = frm.SelectedParameters.Select(x => x.Name).ToList();
                // Called directly so visibility changes at once without a new data source.
                DataGridView_DataSourceChanged(bidBrowser.DataGridView, e);
            }
        }

        private void bidBrowser_AfterConfigure(object sender, EventArgs e)
        {
            // With no rows captured the grid is left unfiltered after configuring.
            if (_currentDataGridRows != null && _currentDataGridRows.Count > 0)
            {
                // Keeps only rows whose Guid was among those visible before configuring, so a
                // filtered view survives regrouping.
                bidBrowser.FilterRows(a => _currentDataGridRows.Contains((string)((DataRow)a)[DataReaderGlobalParameters.columnName_Guid]));
            }
            
        }

        private void bidBrowser_BeforeConfigure(object sender, EventArgs e)
        {
            if (_currentDataGridRows == null)
            {
                _currentDataGridRows = new HashSet<string>();
            }

            // Always true after the check above; the set is emptied so only the current rows
            // count.
            if (_currentDataGridRows != null)
            {
                _currentDataGridRows.Clear();
            }
            foreach (DataGridViewRow item in bidBrowser.dataGridView.Rows)
            {
                // Without a Guid column nothing is captured and the filter step is skipped.
                if (bidBrowser.dataGridView.Columns.Contains(DataReaderGlobalParameters.columnName_Guid))
                {
                    _currentDataGridRows.Add((string)item.Cells[DataReaderGlobalParameters.columnName_Guid].Value);
                }
            }
        }

        private void DataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            // The sender must be a DataGridView; GenericButton_Click passes the browser grid for
            // this reason.
            DataGridView dgv = (DataGridView)sender;
            //показать только выбранные параметры

            foreach (DataGridViewColumn item in dgv.Columns)
            {

                if (columnsToolTipsDictionary != null && columnsToolTipsDictionary.Count > 0)
                {
                    if (columnsToolTipsDictionary.ContainsKey(item.Name))
                    {
                        item.ToolTipText = columnsToolTipsDictionary[item.Name];
                    }
                }

                // Both sides are lowered, so the Guid column is hidden whatever its casing.
                if (item.Name.ToLower().Equals(DataReaderGlobalParameters.columnName_Guid.ToLower()))
                {
                    item.Visible = false;
                }
                else
                {
                    // A column is shown if it is selected or if the browser groups by it, so
                    // grouping columns can't be hidden.
                    item.Visible = selectedParameters.Contains(item.Name) || bidBrowser.GroupFields.Contains(item.Name);
                }

            }

            // The count is the grid's row count after the new source is bound.
            labelNumberOfElements.Text = Localization.GetString("labelNumberOfElements") + dgv.Rows.Count.ToString();
        }

        /// <summary>
        /// Columns whose name contains header_ID, other than grouping fields, are shaded pink and
        /// made read-only.
        /// </summary>
        private void SetColors()
        {
            foreach (DataGridViewColumn col in bidBrowser.DataGridView.Columns)
            {
                if (col.Name.Contains(DataReaderGlobalParameters.header_ID) && !bidBrowser.GroupFields.Contains(col.Name))
                {
                    bidBrowser.DataGridView.Columns[col.Name].DefaultCellStyle.BackColor = Color.LightPink;
                    bidBrowser.DataGridView.Columns[col.Name].ReadOnly = true;
                }

            }
        }

        /// <summary>
        /// Resets the selection to every column: the defaults are written to XML and read straight
        /// back into selectedParameters.
        /// </summary>
        private void InitParameters(DataTable dataTable)
        {
            allParameters = new Dictionary<string, ParameterInfo>();
            _defaultParameters = new List<ParameterInfo>();
            foreach (DataColumn item in dataTable.Columns)
            {
                // Here only the column name is lowered before comparing with columnName_Guid.
                if (!item.ColumnName.ToLower().Equals(DataReaderGlobalParameters.columnName_Guid))
                {
                    _defaultParameters.Add(new ParameterInfo(item.ColumnName, false, "BID Grouping", string.Empty));
                    allParameters.Add(item.ColumnName, new ParameterInfo(item.ColumnName, false, "BID Grouping", string.Empty));
                }
            }
            SaveSelectedParameters(_defaultParameters);
            var loadparams = LoadSelectedParameters();
            // If reading back fails, selectedParameters keeps its previous list.
            if (loadparams != null)
                selectedParameters = loadparams.Select(x => x.Name).ToList();
            // Always empty; the selection form gets no common parameters from this control.
            commonParameters = new Dictionary<string, ParameterInfo>();
            bidBrowser.GenericButton.Visible = true;
        }

        /// <summary>
        /// Returns the persisted selection, or writes and returns the defaults when no file exists
        /// yet; returns null when there are no defaults or anything throws.
        /// </summary>
        private List<ParameterInfo> LoadSelectedParameters()
        {
            try
            {
                if (File.Exists(AppDomainUtils.ApplicationData.GetFilePath(_XmlSelectedParametersFile)))
                {
                    return (List<ParameterInfo>)AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), _XmlSelectedParametersFile);
                }
                else
                {
                    if (_defaultParameters != null && _defaultParameters.Count > 0)
                    {
                        SaveSelectedParameters(_defaultParameters);
                        List<ParameterInfo> listOfPArameterInfo = (List<ParameterInfo>)AppDomainUtils.ApplicationData.DeserializeXml(typeof(List<ParameterInfo>), _XmlSelectedParametersFile);
                        // Also updates the field here, so the grid uses the defaults just written.
                        selectedParameters = listOfPArameterInfo.Select(x => x.Name).ToList();
                        return listOfPArameterInfo;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name; only the XML file is written, not the
        /// field.
        /// </summary>
        private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
        {
            try
            {
                AppDomainUtils.ApplicationData.SerializeXml(selectedParameters, _XmlSelectedParametersFile);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applies DisableButtons and the Excel menu layout, then loads InitialFilePath if no file
        /// was opened before the grid loaded.
        /// </summary>
        private void bidBrowser_Load(object sender, EventArgs e)
        {
            DisableBidBrowserButtons();
            if (ExcelMode)
            {
                DisableMenuItemsForDataReader();
            }
            if (_openFiles == null || (_openFiles != null && _openFiles.Count == 0))
            {
                InitializeDataTableForInitialFile();
            }
        }

        /// <summary>
        /// Leaves only File and Open usable; each item is both disabled and hidden.
        /// </summary>
        private void DisableMenuItemsForDataReader()
        {
            if (menuItemOpenTemplateDirectory != null)
            {
                this.menuItemOpenTemplateDirectory.Enabled = false;
                this.menuItemOpenTemplateDirectory.Visible = false;
            }
            if (menuItemSave != null)
            {
                this.menuItemSave.Enabled = false;
                this.menuItemSave.Visible = false;
            }
            if (menuItemSaveView != null)
            {
                this.menuItemSaveView.Enabled = false;
                this.menuItemSaveView.Visible = false;
            }
            if (menuItemAdd != null)
            {
                this.menuItemAdd.Enabled = false;
                this.menuItemAdd.Visible = false;
            }
            if (menuItemSaveOpendFile != null)
            {
                this.menuItemSaveOpendFile.Enabled = false;
                this.menuItemSaveOpendFile.Visible = false;
            }
        }

        /// <summary>
        /// The buttons are disposed rather than hidden, so they are gone for the rest of this
        /// control's life; errors while disposing are ignored.
        /// </summary>
        private void DisableBidBrowserButtons()
        {
            if (DisableButtons)
            {
                if (bidBrowser.buttonConfigureGrouping != null)
                {
                    try
                    {
                        this.bidBrowser.buttonConfigureGrouping.Dispose();
                    }
                    catch { }
                }
                if (bidBrowser.buttonDrawTable != null)
                {
                    try
                    {
                        this.bidBrowser.buttonDrawTable.Dispose();
                    }
                    catch { }
                }
                if (bidBrowser.buttonExportToExcel != null)
                {
                    try
                    {
                        this.bidBrowser.buttonExportToExcel.Dispose();
                    }
                    catch { }
                }
                if (bidBrowser.GenericButton != null)
                {
                    try
                    {
                        this.bidBrowser.GenericButton.Dispose();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Text mode opens InitialFilePath through FillData. Excel mode expects dataTable and
        /// _controlerFields to be set by the caller beforehand and only registers the path and
        /// builds the grid.
        /// </summary>
        public void InitializeDataTableForInitialFile()
        {
            if (openInutialFile && !string.IsNullOrEmpty(InitialFilePath) && File.Exists(InitialFilePath))
            {
                if (!ExcelMode)
                {
                    List<string> FileNames = new List<string>();
                    FileNames.Add(InitialFilePath);
                    FillData(FileNames);
                    // Returns before the flag is cleared, so in text mode openInutialFile stays
                    // true after this call.
                    return;
                }
                else if (ExcelMode)
                {
                    _openFiles.Add(InitialFilePath);
                    InitParameters(dataTable);
                    controler = new DataReaderFormControler(_controlerFields);
                    bidBrowser.Init(UiApp, dataTable, controler);
                }
            }
            // Reached in Excel mode or when no initial file exists.
            openInutialFile = false;
        }

        private void menuItemFile_DropDownOpening(object sender, EventArgs e)
        {
            try
            {
                // More than one file merged means no single target to overwrite, so Save is
                // disabled; with none open and not in Excel mode the item keeps its last state.
                if (_openFiles == null || (_openFiles != null && _openFiles.Count > 1))
                {
                    this.menuItemSaveOpendFile.Enabled = false;
                }
                else if (_openFiles.Count == 1 && !ExcelMode)
                {
                    this.menuItemSaveOpendFile.Enabled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Created in the constructor and added to the grid context menu.
        /// </summary>
        protected ToolStripMenuItem miCopy;
        protected ToolStripMenuItem miPaste;

        /// <summary>
        /// References to the copied cells and the top-left row and column of the copied block;
        /// values are read from these cells only when Paste runs.
        /// </summary>
        List<DataGridViewCell> cells;
        int minRowIndex;
        int minColumnIndex;

        private void menuItemCopy_Click(object sender, System.EventArgs e)
        {
            cells = new List<DataGridViewCell>();
            // Start at int.MaxValue so the first selected cell sets both minimums.
            minRowIndex = int.MaxValue;
            minColumnIndex = int.MaxValue;

            foreach (DataGridViewCell cell in bidBrowser.DataGridView.SelectedCells)
            {
                if (cell.ColumnIndex < minColumnIndex)
                    minColumnIndex = cell.ColumnIndex;

                if (cell.RowIndex < minRowIndex)
                    minRowIndex = cell.RowIndex;

                cells.Add(cell);
            }
        }

        private void menuItemPaste_Click(object sender, System.EventArgs e)
        {
            // Pasting needs exactly one selected target cell and an earlier Copy.
            if (bidBrowser.DataGridView.SelectedCells.Count == 1 && cells != null)
            {
                DataGridViewCell selected = bidBrowser.DataGridView.SelectedCells[0];

                foreach (DataGridViewCell cell in cells)
                {
                    // Each copied cell keeps its offset from the block's top-left corner. Example:
                    // cells copied at (row 2, col 1) and (row 3, col 2), pasted at (row 5, col 4),
                    // land at (5, 4) and (6, 5).
                    int colIndex = selected.ColumnIndex + cell.ColumnIndex - minColumnIndex;
                    int rowIndex = selected.RowIndex + cell.RowIndex - minRowIndex;

                    // Cells that would fall outside the grid are dropped, the rest are still
                    // pasted.
                    if (colIndex >= 0 && colIndex < bidBrowser.DataGridView.ColumnCount &&
                        rowIndex < bidBrowser.DataGridView.RowCount && rowIndex >= 0)
                    {
                        var pasteCell = bidBrowser.DataGridView.Rows[rowIndex].Cells[colIndex];

                        // Read-only cells, such as columns made read-only by SetColors, keep their
                        // value.
                        if (!pasteCell.ReadOnly)
                        {
                            pasteCell.Value = cell.Value;
                        }
                    }
                }
            }
        }
    }
}
