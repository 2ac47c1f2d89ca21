/*
 * Lists family types in a grid and inserts instances of them into the model by rules, against the
 * elements picked in a second, related-element browser. InitControls adds the preview control and
 * grid handlers. InitData then creates one FamilySymbolController, used both as the base
 * `controler` and as `controler4FamilySymbol`, and builds an empty grid through Init. SetData
 * links the related-element browser, takes its category when there is exactly one, and hides
 * controls this screen does not use. SetRowData turns an incoming row into a row of this grid: it
 * looks up the symbol's hosting behavior and the rules the controller returns for it, and picks
 * the first rule. GenericButton_Click hands each selected symbol, together with the related
 * elements, to RulesMain.
 */
#region Namespaces
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.Interfaces;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using BelveTra.Global;
using Ac.Mui;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.Rules;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;
using Autodesk.Revit.UI.Events;
using DataSerializations = BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using Localization = Ac.Mui.Localization;
#endregion

namespace BelveTra.Revit.Extentions.InsertElements.ByCategory
{
    /// <summary>
    /// Reuses the generic element browser for family symbols; the related-element browser passed to
    /// SetData supplies the elements that the insert rules work against.
    /// </summary>
    public class ElementBrowser4Symbols : ElementBrowserModify2
    {
        #region public members
        /// <summary>
        /// Same object as the base `controler`, kept with its concrete type so RelatedCategory and
        /// SetRulesConfiguration can be reached without casting.
        /// </summary>
        public FamilySymbolController controler4FamilySymbol;
        /// <summary>
        /// Created by InitControls; InitData calls its Init, so InitControls has to run first or
        /// InitData throws on a null field.
        /// </summary>
        private FamilySymbolManagementControl familySymbolManagementControl1;
        /// <summary>
        /// Null until SetData runs; a click before that throws inside the try and the click ends
        /// with no message.
        /// </summary>
        private ElementBrowserModify2 _elementBrowser4RelatedElements;
        #endregion

