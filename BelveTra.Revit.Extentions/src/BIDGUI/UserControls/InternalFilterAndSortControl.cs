using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BelveTra.ElementExtentions;
using BelveTra.ElementExtentions.StorageClasses;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Common.EventHandlers;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    /// <summary>
    /// The filters and the sort of the bid data grid: the tree path (RowFilter), the grid cells
    /// picked as a filter (RowFilterGrid), the elements shown alone (RowFilterForElements) and the
    /// sort fields, with their snapshot around a rebuild of the tree.
    /// </summary>
    public class InternalFilterAndSortControl
    {
        public delegate void ListOfObjectsEventHandler(object sender, ListOfObjectsEventArgs e);
        public event ListOfObjectsEventHandler SetRowFilterEvent;

        readonly UcBidData _bidData;
        public List<KeyValue> RowFilter = new List<KeyValue>();
        public List<KeyValue> RowFilterGrid = new List<KeyValue>();
        public List<KeyValue> RowFilterForElements = new List<KeyValue>();
        public List<string> Sort = new List<string>();
        public bool DataSettingsStarted = false;
        public bool _resetRowFilterGrid = false;
        public int ColumnIndex = -1;
        public int RowIndex = -1;
        List<string> _sortTmp = new List<string>();
        List<KeyValue> _rowFilterTmp = new List<KeyValue>();
        List<ElementInfoCS> _seenElements = new List<ElementInfoCS>();

        public InternalFilterAndSortControl(UcBidData bidData)
        {
            _bidData = bidData;
        }

        DataGridView Grid => _bidData.dataGridView;

        /// <summary>The tree path of the node (not the root) becomes the row filter.</summary>
        public void SetRowFilter(TreeNode node)
        {
            if (SetRowFilterEvent != null)
            {
                SetRowFilterEvent(this, new ListOfObjectsEventArgs(new List<object> { node }));
                return;
            }
            var fields = new List<BidBrowserTreeViewTag>();
            SetRowFilter(node, ref fields);
            RowFilter = fields.Count > 0 ? DataSetUtilities.GetKeyValueList4RowFilter(fields) : new List<KeyValue>();
            Sort.Clear();
        }

        /// <summary>The tags from the node up to the root's child, leaf first.</summary>
        public void SetRowFilter(TreeNode node, ref List<BidBrowserTreeViewTag> fields)
        {
            for (TreeNode n = node; n != null && n.Parent != null; n = n.Parent)
                fields.Add(n.Tag as BidBrowserTreeViewTag);
        }

        /// <summary>A row passes when it matches every pair of the tree and grid filters.</summary>
        public bool CheckRowFilter(DataRow row, DataTable table)
        {
            return RowFilter.Concat(RowFilterGrid).All(pair => table.Columns.Contains(pair.Key) && row[pair.Key].ToString() == pair.Value);
        }

        public List<KeyValue> GetDictionary(List<DataGridViewCell> cells)
        {
            return cells.Select(cell => new KeyValue(cell.OwningColumn.Name, cell.Value?.ToString())).ToList();
        }

        public void FilterByCells(List<DataGridViewCell> cells)
        {
            FilterByCells(GetDictionary(cells));
        }

        /// <summary>
        /// Keeps the rows shown whose cells, in every column named, equal one of its values.
        /// </summary>
        public void FilterByCells(List<KeyValue> filterData)
        {
            var byColumn = filterData.Where(p => Grid.Columns.Contains(p.Key)).GroupBy(p => p.Key).ToList();
            FilterRows(row => byColumn.All(g => g.Any(p => row[g.Key]?.ToString() == p.Value)));
        }

        /// <summary>Shows only the rows of these elements.</summary>
        public void ShowSelectedElements(List<ElementInfoCS> elementsInfo)
        {
            RowFilterForElements = elementsInfo.Select(e => new KeyValue("Id", e.Element.Id.IntegerValue.ToString())).ToList();
            FilterRows(row => elementsInfo.Contains(row[BIDGUI.Utils.BidDataUtils.ElementColumnName] as ElementInfoCS));
        }

        void FilterRows(System.Func<DataRow, bool> show)
        {
            DataTable tmp = _bidData.GetTmpTable();
            var newOldRows = new Dictionary<DataRow, DataRow>();
            foreach (DataGridViewRow gridRow in Grid.Rows)
            {
                if (!(gridRow.DataBoundItem is DataRowView view) || !show(view.Row))
                    continue;
                DataRow row = tmp.NewRow();
                foreach (DataColumn column in tmp.Columns)
                    row[column.ColumnName] = view.Row[column.ColumnName];
                tmp.Rows.Add(row);
                newOldRows.Add(row, _bidData._newOldRows.TryGetValue(view.Row, out DataRow source) ? source : view.Row);
            }
            _bidData._newOldRows = newOldRows;
            _bidData.ShowTmpTable(tmp);
        }

        /// <summary>Rebuilds the grid in the order of the fields.</summary>
        public void SortDataGridView(List<string> fields)
        {
            if (!(Grid.DataSource is DataTable table))
                return;
            DataTable tmp = _bidData.GetTmpTable();
            var newOldRows = new Dictionary<DataRow, DataRow>();
            table.DefaultView.Sort = DataSetUtilities.GetSortString4DataView(fields.Where(table.Columns.Contains).ToList());
            foreach (DataRowView view in table.DefaultView)
            {
                DataRow row = tmp.NewRow();
                foreach (DataColumn column in tmp.Columns)
                    if (table.Columns.Contains(column.ColumnName))
                        row[column.ColumnName] = view[column.ColumnName];
                tmp.Rows.Add(row);
                newOldRows.Add(row, _bidData._newOldRows.TryGetValue(view.Row, out DataRow source) ? source : view.Row);
            }
            Sort = fields;
            _bidData._newOldRows = newOldRows;
            _bidData.ShowTmpTable(tmp);
        }

        /// <summary>Keeps the elements shown before the tree is rebuilt.</summary>
        public void TemporaryStoreVisibleElements()
        {
            _seenElements = BIDGUI.Utils.BidDataUtils.GetGridViewRowsElementInfos(Grid);
        }

        /// <summary>Shows the kept elements alone again when the grid was showing them alone.</summary>
        public void TemporaryRestoreSeenElements()
        {
            if (RowFilterForElements.Count > 0 && _seenElements.Count > 0)
                ShowSelectedElements(_seenElements);
            _seenElements = new List<ElementInfoCS>();
        }

        /// <summary>Snapshots the sort, the tree path and the current cell.</summary>
        public void CollectUiData()
        {
            _sortTmp = new List<string>(Sort);
            _rowFilterTmp = KeyValue.Clone(RowFilter);
            ColumnIndex = Grid.SelectedCells.Count > 0 ? Grid.SelectedCells[0].ColumnIndex : -1;
            RowIndex = Grid.SelectedCells.Count > 0 ? Grid.SelectedCells[0].RowIndex : -1;
        }

        /// <summary>
        /// Restores the snapshot: the tree path, then the grid filter, the sort and the current
        /// cell.
        /// </summary>
        public void SetUiData()
        {
            if (_rowFilterTmp.Count > 0)
            {
                RowFilter = KeyValue.Clone(_rowFilterTmp);
                DataSettingsStarted = false;
                SetData();
            }
            if (RowFilterGrid.Count > 0)
                FilterByCells(RowFilterGrid);
            if (_sortTmp.Count > 0)
                SortDataGridView(new List<string>(_sortTmp));
            if (ColumnIndex >= 0 && RowIndex >= 0 && RowIndex < Grid.Rows.Count && ColumnIndex < Grid.Columns.Count)
                Grid.CurrentCell = Grid.Rows[RowIndex].Cells[ColumnIndex];
            _sortTmp = new List<string>();
            _rowFilterTmp = new List<KeyValue>();
            ColumnIndex = -1;
            RowIndex = -1;
        }

        /// <summary>Selects the tree path of RowFilter (the root when it is not found).</summary>
        void SetData()
        {
            if (DataSettingsStarted || _bidData.treeView.Nodes.Count != 1)
                return;
            DataSettingsStarted = true;
            TreeNode node = _bidData.treeView.Nodes[0];
            string empty = TranslationUtilities.GetMessageText("globalCaptionEmptyPlus");
            foreach (KeyValue pair in RowFilter)
            {
                TreeNode child = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == pair.Value || (n.Text == empty && string.IsNullOrEmpty(pair.Value)));
                if (child == null)
                {
                    RowFilter = new List<KeyValue>();
                    node = _bidData.treeView.Nodes[0];
                    break;
                }
                node = child;
            }
            _bidData.treeView.SelectedNode = node;
        }
    }
}
