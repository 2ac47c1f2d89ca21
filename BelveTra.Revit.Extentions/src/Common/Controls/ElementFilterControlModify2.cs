/*
 * Lets a user choose which element fields to show and in what order, using a checkable field list
 * above a checkable group list, with buttons to reorder, confirm or cancel. Init takes an
 * ElementFilter holding the field and group definitions and an ElementFilterSelected holding the
 * current choice. It forces the Common group into the choice, plus Level when no field is chosen,
 * then fills both lists from saved indexes, from the filter's serialized field order, or from the
 * group rules in FillFieldsListView. Toggling a group copies the checked items back into the
 * shared ElementFilterSelected, then removes that group's fields or inserts them after a key field
 * of another checked group. The field check handlers keep at least one field checked, falling back
 * to Level. OK serializes both lists through the filter, restores the selection lists held at Init
 * and closes the form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using System.Linq;
using System.Xml.Linq;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	#region ElementFilterControl
    /// <summary>
    /// Every item this class adds to listViewFields carries the field Name as its Tag and the shown
    /// caption as its Text, and every group item carries the group Name as its Tag. Lookups go by
    /// Tag, so localized captions do not affect matching.
    /// </summary>
    public class ElementFilterControlModify2 : UserControl
	{
		/// <summary>
		/// The check handlers ignore changes while this is false. Init resets it so that checks
		/// made while filling the lists do not trigger refreshes. Nothing in this class sets it
		/// back to true; it is public, and user edits are handled only after the owner sets it.
		/// </summary>
		public bool _isLoaded = false;
		private bool _sys = true;
		/// <summary>
		/// Field and group definitions passed to Init, used for every lookup by name.
		/// </summary>
		private BelveTra.Revit.Extentions.Common.Controls.DataSerializations.ElementFilter _filter;
        /// <summary>
        /// Selection object shared with the caller and edited in place: RefreshFieldData replaces
        /// its Fields and Groups on each group toggle, and btOK_Click puts the Init lists back.
        /// </summary>
        public ElementFilterSelected _filterSelected;
		private IContainer components = null;
		/// <summary>
		/// The Fields and Groups lists the selection held at Init, after EnforceCommonGroup ran.
		/// btOK_Click assigns them back, so the caller's object ends with these lists rather than
		/// the ones RefreshFieldData built during editing.
		/// </summary>
		private List<string> originalSelectedFields;
		private List<string> originalSelectedGroups;

		#region Constructors
		public ElementFilterControlModify2()
		{
			InitializeComponent();
			if (!DesignMode)
			{
				// Localizes the texts of the child controls, skipped when DesignMode reports the
				// designer.
				Ac.Mui.Localization.SetControlsText(this);
			}
		}

		/// <summary>
		/// Returns the live selection object, not a copy, so reading it while the dialog is open
		/// shows the lists RefreshFieldData last wrote.
		/// </summary>
		public ElementFilterSelected GetElementFilterSelected
		{
			get
			{
				return this._filterSelected;
			}
		}

		/// <summary>
		/// Removes from listViewFields every item whose Tag equals the name of a filter field that
		/// lists group in its GroupCollection. A field that belongs to several groups is removed as
		/// well; for example, a field in both Common and Host goes when Host is unchecked.
		/// </summary>
		public void RemoveFormListView(ElementFilter filter, string group, string groupName)
		{
			foreach (var field in filter.Fields)
			{
				if (field.GroupCollection.Any(x => x == group))
				{
					foreach (var item in listViewFields.Items)
					{
						ListViewItem listViewItem = (ListViewItem)item;
						// Matches on Tag, the field name, so the caption shown to the user plays
						// no part.
						if (listViewItem.Tag.ToString() == field.Name)
						{
							listViewFields.Items.Remove(listViewItem);
						}
						else if (field.Name == "res_Quantity")
						{
							continue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when group equals the localized caption for groupName. It then matches list
		/// items by Text, the shown caption, against field.Name, not by Tag.
		/// </summary>
		public void RemoveFormListViewByViewIfChecked(ElementFilter filter, string group, string groupName)
		{
			if (group == Ac.Mui.Localization.GetString(groupName))
			{
				foreach (var field in filter.Fields)
				{
					if (field.GroupCollection.Any(x => x == Ac.Mui.Localization.GetString(groupName)))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
							if (listViewItem.Text == field.Name)
							{
								listViewFields.Items.Remove(listViewItem);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the fields of a group that has just been checked. With no checked groups it
		/// rebuilds the list from every filter field. Otherwise it places the group's fields
		/// directly after a key field of another checked group, so groups keep a fixed relative
		/// order. If that anchor field is not listed, the branch inserts nothing. At the end
		/// SelectSelected re-checks every item named in filterSelected.Fields.
		/// </summary>
		private void InsertIntoListView(string group,
			ElementFilter filter, ElementFilterSelected filterSelected)
		{
			// No group checked: every filter field is appended unchecked, and AddNewField skips
			// names already listed.
			if (filterSelected.Groups.Count == 0)
			{
				foreach (var field in filter.Fields)
				{
					AddNewField(field, false);
				}
				SelectSelected(filterSelected);
			}
			else
			{
				if (group == "Common")
				{
                    // Document and Level are kept out of InsertInListViewAfterIndex and placed at
                    // the top below. Where returns an empty list when the filter has no such
                    // field, so the Count checks skip the insert.
                    var CommonDoc = filter.Fields.Where(x => x.Name == "Document").ToList();
                    var CommonLevel = filter.Fields.Where(x => x.Name == "Level").ToList();

                    // The anchor depends on the other checked group, tested in this order:
                    // Architectural puts Common after Room Number, Mechanical after Space Number,
                    // Host after Host ID, and with none of these the Common fields go to the top.
                    // Example: Room Number at index 4 with Common fields A and B puts A at 5 and B
                    // at 6. Document and Level are then inserted at 0 and 1, shifting everything
                    // down by two.
                    if (filterSelected.Groups.Any(x => x == "Architectural"))
				    {
					    #region Architectural
                        foreach (var item in listViewFields.Items)
                        {
                            ListViewItem listViewItem = (ListViewItem)item;
                            if (listViewItem.Tag.ToString() == "Room Number")
                            {
                                InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Common", filter);
                                break;
                            }
                        }

                        if (CommonDoc != null)
                        {
                            if (CommonDoc.Count != 0)
                            {
                                var documentField = CommonDoc[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = documentField.Name;
                                // Caption rule shared with AddNewField: Caption when set, else the
                                // localized text for mlCode, else the plain Name.
                                if (!string.IsNullOrEmpty(documentField.Caption))
                                {
                                    fieldCaption = documentField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(documentField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(documentField.mlCode, documentField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = documentField.Name;
                                listViewItem.Checked = false;

                                // Document is inserted before Level so that Level's insert at
                                // index 1 lands directly under it. Reversing the two would leave
                                // another item between them.
                                listViewFields.Items.Insert(0, listViewItem);
                            }
                        }

                        if (CommonLevel != null)
                        {
                            if (CommonLevel.Count != 0)
                            {
                                var levelField = CommonLevel[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = levelField.Name;
                                if (!string.IsNullOrEmpty(levelField.Caption))
                                {
                                    fieldCaption = levelField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(levelField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(levelField.mlCode, levelField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = levelField.Name;
                                listViewItem.Checked = false;

                                // Index 1 is directly under Document only because Document was
                                // just put at 0. Without a Document field, Level goes under
                                // whatever item is first.
                                listViewFields.Items.Insert(1, listViewItem);
                            }
                        }
                        #endregion Architectural
                    }
                    else if (filterSelected.Groups.Any(x => x == "Mechanical"))
                    {
                        #region Mechanical
                        foreach (var item in listViewFields.Items)
                        {
                            ListViewItem listViewItem = (ListViewItem)item;
                            if (listViewItem.Tag.ToString() == "Space Number")
                            {
                                InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Common", filter);
                                break;
                            }
                        }

                        if (CommonDoc != null)
                        {
                            if (CommonDoc.Count != 0)
                            {
                                var documentField = CommonDoc[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = documentField.Name;
                                if (!string.IsNullOrEmpty(documentField.Caption))
                                {
                                    fieldCaption = documentField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(documentField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(documentField.mlCode, documentField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = documentField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(0, listViewItem);
                            }
                        }
                        if (CommonLevel != null)
                        {
                            if (CommonLevel.Count != 0)
                            {
                                var levelField = CommonLevel[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = levelField.Name;
                                if (!string.IsNullOrEmpty(levelField.Caption))
                                {
                                    fieldCaption = levelField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(levelField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(levelField.mlCode, levelField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = levelField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(1, listViewItem);
                            }
                        }
                        #endregion Mechanical
                    }
                    else if (filterSelected.Groups.Any(x => x == "Host"))
                    {
                        #region Host
                        foreach (var item in listViewFields.Items)
                        {
                            ListViewItem listViewItem = (ListViewItem)item;
                            if (listViewItem.Tag.ToString() == "Host ID")
                            {
                                InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Common", filter);
                                break;
                            }
                        }

                        if (CommonDoc != null)
                        {
                            if (CommonDoc.Count != 0)
                            {
                                var documentField = CommonDoc[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = documentField.Name;
                                if (!string.IsNullOrEmpty(documentField.Caption))
                                {
                                    fieldCaption = documentField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(documentField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(documentField.mlCode, documentField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = documentField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(0, listViewItem);
                            }
                        }
                        if (CommonLevel != null)
                        {
                            if (CommonLevel.Count != 0)
                            {
                                var levelField = CommonLevel[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = levelField.Name;
                                if (!string.IsNullOrEmpty(levelField.Caption))
                                {
                                    fieldCaption = levelField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(levelField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(levelField.mlCode, levelField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = levelField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(1, listViewItem);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        // No anchor group: the loop only checks that some filter field belongs to
                        // Common, then inserts all of them once, starting at index 0 (index -1
                        // plus one).
                        foreach (var field in filter.Fields)
                        {
                            if (field.GroupCollection.Any(x => x == "Common"))
                            {
                                InsertInListViewAfterIndex(listViewFields, -1, "Common", filter);
                                break;
                            }
                        }

                        if (CommonDoc != null)
                        {
                            if (CommonDoc.Count != 0)
                            {
                                var documentField = CommonDoc[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = documentField.Name;
                                if (!string.IsNullOrEmpty(documentField.Caption))
                                {
                                    fieldCaption = documentField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(documentField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(documentField.mlCode, documentField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = documentField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(0, listViewItem);
                            }
                        }
                        if (CommonLevel != null)
                        {
                            if (CommonLevel.Count != 0)
                            {
                                var levelField = CommonLevel[0];

                                ListViewItem listViewItem = new ListViewItem();
                                var fieldCaption = levelField.Name;
                                if (!string.IsNullOrEmpty(levelField.Caption))
                                {
                                    fieldCaption = levelField.Caption;
                                }
                                else if (!string.IsNullOrEmpty(levelField.mlCode))
                                {
                                    fieldCaption = Ac.Mui.Localization.GetString(levelField.mlCode, levelField.Name);
                                }

                                listViewItem.Text = fieldCaption;
                                listViewItem.Tag = levelField.Name;
                                listViewItem.Checked = false;

                                listViewFields.Items.Insert(1, listViewItem);
                            }
                        }
                    }
                }
				else if (group == "Mechanical")
				{
					// Mechanical fields go after Level when Common is checked, else after
					// Department when Architectural is, else to the top.
					if (filterSelected.Groups.Any(x => x == "Common"))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
                            if (listViewItem.Tag.ToString() == "Level")
							{
								InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Mechanical", filter);
								break;
							}
						}
					}
					else if (filterSelected.Groups.Any(x => x == "Architectural"))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
							if (listViewItem.Tag.ToString() == "Department")
							{
								InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Mechanical", filter);
								break;
							}
						}
					}
					else
					{
						foreach (var field in filter.Fields)
						{
							if (field.GroupCollection.Any(x => x == "Mechanical"))
							{
								InsertInListViewAfterIndex(listViewFields, -1, "Mechanical", filter);
								break;
							}
						}
					}
				}
				else if (group == "Architectural")
				{
                    // Mechanical is tested before Common, so with both checked the Architectural
                    // fields follow Space Number rather than Level.
                    if (filterSelected.Groups.Any(x => x == "Mechanical"))
                    {
                        foreach (var item in listViewFields.Items)
                        {
                            ListViewItem listViewItem = (ListViewItem)item;
                            if (listViewItem.Tag.ToString() == "Space Number")
                            {
                                InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Architectural", filter);
                                break;
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Common"))
                    {
                        foreach (var item in listViewFields.Items)
                        {
                            // An item whose Tag is null makes ToString throw. The catch skips that
                            // item and the search goes on.
                            try
                            {
                                ListViewItem listViewItem = (ListViewItem)item;
                                if (listViewItem.Tag.ToString() == "Level")
                                {
                                    InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Architectural", filter);
                                    break;
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }
                    }
                    else
					{
						foreach (var field in filter.Fields)
						{
							if (field.GroupCollection.Any(x => x == "Architectural"))
							{
								InsertInListViewAfterIndex(listViewFields, -1, "Architectural", filter);
								break;
							}
						}
					}
				}
				else if (group == "Host")
				{
					// Host fields go after Level when Common is checked, else after System Type
					// when Mechanical is, else after Department when Architectural is, else to the
					// top.
					if (filterSelected.Groups.Any(x => x == "Common"))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
							if (listViewItem.Tag.ToString() == "Level")
							{
								InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Host", filter);
								break;
							}
						}
					}
					else if (filterSelected.Groups.Any(x => x == "Mechanical"))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
							if (listViewItem.Tag.ToString() == "System Type")
							{
								InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Host", filter);
								break;
							}
						}
					}
					else if (filterSelected.Groups.Any(x => x == "Architectural"))
					{
						foreach (var item in listViewFields.Items)
						{
							ListViewItem listViewItem = (ListViewItem)item;
							if (listViewItem.Tag.ToString() == "Department")
							{
								InsertInListViewAfterIndex(listViewFields, listViewItem.Index, "Host", filter);
								break;
							}
						}
					}
					else
					{
						foreach (var field in filter.Fields)
						{
							if (field.GroupCollection.Any(x => x == "Host"))
							{
								InsertInListViewAfterIndex(listViewFields, -1, "Host", filter);
								break;
							}
						}
					}
				}
				else
				{
					// Any other group, such as Costs or Assembly, is appended at the end without
					// res_Quantity.
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == group))
						{
							if (field.Name != "res_Quantity")
							{
								AddNewField(field, false);
							}
						}
					}
				}

				// Inserted items start unchecked, so checks for every name in
				// filterSelected.Fields are restored here.
				SelectSelected(filterSelected);
			}
		}

		/// <summary>
		/// Only sets checks and never clears them, so items not named in filterSelected.Fields keep
		/// their current state.
		/// </summary>
		private void SelectSelected(ElementFilterSelected filterSelected)
		{
			foreach (var item in listViewFields.Items)
			{
				ListViewItem it = (ListViewItem)item;

				if (filterSelected.Fields.Any(x => x == it.Tag.ToString()))
				{
					it.Checked = true;
				}
			}
		}

		/// <summary>
		/// Inserts each field of groupName in filter order, one after another starting at index +
		/// 1, so the block stays contiguous. With index 3 and fields A, B and C, A lands at 4, B at
		/// 5 and C at 6; index -1 starts at the top. Level and Document are skipped because
		/// InsertIntoListView places them itself.
		/// </summary>
		private void InsertInListViewAfterIndex(ListView listViewFields,
			int index, string groupName, ElementFilter filter)
		{
            foreach (var field in filter.Fields)

                if (field.GroupCollection.Any(x => x == groupName))
                {
                    if (field.Name != "Level")
                    {
                        if (field.Name != "Document")
					    {
                        // Äîáàâëåíèå íîâîãî ïîëÿ (êîëîíêè)
                            ListViewItem listViewItem = new ListViewItem();
                            string fieldCaption = field.Name;
                            if (!string.IsNullOrEmpty(field.Caption))
                            {
                                fieldCaption = field.Caption;
                            }
                            else if (!string.IsNullOrEmpty(field.mlCode))
                            {
                                fieldCaption = Ac.Mui.Localization.GetString(field.mlCode, field.Name);
                            }

                            listViewItem.Text = fieldCaption;
                            listViewItem.Tag = field.Name;
                            listViewItem.Checked = false;
                            // index is advanced before each insert, which keeps the next field
                            // behind this one.
                            listViewFields.Items.Insert(index = index + 1, listViewItem);

                            // Refits the column width to the longest caption after each insert.
                            AutoResizeColumns();
                        }
                    }
                }
        }

		#region FillFieldsListView
		/// <summary>
		/// Updates listViewFields after one group item was toggled. filterSelected must already
		/// hold the checked groups and fields, as RefreshFieldData sets them. The item's Tag
		/// decides which fields move, and its Checked state decides whether they are removed or
		/// inserted.
		/// </summary>
		public void FillFieldsListView(ElementFilter filter, 
			ElementFilterSelected filterSelected, ListViewItem selectedGroupItem)
		{
			string group = selectedGroupItem.Tag.ToString();
			bool groupItemChecked = selectedGroupItem.Checked;

			// No group checked: the list is rebuilt from every filter field and the checks are
			// restored.
			if (filterSelected.Groups.Count == 0)
			{
				listViewFields.Items.Clear();
				foreach (var field in filter.Fields)
				{
					AddNewField(field, false);
				}

				SelectSelected(filterSelected);
			}
			else
			{
				// Unchecked: each known group tag removes its own fields, and any other tag leaves
				// the list unchanged.
				if (groupItemChecked == false)
				{
					if (group == "Common")
					{
						RemoveFormListView(filter, group, "globalCaptionCommon");
					}

					if (group == "Mechanical")
					{
						RemoveFormListView(filter, group, "globalCaptionMechanical");
					}

					if (group == "Architectural")
					{
						RemoveFormListView(filter, group, "globalCaptionArchitectural");
					}

					if (group == "Host")
					{
						RemoveFormListView(filter, group, "globalCaptionHost");
					}

					if (group == "Costs")
					{
						RemoveFormListView(filter, group, "globalCaptionCosts");
					}

					if (group == "Selected Parameters")
					{
						RemoveFormListView(filter, group, "globalCaptionSelectedParemeters");
					}

					if (group == "Child")
					{
						RemoveFormListView(filter, group, "globalCaptionChild");
					}
					if (group == "Assembly")
					{
						RemoveFormListView(filter, group, "globalCaptionAssembly");
					}
				}
				else
				{
					// When this is the only checked group, the list is cleared first so it then
					// shows just this group's fields.
					if (filterSelected.Groups.Count == 1) //âûâîäèòñÿ òîëüêî îäíà ãðóïïà
					{
						listViewFields.Items.Clear();
					}
					if (filterSelected.Groups.Count == 0)
					{
						listViewFields.Items.Clear();
					}

					InsertIntoListView(group, filter, filterSelected);
				}
			}
		}

		/// <summary>
		/// Builds the initial field list in a fixed group order. With Common checked the order is
		/// Document, Level, Mechanical, Architectural, the Common fields with Host fields directly
		/// after Id when Host is checked, then Costs, Selected Parameters and Assembly. Without
		/// Common it is Mechanical, Architectural, Host, Costs, Selected Parameters and Assembly.
		/// AddFieldEPP2 adds each name once, so a field keeps the first place it gets. When called
		/// from Init, EnforceCommonGroup has already put Common in Groups, so the first branch
		/// runs.
		/// </summary>
		public virtual void FillFieldsListView(ElementFilter filter, ElementFilterSelected filterSelected)
		{
			if (filterSelected.Groups.Any(x => x == "Common"))
			{
				#region Common
				// Added first so the later pass over the Common group cannot move them:
				// AddFieldEPP2 skips names already listed.
				var document = filter.GetField("Document");
				var level = filter.GetField("Level");

				AddFieldEPP2(document);
				AddFieldEPP2(level);
				if (filterSelected.Groups.Any(x => x == "Mechanical"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Mechanical"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				if (filterSelected.Groups.Any(x => x == "Architectural"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Architectural"))
						{
							AddFieldEPP2(field);
						}
					}
				}

				if (filterSelected.Groups.Any(x => x == "Common"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Common"))
						{
							if (field.Name != "Level" || field.Name != "Document")
							{
								AddFieldEPP2(field);

                                // Host fields are placed right after the Id field, and only when
                                // Host is among the selected groups.
                                if (field.Name == "Id")
                                {
                                    if (filterSelected.Groups.Any(x => x == "Host"))
                                    {
                                        if (filterSelected.Groups.Any(x => x == "Host"))
                                        {
                                            foreach (var field2 in filter.Fields)
                                            {
                                                if (field2.GroupCollection.Any(x => x == "Host"))
                                                {
                                                    AddFieldEPP2(field2);
                                                }
                                            }
                                        }
                                    }
                                }
							}
						}
					}
				}
				#endregion
				#region Costs
				if (filterSelected.Groups.Any(x => x == "Costs"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Costs"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				#endregion
				#region Selected Parameters
				if (filterSelected.Groups.Any(x => x == "Selected Parameters"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Selected Parameters"))
						{
							// Quantity and res_Quantity are never offered here.
							if (field.Name != "Quantity")
							{
								if (field.Name != "res_Quantity")
								{
									AddFieldEPP2(field);
								}
							}
						}
					}
				}
				#endregion
				#region Assembly
				if (filterSelected.Groups.Any(x => x == "Assembly"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Assembly"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				#endregion
			}
			else
			{
				#region Mechanical and Architectural
				// Without Common there is no Id anchor, so Host fields follow Mechanical and
				// Architectural instead.
				if (filterSelected.Groups.Any(x => x == "Mechanical"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Mechanical"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				if (filterSelected.Groups.Any(x => x == "Architectural"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Architectural"))
						{
							AddFieldEPP2(field);
						} 
					}
				}
				#endregion
				#region Host
				if (filterSelected.Groups.Any(x => x == "Host"))
				{
	                if (filterSelected.Groups.Any(x => x == "Host"))
	                {
	                    foreach (var field2 in filter.Fields)
	                    {
	                        if (field2.GroupCollection.Any(x => x == "Host"))
	                        {
	                            AddFieldEPP2(field2);
	                        }
	                    }
	                }
				}
				#endregion
				#region Costs
				if (filterSelected.Groups.Any(x => x == "Costs"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Costs"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				#endregion
				#region Selected Parameters
				if (filterSelected.Groups.Any(x => x == "Selected Parameters"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Selected Parameters"))
						{
							if (field.Name != "Quantity")
							{
								if (field.Name != "res_Quantity")
								{
									AddFieldEPP2(field);
								}
							}
						}
					}
				}
				#endregion
				#region Assembly
				if (filterSelected.Groups.Any(x => x == "Assembly"))
				{
					foreach (var field in filter.Fields)
					{
						if (field.GroupCollection.Any(x => x == "Assembly"))
						{
							AddFieldEPP2(field);
						}
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// Adds the first field of the list, checked when its name is in _filterSelected.Fields and
		/// unchecked otherwise. A name already listed is left alone. _filterSelected must be set
		/// before the call.
		/// </summary>
		public void AddFieldEPP(List<Field> document)
		{
			if (document != null)
			{
				Field documentField = document[0];

				if (_filterSelected.Fields.Any(x => x == documentField.Name))
				{
					if (!ContainsField(documentField.Name))
					{
						AddNewField(documentField, true);
					}
				}
				if (!ContainsField(documentField.Name))
				{
					AddNewField(documentField, false);
				}
			}
		}

		/// <summary>
		/// Adds one field at most once, checked when it is selected and unchecked otherwise. After
		/// the first branch adds it, the second ContainsField test fails, so no duplicate is made.
		/// It reads _filterSelected, so Init must have stored it first.
		/// </summary>
		public virtual void AddFieldEPP2(Field field)
		{
			if (_filterSelected.Fields.Any(x => x == field.Name))
			{
				if (!ContainsField(field.Name))
				{
					AddNewField(field, true);
				}
			}
			if (!ContainsField(field.Name))
			{
				AddNewField(field, false);
			}
		}

		/// <summary>
		/// Ensures Common is in the selection and that Fields is not empty, using Level. If Groups
		/// lacks Common, the whole list is replaced by one holding only Common: Groups [Mechanical]
		/// with no fields becomes Groups [Common] and Fields [Level]. Blank group names are
		/// ignored.
		/// </summary>
		private void EnforceCommonGroup(ElementFilterSelected selectedFilter)
		{
			if (selectedFilter.Groups != null)
			{
				bool commonIncluded = false;
				foreach (var group in selectedFilter.Groups)
				{
					if (!string.IsNullOrWhiteSpace(group))
					{
						if (group == "Common")
						{
							// Runs once per Common entry; repeats have no effect because
							// AddLevelField only adds to an empty list.
							AddLevelField(selectedFilter);
							commonIncluded = true;
						}
					}
				}

				if (!commonIncluded)
				{
					selectedFilter.Groups = new List<string>() { "Common" };
					AddLevelField(selectedFilter);
				}
			}
			else
			{
				selectedFilter.Groups = new List<string>() { "Common" };
				AddLevelField(selectedFilter);

			}
		}

		/// <summary>
		/// A null Fields becomes [Level], an empty one gets Level added, and a non-empty one is
		/// left alone even when it lacks Level.
		/// </summary>
		private static void AddLevelField(ElementFilterSelected selectedFilter)
		{
			if (selectedFilter.Fields != null)
			{
				if (selectedFilter.Fields.Count == 0)
				{
					selectedFilter.Fields.Add("Level");
				}
			}
			else
			{
				selectedFilter.Fields = new List<string>() { "Level" };
			}
		}
		#endregion


		#region Init
		/// <summary>
		/// Èíèöèàëèçèðóåò êîìïîíåíò.
		/// </summary>
		public void Init(ElementFilter filter,
			ElementFilterSelected filterSelected)
		{
			// Runs before anything is stored, so the lists saved below and every later step
			// already include Common.
			EnforceCommonGroup(filterSelected);
			_isLoaded = false;
			_filterSelected = filterSelected;
			_filter = filter;

			originalSelectedFields = filterSelected.Fields;
			originalSelectedGroups = filterSelected.Groups;

			// Both lists are emptied before refilling, so Init can be called again on the same
			// control.
			listViewFields.Items.Clear();
			listViewGroups.Items.Clear();

			// FromXml fills the lists from saved data and returns false only when the filter has
			// no serialized field list. In that case the lists are built from the group rules and
			// AddGroups.
			if (!FromXml())
			{
				listViewFields.Items.Clear();
				FillFieldsListView(_filter, _filterSelected);
				AddGroups(filter, filterSelected);
				// Must follow AddGroups, because it finds the Selected Parameters group item in
				// listViewGroups.
				RefreshSelectedParametersFields(filter, filterSelected);
			}
			else
			{
				RefreshSelectedParametersFields(filter, filterSelected);
				// Reapplies the saved positions after the Selected Parameters refresh, which can
				// add items at the end.
				AddSelectedFieldsWithIndexes(_filterSelected);
			}

			// No item is selected after refilling, so both move buttons start disabled.
			SetMoveButtons();
		}
		#endregion


		#region AddGroups
		/// <summary>
		/// Lists the selected groups first, checked and in their selected order, then every other
		/// filter group unchecked. A name GetGroup cannot resolve, or a group whose caption lookup
		/// throws, is skipped by the catch.
		/// </summary>
		private void AddGroups(ElementFilter filter, ElementFilterSelected filterSelected)
		{
			foreach (var item in filterSelected.Groups)
			{
				try
				{
					Group group = filter.GetGroup(item);
					
					ListViewItem listViewItem = new ListViewItem();
					listViewItem.Text = Ac.Mui.Localization.GetString(group.mlCode, group.Name);
					listViewItem.Tag = group.Name;
					listViewItem.Checked = true;
					listViewGroups.Items.Add(listViewItem);
				}
				catch
				{
					continue;
				}
			}

			// ContainsGroup keeps groups already listed as selected from appearing twice.
			if (_filter.Groups != null)
			{
				foreach (var group in _filter.Groups)
				{
					try
					{
						if (!ContainsGroup(group.Name))
						{
							ListViewItem listViewItem = new ListViewItem();
							listViewItem.Text = Ac.Mui.Localization.GetString(group.mlCode, group.Name);
							listViewItem.Tag = group.Name;
							listViewGroups.Items.Add(listViewItem);
						}
					}
					catch
					{
						continue;
					}
				}
			}
		}
		#endregion

		#region RefreshSelectedParametersFields
		/// <summary>
		/// Îáíîâëÿåò ÷åêáîêñû ïîëåé ãðóïïû "Selected Parameters"
		/// </summary>
		private void RefreshSelectedParametersFields(ElementFilter filter, ElementFilterSelected filterSelected)
		{
			// Finds the Selected Parameters group by its localized caption, not its Tag. When that
			// group is checked, every field item of that group is removed, and so is every item
			// whose Tag matches no filter field. InsertIntoListView then adds the group's fields
			// back and restores their checks.
			foreach (var item in listViewGroups.Items)
			{
				ListViewItem lvi = (ListViewItem)item;
                if (lvi.Text == Ac.Mui.Localization.GetString("globalCaptionSelectedParemeters"))
				{
					if (lvi.Checked)
					{
						foreach (var item1 in listViewFields.Items)
						{
							// Defaults to true, so an item whose Tag matches no filter field is
							// removed too.
							bool fromSelectedParameters = true;
							ListViewItem lvi_1 = (ListViewItem)item1;
							foreach (var field in _filter.Fields)
							{
								if (lvi_1.Tag as string == field.Name)
								{
									fromSelectedParameters = field.GroupCollection.Any(x => x == "Selected Parameters");
									break;
								}
							}

							if (fromSelectedParameters)
							{
								listViewFields.Items.Remove(lvi_1);
							}
						}
						InsertIntoListView(lvi.Tag.ToString(), filter, filterSelected);
					}
				}
			}
		}
		#endregion
		#region FromXml
		/// <summary>
		/// Fills both lists from the filter's serialized data. Every saved field name is added in
		/// saved order, checked when it is in _filterSelected.Fields. Then the saved groups are
		/// added, checked when they are in the selection. When nothing is serialized it returns
		/// false without touching the lists, and Init builds them from the rules instead.
		/// </summary>
		private bool FromXmlOld()
		{
			ElementFilterSelected allSelectd = _filter.DeserializeAllFields();
			ElementFilterSelected filtered = _filter.DeserializeSelected();
			ElementFilterSelected selected = _filterSelected;


			if (allSelectd == null || selected == null)
			{
				return false;
			}

			foreach (var item in allSelectd.Fields)
			{
				Field field = _filter.GetField(item);
				// If the lookup gives null, field.Name throws inside the try and that name is
				// skipped.
				try
				{
					if (_filterSelected.Fields.Any(x => x == field.Name))
					{
						if (!ContainsField(field.Name))
						{
							AddNewField(field, true);
						}
					}
					if (!ContainsField(field.Name))
					{
						AddNewField(field, false);
					}
				}
				catch
				{
					continue;
				}
			}

			if (allSelectd.Groups != null)
			{
				foreach (var item in allSelectd.Groups)
				{
					try
					{
						Group group = _filter.GetGroup(item);
						if (!ContainsGroup(group.Name))
						{
							ListViewItem listViewItem = new ListViewItem();
							listViewItem.Text = Ac.Mui.Localization.GetString(group.mlCode, group.Name);
							listViewItem.Tag = group.Name;

							if (selected.Groups.Any(x => x == group.Name))
							{
								listViewItem.Checked = true;
							}
							listViewGroups.Items.Add(listViewItem);
						}
					}
					catch
					{
						continue;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Uses the saved indexes only when there is exactly one per selected field. In that case
		/// the list is built by the group rules and the selected fields are moved to their stored
		/// positions. Otherwise the older serialized field order is used.
		/// </summary>
		private bool FromXml()
		{
			if (_filterSelected.Indexes != null && _filterSelected.Indexes.Count == _filterSelected.Fields.Count)
			{
				listViewFields.Items.Clear();
				FillFieldsListView(_filter, _filterSelected);
				AddGroups(_filter, _filterSelected);
				AddSelectedFieldsWithIndexes(_filterSelected);
				return true;
			}
			else
			{
				return FromXmlOld();
			}
		}

		/// <summary>
		/// For each filter field that is both selected and listed, takes the index stored at the
		/// same position as its name in Fields and moves the item there. Fields [Level, Area] with
		/// Indexes [0, 3] moves Level to 0 and Area to 3. Moves run in filter.Fields order, and
		/// each one shifts the items between its old and new slot. A missing or short Indexes list
		/// throws inside the try, and that field keeps its place.
		/// </summary>
		private void AddSelectedFieldsWithIndexes(ElementFilterSelected _filterSelected)
		{
			foreach (var field in _filter.Fields)
			{
				try
				{
					if (_filterSelected.Fields.Any(x => x == field.Name))
					{
						if (ContainsField(field.Name))
						{
							SelectField(field.Name, _filterSelected.Indexes[_filterSelected.Fields.IndexOf(field.Name)]);
						}
					}
				}
				catch
				{
					continue;
				}
			}
		}

		/// <summary>
		/// Moves the item tagged name to newIndex. An index at or past the end is clamped to the
		/// last slot: with 5 items, 7 becomes 4. If several items carry the name the last one
		/// moves, and if none does nothing happens.
		/// </summary>
		private void SelectField(string name, int newIndex)
		{
			int count = listViewFields.Items.Count;
			if (!(newIndex < count))
			{
				newIndex = count - 1;
			}

			int oldIndex = -1;
			foreach (ListViewItem item in listViewFields.Items)
			{
				string tag = item.Tag as string;
				if (tag == name)
				{
					oldIndex = item.Index;
				}
			}
			if (oldIndex != -1)
			{
				if (oldIndex != newIndex)
				{
					ListViewItem movedItem = listViewFields.Items[oldIndex];
					listViewFields.Items.RemoveAt(oldIndex);
					// Insert runs on the shortened list, so an item moved down still ends exactly
					// at newIndex: from 1 to 3, it is removed at 1 and inserted at 3.
					listViewFields.Items.Insert(newIndex, movedItem);
				}
			}
		}
		#endregion

		// Äîáàâëåíèå íîâîãî ïîëÿ (êîëîíêè)
		public void AddNewField(Field field, bool itemChecked)
		{
			// The caption is Caption when set, else the localized text for mlCode with the name
			// passed along, else the name itself. The item is appended only if its name is not yet
			// listed, so a second call adds nothing and leaves the existing item's check state
			// unchanged.
			ListViewItem listViewItem = new ListViewItem();
			string fieldCaption = field.Name;
            if (!string.IsNullOrEmpty(field.Caption))
            {
                fieldCaption = field.Caption;
            }
            else if (!string.IsNullOrEmpty(field.mlCode))
            {
                fieldCaption = Ac.Mui.Localization.GetString(field.mlCode, field.Name);
            }

			listViewItem.Text = fieldCaption;
			listViewItem.Tag = field.Name;
			listViewItem.Checked = itemChecked;
			if (!ContainsField(listViewItem.Tag as string))
			{
				listViewFields.Items.Add(listViewItem);
			}
			AutoResizeColumns();
		}

		private void AddNewFieldString(string field, bool itemChecked)
		{
            // Uses the string as both caption and Tag.
            ListViewItem listViewItem = new ListViewItem();
            string fieldCaption = field;
            if (!string.IsNullOrEmpty(field))
            {
                fieldCaption = field;
            }

            listViewItem.Text = field;
            listViewItem.Tag = field;
            listViewItem.Checked = itemChecked;
            if (ContainsField(listViewItem.Tag as string))
            {
                listViewFields.Items.Add(listViewItem);
            }
		}

		/// <summary>
		/// Ïðîâåðÿåò íàëè÷èå ïîëÿ (êîëîíêè) â ñïèñêå.
		/// </summary>
		public bool ContainsField(string name)
		{
			// Linear search by Tag. A null name also matches an item whose Tag is null or not a
			// string, since as string yields null.
			foreach (ListViewItem item in listViewFields.Items)
			{
				string tag = item.Tag as string;
				if (tag == name)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Ïðîâåðÿåò íàëè÷èå ãðóïïû â ñïèñêå.
		/// </summary>
		private bool ContainsGroup(string name)
		{
			// Same lookup as ContainsField, over the group list.
			foreach (ListViewItem item in listViewGroups.Items)
			{
				string tag = item.Tag as string;
				if (tag == name)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		#region EVENT
		/// <summary>
		/// Runs after a group item's check changes. Common cannot be unchecked: the handler
		/// re-checks it, which raises this event again, and that second call returns at once
		/// because the item is now checked. Other changes refresh the field list, and if that
		/// leaves no field checked, Level is checked so the selection is never empty. Any exception
		/// is swallowed, leaving the lists as they stand at that point.
		/// </summary>
		public virtual void listViewGroups_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			try
			{
				if (_isLoaded)
				{
					string tag = e.Item.Tag as string;
					if (!string.IsNullOrWhiteSpace(tag))
					{
						if (tag == "Common")
						{
							if (e.Item.Checked == false)
							{
								e.Item.Checked = true;
								return;
							}
							return;
						}
					}


					// Îáíîâëåíèå ïîëåé
					RefreshFieldData(e.Item);

					// Åñëè âñå ïîëÿ áóäóò îòìåí¸ííûìè, òî äîëæåí îñòàòüñÿ õîòÿ áû îäèí ÷åêáîêñ äëÿ Level
					if (listViewFields.CheckedItems.Count == 0)
					{
						// Picks the last item tagged Level; if Level is not listed, nothing is
						// checked.
						ListViewItem toCheck = null;
						foreach (ListViewItem item in listViewFields.Items)
						{
							string fieldName = item.Tag as string;
							if (!string.IsNullOrWhiteSpace(fieldName))
							{
								if (fieldName == "Level")
								{
									toCheck = item;
								}
							}
						}

						if (toCheck != null)
						{
							listViewFields.Items[listViewFields.Items.IndexOf(toCheck)].Checked = true;
						}
					}
				}
			}
			catch
			{
				return;
			}
		}

		/// <summary>
		/// Copies the current checks of both lists into new lists on _filterSelected, then updates
		/// the field list for the toggled group. The order matters: FillFieldsListView chooses
		/// between clearing and inserting from filterSelected.Groups.Count, and SelectSelected
		/// restores checks from filterSelected.Fields, so both must be current first.
		/// </summary>
		public void RefreshFieldData(ListViewItem selectedGroupItem)
		{
			List<string> checkedFields = new List<string>();
			foreach (var item in listViewFields.Items)
			{
				if (((ListViewItem)item).Checked)
				{
					checkedFields.Add(((ListViewItem)item).Tag as string);
				}
			}

			List<string> checkedGroups = new List<string>();
			foreach (var item in listViewGroups.Items)
			{
				if (((ListViewItem)item).Checked)
				{
					checkedGroups.Add(((ListViewItem)item).Tag as string);
				}
			}

			_filterSelected.Fields = checkedFields;
			_filterSelected.Groups = checkedGroups;

			FillFieldsListView(_filter, _filterSelected, selectedGroupItem);
		}

		/// <summary>
		/// Removes every unchecked item from listViewFields. It also removes a checked item when at
		/// least one group is checked and a filter field carries its name.
		/// </summary>
		private void RemoveNotChecked()
		{
            foreach (var item1 in listViewFields.Items)
            {
                ListViewItem lvi1 = (ListViewItem)item1;

                if (!lvi1.Checked)
                {
                    listViewFields.Items.Remove(lvi1);
                    continue;
                }
                else
                {
                    //Ïðîâåðêà âûáðàííîé ãðóïïû
                    List<string> checkedGroupList = new List<string>();

                    foreach (var item2 in listViewGroups.Items)
                    {
                        ListViewItem lvi2 = (ListViewItem)item2;

                        if (lvi2.Checked)//åñëè ëèñòâüþ-ãðóïï âûáðàííûé
                        {
                            checkedGroupList.Add(lvi2.Tag as string);
                        }
                    }

                    if (checkedGroupList.Count > 0)
                    {
                        foreach (var group in checkedGroupList)//âûáðàííûå ãðóïïû
                        {
                            foreach (var field in _filter.Fields)
                            {
                                if (field.Name == lvi1.Tag.ToString())
                                {
                                    bool inGroup = false;
                                    if (field.GroupCollection.Count > 0)
                                    {
                                        for (int i = 0; i < field.GroupCollection.Count; i++)
                                        {
                                            if (field.GroupCollection[i] == group)
                                            {
                                                inGroup = true;
                                                break;//âûéòè
                                            }
                                        }
                                    }

                                    if (!inGroup)
                                    {
                                        listViewFields.Items.Remove(lvi1);
                                    }
                                    else
                                    {
                                        listViewFields.Items.Remove(lvi1);
                                    }
                                }
                            }
                        }

                    }
                }
            }
		}

		/// <summary>
		/// Walks the selection top to bottom and moves each item up one place, marking the
		/// re-inserted item selected again. Items 2 and 3 selected become 1 and 2, keeping their
		/// order. An item already at index 0 stays put, and SetMoveButtons disables the button in
		/// that case.
		/// </summary>
		private void btMoveUp_Click(object sender, EventArgs e)
		{
			// Ïåðåìåùåíèå ýëåìåíòà â ñïèñêå íà îäíó ïîçèöèþ âûøå
			foreach (ListViewItem item in listViewFields.SelectedItems)
			{
				if (item.Index > 0)
				{
					int ind = item.Index;
					ListViewItem itm = item;
					listViewFields.Items.RemoveAt(ind);
					listViewFields.Items.Insert(ind - 1, itm).Selected = true;
				}
			}

			SetMoveButtons();
		}
		/// <summary>
		/// Walks the selection from last to first so a block of adjacent items moves down without
		/// its members swapping: items 2 and 3 in a list of 5 become 3 and 4. SetMoveButtons
		/// disables this button when any selected item is already last.
		/// </summary>
		private void btMoveDown_Click(object sender, EventArgs e)
		{

			// Ïåðåìåùåíèå ýëåìåíòà â ñïèñêå íà îäíó ïîçèöèþ íèæå
			for (int i = listViewFields.SelectedItems.Count - 1; i >= 0; i--)
			{
				ListViewItem item = listViewFields.SelectedItems[i];
				if (item.Index < listViewFields.Items.Count - 1)
				{
					int ind = item.Index;
					ListViewItem itm = item;
					listViewFields.Items.RemoveAt(ind);
					listViewFields.Items.Insert(ind + 1, itm).Selected = true;
				}
			}

			SetMoveButtons();
		}

		/// <summary>
		/// Up is disabled when nothing is selected or any selected item is first. Down is disabled
		/// when nothing is selected or any selected item is last.
		/// </summary>
		public void SetMoveButtons()
		{
			// Âûáîð êíîïîê Up è Down â çàâèñèìîñòè îò âûáðàííûõ ýëåìåíòîâ
			buttonMoveUp.Enabled = true;
			buttonMoveDown.Enabled = true;

			if (listViewFields.SelectedItems.Count == 0)
			{
				buttonMoveUp.Enabled = false;
				buttonMoveDown.Enabled = false;
			}
			else
			{
				foreach (ListViewItem item in listViewFields.SelectedItems)
				{
					if (item.Index == 0)
					{
						buttonMoveUp.Enabled = false;
					}
					if (item.Index == listViewFields.Items.Count - 1)
					{
						buttonMoveDown.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Writes the checked fields and groups through SerializeSelected. The full field order is
		/// written as well, unless there is one saved index per selected field; in that case the
		/// order comes from the indexes and FillFieldsListView. The selection lists are then set
		/// back to those held at Init, and the host form closes with DialogResult.OK.
		/// </summary>
		private void btOK_Click(object sender, EventArgs e)
		{
			_filter.SerializeSelected(listViewFields, listViewGroups);

			if (_filterSelected.Indexes != null && _filterSelected.Indexes.Count == _filterSelected.Fields.Count)
			{
				//do not serialize
			}
			else
			{
				_filter.SerializeAllFields(listViewFields, listViewGroups);
			}

			_filterSelected.Fields = originalSelectedFields;
			_filterSelected.Groups = originalSelectedGroups;

			Form frm = this.FindForm();
			frm.DialogResult = DialogResult.OK;
			frm.Close();
		}

		///<summary>
		///Âûçûâàåòñÿ êàê òîëüêî âûáèðàåòñÿ ñòðîêà ñ çíà÷åíèåì ïàðàìåòðà, íåâàæíî ÷åêíóòà îíà èëè íåò
		///</summary>
		public virtual void listViewFields_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			SetMoveButtons();
		}

		/// <summary>
		/// Raised before a field's check changes, so CheckedItems still holds the old state, and a
		/// count of 1 while unchecking means this is the last checked field. Any selection is
		/// cleared first. While loaded, checking a field selects it, and Level cannot be unchecked
		/// as the last checked field because NewValue is set back to Checked. Unchecking any other
		/// last checked field checks Level instead: with only Area checked, unchecking Area checks
		/// Level.
		/// </summary>
		public virtual void listViewFields_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			try
			{
				foreach (ListViewItem item in listViewFields.SelectedItems)
				{
					item.Selected = false;
				}

				if (e.CurrentValue == CheckState.Unchecked && _isLoaded)
				{
					listViewFields.Items[e.Index].Selected = true;
				}
				else if (_isLoaded)
				{
					string tag = listViewFields.Items[e.Index].Tag as string;
					if (!string.IsNullOrWhiteSpace(tag))
					{
						if (tag == "Level")
						{
							if (e.NewValue == CheckState.Unchecked)
							{
								if (listViewFields.CheckedItems.Count == 1)
								{
									e.NewValue = CheckState.Checked;
								}
							}
						}
						else if (listViewFields.CheckedItems.Count == 1 && e.NewValue == CheckState.Unchecked)
						{
							ListViewItem toCheck = null;
							foreach (ListViewItem item in listViewFields.Items)
							{
								string fieldName = item.Tag as string;
								if (!string.IsNullOrWhiteSpace(fieldName))
								{
									if (fieldName == "Level")
									{
										toCheck = item;
									}
								}
							}
							if (toCheck != null)
							{
								listViewFields.Items[listViewFields.Items.IndexOf(toCheck)].Checked = true;
							}
						}
					}
				}
			}
			catch
			{ }
		}
		#endregion

		/// <summary>
		/// Âûçûâàåòñÿ ïðè çàãðóçêå êîìïîíåíòà (àíàëîã ñîáûòèÿ Load â íåêîòîðûõ ôîðìàõ).
		/// </summary>
		private void ElementFilterControl_Load(object sender, EventArgs e)
		{
			_sys = true;
			// Fits the field column to its content when the control loads.
			AutoResizeColumns();
		}

		private void AutoResizeColumns()
		{
			try
			{
				// A width of -1 makes a WinForms ListView column fit its widest item. Any
				// exception here is ignored.
				listViewFields.Columns[0].Width = -1;
			}
			catch
			{
			}
		}

		private void listViewGroups_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}

		private void listViewGroups_Click(object sender, EventArgs e)
		{
			_sys = false;
		}

		private void btCancel_Click(object sender, EventArgs e)
		{
			// Closes the host form without serializing. Unlike OK, it neither sets DialogResult
			// nor puts back the Init lists.
			this.FindForm().Close();
		}

		private void bottomnPanel_Paint(object sender, PaintEventArgs e)
		{
		}

		private void tableLayoutPanel2_Resize(object sender, EventArgs e)
		{
			// 168 is the control's designed width. Above it, the split container is widened to
			// match the button grid.
			if (tableLayoutPanel2.Width > 168)
				splitContainer1.Width = tableLayoutPanel2.Width;
		}

		private void listViewGroups_Click_1(object sender, EventArgs e)
		{
			listViewGroups_SelectedIndexChanged(sender, e);
		}

		protected override void Dispose(bool disposing)
		{
			// Disposes the designer components container only on an explicit dispose, then lets
			// the base class finish.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: a horizontal split with the checkbox field list on top, one
		/// header-less column with full-row select. The fixed lower panel holds the checkbox group
		/// list above a two-by-two grid of Up, Down, OK and Cancel buttons. The event wiring here
		/// connects the list and button handlers above; the group list's Click also goes to
		/// listViewGroups_SelectedIndexChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.listViewFields = new System.Windows.Forms.ListView();
			this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.listViewGroups = new System.Windows.Forms.ListView();
			this.bottomnPanel = new System.Windows.Forms.Panel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.buttonMoveUp = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonMoveDown = new System.Windows.Forms.Button();
			this.buttonOK = new System.Windows.Forms.Button();
			this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.bottomnPanel.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tlpMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Location = new System.Drawing.Point(3, 3);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel3);
			this.splitContainer1.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
			this.splitContainer1.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.splitContainer1.Panel2MinSize = 100;
			this.splitContainer1.Size = new System.Drawing.Size(162, 453);
			this.splitContainer1.SplitterDistance = 241;
			this.splitContainer1.TabIndex = 6;
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.AutoSize = true;
			this.tableLayoutPanel3.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel3.ColumnCount = 1;
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel3.Controls.Add(this.listViewFields, 0, 0);
			this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 1;
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel3.Size = new System.Drawing.Size(162, 241);
			this.tableLayoutPanel3.TabIndex = 6;
			// 
			// listViewFields
			// 
			this.listViewFields.CheckBoxes = true;
			this.listViewFields.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.listViewFields.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewFields.FullRowSelect = true;
			this.listViewFields.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listViewFields.HideSelection = false;
			this.listViewFields.Location = new System.Drawing.Point(3, 3);
			this.listViewFields.Name = "listViewFields";
			this.listViewFields.Size = new System.Drawing.Size(156, 235);
			this.listViewFields.TabIndex = 4;
			this.listViewFields.UseCompatibleStateImageBehavior = false;
			this.listViewFields.View = System.Windows.Forms.View.Details;
			this.listViewFields.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewFields_ItemCheck);
			this.listViewFields.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewFields_ItemSelectionChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 25;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.listViewGroups, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.bottomnPanel, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(162, 208);
			this.tableLayoutPanel1.TabIndex = 1;
			// 
			// listViewGroups
			// 
			this.listViewGroups.CheckBoxes = true;
			this.listViewGroups.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listViewGroups.FullRowSelect = true;
			this.listViewGroups.HideSelection = false;
			this.listViewGroups.Location = new System.Drawing.Point(3, 3);
			this.listViewGroups.Name = "listViewGroups";
			this.listViewGroups.Size = new System.Drawing.Size(156, 144);
			this.listViewGroups.TabIndex = 4;
			this.listViewGroups.UseCompatibleStateImageBehavior = false;
			this.listViewGroups.View = System.Windows.Forms.View.List;
			this.listViewGroups.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listViewGroups_ItemChecked);
			this.listViewGroups.SelectedIndexChanged += new System.EventHandler(this.listViewGroups_SelectedIndexChanged);
			this.listViewGroups.Click += new System.EventHandler(this.listViewGroups_SelectedIndexChanged);
			// 
			// bottomnPanel
			// 
			this.bottomnPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.bottomnPanel.AutoSize = true;
			this.bottomnPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.bottomnPanel.Controls.Add(this.tableLayoutPanel2);
			this.bottomnPanel.Location = new System.Drawing.Point(0, 150);
			this.bottomnPanel.Margin = new System.Windows.Forms.Padding(0);
			this.bottomnPanel.Name = "bottomnPanel";
			this.bottomnPanel.Size = new System.Drawing.Size(162, 58);
			this.bottomnPanel.TabIndex = 5;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSize = true;
			this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.buttonMoveUp, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.buttonCancel, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.buttonMoveDown, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.buttonOK, 0, 1);
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel2.Size = new System.Drawing.Size(162, 58);
			this.tableLayoutPanel2.TabIndex = 2;
			// 
			// buttonMoveUp
			// 
			this.buttonMoveUp.AutoSize = true;
			this.buttonMoveUp.Location = new System.Drawing.Point(3, 3);
			this.buttonMoveUp.MinimumSize = new System.Drawing.Size(75, 23);
			this.buttonMoveUp.Name = "buttonMoveUp";
			this.buttonMoveUp.Size = new System.Drawing.Size(75, 23);
			this.buttonMoveUp.TabIndex = 0;
			this.buttonMoveUp.Text = "btMoveUp";
			this.buttonMoveUp.UseVisualStyleBackColor = true;
			this.buttonMoveUp.Click += new System.EventHandler(this.btMoveUp_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.AutoSize = true;
			this.buttonCancel.Location = new System.Drawing.Point(84, 32);
			this.buttonCancel.MinimumSize = new System.Drawing.Size(75, 23);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// buttonMoveDown
			// 
			this.buttonMoveDown.AutoSize = true;
			this.buttonMoveDown.Location = new System.Drawing.Point(84, 3);
			this.buttonMoveDown.MinimumSize = new System.Drawing.Size(75, 23);
			this.buttonMoveDown.Name = "buttonMoveDown";
			this.buttonMoveDown.Size = new System.Drawing.Size(75, 23);
			this.buttonMoveDown.TabIndex = 0;
			this.buttonMoveDown.Text = "btMoveDo";
			this.buttonMoveDown.UseVisualStyleBackColor = true;
			this.buttonMoveDown.Click += new System.EventHandler(this.btMoveDown_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.AutoSize = true;
			this.buttonOK.Location = new System.Drawing.Point(3, 32);
			this.buttonOK.MinimumSize = new System.Drawing.Size(75, 23);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new System.EventHandler(this.btOK_Click);
			// 
			// tlpMain
			// 
			this.tlpMain.ColumnCount = 1;
			this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tlpMain.Controls.Add(this.splitContainer1, 0, 0);
			this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tlpMain.Location = new System.Drawing.Point(0, 0);
			this.tlpMain.Name = "tlpMain";
			this.tlpMain.RowCount = 1;
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 394F));
			this.tlpMain.Size = new System.Drawing.Size(168, 459);
			this.tlpMain.TabIndex = 7;
			// 
			// ElementFilterControlModify2
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tlpMain);
			this.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
			this.Name = "ElementFilterControlModify2";
			this.Size = new System.Drawing.Size(168, 459);
			this.Load += new System.EventHandler(this.ElementFilterControl_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.bottomnPanel.ResumeLayout(false);
			this.bottomnPanel.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tlpMain.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		/// <summary>
		/// Group items: a checked item is a selected group, and RefreshFieldData reads these checks
		/// into _filterSelected.Groups.
		/// </summary>
		internal System.Windows.Forms.ListView listViewGroups;
		internal System.Windows.Forms.Panel bottomnPanel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Button buttonMoveUp;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonMoveDown;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		/// <summary>
		/// Field items: the check marks a selected field, and the row order is what
		/// SerializeSelected receives on OK.
		/// </summary>
		public System.Windows.Forms.ListView listViewFields;
		private System.Windows.Forms.TableLayoutPanel tlpMain;
		public System.Windows.Forms.SplitContainer splitContainer1;
		public System.Windows.Forms.ColumnHeader columnHeader1;
	}
	#endregion
}
