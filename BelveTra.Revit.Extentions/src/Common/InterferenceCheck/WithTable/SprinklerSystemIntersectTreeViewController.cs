/*
 * Builds the interference-check tree in the host browser's TreeView from its ElementRelations
 * table. Under a single document root, each distinct ElementID in the relations becomes one node,
 * and the rows that clash with it become its children. Every node that has a data row is also
 * recorded in the browser's _treeRows map, so node and rows stay linked. The browser must be
 * assigned before UpdateTree runs.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.Revit.DB.Mechanical;
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes;

namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
    /// <summary>
    /// Tree of the interference check: one node per checked element (ElementID of the relations),
    /// with the elements it clashes with under it.
    /// </summary>
    public class SprinklerSystemIntersectTreeViewController : Controls.Modify3.Interfaces.ITreeViewController
    {
        /// <summary>
        /// Must be set before UpdateTree, which reads and writes its table, its tree and _treeRows.
        /// </summary>
        public Controls.BidBrowserModify2 bidBrowser;

        public void UpdateTree(List<string> groupFields)
        {
            // The node-to-rows map is cleared together with the tree, so it never keeps entries
            // for nodes that no longer exist.
            bidBrowser._treeRows.Clear();
            bidBrowser.treeView.Nodes.Clear();
            TreeNode root = bidBrowser.treeView.Nodes.Add(Ac.Mui.Localization.GetString("globalCaptionDocument"));
            // A checked element appears in one relation row per clash, so each ElementID is turned
            // into a node only on its first row.
            var done = new HashSet<string>();
            foreach (DataRow relation in bidBrowser.ElementRelations.Rows)
            {
                string uid = relation["ElementID"].ToString();
                if (!done.Add(uid))
                    continue;
                // The row lookup may return null. The node is then labelled with the bare unique
                // id and gets no _treeRows entry.
                TreeNode node = AddNode(root, bidBrowser.GetDataRowUniqueID(bidBrowser._dataTable, uid), uid);
                // A null list of related rows is treated as no clashes, which leaves a childless
                // node.
                foreach (DataRow related in bidBrowser.GetRelatedRowsInterference(uid, ref bidBrowser._dataTable) ?? new List<DataRow>())
                    AddNode(node, related, related["UNIQUE_ID"].ToString());
            }
            root.Expand();
            bidBrowser.treeView.SelectedNode = root;
        }

        /// <summary>
        /// A node named by the element's family type and id (or its unique id), holding its row.
        /// </summary>
        private TreeNode AddNode(TreeNode parent, DataRow row, string uid)
        {
            string text = uid;
            // Only rows whose AGAElementHid cell holds an element info with a live element get the
            // "family and type; ID : n" label.
            if (row != null && row["AGAElementHid"] is ElementInfoCS elementInfo && elementInfo.Element != null)
            {
                string family = "", type = "", familyAndType = "";
                Space space = null;
                ElementInfoUtils.GetFamilyAndTypeInfo(elementInfo.Element, ref family, ref type, ref familyAndType, ref space, false);
                text = familyAndType + ";  ID : " + elementInfo.Element.Id.IntegerValue;
            }
            TreeNode node = parent.Nodes.Add(text);
            // The unique id fills both values of the tag.
            node.Tag = new TreeViewTag(uid, uid);
            if (row != null)
            {
                // Creates the row list the first time a node is seen, then appends the row.
                if (!bidBrowser._treeRows.ContainsKey(node))
                    bidBrowser._treeRows.Add(node, new List<DataRow>());
                bidBrowser._treeRows[node].Add(row);
            }
            return node;
        }
    }
}
