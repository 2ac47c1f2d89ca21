using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    /// <summary>Builds the tree of a grid from its table.</summary>
    public interface ITreeViewController
    {
        void UpdateTree();
    }

    /// <summary>
    /// The tree of the bid data grid: the table's rows grouped by the chosen grouping fields under
    /// one root, with the root shown in the grid.
    /// </summary>
    public class BidDataTreeViewController : ITreeViewController
    {
        readonly UcBidData _bidData;

        public BidDataTreeViewController(UcBidData bidData)
        {
            _bidData = bidData;
        }

        public void UpdateTree()
        {
            _bidData.ProceedTreeAfterSelect = false;
            _bidData.treeView.Nodes.Clear();
            _bidData.TreeRows = new Dictionary<TreeNode, List<DataRow>>();
            _bidData.GroupFields = (_bidData.FormContentController?.GetFilterSelectedFields(out string sort, _bidData.BidDataHolder.DT) ?? new string[0]).ToList();
            _bidData.AddNewDataRowentryToTreeView();
            _bidData.ProceedTreeAfterSelect = true;
            if (_bidData.treeView.Nodes.Count > 0)
            {
                _bidData.treeView.Nodes[0].Expand();
                _bidData.treeView.SelectedNode = _bidData.treeView.Nodes[0];
            }
        }
    }
}
