/*
 * A dialog that lists categories from CategoryUtils.ChooseCategory for a Revit document,
 * optionally narrowed to CategoryIds and sorted by name, and lets the user pick one or several. On
 * load it fills the grid with that list, or cancels and closes when the list is empty. OK turns
 * the selected rows into SelectedCategories. Callers then read CategoryElements. That property
 * wraps elements of the chosen categories, either from an assigned Elements list or from every
 * document DocumentUtils returns, and marks those from other files read-only. Window position and
 * size are kept in static fields, so every instance reopens where the last one closed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Forms
{
    public class SelectCategoryModify2 : FormShowData
    {
        protected UIApplication _uiApp;
        /// <summary>
        /// Reference document for collection; the constructors that take only a Document leave
        /// _uiApp null.
        /// </summary>
        protected Document _dbDocument;
        /// <summary>
        /// Listed categories keyed by category name; rebuilt by GetAllCategories and read by
        /// btOK_Click.
        /// </summary>
        protected Dictionary<string, Category> _categories;
        private Dictionary<string, Category> _selectedCategories;
        private List<Element> _elements;
        /// <summary>
        /// Result buffer; btOK_Click resets it, and the CategoryElements getter appends to it.
        /// </summary>
        protected List<ElementInfoCS> _categoryElements;
        private List<Document> _allDocuments;
        private string _categoryName;

        protected bool _multiSelect = false;

        private System.ComponentModel.IContainer components = null;

        public Dictionary<string, Category> SelectedCategories { get { return _selectedCategories; } set { _selectedCategories = value; } }
        public List<Element> Elements { get { return _elements; } set { _elements = value; } }
        /// <summary>
        /// A non-empty Elements list makes the result come from those elements; otherwise elements
        /// are collected from all documents. Each read appends to the same list.
        /// </summary>
        public List<ElementInfoCS> CategoryElements
        {
            get
            {
                if (_elements != null && _elements.Count > 0)
                {
                    GetCategoryElementsFromPickedElements();
                    return _categoryElements;
                }
                else
                {
                    GetCategoryElements();
                    return _categoryElements;
                }
            }
        }

        /// <summary>
        /// Optional filter of category id integer values; GetAllCategories applies it only when it
        /// holds at least one id.
        /// </summary>
        public HashSet<int> CategoryIds;

        /// <summary>
        /// Static, so the placement saved by one instance's FormClosing is used by the next
        /// instance's SetPosition.
        /// </summary>
        private static int locationX;
        private static int locationY;
        private static int height;
        private static int width;

        private SelectCategoryModify2()
        {
            InitializeComponent();

            if (!this.DesignMode)
            {
                Text = Localization.GetString("SelectCategoryForm");

                // Here _multiSelect still holds its initial false, so every instance starts
                // single-select; the multiSelect overloads switch the grid afterwards.
                if (!_multiSelect)
                {
                    dataGrid.MultiSelect = false;
                    Text = Localization.GetString("SelectCategoryFormSingle");
                }
            }
        }

        public SelectCategoryModify2(UIApplication uiApp) : this()
        {
            _uiApp = uiApp;
            _dbDocument = _uiApp.ActiveUIDocument.Document;
        }

        public SelectCategoryModify2(Document document) : this()
        {
            _dbDocument = document;
        }

        public SelectCategoryModify2(Document document, bool multiSelect) : this(document)
        {
            _multiSelect = multiSelect;

            if (_multiSelect)
            {
                dataGrid.MultiSelect = true;
            }
        }

        public SelectCategoryModify2(UIApplication uiApp, bool multiSelect) : this()
        {
            _uiApp = uiApp;
            _dbDocument = _uiApp.ActiveUIDocument.Document;
            _multiSelect = multiSelect;

            if (_multiSelect)
            {
                dataGrid.MultiSelect = true;
            }
        }

        public Dictionary<string, Category> GetSelectedCategories()
        {
            return _selectedCategories;
        }

        protected virtual void SetDefaultItems()
        {
        }

        public virtual void GetAllCategories()
        {
            // DocumentUtils.GetAllDocuments supplies the document list that the element collection
            // below goes through.
            _allDocuments = DocumentUtils.GetAllDocuments(_dbDocument);

            _categories = new Dictionary<string, Category>();
            _elements = new List<Element>();

            // ChooseCategory may fill _elements through ref; the next line throws that away, so
            // Elements is empty after loading unless a caller assigns it.
            _categories = CategoryUtils.ChooseCategory(_uiApp, ref _elements);

            _elements = new List<Element>();

            // Only categories with a valid Id whose integer value is in CategoryIds are kept; null
            // entries are dropped as well.
            if (_categories != null && _categories.Count > 0 && CategoryIds != null && CategoryIds.Count > 0)
            {
                Dictionary<string, Category> cat = new Dictionary<string, Category>();
                foreach (var item in _categories)
                {
                    if (item.Value != null)
                    {
                        if (item.Value.Id != ElementId.InvalidElementId && CategoryIds.Contains(item.Value.Id.IntegerValue))
                        {
                            cat.Add(item.Key, item.Value);
                        }
                    }
                }
                if (cat != null && cat.Count > 0)
                {
                    _categories.Clear();
                    _categories = cat;
                }
                else
                {
                    // Each requested id is cast to BuiltInCategory and added as a " - name" line
                    // to the message.
                    string cateStr = string.Empty;
                    foreach (var item in CategoryIds)
                    {
                        BuiltInCategory bIC = (BuiltInCategory)item;

                        cateStr += " - " + bIC.ToString() + "\n";
                    }
                    MessageBox.Show(string.Format(Localization.GetString("messageMissingCategories"), cateStr), Localization.GetString("messageBoxCaptionMessage"), MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Clearing leaves the list empty, so the Load handler cancels and closes the
                    // form.
                    _categories.Clear();
                }
            }

            //сортировка
            if (_categories != null && _categories.Count > 0)
            {
                // Rebuilds the dictionary in key order; the grid sorts by name again through the
                // view's Sort.
                _categories = _categories.OrderBy(kv => kv.Key).ToDictionary(k => k.Key, k => k.Value);
            }
        }

        /// <summary>
        /// The Category object goes into column CategoryElement and its name into Category;
        /// btOK_Click reads the object back from CategoryElement.
        /// </summary>
        protected void PopulateCategoryList(Dictionary<string, Category> categories)
        {
            if (categories != null)
            {
                DataTable table = new DataTable();
                table.Columns.Add("CategoryElement", typeof(Category));
                table.Columns.Add("Category");

                table.DefaultView.Sort = "Category";

                foreach (KeyValuePair<string, Category> item in categories)
                {
                    table.Rows.Add(item.Value, item.Key);
                }

                dataGrid.DataSource = table.DefaultView;
                dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                // Per-column settings, given in the table's column order, for CategoryElement and
                // the localized category caption.
                InitalizeDataGrid(new bool[] { false, true }, new int[] { 10, 300 }, new string[] { "CategoryElement", Localization.GetString("globalCaptionCategory") }, true);

                Width = 300;
            }
        }

        protected void SetPosition()
        {
            // A saved X of 0 counts as "never closed": the form then opens at (100, 100) at its
            // designer size.
            if (locationX != 0)
            {
                Location = new System.Drawing.Point(locationX, locationY);
                Size = new Size(width, height);
            }
            else
            {
                Location = new System.Drawing.Point(100, 100);
            }
        }

        #region Events

        protected virtual void SelectCategoryModify2_FormClosing(object sender, FormClosingEventArgs e)
        {
            locationX = Location.X;
            locationY = Location.Y;
            height = Height;
            width = Width;
        }

        /// <summary>
        /// Closing on an empty list still lets SetPosition and SetDefaultItems run, because neither
        /// comes after a return.
        /// </summary>
        protected virtual void SelectCategoryModify2_Load(object sender, EventArgs e)
        {
            GetAllCategories();

            //если категорий не обнаружено
            if (_categories != null && _categories.Count > 0)
            {
                PopulateCategoryList(_categories);
            }
            else
            {
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
            SetPosition();
            SetDefaultItems();
        }

        /// <summary>
        /// Selected rows become SelectedCategories keyed by Category.Name. A row that throws, such
        /// as a duplicate name or a cell with no Category, is skipped, so the dialog closes with OK
        /// only if at least one row succeeded.
        /// </summary>
        protected override void btOK_Click(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = dataGrid.SelectedRows;

            if (rows != null)
            {
                _categoryElements = new List<ElementInfoCS>();
                _selectedCategories = new Dictionary<string, Category>();
                Category category = null;

                // _elements is null only before GetAllCategories runs; after loading it is an
                // empty list, which passes this check.
                if (_categories != null && _categories.Count > 0 && _elements != null)
                {
                    foreach (DataGridViewRow item in rows)
                    {
                        try
                        {
                            category = item.Cells["CategoryElement"].Value as Category;
                            KeyValuePair<string, Category> cat = new KeyValuePair<string, Category>(category.Name, category);

                            // Both branches do the same thing; only the grid's MultiSelect setting
                            // limits how many rows can arrive here.
                            if (_multiSelect)
                            {
                                _categoryName = cat.Key;
                                //выбранные категории
                                _selectedCategories.Add(cat.Key, cat.Value);
                            }
                            else
                            {
                                _categoryName = cat.Key;
                                //выбранные категории
                                _selectedCategories.Add(cat.Key, cat.Value);
                            }

                            DialogResult = DialogResult.OK;
                            Close();
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        #endregion Events

        /// <summary>
        /// Collects non-type elements of one category from every document; documents whose PathName
        /// differs from the reference document's get read-only entries.
        /// </summary>
        private void SetCategoryElements(KeyValuePair<string, Category> category)
        {
            if (_dbDocument != null)
            {
                _allDocuments = DocumentUtils.GetAllDocuments(_dbDocument);
            }
            else if (_uiApp != null)
            {
                _allDocuments = DocumentUtils.GetAllDocuments(_uiApp.ActiveUIDocument.Document);
            }

            if (_allDocuments != null)
            {
                string activePath = _dbDocument != null ? _dbDocument.PathName : _uiApp.ActiveUIDocument.Document.PathName;

                foreach (Document doc in _allDocuments)
                {
                    FilteredElementCollector coll = new FilteredElementCollector(doc);

                    foreach (Element item in coll.OfCategoryId(category.Value.Id).WhereElementIsNotElementType())
                    {
                        ElementInfoCS elementStore = new ElementInfoCS(item, true);
                        if (activePath != doc.PathName)
                        {
                            elementStore.ReadOnly = true;
                        }
                        _categoryElements.Add(elementStore);
                    }
                }
            }
        }

        /// <summary>
        /// For each selected category in turn, every document is searched, so elements are grouped
        /// by category, then by document.
        /// </summary>
        private void GetCategoryElements()
        {
            if (_categoryElements == null)
            {
                _categoryElements = new List<ElementInfoCS>();
            }

            if (_dbDocument != null)
            {
                _allDocuments = DocumentUtils.GetAllDocuments(_dbDocument);
            }
            else if (_uiApp != null)
            {
                _allDocuments = DocumentUtils.GetAllDocuments(_uiApp.ActiveUIDocument.Document);
            }

            if (_allDocuments != null)
            {
                if (_selectedCategories != null)
                {
                    // Taken from _dbDocument when set, otherwise from the active UI document,
                    // matching the source used for the document list.
                    string activePath = _dbDocument != null ? _dbDocument.PathName : _uiApp.ActiveUIDocument.Document.PathName;

                    foreach (var category in _selectedCategories)
                    {
                        foreach (Document doc in _allDocuments)
                        {
                            FilteredElementCollector coll = new FilteredElementCollector(doc);

                            foreach (Element item in coll.OfCategoryId(category.Value.Id).WhereElementIsNotElementType())
                            {
                                ElementInfoCS elementStore = new ElementInfoCS(item, true);
                                // Elements that belong to another file are marked read-only.
                                if (activePath != doc.PathName)
                                {
                                    elementStore.ReadOnly = true;
                                }
                                _categoryElements.Add(elementStore);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps picked elements whose category Id equals that of a selected category. These
        /// entries come only from the caller's list and are never marked read-only.
        /// </summary>
        private void GetCategoryElementsFromPickedElements()
        {
            if (_categoryElements == null)
            {
                _categoryElements = new List<ElementInfoCS>();
            }

            if (_selectedCategories != null)
            {
                foreach (var kvp in _selectedCategories)
                {
                    var elements = _elements.Where(elem => elem.Category.Id == kvp.Value.Id);

                    foreach (var item in elements)
                    {
                        ElementInfoCS elementStore = new ElementInfoCS(item, true);
                        _categoryElements.Add(elementStore);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SelectCategoryModify2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(495, 352);
            this.Name = "SelectCategoryModify2";
            this.Text = "SelectCategoryModify2";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SelectCategoryModify2_FormClosing);
            this.Load += new System.EventHandler(this.SelectCategoryModify2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
