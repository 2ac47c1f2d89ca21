/*
 * Shows a Uniformat classification hierarchy as a tree beside a grid of rows taken from a
 * DataTable. Init stores the Revit application, table and controller, can fill each row's
 * per-level label columns from its Uniformat ancestors, and then builds the tree. UpdateTree
 * creates one node per UniformatEntry, labelled "Key - Note", and records in _treeRows the row
 * found for that code. When category filtering is on, it removes nodes whose subtree has no row of
 * the selected category. Selecting a node copies its mapped rows, plus its descendants' rows when
 * no filter is active, into a new table with the same columns and binds that table to the grid.
 */
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Common;

namespace BelveTra.Revit.Extentions.UniformatClasificationReader.BidBrowserController
{
    public class Bidbrowser2Uniformat : BelveTra.Revit.Extentions.Common.Controls.BidBrowserModify2
    {
        /// <summary>
        /// Compared with each row's category column and with GlobalParameters.All_CategoryName; in
        /// ViewGridRows an empty value or the all-categories name turns the category filter off.
        /// </summary>
        public string SelectedCategoryForFilter;
        /// <summary>
        /// Passed with an entry's Level to GlobalParameters.GetLevelNameTitle to form the name of
        /// the column that holds that level's label.
        /// </summary>
        public string LevelTitle;

        /// <summary>
        /// Sets _dataTable, which the grid methods read, so this must run before the tree or grid
        /// is used.
        /// </summary>
        public override void Init(UIApplication uiApp, DataTable dataTable, Common.Controls.BidBrowserControler controler)
        {
            _dataTable = dataTable;
            _uiApp = uiApp;
            _controler = controler;

            _document = _uiApp.ActiveUIDocument.Document;
            _uidoc = new UIDocument(_document);

            // Level label columns are only written for the non-flat layout.
            if (!isFlat)
            {
                RefillDataTableWithMissingLevelNames();
            }

            UpdateTree();
            buttonConfigureGrouping.Enabled = false;
            buttonConfigureGrouping.Visible = false;
            // Errors from removing the button are ignored, since it is already disabled and hidden
            // above.
            try
            {
                tableLayoutPanelGrouping.Controls.Remove(buttonConfigureGrouping);
            }
            catch
            {
            }
            buttonExport2Excel.Enabled = true;
            buttonDrawTable.Enabled = true;
            buttonDrawTable.Visible = false;
            cmGrid.Enabled = true;
        }

        /// <summary>
        /// For each top-level entry, gathers the entry's own row and the rows of all its
        /// descendants, then writes the entry's "Key - Note" label into the column for the entry's
        /// level. The overload repeats this for every child, so each row gets one label per
        /// ancestor level plus its own. Example: with A (level 1) &gt; A10 (level 2) &gt; A1010
        /// (level 3), the row for A1010 gets "A - Note" in the level 1 column, "A10 - Note" in the
        /// level 2 column and "A1010 - Note" in the level 3 column.
        /// </summary>
        private void RefillDataTableWithMissingLevelNames()
        {
            foreach (UniformatEntry entry in UniformatEntries)
            {
                List<DataRow> rows = new List<DataRow>();
                var dr = GetDataRowByUniformatCode(entry.Key);
                rows.Add(dr);
                CollectAllRowsForEntry(entry, rows);
                foreach (DataRow row in rows)
                {
                    // GetDataRowByUniformatCode can yield null for codes with no row; such entries
                    // are collected and skipped here.
                    if (row == null) continue;
                    row[GlobalParameters.GetLevelNameTitle(LevelTitle, entry.Level)] = entry.Key + " - " + entry.Note;
                }

                RefillDataTableWithMissingLevelNames(entry);
            }
        }

        /// <summary>
        /// Does the same write as the parameterless method, but for the children of unEntry and
        /// then recursively for their children.
        /// </summary>
        private void RefillDataTableWithMissingLevelNames(UniformatEntry unEntry)
        {
            foreach (UniformatEntry entry in unEntry.Childs)
            {
                List<DataRow> rows = new List<DataRow>();
                var dr = GetDataRowByUniformatCode(entry.Key);
                rows.Add(dr);

                CollectAllRowsForEntry(entry, rows);
                foreach (DataRow row in rows)
                {
                    if (row == null) continue;
                    row[GlobalParameters.GetLevelNameTitle(LevelTitle, entry.Level)] = entry.Key + " - " + entry.Note;
                }

                RefillDataTableWithMissingLevelNames(entry);
            }
        }

        /// <summary>
        /// Adds, depth-first, the row of every descendant of entry, but not entry's own row, to
        /// rows; null results are kept for the caller to skip.
        /// </summary>
        private void CollectAllRowsForEntry(UniformatEntry entry, List<DataRow> rows)
        {
            foreach (UniformatEntry childEntry in entry.Childs)
            {
                DataRow row = GetDataRowByUniformatCode(childEntry.Key);
                rows.Add(row);
                CollectAllRowsForEntry(childEntry, rows);
            }
        }

