/*
 * Pairs each selected component (a row of _dataGridViewSelectedComponents, keyed by the int in its
 * "ID" cell) with one insertion rule (a Guid), and reads the rule and category libraries from XML
 * files in a library folder. When the component selection moves to another ID,
 * SelectedComponents_SelectionChanged loads that row's "Rule" combo DataTable into the rules grid
 * through SetRules. SetRulesSelection then either re-selects the remembered rule or records the
 * first one. Picking a row in the rules grid writes the choice back to RulesSelection, and
 * GetRulesConfigurationItem reads it when the rules run. SetControls1 must run first, because it
 * creates RulesSelection; without it the lookups throw and the catch blocks drop every choice.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using BelveTra.Utilities.SerializationUtils;
using Serializer = BelveTra.Utilities.SerializationUtils.Serializer;
using BelveTra.Geometry;
using BelveTra.ElementUtils;
using BelveTra.MepUtils;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Revit.Extentions.MEP.Common;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.Extentions.ManageRulesLibrary;
using BelveTra.Revit.Extentions.Common.Serializations;
using BelveTra.Revit.Extentions.Common.Serializations.RuleParameters;
using BelveTra.Revit.Extentions.InsertElements.ByCategory.RulesConfiguration;

namespace BelveTra.Revit.Extentions.InsertElements.InsertElements
{
    public class InsertElementsControler
    {
        public bool CloseForm = false;
        /// <summary>
        /// Maps a component ID to the Guid of the rule chosen for it. It holds one entry per
        /// component that has been shown in the rules grid.
        /// </summary>
        public Dictionary<int, Guid> RulesSelection;
        public FamilySymbolsData SelectedFamilySymbolsData = null;
        [XmlIgnore]
        public Predicate<Element> AllowElementFilter = e => true;

        protected static string CategoryList_FileName = "CategoryList.xml";
        protected static string RulesList_FileName = "RulesList.xml";
        protected bool _showDataError = true;
        /// <summary>
        /// Re-entry guard: while it is true, SetRulesSelection returns at once, so rebinding the
        /// rules grid (which can raise SelectionChanged) neither overwrites nor records a rule.
        /// </summary>
        private bool _setsNull = false;

        /// <summary>
        /// Combines libraryLocation with RulesList.xml and deserializes it. Any exception thrown
        /// while reading yields null, as does a result of another type through the as-cast, so
        /// callers must check for null.
        /// </summary>
        public static RulesList GetRulesList(string libraryLocation)
        {
            try
            {
                string fileName = Path.Combine(libraryLocation, RulesList_FileName);
                return Serializer.DeserializeXml(typeof(RulesList), fileName,
                       false, false) as RulesList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as GetRulesList for CategoryList.xml: any exception, or a result of another
        /// type, gives null.
        /// </summary>
        public static CategoryList GetCategoryList(string libraryLocation)
        {
            try
            {
                string fileName = Path.Combine(libraryLocation, CategoryList_FileName);
                return Serializer.DeserializeXml(typeof(CategoryList), fileName, false, false) as CategoryList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected void SetControls1()
        {
            _dataGridViewSelectedComponents.CellValueChanged +=
                _dataGridViewSelectedComponents_CellValueChanged;
            // A new dictionary is created here, so calling this again forgets every earlier rule
            // choice.
            RulesSelection = new Dictionary<int, Guid>();
        }

        /// <summary>
        /// ID of the component whose rules are shown, or -1 for none. It lets
        /// SelectedComponents_SelectionChanged skip reloading when only the cell changed within the
        /// same component.
        /// </summary>
        protected int currentRow = -1;
        protected void SetRules(DataTable dataTable)
        {
            try
            {
                // Both grids are unbound under the guard, so the selection events raised by
                // clearing cannot store a rule.
                _setsNull = true;
                _dataGridViewRules.DataSource = null;
                _dataGridViewParameters.DataSource = null;
                _setsNull = false;

                if (dataTable != null)
                {
                    _setsNull = true;
                    _dataGridViewRules.DataSource = dataTable;
                    // The table must have Id, RulesConfigurationItem and Name columns. Otherwise
                    // the indexer throws, and the catch below only resets the guard.
                    _dataGridViewRules.Columns["Id"].Visible = false;
                    _dataGridViewRules.Columns["RulesConfigurationItem"].Visible = false;
                    _dataGridViewRules.Columns["Name"].HeaderText = Rules_HeaderText;
                    _setsNull = false;
                    // Once rebinding is done and the guard is off, this restores the component's
                    // remembered rule or records the first one.
                    SetRulesSelection(false);
                }
            }
            catch (Exception)
            {
                // The flag is reset here because leaving it true would make SetRulesSelection
                // ignore every later call.
                _setsNull = false;
            }
        }

        /// <summary>
        /// With setValue true (from the rules grid), the current rule is stored for an
        /// already-known component. With false, the stored Guid is searched for among the rule rows
        /// and made current. For example, component 42 remembered as G re-selects the row whose Id
        /// is G. An unknown component, or a Guid that no longer matches a row, falls through to row
        /// 0.
        /// </summary>
        private void SetRulesSelection(bool setValue = false)
        {
            try
            {
                if (_setsNull)
                    return;
                var cell = _dataGridViewSelectedComponents.CurrentCell;
                if (cell == null)
                    return;
                var row = cell.OwningRow;

                var elementId = (int)row.Cells["ID"].Value;
                if (RulesSelection.ContainsKey(elementId))
                {
                    if (setValue)
                    {
                        // Overwrites rather than adds, because the key is known to exist here.
                        RulesSelection[elementId] = (Guid)_dataGridViewRules.CurrentCell.OwningRow.Cells["Id"].Value;
                        return;
                    }
                    var ruleId = RulesSelection[elementId];
                    for (int i = 0; i < _dataGridViewRules.Rows.Count; i++)
                    {
                        var r = _dataGridViewRules.Rows[i];
                        var id = (Guid)r.Cells["Id"].Value;
                        if (id == ruleId)
                        {
                            // Setting CurrentCell can raise the rules grid's SelectionChanged,
                            // which re-enters with setValue true and stores the same Guid.
                            _dataGridViewRules.CurrentCell = _dataGridViewRules.Rows[i].Cells["Name"];
                            return;
                        }
                    }
                }
                // An empty rules table makes Rows[0] throw, so nothing is recorded. If the key
                // already exists, Add throws after the first row has been made current.
                _dataGridViewRules.CurrentCell = _dataGridViewRules.Rows[0].Cells["Name"];
                var ruleId1 = (Guid)_dataGridViewRules.CurrentCell.OwningRow.Cells["Id"].Value;
                RulesSelection.Add(elementId, ruleId1);

            }
            catch (Exception)
            {
            }
        }

        protected void _dataGridViewSelectedComponents_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Reloads the rules grid only when the current component ID differs from currentRow. The
        /// row's "Rule" cell must be a combo bound to a DataTable whose Id column holds Guids. With
        /// no current cell, it clears the grid and resets currentRow. The button state is refreshed
        /// in every case that does not throw.
        /// </summary>
        public void SelectedComponents_SelectionChanged()
        {
            try
            {
                var currentCell = _dataGridViewSelectedComponents.CurrentCell;
                if (currentCell != null)
                {
                    var currentRowIndex = currentCell.RowIndex;
                    var row = _dataGridViewSelectedComponents.Rows[currentRowIndex];
                    var currentRowID = GetDataGridViewSelectedComponentsRowID();
                    if (currentRow != currentRowID)
                        if (currentRowIndex >= 0)
                        {
                            if (row.Cells["Rule"] is DataGridViewComboBoxCell dataGridViewComboBoxCell)
                                if (dataGridViewComboBoxCell.DataSource is DataTable dataTable)
                                    if (dataTable.Columns["Id"].DataType == typeof(Guid))
                                    {
                                        // currentRow is updated only when a usable table was
                                        // found, so a row without one is tried again on the next
                                        // selection change.
                                        currentRow = currentRowID;
                                        SetRules(dataTable);
                                    }

                        }
                }
                else
                {
                    currentRow = -1;
                    SetRules(null);
                }

                SetButtonsEnabled();
            }
            catch (Exception)
            {
            }
        }

        protected System.Windows.Forms.TreeView tvComponents;
        protected System.Windows.Forms.DataGridView _dataGridViewSelectedComponents;
        protected System.Windows.Forms.Label lbInsertedElements;
        protected System.Windows.Forms.Button btRemovePlus;
        protected System.Windows.Forms.DataGridView dgElements;
        protected DataTable dtElements;
        protected System.Windows.Forms.Label labelElementsInserted;

        /// <summary>
        /// Returns the current row's ID. It returns -1 when there is no current cell or the value
        /// is not a boxed int, which matches the "none" value of currentRow.
        /// </summary>
        private int GetDataGridViewSelectedComponentsRowID()
        {
            try
            {
                var cell = _dataGridViewSelectedComponents.CurrentCell;

                if (cell != null)
                {
                    return (int)cell.OwningRow.Cells["ID"].Value;
                }
            }
            catch (Exception)
            {
            }
            return -1;
        }

        /// <summary>
        /// Enables the remove button exactly when at least one component cell is selected.
        /// </summary>
        public void SetButtonsEnabled()
        {
            try
            {
                _showDataError = true;
                if (_dataGridViewSelectedComponents.SelectedCells.Count > 0)
                {
                    btRemovePlus.Enabled = true;
                }
                else
                {
                    btRemovePlus.Enabled = false;
                }
            }
            catch (Exception)
            {
            }
        }

        protected void _dataGridViewRules_SelectionChanged(object sender, EventArgs e)
        {
            // A user pick in the rules grid becomes the component's stored rule, unless _setsNull
            // is set during a rebind.
            SetRulesSelection(true);
        }

        /// <summary>
        /// Builds a key/value table whose keys are built-in category values cast to int and turned
        /// into strings, and whose values are the document's labels. "-1" always comes first and
        /// stands for everything. The vertical mode adds roofs, floors, structural foundations,
        /// framing and CLines; the horizontal mode adds walls, structural columns, framing and
        /// CLines. Any other mode returns only the "-1" row.
        /// </summary>
        public static DataTable GetConnect2CategoryData(Document doc, string mode)
        {
            var table = RuleParameterSet.GetKeyValuesDataTable();

            table.Rows.Add(new object[] { "-1", Localization.GetString("labelEverything") });
            if (mode == HangersManager.ConnectionType_V_RuleParameterName)
            {
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_Roofs).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_Roofs)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_Floors).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_Floors)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_StructuralFoundation).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_StructuralFoundation)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_StructuralFraming).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_StructuralFraming)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_CLines).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_CLines)});
            }
            else if (mode == HangersManager.ConnectionType_H_RuleParameterName)
            {
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_Walls).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_Walls)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_StructuralColumns).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_StructuralColumns)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_StructuralFraming).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_StructuralFraming)});
                table.Rows.Add(new object[] {((int)BuiltInCategory.OST_CLines).ToString(),
                    CategoryUtils.GetLabelForBuiltinCategory(doc, BuiltInCategory.OST_CLines)});
            }
            return table;
        }

        /// <summary>
        /// Header text given to the Name column of the rules grid in SetRules.
        /// </summary>
        protected string Rules_HeaderText;

        /// <summary>
        /// Set by the rules while they insert: the selected components stay in the grid afterwards.
        /// </summary>
        public bool LeaveSelectedComponents = false;
        /// <summary>
        /// The category of the related elements; the smart-hanger rules take the selection in it.
        /// </summary>
        public Category Category;

        /// <summary>
        /// The rule chosen for a component (family type id): the row of the component's rule table
        /// whose Id RulesSelection holds for it, else the first row; null when the component is not
        /// in the grid or has no rules.
        /// </summary>
        public RulesConfigurationItem GetRulesConfigurationItem(int componentId)
        {
            foreach (DataGridViewRow row in _dataGridViewSelectedComponents.Rows)
            {
                // Rows whose ID cell is not a boxed int, such as a new empty row, are skipped.
                if (!(row.Cells["ID"].Value is int id) || id != componentId)
                    continue;
                if (!(row.Cells["Rule"] is DataGridViewComboBoxCell cell) || !(cell.DataSource is DataTable rules) || rules.Rows.Count == 0)
                    return null;
                DataRow chosen = rules.Rows[0];
                // When RulesSelection is null or has no entry, the first row stays chosen. If
                // several rows match the Guid, the last one wins.
                if (RulesSelection != null && RulesSelection.TryGetValue(componentId, out Guid ruleId))
                    foreach (DataRow r in rules.Rows)
                        if ((Guid)r["Id"] == ruleId)
                            chosen = r;
                // The as-cast gives null when the cell holds DBNull or another type.
                return chosen["RulesConfigurationItem"] as RulesConfigurationItem;
            }
            return null;
        }

        /// <summary>
        /// The rule parameters a configured rule runs with.
        /// </summary>
        public RuleParameterSet GetParameterSetFromRulesConfiguration(RulesConfigurationItem rulesConfigurationItem)
        {
            // A null item gives null instead of throwing.
            return rulesConfigurationItem?.RuleParameters;
        }

        protected System.Windows.Forms.DataGridView _dataGridViewRules;
        /// <summary>
        /// Unbound together with the rules grid in SetRules and never bound in this class.
        /// </summary>
        protected System.Windows.Forms.DataGridView _dataGridViewParameters;
    }

}
