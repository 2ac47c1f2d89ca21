/*
 * Extension methods for WinForms TreeNode trees whose check boxes mark a selection. Selection is
 * measured at the leaves: CountSelectedDescendantNodes counts checked leaves and
 * CountAllDescendantNodes counts all leaves. checkParents, GetLeafNodes and GetOnlySelected
 * compare these counts to decide whether a branch is checked, kept or taken as a whole. checkNodes
 * pushes a node's state down to every descendant, while checkParents recomputes it upward to the
 * root. GetExpandedPaths collects FullPath strings that ExpandPath can take to re-expand a tree.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.ElementsFilter
{
    public static class TreeNodeExtensions
    {
        public static void checkNodes(this TreeNode node)
        { 
            // Each descendant gets this node's state, depth first. Each assignment raises the
            // tree's check events.
            foreach (TreeNode item in node.Nodes) 
            { 
                item.Checked = node.Checked; 
                checkNodes(item); 
            }
        }

        public static void checkParents(this TreeNode node)
        { 
            // A node counts as checked when at least one leaf below it is checked. On a leaf the
            // count is its own check, so a leaf keeps its state. Example: leaves A checked and B
            // unchecked give a count of 1, so the parent is checked.
            node.Checked = (node.CountSelectedDescendantNodes() > 0);
            if (node.Parent != null) 
                checkParents(node.Parent);
        }

        public static IEnumerable<TreeNode> GetLeafNodes(this TreeNode rootNode)
        {
            return rootNode.GetLeafNodes(false);
        }

        public static IEnumerable<TreeNode> GetLeafNodes(this TreeNode rootNode, bool selectedOnly, bool treatFullAsLeafs = false)
        {
            List<TreeNode> resultList = new List<TreeNode>();
            // With selectedOnly, an unchecked node yields nothing, even if leaves below it are
            // checked.
            if (!selectedOnly || rootNode.Checked)
            {
                // With selectedOnly and treatFullAsLeafs, a branch whose leaves are all checked is
                // returned itself instead of its leaves. Children are visited with
                // treatFullAsLeafs false. Example: 3 of 3 leaves checked returns the branch, while
                // 2 of 3 descends.
                if (rootNode.Nodes.Count > 0 && 
                    (!(selectedOnly && (treatFullAsLeafs != false)) || CountAllDescendantNodes(rootNode) != CountSelectedDescendantNodes(rootNode)))
                {
                    foreach (TreeNode childNode in rootNode.Nodes)
                    {
                        resultList.AddRange(childNode.GetLeafNodes(selectedOnly));
                    }
                }
                else
                {
                    resultList.Add(rootNode);
                }
            }

            return resultList;
        }

        public static List<string> GetExpandedPaths(this TreeNode node)
        {
            List<string> retList = new List<string>();

            // A collapsed node adds nothing. An expanded node with no expanded children adds its
            // own FullPath; otherwise only its children are visited, so only the deepest expanded
            // nodes are listed. Example: root and A expanded, with A's children collapsed, gives
            // the one path to A.
            if (node.IsExpanded)
            {
                int expendedNodesCount = CountExpandedChildren(node);

                if (expendedNodesCount > 0)
                {
                    foreach (TreeNode subNode in node.Nodes)
                    {
                        retList.AddRange(GetExpandedPaths(subNode));
                    }
                }
                else
                {
                    retList.Add(node.FullPath);
                }
            }

            return retList;
        }

        private static int CountExpandedChildren(TreeNode node)
        {
            int count = 0;
            foreach (TreeNode childNode in node.Nodes)
            {
                count += childNode.IsExpanded ? 1 : 0;
            }

            return count;
        }

        public static int CountAllDescendantNodes(this TreeNode node)
        {
            int childNodesCount = 0;

            // Counts leaves only, and a leaf itself gives 0. CountSelectedDescendantNodes, by
            // contrast, gives 1 for a checked leaf.
            foreach (TreeNode subNode in node.Nodes)
            {
                if (subNode.Nodes.Count > 0)
                {
                    childNodesCount += subNode.CountAllDescendantNodes();
                }
                else
                {
                    childNodesCount++;
                }
            }

            return childNodesCount;
        }

        public static int CountSelectedDescendantNodes(this TreeNode node)
        {
            int childNodesCount = 0;
            if (node.Nodes.Count > 0)
            {
                foreach (TreeNode subNode in node.Nodes)
                {
                    childNodesCount += subNode.CountSelectedDescendantNodes();
                }
            }
            else
            {
                childNodesCount = node.Checked ? 1 : 0;
            }
            return childNodesCount;
        }

        public static TreeNode GetOnlySelected(this TreeNode node, bool treatFullAsLeafs = false)
        {
            // Clone copies the whole subtree, so its children are cleared and only pruned copies
            // of children with a checked leaf are added. When this node has a Tag and all its
            // leaves are checked, no children are added.
            TreeNode newNode = node.Clone() as TreeNode;
            newNode.Nodes.Clear();
            foreach (TreeNode subNode in node.Nodes)
            {
                if (subNode.CountSelectedDescendantNodes() > 0 && 
                    (node.Tag == null || CountAllDescendantNodes(node) != CountSelectedDescendantNodes(node)))
                {
                    newNode.Nodes.Add(subNode.GetOnlySelected(treatFullAsLeafs));
                }
            }

            return newNode;
        }

        public static void ExpandPath(this TreeNode node, string path)
        {
            // Expands every node whose FullPath is a string prefix of path, descending from here.
            if (path.StartsWith(node.FullPath))
            {
                node.Expand();
                foreach (TreeNode childNode in node.Nodes)
                {
                    ExpandPath(childNode, path);
                }
            }
        }

        public static bool ContainsChild(this TreeNode node, string name)
        {
            bool res = false;

            foreach (TreeNode childNode in node.Nodes)
            {
                // Only direct children are searched, by TreeNode.Name, and the loop stops at the
                // first match.
                if (childNode.Name == name)
                {
                    res = true;
                    break;
                }
            }

            return res;
        }

        public static IEnumerable<TreeNode> GetChildren(this TreeNode node, string name)
        {
            List<TreeNode> res = new List<TreeNode>();

            foreach (TreeNode childNode in node.Nodes)
            {
                // Every direct child with this Name is returned, because Name need not be unique.
                if (childNode.Name == name)
                {
                    res.Add(childNode);
                }
            }

            return res;
        }
    }
}