        /// <summary>
        /// Rebuilds _treeRows from scratch, which discards lists grown by an earlier filter pass.
        /// </summary>
        public override void UpdateTree()
        {
            try
            {
                _treeRows.Clear();
                treeView.Nodes.Clear();

                treeView.BeginUpdate();
                foreach (UniformatEntry unEntry in UniformatEntries)
                {
                    TreeNode node1 = new TreeNode(unEntry.Key + " - " + unEntry.Note);
                    var row = GetDataRowByUniformatCode(unEntry.Key);
                    if (!_treeRows.ContainsKey(node1))
                    {
                        _treeRows.Add(node1, new List<DataRow>());
                    }
                    if (row != null)
                    {
                        _treeRows[node1].Add(row);
                    }
                    AddChildNodes(unEntry, node1);
                    treeView.Nodes.Add(node1);
                }

                // Filtering runs only once the whole tree and map exist, because a node's fate
                // depends on its descendants' rows.
                if (FilterDataByCategories && !SelectedCategoryForFilter.Equals(GlobalParameters.All_CategoryName))
                {
                    FilterOutNodes();
                }

                treeView.EndUpdate();
                // Selecting a node raises AfterSelect, which fills the grid. On an empty tree,
                // Nodes[0] throws; the catch below swallows this and nothing is selected.
                treeView.SelectedNode = treeView.Nodes[0];
            }
            catch { }
        }

