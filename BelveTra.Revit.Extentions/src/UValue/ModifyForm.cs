/*
 * Hosts an element browser grid in a modal dialog and tints the rows whose category, family and
 * type match an element found in the current Revit model. The file-name constructor must run first
 * because the designer code hands _selectedParameterFileName to the browser it builds. The second
 * constructor adds the Revit application and documents, and ShowDialog initializes the browser
 * before the form opens. On Load the model's category, family and type list is read into
 * _modelElements, grid events are hooked, and SetColors runs after loading, sorting and data
 * source changes. Static fields carry the last position and size from one instance to the next
 * within the process.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Forms;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelveTra.ElementUtils;
using System.Data;
using BelveTra.ElementExtentions;
using System.Linq;
using System.ComponentModel;
using UValueElementInfoControler = BelveTra.Revit.Extentions.Common.Controls.ElementInfoControlerModify2;

namespace BelveTra.Revit.Extentions.UValue
{
    public partial class ModifyForm : Form, IF1Help
    {
        private UIApplication _uiApp;
        private Document _document;
        private UIDocument _uidoc;

        private System.Windows.Forms.ToolStripMenuItem commandCalculateUValue; 
        private System.Windows.Forms.ToolStripMenuItem commandConfigureUValue;

        private List<Element> _selectedElementsInGrid;
        private List<ElementCategoryFamilyType> _modelElements;
        private List<Document> _allDocuments;
        private string _selectedParameterFileName;

        private static int locationX;
        private static int locationY;
        private static int formHeight;
        private static int formWidth;

        public ModifyForm(string selectedParameterFileName)
        {
            // Must be assigned before InitializeComponent, which passes this field to the
            // browser's constructor; assigning it afterwards would hand the browser null.
            _selectedParameterFileName = selectedParameterFileName;

            InitializeComponent();

            Ac.Mui.Localization.SetControlsText(this);
            Ac.Mui.Localization.SetControlText(this.elementBrowser2.bidBrowser);

            // If a localized string can't be read, the exception is swallowed and the buttons keep
            // the designer texts "OK" and "Cancel".
            try
            {
                this.buttonOk.Text = Ac.Mui.Localization.GetString("buttonOK");
                this.buttonCancel.Text = Ac.Mui.Localization.GetString("buttonCancel");
            
            }
            catch
            {
            }
        }

        /// <summary>
        /// Keeps the application and document list used later by Load and FilterData;
        /// uiApp.ActiveUIDocument is dereferenced directly, so it must be non-null.
        /// </summary>
        public ModifyForm(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, string selectedParameterFileName)
            : this(selectedParameterFileName)
        {
            _allDocuments = allDocuments;

            this._uiApp = uiApp;
            this._document = uiApp.ActiveUIDocument.Document;
            this._uidoc = new UIDocument(this._document);
        }

        /// <summary>
        /// Returns Cancel without opening the form when the browser's Init reports failure;
        /// otherwise the modal result comes from the OK or Cancel button handlers.
        /// </summary>
        public DialogResult ShowDialog(UIApplication uiApp, List<Document> allDocuments, List<ElementInfoCS> elements, HashSet<ElementInfoCS> selectedElements, UValueElementInfoControler valueElementInfoControler, BuiltInCategory predefinedCategoty = BuiltInCategory.INVALID, bool sortTreeView = false)
        {
            // The category selector given to Init is built here from uiApp with a null second
            // argument.
            var predefinedCategory = new SelectCategoryInh(uiApp, null);

            const bool showConfigure = false;
            const bool showCustomizableColumn = true;

            if (!this.elementBrowser2.Init(uiApp, allDocuments, elements, selectedElements, predefinedCategory, valueElementInfoControler, showConfigure, showCustomizableColumn, sortTreeView))
                return DialogResult.Cancel;

            return base.ShowDialog();
        }

        /// <summary>
        /// Any exception while reaching the two buttons is ignored, so the call never fails.
        /// </summary>
        public void HideExportoExcelButton()
        {
            try
            {
                this.elementBrowser2.bidBrowser.buttonExportToExcel.Visible = false;
                this.elementBrowser2.bidBrowser.buttonConfigureGrouping.Visible = false;
            }
            catch
            {
            }
        }

        private void ModifyForm_Load(object sender, EventArgs e)
        {
            // Load runs once per instance, so the category name is appended only once to the title
            // set in InitializeComponent.
            this.Text += this.elementBrowser2.CategoryName;
            SetPosition();

            try
            {
                // Hidden and disabled together so the generic button stays unusable even if
                // something later makes it visible.
                this.elementBrowser2.bidBrowser.btGeneric1.Visible = false;
                this.elementBrowser2.bidBrowser.btGeneric1.Enabled = false;
            }
            catch
            {
            }

            // Re-tints after each sort or data source change, so the highlight is applied again
            // whenever the grid reorders or receives new data.
            elementBrowser2.bidBrowser.dataGridView.Sorted += dataGridView_Sorted;
            elementBrowser2.bidBrowser.dataGridView.DataSourceChanged += dataGridView_DataSourceChanged;

            // SetColors does nothing while this list is null or empty, so it only takes effect
            // from here on; this call relies on _uiApp set by the second constructor.
            _modelElements = ElementGetter.GetAllModelCategoriesFamiliesAndTypes(_uiApp);

            SetColors();
        }



        /// <summary>
        /// Returns the index of the first separator, or 0 when there is none; for [item, item,
        /// separator] it returns 2, and a separator at index 0 also yields 0.
        /// </summary>
        internal int GetFirstMenuSeparatorIndex(ToolStripItemCollection toolStripItemCollection)
        {
            for (int i = 0; i < toolStripItemCollection.Count; i++)
            {
                if (toolStripItemCollection[i] is ToolStripSeparator)
                {
                    return i;
                }
            }

            return 0;
        }

        void dataGridView_DataSourceChanged(object sender, EventArgs e)
        {
            SetColors();
        }

        void dataGridView_Sorted(object sender, EventArgs e)
        {

            SetColors();
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        #region Filter button

        /// <summary>
        /// The set gathers the elements of the rows the grid currently shows, and the list gathers
        /// every row of the backing DataTable. The browser is re-initialized with both, then
        /// filtered back to the set; with 5 table rows and 2 visible, the table again holds 5 and
        /// the filter keeps the same 2.
        /// </summary>
        private void FilterData()
        {
            HashSet<ElementInfoCS> selectedElements =
             new HashSet<ElementInfoCS>();

            foreach (DataGridViewRow row in elementBrowser2.BidBrowser.DataGridView.Rows)
            {
                // A cell not holding an ElementInfoCS gives null, which the set stores once.
                ElementInfoCS elemInfo = row.Cells["AGAElementHid"].Value as ElementInfoCS;

                selectedElements.Add(elemInfo);
            }


            List<ElementInfoCS> filteredCatList = new List<ElementInfoCS>();

            for (int i = 0; i < elementBrowser2.BidBrowser.DataTable.Rows.Count; i++)
            {
                DataRow drRevitValues = elementBrowser2.BidBrowser.DataTable.Rows[i];

                ElementInfoCS elemInfo = drRevitValues["AGAElementHid"] as ElementInfoCS;

                filteredCatList.Add(elemInfo);
            }

            elementBrowser2.Init(_uiApp, _allDocuments, filteredCatList, selectedElements);

            this.elementBrowser2.BidBrowser.FilterRows(a => selectedElements.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]));
        }
        #endregion




        /// <summary>
        /// Written to static fields so the next instance opened in this process restores this
        /// position and size through SetPosition.
        /// </summary>
        private void ModifyForm_FormClosing(object sender, EventArgs e)
        {
            locationX = this.Location.X;
            locationY = this.Location.Y;
            formHeight = this.Height;
            formWidth = this.Width;
        }

        /// <summary>
        /// locationX of 0 marks that no form has closed yet; a form closed exactly at X = 0 is also
        /// treated this way, placed at (100, 100) and kept at its designer size.
        /// </summary>
        private void SetPosition()
        {
            if (locationX != 0)
            {
                this.Location = new System.Drawing.Point(locationX, locationY);
                this.Size = new System.Drawing.Size(formWidth, formHeight);
            }
            else
            {
                this.Location = new System.Drawing.Point(100, 100);
            }
        }

        /// <summary>
        /// Answers the F1 help request for the whole form.
        /// </summary>
        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }

        /// <summary>
        /// Compares each row's category, family and type with every entry of _modelElements. A row
        /// is skipped when the column is missing or when any of the three values is empty. The loop
        /// does not stop at the first match, so the cost is rows times model entries. Rows without
        /// a match keep whatever colors they already have.
        /// </summary>
        private void SetColors()
        {
            if (_modelElements != null && _modelElements.Count > 0)
            {
                if (this.elementBrowser2 != null)
                {
                    if (this.elementBrowser2.bidBrowser != null)
                    {
                        if (this.elementBrowser2.bidBrowser.dataGridView != null)
                        {
                            if (this.elementBrowser2.bidBrowser.dataGridView.Rows.Count > 0)
                            {
                                foreach (DataGridViewRow row in elementBrowser2.bidBrowser.DataGridView.Rows)
                                {
                                    if (elementBrowser2.bidBrowser.dataGridView.Columns.Contains("AGAElementHid"))
                                    {
                                        bool exists = false;

                                        if (row.Cells["AGAElementHid"].Value is ElementInfoCS)
                                        {
                                            ElementInfoCS rowValue = row.Cells["AGAElementHid"].Value as ElementInfoCS;


                                            if (rowValue != null)
                                            {
                                                if (!string.IsNullOrEmpty(rowValue.Category))
                                                {
                                                    if (!string.IsNullOrEmpty(rowValue.Family))
                                                    {
                                                        if (!string.IsNullOrEmpty(rowValue.Type))
                                                        {
                                                            for (int i = 0; i < _modelElements.Count; i++)
                                                            {
                                                                if (_modelElements[i] != null)
                                                                {
                                                                    // Comparison ignores case through ToLower; for
                                                                    // example, a row "Walls" / "Basic Wall" / "Generic
                                                                    // 200" matches an entry "walls" / "basic wall" /
                                                                    // "generic 200".
                                                                    if (rowValue.Category.ToLower().Equals(_modelElements[i].elementCategory.ToLower()) && rowValue.Family.ToLower().Equals(_modelElements[i].familyName.ToLower()) && rowValue.Type.ToLower().Equals(_modelElements[i].familyType.ToLower()))
                                                                    {
                                                                        exists = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }

                                        if (exists)
                                        {
                                            foreach (DataGridViewCell cell in row.Cells)
                                            {
                                                // Cells in grouping columns are left untouched, so
                                                // only the data cells of a matched row are tinted
                                                // with the light yellow-green fill.
                                                if (!this.elementBrowser2.bidBrowser.GroupFields.Contains(cell.OwningColumn.Name))
                                                {
                                                    cell.Style.BackColor = System.Drawing.Color.FromArgb(255, 220, 231, 163);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
