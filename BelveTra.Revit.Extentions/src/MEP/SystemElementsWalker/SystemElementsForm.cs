/*
 * Shows the elements of a piping system as a tree on the left and their parameters in an editable
 * grid on the right, writing grid edits back to Revit parameters. Init must run before the form is
 * shown. It flattens the SystemTreeElement hierarchy into one DataTable, builds TreeNodes that
 * mirror the hierarchy, and maps each node to its data row in _treeRows. Selecting a node copies
 * the rows of that node and all its descendants into a temporary table holding only the selected
 * columns, and binds that table to the grid; every context-menu filter then rebuilds a further
 * temporary table from the rows on screen. Separate recursive methods count the plumbing fixtures
 * and sprinklers below each tree element (SK), and use those counts to mark design points and
 * compute a flow value for pipes.
 */
namespace BelveTra.Revit.Extentions.MEP.SystemElementsWalker
{
	#region Using Directives
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Mechanical;
	using Autodesk.Revit.DB.Plumbing;
	using Autodesk.Revit.UI;
	using BelveTra.ElementExtentions;
	using BelveTra.ElementUtils;
	using BelveTra.Revit.Extentions.Common.Controls;
	using BelveTra.Revit.Extentions.DrawDataTable;
	using BelveTra.Revit.Extentions.Export;
	using BelveTra.Revit.UnitUtilities;
	using BelveTra.Utilities;
	using BelveTra.Utilities.AppDomainUtils;
	using BidBrowserModify2 = BelveTra.Revit.Extentions.Common.Controls.BidBrowserModify2;
	using Color = System.Drawing.Color;
	using Form = System.Windows.Forms.Form;
	using Point = System.Drawing.Point;

	#endregion Using Directives

	/// <summary>
	/// Form that shows the elements of a system as a tree and their parameters in a grid.
	/// </summary>
	public class SystemElementsForm : Form, Utilities.IF1Help
	{
		#region Fields

		/// <summary>
		/// Revit UI Application.
		/// </summary>
		private UIApplication uiApp;

		/// <summary>
		/// This table contains data which will be displayed in balancing grid.
		/// </summary>
		private DataTable _dataTable;

		/// <summary>
		/// All documents being involved in calculation.
		/// </summary>
		private List<Document> allDocuments;

		#endregion Fields

        /// <summary>Пары дерево-строки таблицы.</summary>
        public Dictionary<TreeNode, List<DataRow>> _treeRows;

		/// <summary>Hidden columns.</summary>
		private HashSet<string> hiddenColumns;
        
        /// <summary>All shared parameters for all elements setting to grid view.</summary>
        private Dictionary<string, ParameterInfo> allParameters;
        
        /// <summary>Common project and shared parameters for all elements setting to grid view.</summary>
        private Dictionary<string, ParameterInfo> commonParameters;

		/// <summary>Хранит ширину колонок таблицы. При закрытии окна
		/// и при последующем открытии, установленная ширина колонок сбрасывается</summary>
		private Dictionary<string, int> columnsWidths;
        
        /// <summary>Параметры, выбранные для отображения в таблице.</summary>
        private List<string> selectedParameters;

        /// <summary>Главный элемент дерева.</summary>
        private SystemTreeElement _mainPlumbingTreeElement;
        
        /// <summary>
        /// Fixture information of pipe (OST_PipeCurves) elements in the tree, keyed by integer
        /// element id. Init and FillPipeFixtureInformationDictionary fill it, and
        /// menuItemCalculateQvz_Click reads it; the first tree element seen for an id wins.
        /// </summary>
        private Dictionary<int, PipeFixtureInformation> pipeFixtureInformationDictionary = new Dictionary<int, PipeFixtureInformation>();
        public bool DesignPointMode = false;
        /// <summary>
        /// Ids of elements that CheckLeaves has marked as design points. It lives as long as the
        /// form, so repeated SetDesignPoints runs on one form add each element to their output list
        /// once only.
        /// </summary>
        public List<ElementId> setPointElements = new List<ElementId>();

		private System.Windows.Forms.TreeView treeViewIn;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelGrid;
		private System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.ContextMenuStrip cmGrid;
		private System.Windows.Forms.ToolStripMenuItem menuItemChangeValue;
		private System.Windows.Forms.ToolStripMenuItem menuItemDeleteRows;
		private System.Windows.Forms.ToolStripMenuItem menuItemSelectColumn;
		private System.Windows.Forms.ToolStripMenuItem menuItemfilterBySelectedData;
		private System.Windows.Forms.ToolStripMenuItem menuItemdistinctValuesInColumn;
		private System.Windows.Forms.ToolStripMenuItem menuItemRemoveAllFilters;
		private System.Windows.Forms.ToolStripMenuItem menuItemCopyToClipboard;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelMain;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelExportDrawSelect;
		private System.Windows.Forms.Button buttonSelectParameters;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOKCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonExcel;
		private System.Windows.Forms.Button buttonDrawTable;

		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="uiApp">Revit UI Application.</param>
		/// <param name="readOnly">Запрещает редактирование таблицы.</param>
		/// <param name="text">Надпись в title.</param>
		public SystemElementsForm(UIApplication uiApp, bool readOnly, string text)
		{
			// Created before anything else so that the width records persist across every later
			// DataSource swap made by ShowTmpTable on this form.
			columnsWidths = new Dictionary<string, int>();
			InitializeComponent();

			try
			{
				// The Draw Table button is hidden whatever the readOnly flag is, and any failure
				// while hiding it is swallowed.
				if (buttonDrawTable != null)
				{
					buttonDrawTable.Visible = false;
				}
			}
			catch
			{ }
			
			// Menu items get their texts one by one, each looked up with a resource key equal to
			// the item's name.
			Ac.Mui.Localization.SetControlsText(this);
			menuItemChangeValue.Text = Ac.Mui.Localization.GetString("menuItemChangeValue");
			menuItemDeleteRows.Text = Ac.Mui.Localization.GetString("menuItemDeleteRows");
			menuItemSelectColumn.Text = Ac.Mui.Localization.GetString("menuItemSelectColumn");
			menuItemfilterBySelectedData.Text = Ac.Mui.Localization.GetString("menuItemfilterBySelectedData");
			menuItemdistinctValuesInColumn.Text = Ac.Mui.Localization.GetString("menuItemdistinctValuesInColumn");
			menuItemRemoveAllFilters.Text = Ac.Mui.Localization.GetString("menuItemRemoveAllFilters");
			menuItemCopyToClipboard.Text = Ac.Mui.Localization.GetString("menuItemCopyToClipboard");
			
			// The title changes only for a non-empty text; otherwise the designer caption stays.
			if (!string.IsNullOrEmpty(text))
			{
				this.Text = text;
			}
			this.uiApp = uiApp;
			
			this.allDocuments = new List<Document>();
			// Only the active document is listed; this list goes to the table builder in Init.
			this.allDocuments.Add(uiApp.ActiveUIDocument.Document);
			
			// In read-only mode none of the three edit handlers is attached, so nothing is written
			// back to Revit and no cells are grayed. Otherwise formatting and begin-edit lock
			// cells, and value-changed writes to the element.
			if (readOnly)
			{
				this.dataGridView.ReadOnly = true;
			}
			else
			{
				this.dataGridView.CellValueChanged += this.DataGridView_CellValueChanged;
                this.dataGridView.CellFormatting += DataGridView_CellFormatting;
				this.dataGridView.CellBeginEdit += this.DataGridView_CellBeginEdit;
			}
		}

		/// <summary>
		/// Writes an edited cell back to the Revit element. The hidden AGAElementHid cell supplies
		/// the element, and the column name is used as the parameter name. Rows on screen are
		/// copies made by GetTmpTable, so the value reaches the Revit parameter and the shown copy,
		/// not the row held in _dataTable. DBNull values and parameters that are not found are
		/// skipped, and storage types other than Double, Integer and String have no case.
		/// </summary>
		private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			DataGridViewRow row = dataGridView.Rows[e.RowIndex];
			// This cast relies on AddSpecialColumns having kept the AGAElementHid column among the
			// selected columns.
			ElementInfoCS elementInfo = (ElementInfoCS)row.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
            if (elementInfo.ReadOnly)
            {
                return;
            }

			Element element = elementInfo.Element;
			string columnName = dataGridView.Columns[e.ColumnIndex].Name;

			var parameter = ParameterUtilsAc.GetParameter(element, columnName);
			if (parameter != null && !(row.Cells[e.ColumnIndex].Value is DBNull))
			{
				switch (parameter.StorageType)
				{
					case StorageType.Double:
						// The grid holds doubles in display units; Parameter_DUT_ToApi converts
						// them to the parameter's internal units before Set.
						double value = ((double)row.Cells[e.ColumnIndex].Value).Parameter_DUT_ToApi(parameter);
						parameter.Set(value);
						break;
					case StorageType.Integer:
						// Yes/No parameters are stored as integers but shown as bool in the grid,
						// so true is written as 1 and false as 0.
						if (parameter.Definition.GetDataType().Equals(SpecTypeId.Boolean.YesNo))
						{
							parameter.Set((bool)row.Cells[e.ColumnIndex].Value ? 1 : 0);
						}
						else
						{
							parameter.Set((int)row.Cells[e.ColumnIndex].Value);
						}
						break;
					case StorageType.String:
						parameter.Set((string)row.Cells[e.ColumnIndex].Value);
						break;
				}
			}
		}