        /// <summary>
        /// Walks the top-level nodes. A node whose subtree holds no row of the selected category is
        /// removed from both the tree and _treeRows; otherwise its children are checked the same
        /// way. Removing a node shifts the next one into index i, so i-- makes the loop revisit
        /// that index. Children of a removed node are never visited.
        /// </summary>
        private void FilterOutNodes()
        {
            for (int i = 0; i < treeView.Nodes.Count; i++)
            {
                if (treeView.Nodes.Count > 0)
                {
                    if (treeView.Nodes[i] != null)
                    {
                        var filter = CheckForDataRows(treeView.Nodes[i]);
                        if (filter)
                        {
                            if (_treeRows.ContainsKey(treeView.Nodes[i]))
                            {
                                _treeRows.Remove(treeView.Nodes[i]);
                            }
                            treeView.Nodes[i].Remove();
                            i--;
                        }
                        if (!filter)
                        {
                            FilterOutNodes(treeView.Nodes[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same removal pass over node's children, recursing into each child that is kept.
        /// </summary>
        private void FilterOutNodes(TreeNode node)
        {
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                if (node.Nodes.Count > 0)
                {
                    if (node.Nodes[i] != null)
                    {
                        var filter = CheckForDataRows(node.Nodes[i]);
                        if (filter)
                        {
                            if (_treeRows.ContainsKey(node.Nodes[i]))
                            {
                                _treeRows.Remove(node.Nodes[i]);
                            }
                            node.Nodes[i].Remove();
                            i--;
                        }
                        if (!filter)
                        {                         
                            FilterOutNodes(node.Nodes[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the node should be removed: when it has no map entry, or when neither
        /// its own rows nor any descendant's rows have a category equal to
        /// SelectedCategoryForFilter. Rows with an empty category never match.
        /// </summary>
        private bool CheckForDataRows(TreeNode node)
        {
            if (!_treeRows.ContainsKey(node))
            {
                return true;
            }

            bool filter = true;
            // rows is the list stored in _treeRows, so appending descendants' rows changes the map
            // itself. Parents are checked before their children, so a parent receives each
            // descendant's own list exactly once.
            List<DataRow> rows = _treeRows[node];            
                //now we collect all the rows in the childnodes as well
            CollectAllDataRowsFromChildren(node, rows);
            
            foreach (DataRow row in rows)
            {
                if (!string.IsNullOrEmpty(row[GlobalParameters.Column_Category].ToString()) && row[GlobalParameters.Column_Category].ToString().Equals(SelectedCategoryForFilter))
                {
                    filter = false;
                    break;
                }
            }
            return filter;
        }

        /// <summary>
        /// Appends, depth-first, the mapped rows of every descendant of node; descendants without a
        /// map entry add nothing.
        /// </summary>
        private void CollectAllDataRowsFromChildren(TreeNode node, List<DataRow> rows)
        {
            foreach (TreeNode childNode in node.Nodes)
            {
                if (_treeRows.ContainsKey(childNode))
                {
                    rows.AddRange(_treeRows[childNode]);
                }
                if (childNode.Nodes.Count > 0)
                {
                    CollectAllDataRowsFromChildren(childNode, rows);
                }
            }
        }

        /// <summary>
        /// Does UpdateTree's top-level step for each child: adds a "Key - Note" node under
        /// parentNode, maps the node to its row if one is found, and recurses into entries that
        /// have children. Map errors are swallowed so that one failing entry does not stop the
        /// rest.
        /// </summary>
        private void AddChildNodes(UniformatEntry unEntry, TreeNode parentNode)
        {
            foreach (UniformatEntry entry in unEntry.Childs)
            {
                TreeNode node = parentNode.Nodes.Add(entry.Key + " - " + entry.Note);
                var row = GetDataRowByUniformatCode(entry.Key);
                try
                {
                    if (!_treeRows.ContainsKey(node))
                    {

                        _treeRows.Add(node, new List<DataRow>());
                    }

                    if (row != null)
                    {
                        _treeRows[node].Add(row);
                    }
                }
                catch { }
                if (entry.Childs.Count > 0)
                {
                    AddChildNodes(entry, node);
                }
            }
        }

        /// <summary>
        /// Off by default. When true and a specific category is selected, UpdateTree prunes the
        /// tree and ViewGridRows drops rows of other categories.
        /// </summary>
        public bool FilterDataByCategories = false;
        /// <summary>
        /// Builds an empty table with the source's column names, types and ReadOnly flags, fills it
        /// from the selected node and binds it to the grid. The grid therefore holds new rows with
        /// copied values rather than _dataTable's rows.
        /// </summary>
        public override void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            DataTable tmpTable = new DataTable();
            foreach (DataColumn column in _dataTable.Columns)
            {
                if (!tmpTable.Columns.Contains(column.ColumnName))
                {
                    tmpTable.Columns.Add(column.ColumnName, _dataTable.Columns[column.ColumnName].DataType);
                    tmpTable.Columns[column.ColumnName].ReadOnly = _dataTable.Columns[column.ColumnName].ReadOnly;
                }                
            }
            
            ViewGridRows(tmpTable, e.Node);
            ShowTmpTable(tmpTable);
        }

        /// <summary>
        /// Returns the same empty column copy that treeView_AfterSelect builds, with no rows.
        /// </summary>
        public override DataTable GetTmpTable()
        {
            DataTable tmpTable = new DataTable();
            foreach (DataColumn column in _dataTable.Columns)
            {
                if (!tmpTable.Columns.Contains(column.ColumnName))
                {
                    tmpTable.Columns.Add(column.ColumnName, _dataTable.Columns[column.ColumnName].DataType);
                    tmpTable.Columns[column.ColumnName].ReadOnly = _dataTable.Columns[column.ColumnName].ReadOnly;
                }                
            }
            return tmpTable;
        }

        public override void ShowTmpTable(DataTable t)
        {
            // Clearing DataSource first makes the grid drop its current binding before t is
            // attached.
            dataGridView.DataSource = null;
            dataGridView.DataSource = t;
        }

        /// <summary>
        /// Appends copies of the node's mapped rows to t. When a filter is active, only rows whose
        /// category equals SelectedCategoryForFilter are kept. Rows that are deleted or detached
        /// from their table are skipped.
        /// </summary>
        public override void ViewGridRows(DataTable t, TreeNode node)
        {
            if (_treeRows.ContainsKey(node))
            {
                foreach (DataRow row in _treeRows[node])
                {
                    if (!string.IsNullOrEmpty(SelectedCategoryForFilter) && !SelectedCategoryForFilter.Equals(GlobalParameters.All_CategoryName) && FilterDataByCategories)
                    {
                        try
                        {
                            // Reading a column of a deleted row throws, so such rows reach the
                            // catch and are skipped before the state check below.
                            if (string.IsNullOrEmpty(row[GlobalParameters.Column_Category].ToString()) || !row[GlobalParameters.Column_Category].ToString().Equals(SelectedCategoryForFilter))
                            {
                                continue;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }

                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {                        
                        DataRow newRow = t.NewRow();
                        foreach (DataColumn column in _dataTable.Columns)
                        {
                            // Values are copied by column name, so t must contain every column of
                            // _dataTable, as GetTmpTable and treeView_AfterSelect ensure.
                            newRow[column.ColumnName] = row[column.ColumnName];
                        }
                        t.Rows.Add(newRow);
                    }                    
                }
            }

            // Child rows are added recursively only when no category filter is active. With a
            // filter, only the node's own list is shown, which after CheckForDataRows may already
            // include its descendants' rows. If SelectedCategoryForFilter is empty, no filter is
            // active and children are included.
            if (string.IsNullOrEmpty(SelectedCategoryForFilter) || SelectedCategoryForFilter.Equals(GlobalParameters.All_CategoryName) || !FilterDataByCategories)
            {
                foreach (TreeNode _node in node.Nodes)
                {
                    ViewGridRows(t, _node);
                }
            }            
        }
    }
}
