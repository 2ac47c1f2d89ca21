/*
 * Saves which nodes of a WinForms TreeView are expanded and selected, and reapplies that state to
 * a tree later. SaveTreeState snapshots the root nodes into a dictionary keyed by node text, and
 * SaveChildrenStates builds a TreeState child list for each subtree recursively. RestoreTreeState
 * matches roots by text, expands and selects them, and SetChildNodeStates walks the saved children
 * the same way. Nodes are identified only by their Text, so a node whose text changed between save
 * and restore gets no state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
    public class TreeViewUtilities
    {
        /// <summary>
        /// Сохранение состояния дерева
        /// </summary>
        /// <param name="tree">Дерево</param>
        /// <returns>Состояние дерева</returns>
        public static Dictionary<string, TreeState> SaveTreeState(TreeView tree)
        {
            Dictionary<string, TreeState> treeStates = new Dictionary<string, TreeState>();

            try
            {
                // Root texts become dictionary keys, so two roots with the same text make Add
                // throw, and the catch returns null instead of a partial dictionary.
                for (int i = 0; i < tree.Nodes.Count; i++)
                {
                    TreeState treeState = new TreeState(null, tree.Nodes[i].Text,
                        tree.Nodes[i].IsExpanded, tree.Nodes[i].IsSelected);

                    // Leaf nodes keep childs as null, which the restore code uses to stop
                    // descending.
                    if (tree.Nodes[i].Nodes != null && tree.Nodes[i].Nodes.Count > 0)
                    {
                        SaveChildrenStates(tree.Nodes[i], ref treeState);
                    }

                    treeStates.Add(tree.Nodes[i].Text, treeState);
                }
            }
            catch
            {
                treeStates = null;
            }
            return treeStates;
        }

        /// <summary>
        /// Сохранение состояния дочерних узлов
        /// </summary>
        /// <param name="treeNode">Узел</param>
        /// <param name="nodeState">Состояние узла</param>
        public static void SaveChildrenStates(TreeNode treeNode, ref TreeState nodeState)
        {
            try
            {
                // Any earlier list is replaced. An exception partway through leaves the list
                // holding only the children saved before it, and the exception is ignored.
                nodeState.childs = new List<TreeState>();

                for (int i = 0; i < treeNode.Nodes.Count; i++)
                {
                    // Each child keeps a reference to its parent's state; the restore code does
                    // not read it.
                    TreeState chldState = new TreeState(nodeState, treeNode.Nodes[i].Text,
                        treeNode.Nodes[i].IsExpanded, treeNode.Nodes[i].IsSelected);

                    if (treeNode.Nodes[i].Nodes != null && treeNode.Nodes[i].Nodes.Count > 0)
                    {
                        SaveChildrenStates(treeNode.Nodes[i], ref chldState);
                    }

                    nodeState.childs.Add(chldState);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Восстановление состояния дерева
        /// </summary>
        /// <param name="tree">Дерево</param>
        /// <param name="treeStates">Состояние дерева</param>
        public static void RestoreTreeState(TreeView tree, Dictionary<string, TreeState> treeStates)
        {
            try
            {
                // A null or empty state dictionary makes this a no-op.
                if (treeStates != null && treeStates.Count > 0)
                {
                    foreach (KeyValuePair<string, TreeState> item in treeStates)
                    {
                        if (item.Value != null)
                        {
                            // Every root whose text matches gets the state, so duplicate root
                            // texts in the current tree are all expanded.
                            foreach (TreeNode node in tree.Nodes)
                            {
                                if (node != null && node.Text.Equals(item.Key))
                                {
                                    if (item.Value.isExpanded)
                                    {
                                        node.Expand();
                                    }

                                    if (item.Value.isSelected)
                                    {
                                        // SelectedNode is assigned whenever a selected flag is
                                        // met, so the last flagged node visited ends up selected.
                                        tree.SelectedNode = node;
                                    }

                                    if (node.Nodes != null && item.Value.childs != null)
                                    {
                                        SetChildNodeStates(node, item.Value.childs, tree);
                                    }
                                }
                            }
                        }
                    }
                    // The dictionary is emptied after use, so restoring again from the same object
                    // does nothing; save the state again before the next restore.
                    treeStates.Clear();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Устновка состояния дочерних узлов
        /// </summary>
        /// <param name="node">Узел</param>
        /// <param name="childs">Дочерние узлы</param>
        /// <param name="tree">Дерево</param>
        private static void SetChildNodeStates(TreeNode node, List<TreeState> childs, TreeView tree)
        {
            // This method has no try/catch of its own. An exception here ends the whole restore in
            // the caller's catch, and the remaining states are not applied.
            foreach (TreeState childState in childs)
            {
                foreach (TreeNode childNode in node.Nodes)
                {
                    if (childNode != null && childNode.Text.Equals(childState.name))
                    {
                        if (childState.isExpanded)
                        {
                            childNode.Expand();
                        }

                        if (childState.isSelected)
                        {
                            tree.SelectedNode = childNode;
                        }

                        if (childNode.Nodes != null && childState.childs != null)
                        {
                            SetChildNodeStates(childNode, childState.childs, tree);
                        }

                        // Only the first child with matching text receives the state; later
                        // siblings with the same text are skipped.
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Состояние узла
    /// </summary>
    public class TreeState
    {
        /// <summary>
        /// State of the enclosing node; null for a root.
        /// </summary>
        public TreeState parent;

        public string name;

        public bool isExpanded;

        public bool isSelected;

        /// <summary>
        /// Saved children in tree order; null for a node that had no children when saved.
        /// </summary>
        public List<TreeState> childs;

        public TreeState(TreeState parent, string name, bool isExpanded, bool isSelected)
        {
            this.parent = parent;
            this.name = name;
            this.isExpanded = isExpanded;
            this.isSelected = isSelected;
        }
    }
}
