/*
 * Reads a tab-separated classification file from a library folder, builds a tree of UniformatEntry
 * objects and a DataTable with one row per kept line, and hands both to the embedded bidBrowser
 * control for browsing and category filtering. When the form is shown, ReadKeyNotes fills the
 * shared lines list once, creates the table columns and handles the first line, then ReadLines
 * walks the remaining lines recursively through the shared lineIndex cursor. SetRowCategory
 * resolves each line's category field against the active document's categories and collects the
 * names that fill the filter combo box. isFlat and LevelTitleString are read during Shown, so set
 * them before showing the form. OK copies the chosen row's code and level columns into
 * SelectedRowCodes and codeValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.UniformatClasificationReader.BidBrowserController;
using Ac.Mui;
using BelveTra.Utilities.AppDomainUtils;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader.Forms
{
    public partial class UniformatClassificationForm : Form
    {
        #region ==================================== DATA ===================================
        /// <summary>
        /// When true the table gets a single title column; when false LevelNameDic is filled and
        /// each level gets its own column.
        /// </summary>
        public bool isFlat { get; set; }
        public string LevelTitleString { get; set; }
        /// <summary>
        /// Keyed by the parsed integer category id; SetRowCategory only adds to it.
        /// </summary>
        public Dictionary<int, Category> OpenedFileCategories = new Dictionary<int, Category>();
        private UIApplication _uiApp = null;
        private string _libraryLocationPath = null;
        private Categories _categories = null;
        /// <summary>
        /// Set by OK to the Code cell of the chosen row.
        /// </summary>
        public string codeValue = null;
        public string Column_Code = GlobalParameters.Column_Code;
        /// <summary>
        /// Null until OK picks exactly one row; its keys are the level column titles plus
        /// Column_Code.
        /// </summary>
        public Dictionary<string, string> SelectedRowCodes = null;
        /// <summary>
        /// A caller may preset this to a category name; if a file line resolves to that name,
        /// SetRowCategory turns on FilterDataByCategories so the browser opens filtered. Otherwise
        /// ReadKeyNotes replaces it with the all-categories name.
        /// </summary>
        public string SelectedElementCategoryName = null;
        public List<string> FileCategoryNames = null;
        public bool FilterDataByCategories = false;
        /// <summary>
        /// Kept false while ReadKeyNotes fills the combo box, so setting SelectedItem there does
        /// not run the filter handler before bidBrowser.Init.
        /// </summary>
        private bool _isLoaded = false;
        private string _fileName = null;

        private DataTable _dt = null;
        private List<UniformatEntry> uniformatEntries = new List<UniformatEntry>();
        /// <summary>
        /// Holds only lines with exactly four tab-separated fields and survives later calls, so the
        /// file is read at most once per form.
        /// </summary>
        private List<string> lines = new List<string>();
        private int lineIndex = 1;
        /// <summary>
        /// Maps level number to column title; insertion order, the order levels first appear in the
        /// file, sets the table's column order.
        /// </summary>
        public Dictionary<int, string> LevelNameDic = new Dictionary<int, string>();

        /// <summary>
        /// Static, so the size saved on closing applies to the next instance; zero means nothing
        /// saved yet.
        /// </summary>
        private static int height;
        private static int width;
        #endregion

        #region ================================== CONSTRUCTOR ==================================
        public UniformatClassificationForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the category collection from the active document once, so an active UI document
        /// must exist when the form is built.
        /// </summary>
        public UniformatClassificationForm(UIApplication uiApp, string libraryLocationPath, string fileName) : this()
        {
            _uiApp = uiApp;
            _categories = uiApp.ActiveUIDocument.Document.Settings.Categories;
            _libraryLocationPath = libraryLocationPath;
            _fileName = fileName;
        }
        #endregion

        #region ================================== EVENTS ==================================
        private void UniformatClassificationForm_Load(object sender, EventArgs e)
        {
            // The edit and delete entries are hidden because this form only picks a row.
            bidBrowser.menuItemChangeValue.Visible = false;
            bidBrowser.menuItemDeleteRows.Visible = false;
            bidBrowser.toolStripSeparator1.Visible = false;
            bidBrowser.toolStripSeparator3.Visible = false;


            BelveTra.Revit.Extentions.Common.Controls.MyGUI.SetFormLocationByMouse(this);
            Localization.SetControlsText(this);

            // Runs after mouse positioning, so only the size changes here, and only if a size was
            // saved.
            SetPosition();
        }

        private void UniformatClassificationForm_Shown(object sender, EventArgs e)
        {
            // A file is read only when both the application and a library path are present; a
            // missing file warns and closes the form.
            if (!(_uiApp is null) && !string.IsNullOrEmpty(_libraryLocationPath))
            {
                string path = Path.Combine(_libraryLocationPath, _fileName);
                if (File.Exists(path))
                {
                    ReadKeyNotes(path);
                }
                else
                {
                    MessageBox.Show(string.Format(Localization.GetString("messageFileNotFoud"), path), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    this.Close();
                }
            }
            // With no library path there is no full path to report, so the warning shows the bare
            // file name.
            if (string.IsNullOrEmpty(_libraryLocationPath))
            {
                MessageBox.Show(string.Format(Localization.GetString("messageFileNotFoud"), _fileName), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Close();
            }
        }

        private void ReadKeyNotes(string path)
        {
            // Resetting the cursor lets a repeated call rebuild the tree from the cached lines.
            lineIndex = 1;
            // Skips reading when lines already holds data, so the file is opened only on the first
            // call.
            if (lines is null || (!(lines is null) && lines.Count == 0))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        string[] chars = line.Split('\t');
                        int l = 1;

                        // The third field is the level; every line with a numeric level registers
                        // a column title, including lines later dropped for not having four
                        // fields.
                        if (!isFlat)
                        {
                            if (chars.Length > 2 && int.TryParse(chars[2].Trim(), out l))
                            {
                                if (!LevelNameDic.ContainsKey(l))
                                {
                                    LevelNameDic.Add(l, GlobalParameters.GetLevelNameTitle(LevelTitleString, l));
                                }
                            }
                        }

                        if (chars.Length == 4)
                        {
                            lines.Add(line);
                        }
                    }
                }
            }

            if (!(lines is null) && lines.Count > 0)
            {
                // State from any earlier load is cleared before rebuilding; _isLoaded stays false
                // until the combo box is ready.
                _isLoaded = false;
                FilterDataByCategories = false;
                this.bidBrowser.treeView.Nodes.Clear();
                uniformatEntries = new List<UniformatEntry>();
                FileCategoryNames = new List<string>();
                _dt = new DataTable();
                // Columns are the level titles, then Category, then Code; for example levels 1, 2
                // and 3 give five columns.
                if (!isFlat)
                {
                    foreach (var item in LevelNameDic)
                    {
                        _dt.Columns.Add(item.Value, typeof(string));
                    }

                }
                else
                {
                    _dt.Columns.Add(GlobalParameters.Column_Title, typeof(string));
                }
                _dt.Columns.Add(GlobalParameters.Column_Category, typeof(string));
                _dt.Columns.Add(Column_Code, typeof(string));

                // The first kept line always becomes a root with no parent. int.TryParse writes 0
                // when the field is not a number, so the preset 1 does not survive a bad level.
                string[] chars_0 = lines[0].Split(('\t'));
                int l_0 = 1;
                int.TryParse(chars_0[2].Trim(), out l_0);
                var entry = new UniformatEntry(chars_0[0], chars_0[1], l_0, chars_0[3], lines[0], null);
                uniformatEntries.Add(entry);

                // Each row fills only the column of its own level, e.g. a level-2 line "B10",
                // "Superstructure" puts "B10 - Superstructure" in the level-2 column and leaves
                // the others empty.
                DataRow row_0 = _dt.NewRow();
                SetRowCategory(row_0, chars_0[3]);

                row_0[Column_Code] = chars_0[0];
                if (isFlat)
                {
                    row_0[GlobalParameters.Column_Title] = chars_0[0] + " - " + chars_0[1];
                }
                else
                {
                    row_0[GlobalParameters.GetLevelNameTitle(LevelTitleString, l_0)] = chars_0[0] + " - " + chars_0[1];
                }
                _dt.Rows.Add(row_0);



                // ReadLines continues from lineIndex 1 and adds children of this entry and any
                // further level-1 roots.
                ReadLines(entry, 1);

                if (!(uniformatEntries is null) && uniformatEntries.Count > 0)
                {
                    // If no line's category matched a preset name, the browser is told to show all
                    // categories.
                    if (!FilterDataByCategories)
                    {
                        SelectedElementCategoryName = GlobalParameters.All_CategoryName;
                    }
                    bidBrowser.SelectedCategoryForFilter = SelectedElementCategoryName;
                    bidBrowser.FilterDataByCategories = FilterDataByCategories;

                    bidBrowser.UniformatReader = true;
                    bidBrowser.UniformatEntries = uniformatEntries;
                    bidBrowser.isFlat = isFlat;
                    bidBrowser.LevelTitle = LevelTitleString;
                    // Column_Code is passed to the browser only in the level-column layout.
                    if (!isFlat)
                    {
                        bidBrowser.Column_Code = Column_Code;
                    }
                    bidBrowser.Init(_uiApp, _dt, new BidBrowserControler());
                }

                // The combo box is filled only on the first load; names are sorted with the
                // all-categories entry first.
                if (comboBoxCategoryFilter.Items.Count == 0)
                {
                    if (!(FileCategoryNames is null) && FileCategoryNames.Count > 0)
                    {
                        FileCategoryNames = FileCategoryNames.OrderBy(x => x).ToList();
                        comboBoxCategoryFilter.Items.Add(GlobalParameters.All_CategoryName);

                        foreach (var item in FileCategoryNames)
                        {
                            comboBoxCategoryFilter.Items.Add(item);
                        }
                        if (FilterDataByCategories)
                        {
                            comboBoxCategoryFilter.SelectedItem = SelectedElementCategoryName;
                        }
                        else
                        {
                            comboBoxCategoryFilter.SelectedItem = GlobalParameters.All_CategoryName;
                        }
                    }
                    else
                    {
                        // With no resolved categories the filter is disabled and offers only the
                        // all-categories entry.
                        comboBoxCategoryFilter.Enabled = false;
                        comboBoxCategoryFilter.Items.Add(GlobalParameters.All_CategoryName);
                        comboBoxCategoryFilter.SelectedItem = GlobalParameters.All_CategoryName;
                    }
                }
                // From here on, combo selections refilter the browser.
                _isLoaded = true;
            }
        }



        /// <summary>
        /// Resolves a line's fourth field, a BuiltInCategory id, to the category name in the row's
        /// category column, and records the category as one the file uses.
        /// </summary>
        private void SetRowCategory(DataRow row, string categoryField)
        {
            // An empty or non-numeric field leaves the row's category cell empty and records
            // nothing.
            if (!string.IsNullOrEmpty(categoryField))
            {
                try
                {
                    int catindex = 0;
                    if (int.TryParse(categoryField, out catindex))
                    {
                        Category cat = null;

                        try
                        {
                            // The integer is cast to BuiltInCategory and looked up; a lookup that
                            // throws is treated as no category.
                            cat = _categories[(BuiltInCategory)catindex];
                        }
                        catch
                        {
                            cat = null;
                        }

                        if (!(cat is null))
                        {
                            if (!OpenedFileCategories.ContainsKey(catindex))
                            {
                                OpenedFileCategories.Add(catindex, cat);
                            }
                        }

                        if (!(cat is null))
                        {
                            try
                            {
                                // Filtering turns on only when a specific category was preset,
                                // filtering is not yet on, and this line's category name equals
                                // it.
                                if (!string.IsNullOrEmpty(SelectedElementCategoryName) && !SelectedElementCategoryName.Equals(GlobalParameters.All_CategoryName) && !FilterDataByCategories)
                                {
                                    if (!string.IsNullOrEmpty(cat.Name))
                                    {
                                        if (SelectedElementCategoryName.Equals(cat.Name))
                                        {
                                            FilterDataByCategories = true;
                                        }
                                    }
                                }
                            }
                            catch { }

                            row[GlobalParameters.Column_Category] = cat.Name;
                            // FileCategoryNames is created in ReadKeyNotes before any row is built
                            // and keeps each name once.
                            if (!FileCategoryNames.Contains(cat.Name))
                            {
                                FileCategoryNames.Add(cat.Name);
                            }
                        }
                    }

                }
                catch { }
            }
        }

        /// <summary>
        /// Builds the tree from the shared cursor lineIndex, not from j. Deeper lines become children of
        /// entry and recurse. A level-1 line at level 1 starts a new root. Any other line at the
        /// same or a shallower level returns without advancing lineIndex, so a caller higher up reads that
        /// line again. For example, levels 1,2,3,2,1 give A{B{C},D} and then a second root E.
        /// </summary>
        private void ReadLines(UniformatEntry entry, int level)
        {
            for (int j = lineIndex; j < lines.Count; j++)
            {
                // A recursive call has moved lineIndex past every line it consumed, so j jumps to lineIndex and
                // those lines are not read twice.
                if (!(lineIndex == j))
                {
                    j = lineIndex;
                }

                // A recursive call may leave lineIndex equal to lines.Count, so j can land past
                // the last line.
                if (j < lines.Count)
                {
                    string[] chars = lines[j].Split(('\t'));
                    int l = 1;
                    // int.TryParse sets l to 0 when the field is not a number, so such a line
                    // counts as shallower than every entry and makes this call return.
                    int.TryParse(chars[2].Trim(), out l);

                    // Any deeper level becomes a child, so a jump from level 1 straight to 3 still
                    // nests the line under the level-1 entry.
                    if (l > entry.Level)
                    {
                        var newEntry = new UniformatEntry(chars[0], chars[1], l, chars[3], lines[j], entry);
                        DataRow row = _dt.NewRow();
                        SetRowCategory(row, chars[3]);
                        row[Column_Code] = chars[0];
                        if (isFlat)
                        {
                            row[GlobalParameters.Column_Title] = chars[0] + " - " + chars[1];
                        }
                        else
                        {
                            row[GlobalParameters.GetLevelNameTitle(LevelTitleString, l)] = chars[0] + " - " + chars[1];
                        }
                        _dt.Rows.Add(row);

                        entry.Childs.Add(newEntry);
                        // The cursor moves past this line before recursing, so the child's call
                        // starts at the next line.
                        lineIndex++;

                        ReadLines(newEntry, l);
                    }
                    else if (l == entry.Level)
                    {
                        // Only level 1 may start a sibling here; a same-level line at deeper
                        // levels returns so the parent's call picks it up as its own child.
                        if (l == 1)
                        {
                            var newEntry = new UniformatEntry(chars[0], chars[1], l, chars[3], lines[j], null);
                            uniformatEntries.Add(newEntry);

                            DataRow row = _dt.NewRow();
                            // Sibling roots resolve the fourth field to a category name through
                            // _categories, as the other rows do.
                            SetRowCategory(row, chars[3]);
                            row[Column_Code] = chars[0];
                            if (isFlat)
                            {
                                row[GlobalParameters.Column_Title] = chars[0] + " - " + chars[1];
                            }
                            else
                            {
                                row[GlobalParameters.GetLevelNameTitle(LevelTitleString, l)] = chars[0] + " - " + chars[1];
                            }
                            _dt.Rows.Add(row);

                            lineIndex++;

                            // Further children of the new root are read by this call; when it
                            // returns, the loop resumes at lineIndex.
                            ReadLines(newEntry, l);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else if (l < entry.Level)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored until loading finishes; a null SelectedItem throws inside the try and is
        /// swallowed.
        /// </summary>
        private void comboBoxCategoryFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isLoaded)
            {
                try
                {
                    if (!(comboBoxCategoryFilter is null) && !(comboBoxCategoryFilter.Items is null) && comboBoxCategoryFilter.Items.Count > 0 && !(string.IsNullOrEmpty(comboBoxCategoryFilter.SelectedItem.ToString())))
                    {
                        SelectedElementCategoryName = comboBoxCategoryFilter.SelectedItem.ToString();
                        bidBrowser.SelectedCategoryForFilter = SelectedElementCategoryName;
                        // Filtering is switched on for any choice, including the all-categories
                        // entry, and the browser applies it in UpdateTree.
                        FilterDataByCategories = true;
                        bidBrowser.FilterDataByCategories = FilterDataByCategories;
                        bidBrowser.UpdateTree();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Picks the row from exactly one selected row, or else exactly one selected cell's row;
        /// any other selection asks the user to select a single row.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            SelectedRowCodes = null;
            DataGridViewRow slRow = null;
            if (bidBrowser.dataGridView.SelectedRows.Count == 1)
            {
                slRow = bidBrowser.dataGridView.SelectedRows[0];
            }
            else if (bidBrowser.dataGridView.SelectedCells.Count == 1)
            {
                slRow = bidBrowser.dataGridView.SelectedCells[0].OwningRow;
            }
            else
            {
                // Answering OK returns and leaves the form open to select again; Cancel sets
                // DialogResult to Cancel and skips the row copy below.
                if (MessageBox.Show(Localization.GetString("messagePleaseSelectOnlyOneRow"), ConfigAppDomain.GetComponentName(), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
                {
                    return;
                }
                else
                {
                    DialogResult = DialogResult.Cancel;
                }
            }
            if (!(slRow is null))
            {
                // Reads the Code cell of the chosen row.
                codeValue = slRow.Cells[Column_Code].Value.ToString();
                SelectedRowCodes = new Dictionary<string, string>();
                // In the flat layout LevelNameDic is empty, so only the code is copied; a missing
                // or empty level cell throws and that key is skipped.
                if (!(LevelNameDic is null) && LevelNameDic.Count > 0)
                {
                    foreach (var item in LevelNameDic)
                    {
                        try
                        {
                            if (!(SelectedRowCodes.ContainsKey(item.Value)))
                            {
                                SelectedRowCodes.Add(item.Value, slRow.Cells[item.Value].Value.ToString());
                            }
                        }
                        catch (Exception) { }
                    }
                }
                try
                {
                    SelectedRowCodes.Add(Column_Code, slRow.Cells[Column_Code].Value.ToString());
                }
                catch (Exception) { }

                // Setting DialogResult closes a form shown with ShowDialog and returns this result
                // to the caller.
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void UniformatClassificationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stored in static fields so the next form opens at this size.
            height = this.Height;
            width = this.Width;
        }

        #endregion

        #region ================================== METHODS ==================================
        private void SetPosition()
        {
            // Both dimensions must be nonzero, which holds only after some form has closed.
            if (width != 0 && height != 0)
            {
                this.Size = new Size(width, height);
            }
        }
        #endregion
    }
}
