/*
 * Recursive helpers over a WinForms TreeNode hierarchy: they push check states down to descendants
 * and up to ancestors, collect leaf nodes or expanded paths, count leaves, copy the checked part
 * of a subtree, expand along a path, and find direct children by Name. The two counters count
 * leaves, not every node, and checkParents, GetLeafNodes and GetOnlySelected base their decisions
 * on those counts. Each method takes its node by ref but never reassigns it.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections;
using System.Linq;

namespace BelveTra.Revit.Extentions.VB
{ 
	public static class TreeNodeExtensions
	{
		public static void checkNodes(ref System.Windows.Forms.TreeNode node)
		{
			foreach (System.Windows.Forms.TreeNode item in node.Nodes)
			{
				// A foreach variable cannot be passed by ref, so it is copied to a local first.
				var tn = item;
				tn.Checked = node.Checked;
				checkNodes(ref tn);
			}
		}

		public static void checkParents(ref System.Windows.Forms.TreeNode node)
		{
			// A node ends up checked when at least one leaf below it is checked. For example,
			// leaves A checked and B unchecked give a count of 1, so the parent is checked. The
			// walk then repeats on each ancestor up to the root.
			node.Checked = CountSelectedDescendantNodes(ref node) > 0;
			if (node.Parent != null)
			{
				var parent = node.Parent;
				checkParents(ref parent);
			}
		}

		public static System.Collections.Generic.IEnumerable<System.Windows.Forms.TreeNode> GetLeafNodes(ref System.Windows.Forms.TreeNode rootNode)
		{
			bool selectedOnly = false;
			return GetLeafNodes(ref rootNode, selectedOnly);
		}

		public static System.Collections.Generic.IEnumerable<System.Windows.Forms.TreeNode> GetLeafNodes(ref System.Windows.Forms.TreeNode rootNode, bool selectedOnly, bool treatFullAsLeafs = false)
		{
			var leafNodes = new System.Collections.Generic.List<System.Windows.Forms.TreeNode>();
			// With selectedOnly, an unchecked node is dropped together with its whole subtree.
			if (!(selectedOnly) || rootNode.Checked)
			{
				// With selectedOnly and treatFullAsLeafs, a node whose leaves are all checked is
				// returned itself instead of its leaves. For example, 3 leaves with 3 checked
				// gives 3 == 3, so the node is added.
				if (rootNode.Nodes.Count > 0 && !(selectedOnly && treatFullAsLeafs == true && CountAllDescendantNodes(ref rootNode) == CountSelectedDescendantNodes(ref rootNode)))
				{
					foreach (System.Windows.Forms.TreeNode item in rootNode.Nodes)
					{
						var node = item;
						leafNodes.AddRange(GetLeafNodes(ref node, selectedOnly));
					}
				}
				else
				{
					// A childless node, or a fully checked one in the case above, is its own leaf.
					leafNodes.Add(rootNode);
				}
			}
			return leafNodes;
		}

		/// <summary>
		/// Returns list of visible paths. The invisible children are represented by parent node.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static System.Collections.Generic.List<string> GetExpandedPaths(ref System.Windows.Forms.TreeNode node)
		{
			var result = new System.Collections.Generic.List<string>();
			if (node.IsExpanded)
			{
				// This counts the children that are themselves expanded. If there are none, this
				// node's FullPath stands for everything below it.
				int visibleNodesCount = node.Nodes.Cast<object>().Select(n => (System.Windows.Forms.TreeNode)n).Where(n => n.IsExpanded).Select(n => n).Count();
				if (visibleNodesCount > 0)
				{
					foreach (System.Windows.Forms.TreeNode item in node.Nodes)
					{
						var subnode = item;
						result.AddRange(GetExpandedPaths(ref subnode));
					}
				}
				else
				{
					result.Add(node.FullPath);
				}
			}
			return result;
		}

		public static int CountAllDescendantNodes(ref System.Windows.Forms.TreeNode node)
		{
			int result = default;
			foreach (System.Windows.Forms.TreeNode item in node.Nodes)
			{
				var subnode = item;
				// Only childless nodes add 1, so the result counts leaves, and a childless node
				// passed in gets 0.
				if (subnode.Nodes.Count > 0)
					result += CountAllDescendantNodes(ref subnode);
				else
					result += 1;
			}
			return result;
		}

		public static int CountSelectedDescendantNodes(ref System.Windows.Forms.TreeNode node)
		{
			int result = default;
			if (node.Nodes.Count > 0)
			{
				foreach (System.Windows.Forms.TreeNode item in node.Nodes)
				{
					var subnode = item;
					result += CountSelectedDescendantNodes(ref subnode);
				}
			}
			else
			{
				// Unlike CountAllDescendantNodes, a leaf passed in counts itself here, giving 1
				// when checked and 0 otherwise.
				result += Conversions.ToInteger(Interaction.IIf(node.Checked, 1, 0));
			}
			return result;
		}

		public static System.Windows.Forms.TreeNode GetOnlySelected(ref System.Windows.Forms.TreeNode node, bool treatFullAsLeafs = false)
		{
			// Clone copies the subtree, so the children are cleared and only branches holding at
			// least one checked leaf are added back.
			System.Windows.Forms.TreeNode result = (System.Windows.Forms.TreeNode)node.Clone();
			result.Nodes.Clear();
			foreach (System.Windows.Forms.TreeNode item in node.Nodes)
			{
				var subnode = item;
				if (CountSelectedDescendantNodes(ref subnode) > 0)
				{
					// When this node has a Tag and all its leaves are checked, every child is
					// skipped, and the copy comes back childless.
					if (node.Tag != null && CountAllDescendantNodes(ref node) == CountSelectedDescendantNodes(ref node))
						continue;
					result.Nodes.Add(GetOnlySelected(ref subnode, treatFullAsLeafs));
				}
			}
			return result;
		}

		public static void ExpandPath(ref System.Windows.Forms.TreeNode node, string path)
		{
			// This is a plain string-prefix test, so a node is expanded when its FullPath is a
			// textual prefix of path. Recursion continues only below matching nodes.
			if (path.StartsWith(node.FullPath))
			{
				node.Expand();
				foreach (System.Windows.Forms.TreeNode item in node.Nodes)
				{
					var subnode = item;
					ExpandPath(ref subnode, path);
				}
			}
		}

		public static bool ContainsChild(ref System.Windows.Forms.TreeNode node, string name)
		{
			bool result = false;
			foreach (System.Windows.Forms.TreeNode subnode in node.Nodes)
			{
				// Only direct children are checked, and the Name match must be exact.
				if (subnode.Name == name)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public static System.Collections.Generic.IEnumerable<System.Windows.Forms.TreeNode> GetChildren(ref System.Windows.Forms.TreeNode node, string name)
		{
			var result = new System.Collections.Generic.List<System.Windows.Forms.TreeNode>();
			foreach (System.Windows.Forms.TreeNode subnode in node.Nodes)
			{
				// Names need not be unique, so several direct children can match.
				if (subnode.Name == name)
					result.Add(subnode);
			}
			return result;
		}
	}
}
