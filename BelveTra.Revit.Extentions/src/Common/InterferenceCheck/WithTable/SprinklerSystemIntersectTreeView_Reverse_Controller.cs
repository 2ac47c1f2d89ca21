/*
 * Builds the reverse clash tree in bidBrowser's tree view from the ElementRelations rows alone.
 * Each distinct JoinsToElementID becomes one element branch under group nodes made from the
 * grouping fields, and the rows returned by GetRelatedRowsInterferenceReverse hang below it.
 * CreateNode builds or reuses the group chain and CreateInsatnceNode adds the element node. The
 * nodes they create, and each related node, are registered in bidBrowser._treeRows, which is
 * cleared at the start of each rebuild.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
	internal class SprinklerSystemIntersectTreeView_Reverse_Controller : Controls.Modify3.Interfaces.ITreeViewController
    {
		/// <summary>
		/// Host browser that holds the tree, the data table, the node-to-row map and the lookup
		/// helpers; it must be assigned before UpdateTree runs.
		/// </summary>
		public Controls.BidBrowserModify2 bidBrowser;

		public void UpdateTree(List<string> groupFields)
		{
			
			this.bidBrowser._treeRows.Clear();
			this.bidBrowser.treeView.Nodes.Clear();
			TreeNode rootNode;
			
			if (this.bidBrowser._uidoc != null && this.bidBrowser._uidoc.Document != null && this.bidBrowser._uidoc.Document.ProjectInformation != null && !string.IsNullOrEmpty(this.bidBrowser._uidoc.Document.ProjectInformation.Name))
			{
				rootNode = this.bidBrowser.treeView.Nodes.Add(this.bidBrowser._uidoc.Document.ProjectInformation.Name);
			}
			else
			{
				rootNode = this.bidBrowser.treeView.Nodes.Add   (Ac.Mui.Localization.GetString("globalCaptionDocument"));
			}
			TreeNode       elementNode = rootNode;
			// Holds the JoinsToElementID values already handled, so an element that appears in
			// several relation rows is built only once.
			HashSet<string> dictionaryElem = new HashSet<string>();
			
			foreach (DataRow dataRow in this.bidBrowser.ElementRelations.Rows)
				{
					

					string uniqueId = dataRow["JoinsToElementID"].ToString();

					
					if (!dictionaryElem.Contains(uniqueId))
						dictionaryElem.Add(uniqueId);
					else
						continue;
					DataRow dataRowUniqueID = this.bidBrowser.GetDataRowUniqueID(this.bidBrowser._dataTable, uniqueId);
						// Reset to the root so each element's group chain starts at the top level;
						// CreateNode reuses group nodes that already exist.
						elementNode = rootNode;
						List<DataRow> relatedRowsInterferenceReverse = this.bidBrowser.GetRelatedRowsInterferenceReverse(uniqueId, ref this.bidBrowser._dataTable);
						// The element's own row is kept off the group leaf's list, and uniqueId
						// lets space and room fields show the spatial element's name found through
						// the relations.
						elementNode = this.CreateNode(groupFields, elementNode, dataRowUniqueID, false, uniqueId);
						elementNode = this.CreateInsatnceNode(elementNode, dataRowUniqueID);
                        if (relatedRowsInterferenceReverse!=null && relatedRowsInterferenceReverse.Count > 0)
						{
							foreach (DataRow relatedRow in relatedRowsInterferenceReverse)
							{
								TreeNode relatedNode = null;
								TreeViewTag tag;
								// The caption is "familyAndType;  ID : 1234" when the row holds an
								// ElementInfoCS with an element, and the UNIQUE_ID otherwise; each
								// related node maps to its own row.
								if (relatedRow["AGAElementHid"] is ElementInfoCS && ((ElementInfoCS)relatedRow["AGAElementHid"]).Element != null)
								{
									string family = "";
									string type = "";
									string familyAndType = "";
									Space space = null;
									ElementInfoUtils.GetFamilyAndTypeInfo(((ElementInfoCS)relatedRow["AGAElementHid"]).Element, ref family, ref type, ref familyAndType, ref space, false);
									relatedNode = elementNode.Nodes.Add(string.Concat(new string[]
									{
										familyAndType,
										";  ID : ",
										((ElementInfoCS)relatedRow["AGAElementHid"]).Element.Id.IntegerValue.ToString()
									}));
									tag = new TreeViewTag(relatedRow["UNIQUE_ID"].ToString(), relatedRow["UNIQUE_ID"].ToString());
								}
								else
								{
									relatedNode = elementNode.Nodes.Add(relatedRow["UNIQUE_ID"].ToString());
									tag = new TreeViewTag(relatedRow["UNIQUE_ID"].ToString(), relatedRow["UNIQUE_ID"].ToString());
								}
								relatedNode.Tag = tag;
								if (!this.bidBrowser._treeRows.ContainsKey(relatedNode))
								{
									this.bidBrowser._treeRows.Add(relatedNode, new List<DataRow>());
								}
								this.bidBrowser._treeRows[relatedNode].Add(relatedRow);
							}
						}
				}
			
			

			
			// The root is expanded, and its only child is expanded as well when there is exactly
			// one group at the top level.
			rootNode.Expand();
            if (rootNode.Nodes.Count == 1)
            {
				rootNode.Nodes[0].Expand();
            }
			this.bidBrowser.treeView.SelectedNode = rootNode;
			if (this.bidBrowser.SortTreeView)
			{
				this.bidBrowser._dataTable.DefaultView.Sort = "";
			}
		}
		/// <summary>
		/// Descends one level for each grouping field that is a column of _dataTable, reusing a
		/// child whose tag FieldValue equals the row's value or adding a new one. It returns the
		/// deepest node, or parent unchanged when dr is null. For example, fields ["Level"] with
		/// value "L2" give Root &gt; L2.
		/// </summary>
		private TreeNode CreateNode(List<string> groupingFields, TreeNode parent, DataRow dr, bool addToTreeRows = true, string uid = "")
		{
			if (dr != null)
			{
				foreach (string fieldName in groupingFields)
				{
					if (this.bidBrowser._dataTable.Columns.Contains(fieldName))
					{
						object                    fieldValue = dr[fieldName];
						
						// Space and room fields take the name of the spatial element found through
						// the relations for uid, when one is found.
						if (!string.IsNullOrEmpty(uid) && (fieldName.Equals("Space Name") || fieldName.Equals("Space Number") || fieldName.Equals("Room Name") || fieldName.Equals("Room Number")))
						{
							Autodesk.Revit.DB.SpatialElement spatialeElementFromReletions = this.bidBrowser.GetSpatialElementFromReletions(uid);
							if (spatialeElementFromReletions != null)
								fieldValue = spatialeElementFromReletions.Name;
						}
						TreeNode       groupNode = null;
						foreach (TreeNode childNode in parent.Nodes)
						{
							TreeViewTag treeViewTag;
							if ((treeViewTag = (childNode.Tag as TreeViewTag)) != null)
							{
								if (fieldValue.Equals(treeViewTag.FieldValue))
								{
									groupNode = childNode;
									break;
								}
							}
						}
						if (groupNode == null)
						{
							TreeViewTag treeViewTag = null;
							string      caption     = "";
							Color       foreColor   = Color.Black;
							// An empty value gets a localized caption, but the tag keeps the raw
							// value so that later rows with the same value can be matched to this
							// node.
							if (fieldValue == null || string.IsNullOrEmpty(fieldValue.ToString()))
							{
								groupNode = parent.Nodes.Add(TranslationUtilities.GetMessageText("globalCaptionEmptyPlus"));
								treeViewTag = new TreeViewTag(fieldName, fieldValue, caption, foreColor);
							}
							else if (caption != "")
							{
								groupNode = parent.Nodes.Add(caption);
								treeViewTag = new TreeViewTag(fieldName, fieldValue, caption, foreColor);
							}
							else
							{
								groupNode = parent.Nodes.Add(fieldValue.ToString());
								treeViewTag = new TreeViewTag(fieldName, fieldValue, caption, foreColor);
							}
							groupNode.Tag = treeViewTag;
							groupNode.ForeColor = foreColor;
						}
						parent = groupNode;
					}
				}
				// The leaf is registered in _treeRows with an empty list when addToTreeRows is
				// false.
				if (!this.bidBrowser._treeRows.ContainsKey(parent))
				{
					this.bidBrowser._treeRows.Add(parent, new List<DataRow>());
				}
				if (addToTreeRows)
				{
					this.bidBrowser._treeRows[parent].Add(dr);
				}
			}
			return parent;
		}
		
		/// <summary>
		/// Adds the element node under the group leaf and maps it to its row. It returns parent
		/// unchanged when the row has no element or any step throws, so the related rows then go
		/// directly under the leaf.
		/// </summary>
		private TreeNode CreateInsatnceNode(TreeNode parent, DataRow dr)
		{
            try
            {
                if (dr["AGAElementHid"] is ElementInfoCS && ((ElementInfoCS)dr["AGAElementHid"]).Element != null)
                {
                    string family = "";
                    string type = "";
                    string familyAndType = "";
                    Space space = null;
                    ElementInfoUtils.GetFamilyAndTypeInfo(((ElementInfoCS)dr["AGAElementHid"]).Element, ref family, ref type, ref familyAndType, ref space, false);
                    parent = parent.Nodes.Add(string.Concat(new string[]
                    {
                                familyAndType,
                                ";  ID : ",
                                ((ElementInfoCS)dr["AGAElementHid"]).Element.Id.IntegerValue.ToString()
                    }));
                    parent.Tag = new TreeViewTag(dr["UNIQUE_ID"].ToString(), dr["UNIQUE_ID"].ToString());
                    if (!this.bidBrowser._treeRows.ContainsKey(parent))
                    {
                        this.bidBrowser._treeRows.Add(parent, new List<DataRow>());
                    }
                    this.bidBrowser._treeRows[parent].Add(dr);
                }
            }
            catch { }
			return parent;
		}
		
	}
}