        /// <summary>
        /// Gathers the related elements first and warns when there are none, then runs each
        /// selected symbol through its own RulesMain with the full related-element list. Any
        /// exception is caught and discarded.
        /// </summary>
        public override void GenericButton_Click(object sender, EventArgs e)
        {
            try
            {
                List<ElementInfoCS> rulableElements = _elementBrowser4RelatedElements.GetSelectedElementInfoCSList(true);
                if (rulableElements == null || rulableElements.Count == 0)
                {
                    MessageBoxUtilities.ShowMessage("messageNoRelatedElements", MessageBoxIcon.Warning);
                    return;
                }

                List<ElementInfoCS> selectedElements = GetSelectedElementInfoCSList();
                if(selectedElements != null && selectedElements.Count > 0)
                {
                    foreach (var selectedElement in selectedElements)
                    {
                        var rulesMain = new RulesMain(selectedElement, rulableElements);
                        // A false result ends the whole loop: with three symbols selected, if the
                        // second returns false the third is never processed.
                        bool previewResult = rulesMain.InsertElements();

                        if (!previewResult) return;
                    }
                }
                else
                {
                    // Reached when no rows are selected in this grid, so no symbol (and hence no
                    // rule) is chosen.
                    MessageBoxUtilities.ShowMessage("messageNoRules", MessageBoxIcon.Warning);
                    return;
                }
            }
            catch(Exception ex)
            {

            }
        }
        #region Overrides
        /// <summary>
        /// When rows were preselected from the current grid view, keeps only rows whose hidden
        /// "AGAElementHid" cell holds one of those ElementInfoCS objects. A failed cast or a
        /// filtering error is discarded.
        /// </summary>
        protected override void bidBrowser_AfterConfigure(object sender, EventArgs e)
        {
            if(selectedElementsFromCurrentGridView != null &&
                selectedElementsFromCurrentGridView.Count > 0)
            {
                try
                {
                    bidBrowser.FilterRows((a) => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)a)["AGAElementHid"]));
                }
                catch { }
            }
        }
        #endregion

        #region Button controls event handling routines

        #endregion

        #region Update form controls from data
        /// <summary>
        /// Puts the preview control in cell (0,0) of the browser's layout panel and wires the grid
        /// handlers; each call adds another control and another pair of handlers.
        /// </summary>
        public void InitControls()
        {
            familySymbolManagementControl1 = new FamilySymbolManagementControl();
            familySymbolManagementControl1.Location = new System.Drawing.Point(0, 0);
            familySymbolManagementControl1.Name = "familySymbolManagementControl1";
            familySymbolManagementControl1.Size = new System.Drawing.Size(104, 187);
            familySymbolManagementControl1.TabIndex = 0;
            this.bidBrowser.tableLayoutPanel1.Controls.Add(this.familySymbolManagementControl1, 0, 0);
            bidBrowser.dataGridView.SelectionChanged += new EventHandler(dataGridView_SelectionChanged);
            bidBrowser.dataGridView.DoubleClick += dataGridView_DoubleClick;
        }
        #endregion

        #region Private routines
        /// <summary>
        /// Reacts only when the current cell belongs to the insert-rule column. A null current cell
        /// throws and is caught.
        /// </summary>
        private void dataGridView_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                DataGridView view = sender as DataGridView;
                if(view != null)
                {
                    DataGridViewCell cell = view.CurrentCell;
                    if(cell.OwningColumn.Name == FamilySymbolController.InsertRule_ParameterName)
                    {
                        string test = "";
                    }
                }
            }
            catch(Exception ex)
            { }
        }

        /// <summary>
        /// Shows an 88×88 preview of the element in the current row when that element is an
        /// ElementType. Other elements leave the previous picture in place. A null current cell or
        /// row value throws, is caught, and the picture stays unchanged.
        /// </summary>
        void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridView view = sender as DataGridView;
                if (view != null)
                {
                    DataGridViewRow row = view.CurrentCell.OwningRow;

                    ElementInfoCS ei = row.Cells["AGAElementHid"].Value as ElementInfoCS;
                    ElementType et = ei.Element as ElementType;
                    if (et != null)
                    {
                        Bitmap bitmap = et.GetPreviewImage(new System.Drawing.Size(88, 88));
                        familySymbolManagementControl1.pictureBoxPicture.Image = bitmap;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        public override bool Init(UIApplication uiApp
            , List<Document> allDocuments
            , List<ElementInfoCS> elements
            , HashSet<ElementInfoCS> selectedElements
            , HashSet<int> categoryIds
            , bool temp
            , ref string selectedCategory
            , bool useModlessBem = false)
        {
            // Every call resets the selection state and parameter dictionaries, so a repeat call
            // rebuilds the table from scratch.
            this._selectedCategories = new List<Category>();
            this._allElements = elements;
            _allDocuments = allDocuments;
            this.uiApp = uiApp;
            this.selectedElements = selectedElements;
            allParameters = new Dictionary<string, ParameterInfo>();
            hiddenColumns = new HashSet<string>();
            // Copied from the dictionary created just above, so it starts empty; BuildTable fills
            // both through ref.
            commonParameters = new Dictionary<string, ParameterInfo>(allParameters);
            groupingParameters = new Dictionary<string, ParameterInfo>();

            ElementsToDataTable4Symbols elementsConverter = new ElementsToDataTable4Symbols(false);

            // Hidden before the table is built, so the progress display does not cover the browser
            // while it loads.
            if (Ac.ProgressBar.Progress.IsShown)
            {
                Ac.ProgressBar.Progress.Hide();
            }

            List<Category> cats = null;
            bool hideCategoryColumn = false;
            if (categoryIds != null &&
                categoryIds.Count == 1)
            {
                int firstCatId = categoryIds.FirstOrDefault();
                cats = new List<Category>() { uiApp.ActiveUIDocument.Document.Settings.Categories[(BuiltInCategory)firstCatId] };
                hideCategoryColumn = true;
            }
            else
            {
            }

            bidBrowser._controler = controler;
            var initGroups = bidBrowser.GetSelectedGroups();

            // With no saved column selection, the defaults are created and saved at once, so the
            // next Init finds them through LoadSelectedParameters.
            SelectedParametersInfoList = LoadSelectedParameters();
            if (SelectedParametersInfoList != null)
            {
                selectedParameters = new List<string>(SelectedParametersInfoList.Select((x) => x.Name));
            }
            else
            {
                SelectedParametersInfoList = DefaultColumnsInitialization(SelectedParametersInfoList);
                this.SaveSelectedParameters(SelectedParametersInfoList);
                selectedParameters = new List<string>(SelectedParametersInfoList.Select((x) => x.Name));
            }
            // Runs before BuildTable so the extra columns are part of the table it produces.
            AddSpecialColumns();
            _dataTable = elementsConverter.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments, false, true, ref groupingParameters);
            // With no table, the method returns false and the grid, the tree and the element
            // manager stay uninitialised.
            if (_dataTable == null) return false;
            bidBrowser.Init(uiApp, _dataTable, selectedParameters, controler, elements, allDocuments);
            bidBrowser.AfterConfigure += bidBrowser.FillMoreElementInfoIfNeeded;
            // Selects the first tree node by calling the handler directly, which fills the grid
            // for that node; the tree needs at least one node at this point.
            TreeViewEventArgs arg1 = new TreeViewEventArgs(bidBrowser.treeView.Nodes[0]);
            bidBrowser.treeView_AfterSelect(null, arg1);

            // The element manager is created only once per browser; later Init calls keep the
            // first one, whatever `useModlessBem` says then.
            if (_bem == null)
            {
                if (!useModlessBem)
                {
                    _bem = new BidBrowserElementManagerModify2(this.bidBrowser, "AGAElementHid", uiApp, pnDynamicSection);
                }
                else
                {
                    // The modeless variant is given a display name and a task executor looked up
                    // by name, so its work goes through that executor.
                    _bem = new InterFerenceCheck_BidBrowserElementManager(this.bidBrowser, "AGAElementHid", uiApp, pnDynamicSection, BelveTra.Utilities.AppDomainUtils.ConfigAppDomain.GetComponentDisplayName(), BelveTra.Common.Excecutors.AppDomainBasedStatic.TaskExecutor.GetModellesTaskExecutor("BelveTra.Revit.Extentions.Modeless_Task_Executor"));
                }

                _bem.GenerateElementSelectionFunction();
            }
            return true;
        }
        /// <summary>
        /// Builds the controller, the grouping and the filter settings, then initialises the grid
        /// with the active document and an empty element list, so the grid starts with no rows.
        /// </summary>
        public void InitData(UIApplication uiApp)
        {
            this.uiApp = uiApp;
            familySymbolManagementControl1.Init(uiApp, this);
            var controller = new FamilySymbolController();
            controler = controller;
            controler4FamilySymbol = controller;

            string category = "";
            string message = null;
            // For this controller the arguments are ignored and the fixed file name comes back;
            // `category` stays an empty string.
            var path = controller.GetCategorySelectedParameterXmlFile(null, null, ref category, ref message, null, null);

            var selectedGroup = controller.GetAgregattedGroups(path, false, controller, "grouping_");
            // The grouping settings use the same file name with the "grouping_" prefix that was
            // passed to GetAgregattedGroups on the line above.
            controller.Init("grouping_" + path, path);

            DataSerializations.ElementFilter filter;
            DataSerializations.ElementFilterSelected filterSelected;
            controller.GetFilter(out filter, out filterSelected);
            string selectedCategoryParameterXmlFile = path;
            this.Init(selectedCategoryParameterXmlFile);
            // Unsubscribes the base browser's tree-selection handler.
            this.bidBrowser.TreeAfterSelect -= new System.EventHandler(this.bidBrowser_TreeAfterSelect);

            List<Document> allDocuments = new List<Document> { uiApp.ActiveUIDocument.Document };
            List< ElementInfoCS> elements = new List<ElementInfoCS>();
            HashSet<int> categoryIds = null;
            // `temp` is true and the standard element manager is chosen; `categoryIds` is null, so
            // no single category is chosen inside Init.
            bool initialized = Init(uiApp, allDocuments, elements, selectedElements, categoryIds, true, ref category, false);
        }

        /// <summary>
        /// Meant to run after InitData, because it writes through `controler4FamilySymbol`.
        /// </summary>
        public void SetData(ElementBrowserModify2 elementBrowser4RelatedElements)
        {
            try
            {
                var categories = elementBrowser4RelatedElements.GetAllElementsCategories();

                _elementBrowser4RelatedElements = elementBrowser4RelatedElements;
                // With zero or several categories, RelatedCategory keeps its earlier value, which
                // is null on a fresh controller, and that value is what GetRules receives later.
                if (categories != null && categories.Count == 1)
                {
                    this.controler4FamilySymbol.RelatedCategory = categories.FirstOrDefault().Value;
                }
                // Hides the tree, the grouping panel, the context menu and the export, import and
                // draw buttons, leaving a flat grid with one action button.
                pnDynamicSection123.Visible = false;

                bidBrowser.treeView.Visible = false;
                bidBrowser.tableLayoutPanelGrouping.Visible = false;

                bidBrowser.dataGridView.ContextMenuStrip = null;
                bidBrowser.buttonExport2Excel.Visible = false;
                bidBrowser.buttonImportFromExcel.Visible = false;
                bidBrowser.buttonDrawTable.Visible = false;
                bidBrowser.btGeneric1.Visible = false;
                // Throws when the insert-rule column is absent from the grid; the catch then also
                // skips the button caption below.
                bidBrowser.dataGridView.Columns[FamilySymbolController.InsertRule_ParameterName].Width = 350;

                bidBrowser.btGeneric.Text = Localization.GetString("buttonInsert2Model");
            }
            catch(Exception ex) { }
        }

        /// <summary>
        /// Copies a row from another table into a new row of this browser's table, first adding
        /// hosting and rule data for family symbols. Returns null when a symbol has no rule or when
        /// anything throws.
        /// </summary>
        public DataRow SetRowData(DataRow row)
        {
            try
            {
                var dr = _dataTable.NewRow();

                ElementInfoCS ei = row["AGAElementHid"] as ElementInfoCS;
                if(ei != null)
                {
                    FamilySymbol fs = ei.Element as FamilySymbol;
                    if(fs != null)
                    {
                        FamilyHostingBehavior fhb = HostUtils.GetFamilyHostingBehavior(fs);
                        ei.AddOrRefreshAdditionalProperty("FamilyHostingBehavior", fhb);
                        // These values are written to the incoming row, so that row must already
                        // have the host-type and insert-rule columns, otherwise the outer catch
                        // returns null. The copy loop below carries them into the new row.
                        row[FamilySymbolController.HostType_ParameterName] = fhb.ToString();
                        // Stores the rules list for the current RelatedCategory and hosting
                        // behavior on the ElementInfoCS under
                        // ConfigurationRulesList_ParameterName.
                        controler4FamilySymbol.SetRulesConfiguration(ref ei, fhb);
                        List<RulesConfigurationItem> rules = ei.AdditionalProperties.GetValue(FamilySymbolController.ConfigurationRulesList_ParameterName) as List<RulesConfigurationItem>;
                        if(rules != null && rules.Count > 0)
                        {
                            // The first rule becomes the default choice: it is shown in the grid
                            // and saved as the selected rule.
                            row[FamilySymbolController.InsertRule_ParameterName] = rules[0].RuleName;
                            ei.AddOrRefreshAdditionalProperty(FamilySymbolController.SelectedConfigurationRule_ParameterName, rules[0]);
                        }
                        else
                        {
                            // A symbol with no matching rule gets no row.
                            return null;
                        }
                    }
                }

                // Copies by column name; a column missing from the incoming row is skipped, so its
                // cell in the new row stays at its default.
                foreach (DataColumn dc in _dataTable.Columns)
                {
                    try { dr[dc.ColumnName] = row[dc.ColumnName]; }
                    catch { }
                }

                return dr;
            }
            catch (Exception ex)
            { }
            return null;
        }
    }

    /// <summary>
    /// Supplies the column layout, default filters and insert-rule lookup for the family-symbol
    /// browser.
    /// </summary>
    public class FamilySymbolController : ElementInfoControlerModify2, IModifyElementsController2
    {
        /// <summary>
        /// Column names in the grid; the other two strings are keys of ElementInfoCS additional
        /// properties.
        /// </summary>
        public static string InsertRule_ParameterName = "res_InsertRule";
        public static string HostType_ParameterName = "res_HostType";
        public static string ConfigurationRulesList_ParameterName = "ConfigurationRulesList";
        public static string SelectedConfigurationRule_ParameterName = "SelectedConfigurationRule";
        public Category RelatedCategory;
        private string _selectedParameters_FileName = "ie_SelectedParameters.xml";
        private RulesConfiguration.RulesConfiguration _rulesConfiguration;
        private ContextMenuStrip _contextMenuStripGrid;
        public static string RulesConfigurationFileName = "_RulesConfiguration1.xml";

        public void InitController(ref ElementBrowserModify2 elementBrowser)
        {
       
        }
        /// <summary>
        /// Adds the insert-rule and host-type fields to the filter under the given grouping, then
        /// serializes the same two fields to `selectedParametersFileName`.
        /// </summary>
        public override void SetDefaultSelectedParameters(DataSerializations.Group groupingSelectedParameters, ref DataSerializations.ElementFilter elementFilter)
        {
            List<ParameterInfo> fields = new List<ParameterInfo>();
            fields.Add(new ParameterInfo(InsertRule_ParameterName,
                    StorageType.String, "globalCaptionInsertRule"));
            fields.Add(new ParameterInfo(HostType_ParameterName,
                    StorageType.String, "globalCaptionHostType"));
            foreach (var field in fields)
            {
                DataSerializations.Field fld = new DataSerializations.Field();
                fld.Name = field.Name;
                fld.mlCode = field.mlCode;
                fld.GroupCollection = new List<string>();
                fld.GroupCollection.Add(groupingSelectedParameters.Name);
                elementFilter.Fields.Add(fld);
            }
            BelveTra.Utilities.AppDomainUtils.ApplicationData.SerializeXml(fields, selectedParametersFileName);

        }

        /// <summary>
        /// The default visible columns are Family, Type and host type, all in the "Common" group.
        /// </summary>
        public override void SetDefaultFilterSelected(DataSerializations.ElementFilter filter, ref DataSerializations.ElementFilterSelected filterSelected)
        {
            filterSelected = new DataSerializations.ElementFilterSelected();
            filterSelected.Fields = new List<string>();
            filterSelected.Groups = new List<string>();

            filterSelected.Fields.Add("Family");
            filterSelected.Fields.Add("Type");
            filterSelected.Fields.Add(HostType_ParameterName);
            filterSelected.Groups.Add("Common");

            filter.SerializeSelected(filterSelected);
        }

        /// <summary>
        /// Returns the same file name whatever categories, elements or application are passed, so
        /// all categories share one column selection.
        /// </summary>
        public override string GetCategorySelectedParameterXmlFile(HashSet<ElementId> categories, List<Element> elements, ref string selectedCategoriesName, ref string message, UIApplication uiApp = null, HashSet<int> categoryIds = null)
        {
            return _selectedParameters_FileName;

        }

        /// <summary>
        /// Reads the rules configuration on first use and keeps it for the controller's lifetime,
        /// so later changes to the stored configuration are not picked up. The lookup uses
        /// RelatedCategory as it is at call time.
        /// </summary>
        public void SetRulesConfiguration(ref ElementInfoCS ei, FamilyHostingBehavior familyHostingBehavior)
        {
            if (_rulesConfiguration == null)
            {
                _rulesConfiguration = RulesConfiguration.RulesConfiguration.Deserialize();
            }

            List<RulesConfigurationItem> rules = _rulesConfiguration.GetRules(RelatedCategory, familyHostingBehavior);
            ei.AddOrRefreshAdditionalProperty(ConfigurationRulesList_ParameterName, rules);
        }
    }
}
