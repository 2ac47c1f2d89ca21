/*
 * Builds the clash tree shown in bidBrowser's tree view. Each clashing element hangs under a chain
 * of group nodes taken from the chosen grouping fields, and the rows of the elements it clashes
 * with sit below it. If a space or room field is among the grouping fields and
 * FillElementsDictionaryWithSpatialeCategoryClashDependence returns a non-empty map, the tree is
 * grouped by the spatial element that holds each element. Otherwise UpdateTree walks the
 * ElementRelations rows, one branch per distinct JoinsToElementID. CreateNode builds or reuses the
 * group chain and CreateInsatnceNode adds the element node, and each node they create is
 * registered in bidBrowser._treeRows, which UpdateTree clears at the start.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Common.Controls.Modify3.Classes;
using BelveTra.Revit.Extentions.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Common.InterferenceCheck.WithTable
{
	/// <summary>
	/// Tree controller for the reverse clash view. It keeps no state of its own: every table, node
	/// map and lookup helper comes from the host browser.
	/// </summary>
	internal class SprinklerSystemIntersectTreeView_ReverseSpace_Controller : Controls.Modify3.Interfaces.ITreeViewController
    {
		/// <summary>
		/// Host browser whose treeView, _dataTable, _treeRows, ElementRelations and
		/// ElementsDictionary this controller reads and writes. It is not assigned in this class,
		/// so it must be set before UpdateTree is called.
		/// </summary>
		public Controls.BidBrowserModify2 bidBrowser;

		/// <summary>
		/// Rebuilds the whole tree from scratch. The order of groupFields gives the nesting order
		/// of the group levels below the root.
		/// </summary>
		public void UpdateTree(List<string> groupFields)
		{
			
			// Both are cleared together so that _treeRows holds no node keys from a previous build
			// that are no longer in the tree.
			this.bidBrowser._treeRows.Clear();
			this.bidBrowser.treeView.Nodes.Clear();
			TreeNode rootNode;
			
			// The root caption is the project name only when the whole chain from _uidoc to a
			// non-empty name exists; otherwise a localized caption is used.
			if (this.bidBrowser._uidoc != null && this.bidBrowser._uidoc.Document != null && this.bidBrowser._uidoc.Document.ProjectInformation != null && !string.IsNullOrEmpty(this.bidBrowser._uidoc.Document.ProjectInformation.Name))
			{
				rootNode = this.bidBrowser.treeView.Nodes.Add(this.bidBrowser._uidoc.Document.ProjectInformation.Name);
			}
			else
			{
				rootNode = this.bidBrowser.treeView.Nodes.Add   (Ac.Mui.Localization.GetString("globalCaptionDocument"));
			}
			TreeNode       elementNode = rootNode;
			// Holds the JoinsToElementID values already handled, so an element named in several
			// relation rows gets only one branch.
			HashSet<string> dictionaryElem = new HashSet<string>();
			bool useByCluachSpatioalInfo = false;
			// Any one of the four spatial field names switches on spatial grouping; the loop does
			// not stop early, but further matches change nothing.
			foreach (string item in groupFields)
			{
				if (item.Equals("Space Name") || item.Equals("Space Number") || item.Equals("Room Name") || item.Equals("Room Number"))
				{
					useByCluachSpatioalInfo = true;
				}
			}

			Dictionary<int, Dictionary<Element, List<Element>>> elemetsDict = null;
			if (useByCluachSpatioalInfo)
			{
				// A null map (the builder's catch) or an empty one sends control back to the
				// relation-based build below.
				elemetsDict = FillElementsDictionaryWithSpatialeCategoryClashDependence();
				if (elemetsDict == null || (elemetsDict != null && elemetsDict.Count ==0))
                    useByCluachSpatioalInfo = false;

			}
			if (!useByCluachSpatioalInfo)
			{
				foreach (DataRow dataRow in this.bidBrowser.ElementRelations.Rows)
				{


					// The branch element comes from this column; its partner rows are gathered
					// afterwards by GetRelatedRowsInterferenceReverse, not taken from this
					// relation row.
					string uniqueId = dataRow["JoinsToElementID"].ToString();

					
					// For example, relation rows for A–B and A–C give one branch for A, and the
					// second row is skipped here.
					if (!dictionaryElem.Contains(uniqueId))
						dictionaryElem.Add(uniqueId);
					else
						continue;
					DataRow dataRowUniqueID = this.bidBrowser.GetDataRowUniqueID(this.bidBrowser._dataTable, uniqueId);
						// Reset to the root so each element's group chain starts at the top level;
						// CreateNode reuses group nodes that already exist, so elements that share
						// values share nodes.
						elementNode = rootNode;
						List<DataRow> relatedRowsInterferenceReverse = this.bidBrowser.GetRelatedRowsInterferenceReverse(uniqueId, ref this.bidBrowser._dataTable);
						// With addToTreeRows false the element's own row is not added to the group
						// leaf's list. Passing uniqueId makes space and room fields show the name
						// of the spatial element found through the relations.
						elementNode = this.CreateNode(groupFields, elementNode, dataRowUniqueID, false, uniqueId);
						elementNode = this.CreateInsatnceNode(elementNode, dataRowUniqueID);
                        if (relatedRowsInterferenceReverse!=null && relatedRowsInterferenceReverse.Count > 0)
						{
							foreach (DataRow relatedRow in relatedRowsInterferenceReverse)
							{
								TreeNode relatedNode = null;
								TreeViewTag tag;
								// A row that carries an ElementInfoCS with a live element gets the
								// caption "familyAndType;  ID : 1234"; any other row shows its
								// UNIQUE_ID. Both kinds of node are tagged with the UNIQUE_ID.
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
								// Each related node is newly created, so it maps to a list that
								// holds just its own row.
								if (!this.bidBrowser._treeRows.ContainsKey(relatedNode))
								{
									this.bidBrowser._treeRows.Add(relatedNode, new List<DataRow>());
								}
								this.bidBrowser._treeRows[relatedNode].Add(relatedRow);
							}
						}
				}
			}
			else
			{
				// Spatial build: the outer key is a spatial element id, and the inner map pairs an
				// element in that space with the elements that clash with it.
				foreach (KeyValuePair<int, Dictionary<Element, List<Element>>> elemById in elemetsDict)
				{
                    if(elemById.Value != null && elemById.Value.Count > 0)
                    {
						foreach (KeyValuePair<Element, List<Element>> elem in elemById.Value)
						{
							// An exception skips the rest of this element only; nodes already
							// added for it stay in the tree.
							try
							{


								// Elements with no clash partners get no branch.
								if (elem.Key != null && elem.Value.Count>0)
								{
									DataRow dataRowUniqueID = this.bidBrowser.GetDataRowUniqueID(this.bidBrowser._dataTable, elem.Key.UniqueId);
									elementNode = rootNode;
									List<DataRow> relatedRows = new List<DataRow>();
									foreach(Element e in elem.Value)
									{
										// Partners are matched to table rows by UniqueId, and
										// partners with no row are left out of the branch.
										DataRow row = this.bidBrowser.GetRowByUNIQUEID(e.UniqueId,ref this.bidBrowser._dataTable);
										if(row!=null)
											relatedRows.Add(row);
									}

									// Uses the spatial-id overload, so space and room fields show
									// the name of the spatial element with id elemById.Key instead
									// of one found through the relations.
									elementNode = this.CreateNode(groupFields, elementNode, dataRowUniqueID, elemById.Key, false);
									elementNode = this.CreateInsatnceNode(elementNode, dataRowUniqueID);
									if (relatedRows != null && relatedRows.Count > 0)
									{
										foreach (DataRow relatedRow in relatedRows)
										{
											TreeNode relatedNode = null;
											TreeViewTag tag;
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
							}
							catch { }
						}
					}
						
				}

			}

            // Expands the root and its children, and then their children as well, so two group
            // levels below the root open. The inner loop runs only when the first child of the
            // root has children of its own.
            if (this.bidBrowser.treeView.Nodes != null && rootNode.Nodes.Count > 0)
			{
				this.bidBrowser.treeView.Nodes[0].Expand();
                if (this.bidBrowser.treeView.Nodes[0].Nodes != null && rootNode.Nodes[0].Nodes.Count > 0)
                {
                    foreach (TreeNode tNode in this.bidBrowser.treeView.Nodes[0].Nodes)
                    {
						tNode.Expand();
                        if (tNode.Nodes != null && tNode.Nodes.Count > 0)
                        {
							foreach(TreeNode t in tNode.Nodes)
							{
								t.Expand();
							}
							}
                    }
                }
				this.bidBrowser.treeView.SelectedNode = this.bidBrowser.treeView.Nodes[0];
			}
			this.bidBrowser.treeView.SelectedNode = rootNode;
			// When SortTreeView is set, the data table's default view sort is reset to empty.
			if (this.bidBrowser.SortTreeView)
			{
				this.bidBrowser._dataTable.DefaultView.Sort = "";
			}
		}
		/// <summary>
		/// Walks groupingFields in order. For each field that is a column of _dataTable it finds a
		/// child of parent whose tag FieldValue equals the row's value, or creates one, and then
		/// descends into it. Fields that are not columns add no level. It returns the deepest node,
		/// or parent unchanged when dr is null. For example, fields ["Level", "Space Name"] with
		/// Level "L1" and space "Office" give Root &gt; L1 &gt; Office.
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
						
						// The spatial name replaces the row's value only when a uid was passed and
						// the relations yield a spatial element.
						if (!string.IsNullOrEmpty(uid) && (fieldName.Equals("Space Name") || fieldName.Equals("Space Number") || fieldName.Equals("Room Name") || fieldName.Equals("Room Number")))
						{
							SpatialElement spatialeElementFromReletions = this.bidBrowser.GetSpatialElementFromReletions(uid);
							if (spatialeElementFromReletions != null)
								fieldValue = spatialeElementFromReletions.Name;
						}
						TreeNode       groupNode = null;
						foreach (TreeNode childNode in parent.Nodes)
						{
							TreeViewTag treeViewTag;
							if ((treeViewTag = (childNode.Tag as TreeViewTag)) != null)
							{
								// Matching uses object.Equals on the stored field value, so equal
								// values of different types (such as 5 and "5") land in separate
								// nodes. A null fieldValue here throws.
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
							System.Drawing.Color foreColor = System.Drawing.Color.Black;
							// An empty value gets a localized caption, while the tag keeps the raw
							// value, so later rows whose value is the same empty string match this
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
				// The leaf gets an entry in _treeRows even when addToTreeRows is false, which
				// leaves it with an empty list.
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
		/// Same walk as the overload above, except that every space or room field takes the name of
		/// the spatial element with id spatialID, when that element is found.
		/// </summary>
		private TreeNode CreateNode(List<string> groupingFields, TreeNode parent, DataRow dr, int spatialID, bool addToTreeRows = true)
		{
            if (dr != null)
            {
                foreach (string fieldName in groupingFields)
                {
                    if (this.bidBrowser._dataTable.Columns.Contains(fieldName))
                    {
                        object fieldValue = dr[fieldName];
                        
						if (fieldName.Equals("Space Name") || fieldName.Equals("Space Number") || fieldName.Equals("Room Name") || fieldName.Equals("Room Number"))
                        {
							SpatialElement spatialeElementFromReletions = this.bidBrowser.GetSpatialElement(spatialID);
                            if (spatialeElementFromReletions != null)
                                fieldValue = spatialeElementFromReletions.Name;
                        }
                        TreeNode groupNode = null;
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
                            string caption = "";
                            System.Drawing.Color foreColor = System.Drawing.Color.Black;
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
		/// Adds a node for the row's element under parent, tags it with the row's UNIQUE_ID and
		/// maps it to that row. It returns the new node. It returns parent unchanged when the row
		/// has no ElementInfoCS with an element, or when any step throws (a null dr included), so
		/// the related rows then attach directly under the group leaf.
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
		/// <summary>
		/// Groups clash pairs by space. In the result, the outer key is the id of the spatial
		/// element that holds a key element of ElementsDictionary. The inner map has each partner
		/// element as its key and the key elements that clash with it as its value. For example, if
		/// A and B are in space 10, A clashes with P1 and P2, and B clashes with P1, the result is
		/// 10 → {P1: [A, B], P2: [A]}.
		/// </summary>
		private Dictionary<int, Dictionary<Element, List<Element>>> FillElementsDictionaryWithSpatialeCategoryClashDependence()
		{
			try
			{
				// Id-to-element lookup over all key and partner elements, used at the end to turn
				// the stored ids back into elements; the first element seen for an id is kept.
				Dictionary<int, Element> elemById = new Dictionary<int, Element>();
				foreach (var elemsByElement in this.bidBrowser.ElementsDictionary)
				{
					try
					{

						// Entries whose key has no id or which have no partners are skipped.
						if (elemsByElement.Key.Id != null && elemsByElement.Value != null && elemsByElement.Value.Count != 0)
						{
							if (!elemById.ContainsKey(elemsByElement.Key.Id.IntegerValue))
								elemById.Add(elemsByElement.Key.Id.IntegerValue, elemsByElement.Key);
							foreach (Element elemSec in elemsByElement.Value)
							{
								try
								{
									if (!elemById.ContainsKey(elemSec.Id.IntegerValue))
										elemById.Add(elemSec.Id.IntegerValue, elemSec);
								}
								catch { }
							}
						}
					}
					catch { }
				}

				Dictionary<int, List<int>> idsByID = new Dictionary<int, List<int>>();
				foreach (var elemsByElement in this.bidBrowser.ElementsDictionary)
				{
					try
					{

						if (elemsByElement.Key.Id != null && elemsByElement.Value != null && elemsByElement.Value.Count != 0)
						{
							foreach (Element elemSec in elemsByElement.Value)
							{
								try
								{
									if (!idsByID.ContainsKey(elemSec.Id.IntegerValue))
									{
										idsByID.Add(elemSec.Id.IntegerValue, new List<int>() { elemsByElement.Key.Id.IntegerValue });
									}
									else
									{
										idsByID[elemSec.Id.IntegerValue].Add(elemsByElement.Key.Id.IntegerValue);
									}
								}
								catch { }
							}
						}
					}
					catch { }
				}
				Dictionary<int, Dictionary<int, List<int>>> dictIdSpatialByIdOfDependentElemsWithDependElems = new Dictionary<int, Dictionary<int, List<int>>>();
				foreach (var elemsByElement in this.bidBrowser.ElementsDictionary)
				{
					try
					{

						if (elemsByElement.Key.Id != null && elemsByElement.Value != null && elemsByElement.Value.Count != 0)
						{
							// Starts from the element's own spatial element. An entry in
							// elementSpaceDictionary replaces it, and if that entry resolves to
							// something that is not a SpatialElement the element is dropped. If
							// the lookup throws, the first value is kept.
							SpatialElement spatialEl = ElementInfoCS.GetSpatialElement(elemsByElement.Key,false);
                            if (this.bidBrowser.elementSpaceDictionary != null && this.bidBrowser.elementSpaceDictionary.Count > 0)
                            {
                                if (this.bidBrowser.elementSpaceDictionary.ContainsKey(elemsByElement.Key.Id.IntegerValue))
                                {
                                    try
                                    {
                                        spatialEl = CollectorUtils.GetElement(elemsByElement.Key.Document, this.bidBrowser.elementSpaceDictionary[elemsByElement.Key.Id.IntegerValue]) as Autodesk.Revit.DB.SpatialElement;
                                    }
                                    catch { }
                                }
							}
							if (spatialEl != null)
							{
								int spatialId = spatialEl.Id.IntegerValue;
								foreach (Element dependEl in elemsByElement.Value)
								{
									
									try
									{
										// Creates the space bucket and the partner's list when
										// they are first needed, then appends the key id, so a
										// partner that clashes with several keys in one space
										// collects all of them.
										if (!dictIdSpatialByIdOfDependentElemsWithDependElems.ContainsKey(spatialId))
										{
											dictIdSpatialByIdOfDependentElemsWithDependElems.Add(spatialId, new Dictionary<int, List<int>>());
										}
										if (!dictIdSpatialByIdOfDependentElemsWithDependElems[spatialId].ContainsKey(dependEl.Id.IntegerValue))
										{
											dictIdSpatialByIdOfDependentElemsWithDependElems[spatialId].Add(dependEl.Id.IntegerValue, new List<int> { elemsByElement.Key.Id.IntegerValue });
										}
										else
										{
											dictIdSpatialByIdOfDependentElemsWithDependElems[spatialId][dependEl.Id.IntegerValue].Add(elemsByElement.Key.Id.IntegerValue);
										}
									}
									catch { }
								}
							}
						}
					}
					catch { }
				}
				
				// Ids missing from elemById are dropped when the result is built, and a space
				// bucket with no entries is not added.
				Dictionary<int, Dictionary<Element, List<Element>>> result = new Dictionary<int, Dictionary<Element, List<Element>>>();
				foreach (var dictPair in dictIdSpatialByIdOfDependentElemsWithDependElems)
				{
					if (dictPair.Value!=null && dictPair.Value.Count>0)
					{
						result.Add(dictPair.Key, new Dictionary<Element, List<Element>>());
						foreach (var dictPairSec in dictPair.Value)
						{
							List<Element> elements = new List<Element>();
							foreach (int idEl in dictPairSec.Value)
							{
								if (elemById.ContainsKey(idEl))
								{
									elements.Add(elemById[idEl]);
								}
							}
							Element dependElement = null;
							if (elemById.ContainsKey(dictPairSec.Key))
							{
								dependElement = elemById[dictPairSec.Key];
							}
							if(dependElement!= null)
								result[dictPair.Key].Add(dependElement, elements);
						}
					}
				}

				return result;
			}
			catch { return null; }
		}
	}
}