		/// <summary>
		/// Cancels an edit when the column is not in the row's own set of editable parameter names,
		/// held in the AGAElementHIDParameters cell, or when the element is flagged read-only. This
		/// is the same test CellFormatting uses to gray cells.
		/// </summary>
		private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			DataGridView view = (DataGridView)sender;
			HashSet<string> editableColumns = (HashSet<string>)view.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHIDParameters_ParameterName].Value;
			ElementInfoCS elementInfo = (ElementInfoCS)view.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
			
			if (!editableColumns.Contains(view.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly)
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Grays out and locks cells that the row does not allow to be edited. Columns that are
		/// already read-only keep their normal look. The lock is set on each cell as it is
		/// formatted for display, and CellBeginEdit enforces the same rule.
		/// </summary>
		private void DataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			DataGridView view = (DataGridView)sender;
			HashSet<string> editableColumns = (HashSet<string>)view.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHIDParameters_ParameterName].Value;
			ElementInfoCS elementInfo = (ElementInfoCS)view.Rows[e.RowIndex].Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
			
			if ((!editableColumns.Contains(view.Columns[e.ColumnIndex].Name) || elementInfo.ReadOnly) &&
			    (!view.Columns[e.ColumnIndex].ReadOnly))
			{
				e.CellStyle.BackColor = Color.LightGray;
				view.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = true;
			}
		}
        /// <summary>
        /// Fills the form from a system tree. It first settles the column list, then builds the
        /// flat table, then mirrors the tree into nodes that point at table rows, and finally
        /// selects the root node. Selecting the root raises AfterSelect, which binds the grid. With
        /// a null tree nothing is built and the form stays empty.
        /// </summary>
        public void Init(SystemTreeElement te)
        {
            #region ">> Form initializing"
            if (te != null)
            {
                // A missing or unreadable settings file returns null, which leads to the default
                // column list below.
                List<ParameterInfo> infoLoadedParameters = LoadSelectedParameters();
                
                if (infoLoadedParameters != null)
                {
                	selectedParameters = new List<string>(infoLoadedParameters.Select(x => x.Name));
                }
                else
                {
                    // The default list is saved at once, so the next opening loads it from the
                    // file.
                    infoLoadedParameters = DefaultColumnsInitialization(infoLoadedParameters);
                    SaveSelectedParameters(infoLoadedParameters);
                	selectedParameters = new List<string>(infoLoadedParameters.Select(x => x.Name));
                }
                
                // This must follow the assignment of selectedParameters, because it appends the
                // two hidden key columns to that list.
                AddSpecialColumns();
                ElementsToDataTable tableBuilder = new ElementsToDataTable(false);
                
                // Both dictionaries and hiddenColumns start empty; BuildTable receives them and
                // fills the parameter lists shown by the Select Parameters dialog.
                allParameters = new Dictionary<string, ParameterInfo>();
                hiddenColumns = new HashSet<string>();
                // This copies the dictionary created just above, so commonParameters also starts
                // empty.
                commonParameters = new Dictionary<string, ParameterInfo>(allParameters);

                List<ElementInfoCS> elements = new List<ElementInfoCS>();

                CollectElements(elements, te);
                // CollectElements lists the tree in pre-order, one ElementInfoCS for each element
                // that is not null, and each becomes one row of _dataTable.
                this._dataTable = tableBuilder.BuildTable(elements, hiddenColumns, ref allParameters, ref commonParameters, allDocuments);
                // основной элемент
                
                double PD = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi((te).PressureDrop, uiApp.ActiveUIDocument.Document), 3);
                // Both pressure drops are converted from API units to the document's pressure
                // units and rounded to 3 decimals for the node label.
                double LPD = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi((te).TotalLineDrop, uiApp.ActiveUIDocument.Document), 3);
                TreeNode main = null;

                // Both maps are recreated, so calling Init again does not carry over nodes or ids
                // from an earlier tree.
                this.pipeFixtureInformationDictionary = new Dictionary<int, PipeFixtureInformation>();

                this._treeRows = new Dictionary<TreeNode, List<DataRow>>();
                if ((te).Element != null)
                {
                    var dataRow = GetDataRowByElementId((te).Element.Id.IntegerValue);
                    if (dataRow != null)
                    {
                        // The fixture count is computed here only when no earlier pass has set it,
                        // for example CalculateFixtureElements.
                        if (te.PipeFixtureInformation == null)
                        {
                            PipeFixtureInformation pipeFixtureInformation = new PipeFixtureInformation();
                            pipeFixtureInformation = CalculateTreeFixtures(te, pipeFixtureInformation);
                            te.PipeFixtureInformation = pipeFixtureInformation;
                        }
                        // Only pipe elements are recorded for the flow calculation; the root is
                        // added here because FillPipeFixtureInformationDictionary visits children
                        // only.
                        if (!this.pipeFixtureInformationDictionary.ContainsKey((te).Element.Id.IntegerValue) 
                            && (te).Element.Category != null
                            && (te).Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                        {
                            this.pipeFixtureInformationDictionary.Add((te).Element.Id.IntegerValue, te.PipeFixtureInformation);
                        }

                        // The label shows category, PD, LPD and NPF, the fixture count SK. For
                        // example, a pipe with PD 1.234, LPD 5.6 and 4 fixtures below it reads
                        // "Pipes: PD=1.234;  LPD=5.6; NPF=4".
                        if (!te.DesignPoint)
                        {
                            main = this.treeViewIn.Nodes.Add((te).Element.Category.Name + ": PD=" + PD.ToString() + ";  LPD=" + LPD.ToString() + "; NPF=" + te.PipeFixtureInformation.SK.ToString());
                        }
                        else
                        {
							// Design points get a localized prefix and red text, and their design
							// parameter on the element is set to 1.
							main = treeViewIn.Nodes.Add(Ac.Mui.Localization.GetString("globalCaptionDesingPoint") +
							                            " - " + te.Element.Category.Name +
							                            ": PD=" + PD.ToString() +
							                            ";  LPD=" + LPD.ToString() +
							                            "; NPF=" + te.PipeFixtureInformation.SK.ToString());
                            main.ForeColor = Color.Red;
                            SystemGlobalParameters.SetDesignParameterForElement(te.Element, 1);
                        }
                        // TreeNode keys compare by reference, so each node gets its own list
                        // holding its single row.
                        if (!this._treeRows.ContainsKey(main))
                        {
                            this._treeRows.Add(main, new List<DataRow>());
                        }
                        this._treeRows[main].Add(dataRow);
                    }
                }
                else
                {
                    // A tree without a root element gets a plain caption node that has no grid
                    // rows; selecting it still shows all descendant rows.
                    main = this.treeViewIn.Nodes.Add(SystemGlobalParameters.treeParentNodeName);
                }
                // Tag holds the tree element so that later code can get back from a node to its
                // SystemTreeElement.
                main.Tag = te;
                this.BuildTree(main, te);
                _mainPlumbingTreeElement = te;

                // Records the pipe elements below the root in the lookup used by the flow
                // calculation.
                this.FillPipeFixtureInformationDictionary(te);

                // Selecting the root raises AfterSelect and fills the grid. The selection and
                // width handlers are attached only after this first fill, so filling the grid does
                // not reach them.
                treeViewIn.SelectedNode = main;
                this.dataGridView.SelectionChanged += this.dataGridView_SelectionChanged;
                dataGridView.ColumnWidthChanged += dataGridView_ColumnWidthChanged;
            }
            #endregion
        }

        /// <summary>
        /// Adds one child node for each child tree element that has a row in _dataTable, and
        /// recurses into it. A child without a row is skipped together with its whole subtree.
        /// Labels, coloring and lazy fixture counting follow the same rules as for the root in
        /// Init.
        /// </summary>
        private void BuildTree(TreeNode rootNode, SystemTreeElement e)
        {
            foreach (SystemTreeElement te in e.Childs)
            {
                // Each child is expected to carry an element; the row is found by a linear scan in
                // GetDataRowByElementId.
                var dataRow = GetDataRowByElementId(te.Element.Id.IntegerValue);
                if (dataRow != null)
                {
                    double PD = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(te.PressureDrop, uiApp.ActiveUIDocument.Document), 3);
                    double LPD = Math.Round(UnitsFromApiConversionExtensionMethods.Document_Pressure_DUT_FromApi(te.TotalLineDrop, uiApp.ActiveUIDocument.Document), 3);
                    
                    TreeNode branch;
                    if (te.PipeFixtureInformation == null)
                    {
                        PipeFixtureInformation pipeFixtureInformation = new PipeFixtureInformation();
                        pipeFixtureInformation = CalculateTreeFixtures(te, pipeFixtureInformation);
                        te.PipeFixtureInformation = pipeFixtureInformation;
                    }

                    branch = null;
                    if (!te.DesignPoint)
                    {
                        branch = rootNode.Nodes.Add(te.Element.Category.Name + ": PD=" + PD.ToString() + ";  LPD=" + LPD.ToString() + "; NPF=" + te.PipeFixtureInformation.SK.ToString());
                    }
                    else
                    {
						branch = rootNode.Nodes.Add(Ac.Mui.Localization.GetString("globalCaptionDesingPoint") +
						                            " - " + te.Element.Category.Name +
						                            ": PD=" + PD.ToString() +
						                            ";  LPD=" + LPD.ToString() +
						                            "; NPF=" + te.PipeFixtureInformation.SK.ToString());
                        branch.ForeColor = Color.Red;
                        // Marking a design point also writes 1 to the element's design parameter,
                        // so building the tree changes the model.
                        SystemGlobalParameters.SetDesignParameterForElement(te.Element, 1);
                    }
                  
                    branch.Tag = te;
                    if (!this._treeRows.ContainsKey(branch))
                    {
                        this._treeRows.Add(branch, new List<DataRow>());
                    }
                    this._treeRows[branch].Add(dataRow);
                    // Depth-first recursion, so node order follows the Childs order of the tree
                    // elements.
                    BuildTree(branch, te);
                }
            }
        }

        /// <summary>
        /// Recomputes SK for every descendant of e and resets the design parameter of pipe fittings
        /// to 0. A child connected directly to a pipe with a parent gets its parent's SK minus the
        /// SK of siblings that are also directly connected and have a lower orderNumber. For
        /// example, with parent SK 10 and earlier direct siblings of SK 3 and 4, the child gets 10
        /// − 7 = 3. Precondition: e.PipeFixtureInformation must already be set, since the parent's
        /// SK is read before any child is processed.
        /// </summary>
        public void CalculateFixtureElements(SystemTreeElement e)
        {
            try
            {
                // Any failure while resetting the design parameter of e itself is swallowed, so
                // the recount still runs.
                if (e.Element != null && e.Element.Category != null
                    && e.Element.Category.Id != null && e.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    SystemGlobalParameters.SetDesignParameterForElement(e.Element, 0);
                }
            }
            catch
            { }
            foreach (SystemTreeElement te in e.Childs)
            {
                PipeFixtureInformation pipeFixtureInformation = new PipeFixtureInformation();
                pipeFixtureInformation = CalculateTreeFixtures(te, pipeFixtureInformation);
                if (te.directConnectionToPipe && te.Parent != null)
                {
                    int subSK = 0;
                    // Loops over the siblings of te; te itself is excluded by the strict
                    // orderNumber comparison.
                    foreach (SystemTreeElement childTe in e.Childs)
                    {
                        if (childTe != null &&
                            childTe.directConnectionToPipe &&
                            childTe.orderNumber < te.orderNumber)
                        {
                            PipeFixtureInformation subPipeFixtureInformation = new PipeFixtureInformation();
                            subPipeFixtureInformation = CalculateTreeFixtures(childTe, subPipeFixtureInformation);
                            subSK += subPipeFixtureInformation.SK;
                        }
                    }
                    // Only SK is replaced; FixturIdList keeps every fixture below te as found by
                    // CalculateTreeFixtures.
                    pipeFixtureInformation.SK = e.PipeFixtureInformation.SK - subSK;
                }
                te.PipeFixtureInformation = pipeFixtureInformation;
                
                if (te.Element != null && te.Element.Category != null
                    && te.Element.Category.Id != null && te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
                {
                    SystemGlobalParameters.SetDesignParameterForElement(te.Element, 0);
                }
                
                // The recursion relies on te.PipeFixtureInformation having just been set, because
                // the child step reads it as the parent value.
                CalculateFixtureElements(te);
            }
        }
        
        /// <summary>
        /// Depth-first over every descendant of e. CheckLeaves runs under each pipe fitting whose
        /// SK is strictly above FireRatingMaxValue. Recursion continues below every child, so
        /// nested fittings can check the same subtree again; setPointElements keeps each element
        /// from entering setElements more than once. A null setElements is replaced by a new list,
        /// and callers get it back through ref.
        /// </summary>
        public void SetDesignPoints(SystemTreeElement e, ref List<Element> setElements, ref bool showDesignPointParameterMissing)
        {
        	if (setElements == null)
        	{
        		setElements = new List<Element>();
        	}
        	
        	foreach (SystemTreeElement te in e.Childs)
        	{
        		// Every child must already have fixture information, for example from
        		// CalculateFixtureElements, or reading SK fails.
        		if (te.Element != null && te.Element.Category != null &&
        		    te.Element.Category.Id != null && te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting &&
        		    te.PipeFixtureInformation.SK > SystemElementsWalkerManager.FireRatingMaxValue)
        		{
        			CheckLeaves(te, ref setElements, ref showDesignPointParameterMissing);
        		}
        		SetDesignPoints(te, ref setElements, ref showDesignPointParameterMissing);
        	}
        }
        
        /// <summary>
        /// Looks for the design point below a heavily loaded fitting. Only children with SK at or
        /// above the limit are followed. A pipe fitting among them becomes a design point when its
        /// SK equals the limit, or when none of its own children reaches the limit. With a limit of
        /// 5: a fitting with SK 5 qualifies, a fitting with SK 8 and children of SK 3 and 4
        /// qualifies, and one with SK 8 and a child of SK 6 does not, so the search goes deeper.
        /// </summary>
        private void CheckLeaves(SystemTreeElement e, ref List<Element> setElements, ref bool showDesignPointParameterMissing)
        {
        	foreach (SystemTreeElement te in e.Childs)
        	{
        		if (te.PipeFixtureInformation.SK >= SystemElementsWalkerManager.FireRatingMaxValue)
        		{
        			if (te.Element != null && te.Element.Category != null &&
        			    te.Element.Category.Id != null && te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeFitting)
        			{
        				bool setPoint = true;
        				foreach (var item in te.Childs)
        				{
        					if  (item.PipeFixtureInformation.SK >= SystemElementsWalkerManager.FireRatingMaxValue)
        					{
        						setPoint = false;
        					}
        				}
        				
        				// Inside this branch SK is already at or above the limit, so the first
        				// test holds only when SK equals the limit exactly.
        				if (te.PipeFixtureInformation.SK <= SystemElementsWalkerManager.FireRatingMaxValue | setPoint)
        				{
        					te.DesignPoint = true;
        					if (te.Element != null)
        					{
        						// The parameter check runs once per run: after the first design
        						// point the flag is false, whether the parameter was found or the
        						// message was shown.
        						if (showDesignPointParameterMissing)
        						{
                                    try
                                    {
        							    Parameter designPointParameter = ParameterUtilsAc.GetParameter(te.Element, SystemGlobalParameters.DesignPoint_ParameterName);
        							    if (designPointParameter != null)
        							    {
        							    	showDesignPointParameterMissing = false;
        							    }
        							    else
        							    {
        							    	// The progress window is hidden so the message box is
        							    	// not covered, and shown again afterwards.
        							    	if (Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Hide();
                                            }
                                            try
                                            {
                                                MessageBox.Show
                                                (
                                                    string.Format(Ac.Mui.Localization.GetString("messageNoDesignPoint"), SystemGlobalParameters.DesignPoint_ParameterName,
                                                                  uiApp.ActiveUIDocument.Document.Settings.Categories[BuiltInCategory.OST_PipeFitting].Name),
                                                                  ConfigAppDomain.GetComponentName(),
                                                                  MessageBoxButtons.OK, MessageBoxIcon.Information
                                                );
                                            }
                                            catch
                                            {
            							    	// If looking up the localized category name fails,
            							    	// the message is shown with the English category
            							    	// name instead.
            							    	MessageBox.Show
            							    	(
                                                    string.Format(Ac.Mui.Localization.GetString("messageNoDesignPoint"), SystemGlobalParameters.DesignPoint_ParameterName,
                                                                  "Pipe Fittings"),
                                                                  ConfigAppDomain.GetComponentName(),
                                                                  MessageBoxButtons.OK, MessageBoxIcon.Information
            							    	);
                                            }
        							    	
        							    	showDesignPointParameterMissing = false;
        							    	if (!Ac.ProgressBar.Progress.IsShown)
                                            {
                                                Ac.ProgressBar.Progress.Show(false);
                                            }
        							    }
                                    }
                                    catch
                                    { }
        						}
        						SystemGlobalParameters.SetDesignParameterForElement(te.Element, 1);
        						// An element is listed only once across calls for this form, even
        						// when nested searches reach it again.
        						if (!setPointElements.Contains(te.Element.Id))
        						{
        							setPointElements.Add(te.Element.Id);
        							setElements.Add(te.Element);
        						}
        					}
        					// Leaves the loop over e's children: no later siblings are checked and
        					// there is no search below the new design point.
        					break;
        				}
        				
        			}
        			// A child that is not a pipe fitting, or a fitting that does not qualify, is
        			// searched further down.
        			CheckLeaves(te, ref setElements, ref showDesignPointParameterMissing);
        		}
        	}
        }

		/// <summary>
		/// Builds an empty table with the column names, types and read-only flags of _dataTable. It
		/// fills that table with the rows of the selected node and its descendants, then projects
		/// it to the selected columns and binds it. Other handlers call this to restore the
		/// unfiltered view.
		/// </summary>
		private void treeViewIn_AfterSelect(object sender, TreeViewEventArgs e)
		{
			DataTable t = new DataTable();
			foreach (DataColumn dc in this._dataTable.Columns)
			{
				if (!t.Columns.Contains(dc.ColumnName))
				{
					t.Columns.Add(dc.ColumnName, this._dataTable.Columns[dc.ColumnName].DataType);
					t.Columns[dc.ColumnName].ReadOnly = this._dataTable.Columns[dc.ColumnName].ReadOnly;
				}
			}
			this.ViewGridRows(t, e.Node);
			this.ShowTmpTable(this.GetTmpTable(t, true));
		}


		/// <summary>Add node related rows to table.</summary>
		private void ViewGridRows(DataTable t, TreeNode node)
		{
			// Nodes without rows, such as a plain caption root, add nothing, but their descendants
			// are still visited.
			if (this._treeRows.ContainsKey(node))
			{
				foreach (DataRow dr in this._treeRows[node])
				{
					// Deleted or detached rows have no readable values, so they are skipped
					// instead of copied.
					if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
					{
						continue;
					}

					DataRow r = t.NewRow();
					foreach (DataColumn dc in this._dataTable.Columns)
					{
						r[dc.ColumnName] = dr[dc.ColumnName];
					}
					t.Rows.Add(r);
				}
			}
			foreach (TreeNode treeNode in node.Nodes)
			{
				this.ViewGridRows(t, treeNode);
			}
		}

		/// <summary>Get datarow in dataTable by System element id.</summary>
		/// <param name="elementId">ElementId as integer value.</param>
		public DataRow GetDataRowByElementId(int elementId)
		{
			DataRow re = null;
			foreach (DataRowView o in _dataTable.DefaultView)
			{
				DataRow r = o.Row;

				try
				{
					var trE = r["AGAElementHid"] as ElementInfoCS;
					if (trE != null)
					{
						if (trE.Id == elementId)
						{
							return r;
						}
					}
				}
				catch
				{ }
			}
			return re;
		}

		/// <summary>
		/// Stores the new width by column name so ShowTmpTable can restore it after the next
		/// rebind.
		/// </summary>
		private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
		{
			this.columnsWidths[e.Column.Name] = e.Column.Width;
		}

		/// <summary>
		/// По умолчанию в списке выбираются следующие параметры:
		///  - Марка
		/// </summary>
		private List<ParameterInfo> DefaultColumnsInitialization(List<ParameterInfo> list)
		{
			// The incoming list is ignored and replaced by a new list holding only the Mark
			// parameter.
			list = new List<ParameterInfo>();
			list.Add(ParameterInfo.GetMarkParameterInfo());

			return list;
		}

		/// <summary>Handles dataGridView_SelectionChanged event  and shows selected elements in Revit UI.</summary>
		private void dataGridView_SelectionChanged(object sender, EventArgs e)
		{
			// Collects the distinct rows that own at least one selected cell.
			var d = from DataGridViewCell cell in this.dataGridView.SelectedCells
			        select cell.OwningRow;
			IEnumerable<DataGridViewRow> rowsIn = d.Distinct();
			
			UIDocument uiDoc = this.uiApp.ActiveUIDocument;
			// Revit's selection is cleared before anything else, so an empty grid selection also
			// leaves Revit with nothing selected.
			SelectionUtils.ClearSelection(uiDoc);

			try
			{
				List<Element> elements = new List<Element>();
				foreach (DataGridViewRow rw in rowsIn)
				{
					ElementInfoCS elem = (ElementInfoCS)rw.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
					if (elem != null && elem.Element != null)
					{
						elements.Add(elem.Element);
					}
				}
				// Only rows whose hidden cell holds an element are selected in Revit; any failure
				// is swallowed and the view is still refreshed.
				if (!CollectionUtils.IsNullOrEmptyIList(elements))
				{
					SelectionUtils.SelectElementsInDocument(uiDoc, elements, false);
				}
			}
			catch { }
			uiDoc.RefreshActiveView();
		}

        /// <summary>
        /// Counts the plumbing fixtures and sprinklers anywhere below e (e itself is not counted),
        /// adding to the object passed in and returning that same object. SK rises by one for every
        /// occurrence, while FixturIdList keeps each id once. For example, a subtree with two
        /// fixtures and one sprinkler yields SK 3 and three ids. Every descendant must have a
        /// non-null Element.
        /// </summary>
        public PipeFixtureInformation CalculateTreeFixtures(SystemTreeElement e, PipeFixtureInformation pipeFixtureInformation)
        {
            foreach (SystemTreeElement te in e.Childs)
            {
                if (te.Element.Category != null &&
                    (te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures || te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Sprinklers))
                {
                    // for calculation
                    pipeFixtureInformation.SK += 1;
                    
                    // for fixture IDs only
                    if (!pipeFixtureInformation.FixturIdList.Contains(te.Element.Id.IntegerValue))
                    {
                        pipeFixtureInformation.FixturIdList.Add(te.Element.Id.IntegerValue);
                    }
                }
                // for calculation
                pipeFixtureInformation = CalculateTreeFixtures(te, pipeFixtureInformation);
            }
            return pipeFixtureInformation;
        }
        
        /// <summary>
        /// Recursively records each pipe element below e with its fixture information; an id
        /// already present keeps its first entry.
        /// </summary>
        private void FillPipeFixtureInformationDictionary(SystemTreeElement e)
        {
            foreach (SystemTreeElement te in e.Childs)
            {
                if (!this.pipeFixtureInformationDictionary.ContainsKey(te.Element.Id.IntegerValue)
                    && te.Element.Category != null
                    && te.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    this.pipeFixtureInformationDictionary.Add(te.Element.Id.IntegerValue, te.PipeFixtureInformation);
                }

                FillPipeFixtureInformationDictionary(te);
            }
        }

		/// <summary>
		/// Computes a flow value for each selected pipe row and writes it to the pipe's "qvz"
		/// parameter. qptMax is the largest "qpt" among the fixture types below the pipe, qhmax and
		/// U come from the pipe's system, n is the count of plumbing fixtures in the whole system,
		/// and N is the pipe's SK. It then takes qspd = qhmax·U/(qptMax·n) and β = N·qspd. For β
		/// from 0.015 to 10, α = 0.2 + 0.777·(β − 0.015)^0.686; below 0.015 α is 0.2, and above 10
		/// it stays 0. Finally qvz = 5·qptMax·α.
		/// </summary>
		private void menuItemCalculateQvz_Click(object sender, EventArgs e)
        {
			MEPSystem selectedMEPSystem = null;

            var d = from DataGridViewCell cell in this.dataGridView.SelectedCells
                    select cell.OwningRow;
            IEnumerable<DataGridViewRow> rowsIn = d.Distinct();

            UIDocument uiDoc = this.uiApp.ActiveUIDocument;

            foreach (DataGridViewRow rw in rowsIn)
            {
                ElementInfoCS elementInfoA = (ElementInfoCS)rw.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
                if (elementInfoA != null && elementInfoA.Element != null
                     && elementInfoA.Element.Category != null
                     && elementInfoA.Element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PipeCurves)
                {
                    try
                    {
						MEPCurve mepCurve = elementInfoA.Element as MEPCurve;
						if (mepCurve != null)
                        {
                            // The system is refreshed whenever the current pipe belongs to a
                            // different system than the one read for the previous row.
                            if (selectedMEPSystem == null ||
                                selectedMEPSystem != null && selectedMEPSystem.Id.IntegerValue != mepCurve.MEPSystem.Id.IntegerValue)
                            {
                                selectedMEPSystem = mepCurve.MEPSystem;
                            }
							// Linear search by key. When nothing matches, SingleOrDefault returns
							// a default pair whose Value is null, so the pipe is skipped.
							KeyValuePair<int, PipeFixtureInformation> t = this.pipeFixtureInformationDictionary.Where(trE => trE.Key == elementInfoA.Element.Id.IntegerValue).SingleOrDefault();
							if (t.Value != null)
							{
								PipeFixtureInformation trEleme = t.Value;
								if (trEleme.FixturIdList != null && trEleme.FixturIdList.Count > 0)
								{
									// Starting from double.MinValue means the first "qpt" found
									// always becomes the maximum; fixtures without a type or
									// without the parameter are ignored.
									double qptMax = double.MinValue;
									FamilyInstance resultPillow = null;
									Parameter qptParameter = null;
									Parameter qhmaxParameter = ParameterUtilsAc.GetParameter(selectedMEPSystem, "qhmax");
									Parameter uParameter = ParameterUtilsAc.GetParameter(selectedMEPSystem, "U");
									for (int i = 0; i < trEleme.FixturIdList.Count; i++)
									{
										Element curElement = CollectorUtils.GetElement(uiDoc.Document, trEleme.FixturIdList[i]);
										FamilyInstance curPillow = curElement as FamilyInstance;
										if (curPillow != null && curPillow.Symbol != null)
										{
											Parameter qptSubParameter = ParameterUtilsAc.GetParameter(curPillow.Symbol, "qpt");
											if (qptSubParameter != null)
											{
												double qptSubValue = qptSubParameter.AsDouble();
												if (qptSubValue > qptMax)
												{
													resultPillow = curPillow;
													qptParameter = qptSubParameter;
													qptMax = qptSubValue;
												}
											}
										}
									}
									// Nothing is written unless a fixture with "qpt" was found and
									// the system has both "qhmax" and "U".
									if (resultPillow != null &&
									    qptParameter != null && qhmaxParameter != null && uParameter != null)
									{
										int uValue = (uParameter).AsInteger();
										int nValue = trEleme.SK;
										// n starts as SK but is recounted over every element of
										// the system, so it covers all plumbing fixtures in the
										// system (sprinklers are not counted), not only those
										// below this pipe.
										if (mepCurve.MEPSystem != null && mepCurve.MEPSystem.Elements != null)
										{
											nValue = 0;
											ElementSet mepCurveMEPSystemElements = mepCurve.MEPSystem.Elements;
											foreach (Element subElement in mepCurveMEPSystemElements)
											{
												if (subElement.Category != null && subElement.Category.Id.IntegerValue == (int)BuiltInCategory.OST_PlumbingFixtures)
												{
													nValue += 1;
												}
											}
										}
										
										int N = trEleme.SK;
											
										double qhmaxValue = qhmaxParameter.AsDouble();

										// With n of 0 the ratio becomes infinite or NaN in double
										// arithmetic; neither range test below holds, so α stays 0
										// and qvz is 0.
										double qspdValue = (qhmaxValue * uValue) / (qptMax * nValue);

										double alpha = 0;
										// Worked example: N 5 and qspd 0.203 give β 1.015, so x is
										// 1, 1^0.686 is 1, and α is 0.977. With qptMax 0.2, qvz is
										// 5 × 0.2 × 0.977 = 0.977.
										double betta = N * qspdValue;
										if (0.015 <= betta && betta <= 10)
										{
											double x = betta - 0.015;
											alpha = 0.2 + 0.777 * Math.Pow(x, 0.686);
										}
										else if (betta < 0.015)
										{
											alpha = 0.2;
										}

										double qvzValue = 5 * qptMax * alpha;

										Parameter qvzParameter = ParameterUtilsAc.GetParameter(elementInfoA.Element, "qvz");
										try
										{
											// A failing Set, including a pipe without a "qvz"
											// parameter, is swallowed; other failures for this row
											// are shown in a message box.
											qvzParameter.Set(qvzValue);
										}
										catch (Exception)
										{ }
									}
								}
							}
						}
					}
                    catch (Exception excpt)
                    {
                        MessageBox.Show(excpt.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
        }

		/// <summary>Set current temporary table to DataGridView.</summary>
		private void ShowTmpTable(DataTable dt)
		{
			// The width handler is detached while rebinding, because regenerated columns come back
			// with default widths and those changes must not overwrite the stored ones.
			this.dataGridView.ColumnWidthChanged -= this.dataGridView_ColumnWidthChanged;
			
			// Clearing DataSource first forces a full rebind even when the same table object is
			// assigned.
			this.dataGridView.DataSource = null;
			this.dataGridView.DataSource = dt;
			foreach (string s in this.columnsWidths.Keys)
			{
				if (this.dataGridView.Columns.Contains(s))
				{
					this.dataGridView.Columns[s].Width = this.columnsWidths[s];
				}
			}

			this.dataGridView.ColumnWidthChanged += this.dataGridView_ColumnWidthChanged;
		}

		/// <summary>Get temporary table cloned from original one.</summary>
		/// <param name="t">Original table.</param>
		/// <param name="withData">Fill with data if true.</param>
		private DataTable GetTmpTable(DataTable t, bool withData)
		{
			// Columns follow the order of selectedParameters, so the hidden key columns added by
			// AddSpecialColumns come last. Selected names missing from the source table are
			// skipped. Rows are copied cell by cell when withData is true; otherwise the result
			// serves as an empty shell for filtered rows.
			DataTable tmpTable = new DataTable();
			foreach (var p in selectedParameters)
			{
				if (t.Columns.Contains(p))
				{
					tmpTable.Columns.Add(p, t.Columns[p].DataType);
				}
			}

			if (withData)
			{
				foreach (DataRow r in t.Rows)
				{
					DataRow nR = tmpTable.NewRow();
					foreach (DataColumn dc in tmpTable.Columns)
					{
						nR[dc] = r[dc.ColumnName];
					}
					tmpTable.Rows.Add(nR);
				}
			}
			return tmpTable;
		}

		/// <summary>
		/// Добавляет в список выбранных параметров обязательные специальные
		/// </summary>
		private void AddSpecialColumns()
		{
			// обязательные колонки
			if (!selectedParameters.Contains(SystemGlobalParameters.AGAElementHid_ParameterName))
			{
				// The grid handlers cast the cells of these two columns, so both must always be
				// bound even when the user did not pick them; whether they are displayed is
				// decided by hiddenColumns in DataSourceChanged.
				selectedParameters.Add(SystemGlobalParameters.AGAElementHid_ParameterName);
			}
			if (!selectedParameters.Contains(SystemGlobalParameters.AGAElementHIDParameters_ParameterName))
			{
				selectedParameters.Add(SystemGlobalParameters.AGAElementHIDParameters_ParameterName);
			}
		}

		/// <summary>Collects visible ElementInfo.</summary>
		/// <param name="elements">List of elements, in which collected data will write.</param>
		private void CollectElements(List<ElementInfoCS> elements, SystemTreeElement e)
		{
			if (e.Element != null)
			{
				// Pre-order: a node is listed before its children. Nodes without an element add no
				// entry, but their children are still visited.
				elements.Add(new ElementInfoCS(e.Element, true));
			}

			foreach (SystemTreeElement te in e.Childs)
			{
				CollectElements(elements, te);
			}
		}

		/// <summary>
		/// Задает видимость колонок грида.
		/// </summary>
		private void dataGridView_DataSourceChanged(object sender, EventArgs e)
		{
			// устанавливаем видимость колонок грида
			DataGridView dG = (DataGridView)sender;
			foreach (DataGridViewColumn column in dG.Columns)
			{
				// A column is shown only when it is selected and not hidden, so key columns bound
				// for the handlers can stay invisible.
				column.Visible = !this.hiddenColumns.Contains(column.Name)
					&& this.selectedParameters.Contains(column.Name);
			}
		}
		
		/// <summary>
		/// Выгружает из файла выбранные параметры
		/// </summary>
		private List<ParameterInfo> LoadSelectedParameters()
		{
			try
			{
				// Any failure, including a missing file, returns null, which Init treats as "no
				// saved choice".
				return (List<ParameterInfo>)ApplicationData.DeserializeXml(
					typeof(List<ParameterInfo>),
					SystemGlobalParameters.SelectedParametersRadiatorsDataFile);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Сохраняет выбранные параметры в файл
		/// </summary>
		private void SaveSelectedParameters(List<ParameterInfo> selectedParameters)
		{
			try
			{
				ApplicationData.SerializeXml(
					selectedParameters,
					SystemGlobalParameters.SelectedParametersRadiatorsDataFile);
			}
			catch (Exception err)
			{
				// A failed save is reported but does not stop the caller; the in-memory column
				// list still changes.
				MessageBox.Show(err.Message, ConfigAppDomain.GetComponentName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		
		private void btSelectParameters_Click(object sender, EventArgs e)
		{
			// The dialog is given the parameter lists gathered by BuildTable and the choice last
			// saved to the file.
			var fSelectParameters = new SelectElementsForm(allParameters, commonParameters, LoadSelectedParameters());
			fSelectParameters.ShowDialog();
			
			if (fSelectParameters.DialogResult == DialogResult.OK)
			{
				SaveSelectedParameters(fSelectParameters.SelectedParameters);
                // The new choice is saved first, then rebuilt as names, and the hidden key columns
                // are added again.
                selectedParameters = new List<string>(fSelectParameters.SelectedParameters.Select(x => x.Name));
				
				AddSpecialColumns();
                if (treeViewIn.SelectedNode != null)
                {
                    // Remembers which elements are shown now, so a filter that is active survives
                    // the change of columns. Cells copied from _dataTable hold the same
                    // ElementInfoCS instances, so the set matches them after the rebuild.
                    HashSet<ElementInfoCS> selectedElementsFromCurrentGridView = new HashSet<ElementInfoCS>();
                    foreach (DataGridViewRow dr in dataGridView.Rows)
                    {
                        if (dataGridView.Columns.Contains(SystemGlobalParameters.AGAElementHid_ParameterName))
                        {
                            ElementInfoCS elementInfo = (ElementInfoCS)dr.Cells[SystemGlobalParameters.AGAElementHid_ParameterName].Value;
                            selectedElementsFromCurrentGridView.Add(elementInfo);
                        }
                    }
                    
                    // Rebuilds the full rows for the node with the new columns, then keeps only
                    // the remembered elements.
                    this.treeViewIn_AfterSelect(treeViewIn, new TreeViewEventArgs(treeViewIn.SelectedNode));	// заново отображает все строки
                    this.FilterRows(x => selectedElementsFromCurrentGridView.Contains((ElementInfoCS)((DataRow)x)[SystemGlobalParameters.AGAElementHid_ParameterName]));	// отображает ранее выбранные
                }
			}
		}

		/// <summary>Отображает только строки, для которых указанный метод
		/// возвращает <c>true</c>.</summary>
		/// <param name="showRow">Метод, возвращающий <c>true</c> для строк, которые
		/// нужно отображать.</param>
		private void FilterRows(ShowRow<object> showRow)
		{
			// Starts from an empty table with the selected columns of the bound table and copies
			// only the grid rows the predicate accepts. A null predicate yields an empty grid.
			DataTable t = this.GetTmpTable((DataTable)this.dataGridView.DataSource, false);
			foreach (DataGridViewRow dr in dataGridView.Rows)
			{
				DataRow r = ((DataRowView)dr.DataBoundItem).Row;
                
                if (showRow != null)
				{
                    if (showRow(r))
                    {
                        DataRow nR = t.NewRow();
                        foreach (DataColumn dc in t.Columns)
                        {
                            nR[dc.ColumnName] = r[dc.ColumnName];
                        }
                        t.Rows.Add(nR);
                    }
                }
			}
			this.ShowTmpTable(t);
		}
		
		private void btOk_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void btExcel_Click(object sender, EventArgs e)
		{
			// Exports the grid as shown, with the current filter and columns.
			Excel.ExportToExcel(this.dataGridView);
		}

		private void btDrawTable_Click(object sender, EventArgs e)
		{
			// Turns off the new-row placeholder so the drawing form does not get an empty extra
			// row.
			dataGridView.AllowUserToAddRows = false;
			TableDataFormatForm frmDraw = new TableDataFormatForm(this.dataGridView, this.uiApp, null);
			frmDraw.ShowDialog();
		}

		private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// The clipboard is cleared even when no cell is selected.
			Clipboard.Clear();
			if (this.dataGridView.SelectedCells.Count > 0)
			{
				Clipboard.SetDataObject(this.dataGridView.GetClipboardContent());
			}
		}

		private void selectColumnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Takes the first visible column among the selected cells.
			DataGridViewColumn col = (from DataGridViewCell cell in this.dataGridView.SelectedCells
				where cell.OwningColumn.Visible
				select cell.OwningColumn).Distinct().FirstOrDefault();
			if (col != null)
			{
				// The handler is detached while cells are selected one by one so Revit is not
				// reselected on every cell. No selection event reaches Revit for this change, so
				// Revit keeps the selection it had before.
				this.dataGridView.SelectionChanged -= this.dataGridView_SelectionChanged;

				// выделяем все ячейки в колонке
				foreach (DataGridViewRow row in this.dataGridView.Rows)
				{
					row.Cells[col.Index].Selected = true;
				}

				this.dataGridView.SelectionChanged += this.dataGridView_SelectionChanged;
			}
		}

		private void changeValueToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.dataGridView.SelectedCells.Count > 0)
			{
				// The first selected cell is given to the value dialog; the result is then applied
				// to every selected cell.
				FormGetValue changeValueForm = new FormGetValue(Ac.Mui.Localization.GetString("globalCaptionChangeValue"), this.dataGridView.SelectedCells[0]);
				changeValueForm.ShowDialog();
                if (changeValueForm.DialogResult == DialogResult.OK)
				{
					string sortOrder;
					List<Tuple<DataRow, string>> sortedSelectedColumns;
					// The sort state is captured before the values change and passed back
					// afterwards.
					BidBrowserModify2.IfColumnSortedBeforeChange(this.dataGridView, out sortOrder,
						                                           out sortedSelectedColumns);

					foreach (DataGridViewCell selectedCell in this.dataGridView.SelectedCells)
					{
						// Read-only cells are skipped. Each other assignment raises
						// CellValueChanged, which writes to Revit when the form is editable.
						if (selectedCell.ReadOnly)
						{
							continue;
						}
						selectedCell.Value = changeValueForm.ReturnValue;
					}

					BidBrowserModify2.IfColumnSortedAfterChange(this.dataGridView, sortOrder,
						                                          sortedSelectedColumns);

					this.buttonExcel.Focus();
				}
			}
		}
		
		private void filterBySelectedDataToolStripMenuItem_Click(object sender, EventArgs e)
		{
			List<DataGridViewCell> selectedCells = new List<DataGridViewCell>();
			foreach (DataGridViewCell selectedCell in this.dataGridView.SelectedCells)
			{
				selectedCells.Add(selectedCell);
			}
			FilterByCells(selectedCells); // отображается временная таблица
		}
		
		/// <summary>
		/// Shows only grid rows that match the given cells. The cells are grouped by column, and a
		/// row passes when, in every such column, its value equals at least one of the chosen
		/// values. For example, with cells A=1, A=2 and B=x, a row passes if A is 1 or 2 and B is
		/// x. The result is a new temporary table, so filters stack on each other.
		/// </summary>
		private void FilterByCells(List<DataGridViewCell> cells)
		{
			// создается в этом месте отображаемая таблица
			DataTable tmpT = this.GetTmpTable((DataTable)this.dataGridView.DataSource, false);
			
			Dictionary<int, bool> cellsColumnsIndexes = new Dictionary<int, bool>(cells.Count);
			foreach (DataGridViewRow row in this.dataGridView.Rows)
			{
				// The per-column flags are reset for each row so a match in an earlier row does
				// not carry over.
				cellsColumnsIndexes.Clear(); // надо потому что это в цикле
				foreach (DataGridViewCell cell in cells)
				{
					if (!cellsColumnsIndexes.ContainsKey(cell.ColumnIndex))
					{
						cellsColumnsIndexes.Add(cell.ColumnIndex, false); // индексы колонок выбранных ячеек
					}
					// Values are compared with Equals, so a DBNull cell matches only another
					// DBNull.
					if (row.Cells[cell.ColumnIndex].Value.Equals(cell.Value))
					{
						// Если строка соответствует ячейке, запоминаем, что для этого индекса колонки
						// в строке есть такое значение
						cellsColumnsIndexes[cell.ColumnIndex] = true;
					}
				}

				// Если для всех индексов колонок было найдено нужное значение, то отображаем строку
				bool showRow = true;
				foreach (bool b in cellsColumnsIndexes.Values)
				{
					if (!b)
					{
						showRow = false;
						break;
					}
				}
				DataRow dR = ((DataRowView)row.DataBoundItem).Row;
				if (showRow)
				{
					DataRow nR = tmpT.NewRow();
					foreach (DataColumn dc in tmpT.Columns)
					{
						nR[dc.ColumnName] = dR[dc.ColumnName];
					}
					tmpT.Rows.Add(nR);
				}
			}
			this.ShowTmpTable(tmpT);
		}
		
		private void removeAllFiltersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Rebuilding from the selected node throws away every filter on the grid.
			TreeViewEventArgs tre = new TreeViewEventArgs(this.treeViewIn.SelectedNode);
			this.treeViewIn_AfterSelect(sender, tre);
		}
		
		/// <summary>
		/// Builds a table with one column per visible selected column, each filled from the top
		/// with the sorted distinct non-null values of the visible rows. Shorter columns leave
		/// empty cells: column A with 3, 1, 3 gives 1 and 3, and column B with only x leaves its
		/// second cell empty. Values picked in the dialog are mapped to the first grid cell holding
		/// them and passed to FilterByCells.
		/// </summary>
		private void distinctValuesInColumnToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var k = from DataGridViewCell cell in this.dataGridView.SelectedCells
				where cell.OwningColumn.Visible
				      select cell.OwningColumn;
			IEnumerable<DataGridViewColumn> visibleSelectedCol = k.Distinct();
			
			DataTable tmpT = new DataTable();
			DistinctValuesForm dValForm;
			foreach (DataGridViewColumn t in this.dataGridView.Columns)
			{
				if (visibleSelectedCol.Contains(t))
				{
					tmpT.Columns.Add(t.Name, t.ValueType);
				}
			}
			foreach (DataGridViewColumn column in visibleSelectedCol)
			{
				var l = from DataGridViewRow row in this.dataGridView.Rows
					where row.Visible
					      && !(row.Cells[column.Index].Value == DBNull.Value)
					      orderby row.Cells[column.Index].Value
					      select row.Cells[column.Index].Value;
				IEnumerable<object> origCont = l;
				IEnumerable<object> distCont = origCont.Distinct();
				int i = 0;
				foreach (object obj in distCont)
				{
					DataRow r;
					// Rows are shared between columns: the first column creates them and later
					// columns fill existing rows before adding more.
					if (i < tmpT.Rows.Count)
					{
						r = tmpT.Rows[i];
					}
					else
					{
						r = tmpT.NewRow();
						tmpT.Rows.Add(r);
					}
					r[column.Name] = obj;
					i++;
				}
			}
			dValForm = new DistinctValuesForm(tmpT);
			dValForm.ShowDialog();
			if (dValForm.DialogResult == DialogResult.OK)
			{
				List<DataGridViewCell> cells = new List<DataGridViewCell>();
				foreach (DataGridViewCell dVFormCell in dValForm.SelectedCells)
				{
					foreach (DataGridViewRow row in this.dataGridView.Rows)
					{
						// Only the first matching grid row is used, because FilterByCells needs
						// just the column and value of each cell.
						if (dVFormCell.Value.Equals(row.Cells[dVFormCell.OwningColumn.Name].Value))
						{
							cells.Add(row.Cells[dVFormCell.OwningColumn.Name]);
							break;
						}
					}
				}
				FilterByCells(cells);
			}
		}
		
		/// <summary>
		/// Select Column is enabled only when the selection spans exactly one column. Change Value
		/// is also enabled only when that column is not read-only and no selected cell is
		/// read-only. Delete Rows stays disabled as set by the designer.
		/// </summary>
		private void cmGrid_Opening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			List<DataGridViewColumn> columns = getSelectedColumns();
			this.menuItemChangeValue.Enabled = false;
			this.menuItemSelectColumn.Enabled = false;
			if (columns.Count == 1)
			{
				this.menuItemSelectColumn.Enabled = true;
				if (!columns[0].ReadOnly)
				{
					this.menuItemChangeValue.Enabled = true;
				}
			}
			foreach (DataGridViewCell c in this.dataGridView.SelectedCells)
			{
				if (c.ReadOnly)
				{
					this.menuItemChangeValue.Enabled = false;
					break;
				}
			}
		}
		
		private List<DataGridViewColumn> getSelectedColumns()
		{
			return (from DataGridViewCell c in this.dataGridView.SelectedCells
			        select c.OwningColumn).Distinct().ToList();
		}
		
		private void btCancel_Click(object sender, EventArgs e)
		{
			// Setting DialogResult on a modal form closes it without running the OK path.
			this.DialogResult = DialogResult.Cancel;
		}
		
		private void BalancingForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Position and size are kept in static fields, so a later instance in the same process
			// opens where this one closed.
			SystemElementsForm.locationX = this.Location.X;
			SystemElementsForm.locationY = this.Location.Y;
			
			SystemElementsForm.height = this.Height;
			SystemElementsForm.width = this.Width;
		}
		
		private static int locationX = 0;
		private static int locationY = 0;
		
		private void SetPosition()
		{
			// An X of 0 means "nothing saved", so the form opens at 100,100 with its designer
			// size; a form really closed at X 0 is treated the same way.
			if (SystemElementsForm.locationX != 0)
			{
				this.Location = new Point(SystemElementsForm.locationX, SystemElementsForm.locationY);
				this.Size = new Size(SystemElementsForm.width, SystemElementsForm.height);
			}
			else
			{
				this.Location = new Point(100, 100);
			}
		}
		
		void BalancingFormForm_Load(object sender, EventArgs e)
		{
			this.SetPosition();
		}
		
		public void OpenHelp(object sender, HelpEventArgs hlpevent)
		{
			// Opens the component's help when the user presses F1.
			ConfigAppDomain.ShowHelp();
		}
		
		private static int height = 0;
		private static int width = 0;

		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container, which owns the context menu.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code

		/// <summary>
		/// Designer layout: a split container holds the tree on the left in a fixed 190-pixel
		/// panel, and on the right the grid above a row of Excel, Draw Table, Select Parameters and
		/// OK/Cancel buttons. It wires tree selection, grid DataSource changes, the context menu,
		/// the buttons, and the form's Load, FormClosing and Help events.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.treeViewIn = new System.Windows.Forms.TreeView();
			this.tableLayoutPanelGrid = new System.Windows.Forms.TableLayoutPanel();
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.cmGrid = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.menuItemChangeValue = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemDeleteRows = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemSelectColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemfilterBySelectedData = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemdistinctValuesInColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemRemoveAllFilters = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.menuItemCopyToClipboard = new System.Windows.Forms.ToolStripMenuItem();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
			this.buttonDrawTable = new System.Windows.Forms.Button();
			this.buttonExcel = new System.Windows.Forms.Button();
			this.tableLayoutPanelOKCancel = new System.Windows.Forms.TableLayoutPanel();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonSelectParameters = new System.Windows.Forms.Button();
			this.tableLayoutPanelExportDrawSelect = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.cmGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tableLayoutPanel5.SuspendLayout();
			this.tableLayoutPanelMain.SuspendLayout();
			this.tableLayoutPanelOKCancel.SuspendLayout();
			this.tableLayoutPanelExportDrawSelect.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeViewIn
			// 
			this.treeViewIn.Dock = System.Windows.Forms.DockStyle.Fill;
			this.treeViewIn.HideSelection = false;
			this.treeViewIn.Location = new System.Drawing.Point(3, 3);
			this.treeViewIn.Name = "treeViewIn";
			this.treeViewIn.Size = new System.Drawing.Size(184, 451);
			this.treeViewIn.TabIndex = 1;
			this.treeViewIn.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewIn_AfterSelect);
			// 
			// tableLayoutPanelGrid
			// 
			this.tableLayoutPanelGrid.AutoSize = true;
			this.tableLayoutPanelGrid.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanelGrid.ColumnCount = 1;
			this.tableLayoutPanelGrid.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelGrid.Controls.Add(this.tableLayoutPanelExportDrawSelect, 0, 1);
			this.tableLayoutPanelGrid.Controls.Add(this.dataGridView, 0, 0);
			this.tableLayoutPanelGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelGrid.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelGrid.Name = "tableLayoutPanelGrid";
			this.tableLayoutPanelGrid.RowCount = 2;
			this.tableLayoutPanelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelGrid.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelGrid.Size = new System.Drawing.Size(673, 457);
			this.tableLayoutPanelGrid.TabIndex = 0;
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.ContextMenuStrip = this.cmGrid;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.Location = new System.Drawing.Point(3, 3);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.Size = new System.Drawing.Size(667, 410);
			this.dataGridView.TabIndex = 5;
			this.dataGridView.DataSourceChanged += new System.EventHandler(this.dataGridView_DataSourceChanged);
			// 
			// cmGrid
			// 
			this.cmGrid.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemChangeValue,
			this.menuItemDeleteRows,
			this.toolStripSeparator3,
			this.menuItemSelectColumn,
			this.menuItemfilterBySelectedData,
			this.menuItemdistinctValuesInColumn,
			this.menuItemRemoveAllFilters,
			this.toolStripSeparator2,
			this.menuItemCopyToClipboard});
			this.cmGrid.Name = "cmGrid";
			this.cmGrid.Size = new System.Drawing.Size(193, 170);
			this.cmGrid.Opening += new System.ComponentModel.CancelEventHandler(this.cmGrid_Opening);
			// 
			// menuItemChangeValue
			// 
			this.menuItemChangeValue.Name = "menuItemChangeValue";
			this.menuItemChangeValue.Size = new System.Drawing.Size(192, 22);
			this.menuItemChangeValue.Text = "Change Value";
			this.menuItemChangeValue.Click += new System.EventHandler(this.changeValueToolStripMenuItem_Click);
			// 
			// menuItemDeleteRows
			// 
			this.menuItemDeleteRows.Enabled = false;
			this.menuItemDeleteRows.Name = "menuItemDeleteRows";
			this.menuItemDeleteRows.Size = new System.Drawing.Size(192, 22);
			this.menuItemDeleteRows.Text = "Delete Rows";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(189, 6);
			// 
			// menuItemSelectColumn
			// 
			this.menuItemSelectColumn.Name = "menuItemSelectColumn";
			this.menuItemSelectColumn.Size = new System.Drawing.Size(192, 22);
			this.menuItemSelectColumn.Text = "Select Column";
			this.menuItemSelectColumn.Click += new System.EventHandler(this.selectColumnToolStripMenuItem_Click);
			// 
			// menuItemfilterBySelectedData
			// 
			this.menuItemfilterBySelectedData.Name = "menuItemfilterBySelectedData";
			this.menuItemfilterBySelectedData.Size = new System.Drawing.Size(192, 22);
			this.menuItemfilterBySelectedData.Text = "Filter by Selected Data";
			this.menuItemfilterBySelectedData.Click += new System.EventHandler(this.filterBySelectedDataToolStripMenuItem_Click);
			// 
			// menuItemdistinctValuesInColumn
			// 
			this.menuItemdistinctValuesInColumn.Name = "menuItemdistinctValuesInColumn";
			this.menuItemdistinctValuesInColumn.Size = new System.Drawing.Size(192, 22);
			this.menuItemdistinctValuesInColumn.Text = "Distinct Values in Column";
			this.menuItemdistinctValuesInColumn.Click += new System.EventHandler(this.distinctValuesInColumnToolStripMenuItem_Click);
			// 
			// menuItemRemoveAllFilters
			// 
			this.menuItemRemoveAllFilters.Name = "menuItemRemoveAllFilters";
			this.menuItemRemoveAllFilters.Size = new System.Drawing.Size(192, 22);
			this.menuItemRemoveAllFilters.Text = "Remove All Filters";
			this.menuItemRemoveAllFilters.Click += new System.EventHandler(this.removeAllFiltersToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(189, 6);
			// 
			// menuItemCopyToClipboard
			// 
			this.menuItemCopyToClipboard.Name = "menuItemCopyToClipboard";
			this.menuItemCopyToClipboard.Size = new System.Drawing.Size(192, 22);
			this.menuItemCopyToClipboard.Text = "Copy to Clipboard";
			this.menuItemCopyToClipboard.Click += new System.EventHandler(this.copyToClipboardToolStripMenuItem_Click);
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point(8, 8);
			this.splitContainer1.Margin = new System.Windows.Forms.Padding(8, 8, 8, 4);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel5);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanelGrid);
			this.splitContainer1.Size = new System.Drawing.Size(867, 457);
			this.splitContainer1.SplitterDistance = 190;
			this.splitContainer1.TabIndex = 3;
			// 
			// tableLayoutPanel5
			// 
			this.tableLayoutPanel5.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel5.ColumnCount = 1;
			this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel5.Controls.Add(this.treeViewIn, 0, 0);
			this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel5.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			this.tableLayoutPanel5.RowCount = 1;
			this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel5.Size = new System.Drawing.Size(190, 457);
			this.tableLayoutPanel5.TabIndex = 2;
			// 
			// tableLayoutPanelMain
			// 
			this.tableLayoutPanelMain.ColumnCount = 1;
			this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelMain.Controls.Add(this.splitContainer1, 0, 0);
			this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			this.tableLayoutPanelMain.RowCount = 1;
			this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanelMain.Size = new System.Drawing.Size(883, 469);
			this.tableLayoutPanelMain.TabIndex = 4;
			// 
			// buttonDrawTable
			// 
			this.buttonDrawTable.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.buttonDrawTable.AutoSize = true;
			this.buttonDrawTable.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonDrawTable.Location = new System.Drawing.Point(97, 6);
			this.buttonDrawTable.MinimumSize = new System.Drawing.Size(80, 0);
			this.buttonDrawTable.Name = "buttonDrawTable";
			this.buttonDrawTable.Size = new System.Drawing.Size(80, 23);
			this.buttonDrawTable.TabIndex = 3;
			this.buttonDrawTable.Text = "Draw Table";
			this.buttonDrawTable.UseVisualStyleBackColor = true;
			this.buttonDrawTable.Click += new System.EventHandler(this.btDrawTable_Click);
			// 
			// buttonExcel
			// 
			this.buttonExcel.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.buttonExcel.AutoSize = true;
			this.buttonExcel.Location = new System.Drawing.Point(3, 6);
			this.buttonExcel.MinimumSize = new System.Drawing.Size(80, 0);
			this.buttonExcel.Name = "buttonExcel";
			this.buttonExcel.Size = new System.Drawing.Size(88, 23);
			this.buttonExcel.TabIndex = 2;
			this.buttonExcel.Text = "Export to Excel";
			this.buttonExcel.UseVisualStyleBackColor = true;
			this.buttonExcel.Click += new System.EventHandler(this.btExcel_Click);
			// 
			// tableLayoutPanelOKCancel
			// 
			this.tableLayoutPanelOKCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.tableLayoutPanelOKCancel.AutoSize = true;
			this.tableLayoutPanelOKCancel.ColumnCount = 2;
			this.tableLayoutPanelOKCancel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelOKCancel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelOKCancel.Controls.Add(this.buttonOK, 0, 0);
			this.tableLayoutPanelOKCancel.Controls.Add(this.buttonCancel, 1, 0);
			this.tableLayoutPanelOKCancel.Location = new System.Drawing.Point(492, 3);
			this.tableLayoutPanelOKCancel.Name = "tableLayoutPanelOKCancel";
			this.tableLayoutPanelOKCancel.RowCount = 1;
			this.tableLayoutPanelOKCancel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelOKCancel.Size = new System.Drawing.Size(172, 29);
			this.tableLayoutPanelOKCancel.TabIndex = 3;
			// 
			// buttonCancel
			// 
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonCancel.Location = new System.Drawing.Point(89, 3);
			this.buttonCancel.MinimumSize = new System.Drawing.Size(80, 0);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(80, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.AutoSize = true;
			this.buttonOK.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonOK.Location = new System.Drawing.Point(3, 3);
			this.buttonOK.MinimumSize = new System.Drawing.Size(80, 0);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(80, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.btOk_Click);
			// 
			// buttonSelectParameters
			// 
			this.buttonSelectParameters.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.buttonSelectParameters.AutoSize = true;
			this.buttonSelectParameters.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.buttonSelectParameters.Location = new System.Drawing.Point(183, 6);
			this.buttonSelectParameters.MinimumSize = new System.Drawing.Size(80, 0);
			this.buttonSelectParameters.Name = "buttonSelectParameters";
			this.buttonSelectParameters.Size = new System.Drawing.Size(103, 23);
			this.buttonSelectParameters.TabIndex = 1;
			this.buttonSelectParameters.Text = "Select Parameters";
			this.buttonSelectParameters.UseVisualStyleBackColor = true;
			this.buttonSelectParameters.Click += new System.EventHandler(this.btSelectParameters_Click);
			// 
			// tableLayoutPanelExportDrawSelect
			// 
			this.tableLayoutPanelExportDrawSelect.AutoSize = true;
			this.tableLayoutPanelExportDrawSelect.ColumnCount = 4;
			this.tableLayoutPanelExportDrawSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelExportDrawSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelExportDrawSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanelExportDrawSelect.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelExportDrawSelect.Controls.Add(this.buttonSelectParameters, 2, 0);
			this.tableLayoutPanelExportDrawSelect.Controls.Add(this.tableLayoutPanelOKCancel, 3, 0);
			this.tableLayoutPanelExportDrawSelect.Controls.Add(this.buttonExcel, 0, 0);
			this.tableLayoutPanelExportDrawSelect.Controls.Add(this.buttonDrawTable, 1, 0);
			this.tableLayoutPanelExportDrawSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelExportDrawSelect.Location = new System.Drawing.Point(3, 419);
			this.tableLayoutPanelExportDrawSelect.Name = "tableLayoutPanelExportDrawSelect";
			this.tableLayoutPanelExportDrawSelect.RowCount = 1;
			this.tableLayoutPanelExportDrawSelect.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanelExportDrawSelect.Size = new System.Drawing.Size(667, 35);
			this.tableLayoutPanelExportDrawSelect.TabIndex = 4;
			// 
			// SystemElementsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(883, 469);
			this.Controls.Add(this.tableLayoutPanelMain);
			this.MinimumSize = new System.Drawing.Size(726, 125);
			this.Name = "SystemElementsForm";
			this.ShowIcon = false;
			this.Text = "Balance ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BalancingForm_FormClosing);
			this.Load += new System.EventHandler(this.BalancingFormForm_Load);
			this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.OpenHelp);
			this.tableLayoutPanelGrid.ResumeLayout(false);
			this.tableLayoutPanelGrid.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.cmGrid.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanelMain.ResumeLayout(false);
			this.tableLayoutPanelOKCancel.ResumeLayout(false);
			this.tableLayoutPanelOKCancel.PerformLayout();
			this.tableLayoutPanelExportDrawSelect.ResumeLayout(false);
			this.tableLayoutPanelExportDrawSelect.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

        /// <summary>
        /// Predicate for FilterRows; it receives each grid row's DataRow as an object and returns
        /// true to keep the row.
        /// </summary>
        private delegate bool ShowRow<T>(T x);
	}
}
