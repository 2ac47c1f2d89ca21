/*
 * Lets the user pick and order the fields to show, using two checkbox lists: one of groups
 * (listViewGroups) and one of fields (listViewFields). Init takes an ElementFilter catalog of
 * fields and groups and an ElementFilterSelected holding the current choice. It forces the
 * "Common" group and a default "Level" field, then fills both lists either from stored indexes,
 * from a deserialized full field set, or from the catalog. Checking a group copies the checkbox
 * states back into the selection and then adds or removes that group's fields, placing them after
 * anchor fields such as "Level" or "Room Number". OK serializes both lists through the catalog,
 * puts back the selection lists captured at Init and closes the host form.
 */
using Ac.Mui;
using BelveTra.Revit.Extentions.BIDGUI.BidDataFormInfoPersistance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.BIDGUI.UserControls
{
    public class UcConfigureGrouping : UserControl
    {
        #region Variables
        /// <summary>
        /// Catalog of every available field and group; Init sets it, and the fill, refresh and
        /// serialize steps all read it.
        /// </summary>
        private ElementFilter _filter;
        /// <summary>
        /// Selection that Init receives. RefreshFieldData swaps new Fields and Groups lists into it
        /// while the user edits, and btOK_Click puts back the lists saved in originalSelectedFields
        /// and originalSelectedGroups.
        /// </summary>
        public ElementFilterSelected _filterSelected;
        /// <summary>
        /// Both check handlers do nothing while this is false. Init clears it so that checking
        /// items during filling stays silent, and no line in this class sets it back to true.
        /// </summary>
        public bool _isLoaded = false;
        private bool _sys = true;
        /// <summary>
        /// Same list objects that the selection held at Init, kept by reference rather than copied.
        /// RefreshFieldData assigns new lists, so these stay unchanged until btOK_Click restores
        /// them.
        /// </summary>
        private List<string> originalSelectedFields;
        private List<string> originalSelectedGroups;
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// One item per group: Tag holds the group Name and Text holds the localized caption. A
        /// checked item means the group is part of the selection.
        /// </summary>
        internal ListView listViewGroups;
        internal Panel bottomnPanel;
        private TableLayoutPanel tableLayoutPanel2;
        private Button buttonMoveUp;
        private Button buttonCancel;
        private Button buttonMoveDown;
        private Button buttonOK;
        private TableLayoutPanel tableLayoutPanel3;
        /// <summary>
        /// One item per field: Tag holds the field Name and Text holds the caption. The checkbox
        /// marks a selected field, and the item order is the order that gets serialized.
        /// </summary>
        public ListView listViewFields;
        private TableLayoutPanel tlpMain;
        public SplitContainer splitContainer1;
        public ColumnHeader columnHeader1;
        /// <summary>
        /// Designer container released in Dispose.
        /// </summary>
        private IContainer components = null;
        #endregion
        public UcConfigureGrouping()
        {
            InitializeComponent();
            // Control texts are replaced from the localization table only when the control is not
            // hosted in the designer.
            if (!this.DesignMode)
            {
                Localization.SetControlsText(this);
            }
        }

        /// <summary>
        /// Returns the live selection object. While the dialog is open its lists may be the edited
        /// ones, and btOK_Click restores the originals.
        /// </summary>
        public ElementFilterSelected GetElementFilterSelected
        {
            get
            {
                return _filterSelected;
            }
        }

        /// <summary>
        /// Removes from the field list every field whose catalog entry belongs to group. Matching
        /// uses the item Tag (the field name), so captions play no part. The groupName argument is
        /// not read.
        /// </summary>
        public void RemoveFormListView(ElementFilter filter, string group, string groupName)
        {
            foreach (var item in filter.Fields)
            {
                // A field can sit in several groups, so removing one group also removes fields it
                // shares with groups that are still checked.
                if (item.GroupCollection.Any(x => x == group))
                {
                    foreach (ListViewItem i in listViewFields.Items)
                    {
                        if (i.Tag.ToString() == item.Name)
                        {
                            listViewFields.Items.Remove(i);
                        }
                        else if (item.Name == "res_Quantity")
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same removal as RemoveFormListView, with two differences: group is compared with the
        /// localized caption of groupName, and list items are matched by their displayed Text
        /// against the field names.
        /// </summary>
        public void RemoveFormListViewByViewIfChecked(ElementFilter filter, string group, string groupName)
        {
            if (group == Localization.GetString(groupName))
            {
                foreach (var item in filter.Fields)
                {
                    if (item.GroupCollection.Any(x => x == Localization.GetString(groupName)))
                    {
                        foreach (ListViewItem i in listViewFields.Items)
                        {
                            if (i.Text == item.Name)
                            {
                                listViewFields.Items.Remove(i);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places the fields of a newly checked group into the existing list. With no groups
        /// selected it appends the whole catalog. Otherwise each known group's fields go right
        /// after an anchor field that belongs to another group already checked, and the anchor
        /// depends on which other groups are selected. Any other group's fields are appended at the
        /// end. It finishes by re-checking every field named in filterSelected.Fields.
        /// </summary>
        private void InsertIntoListView(string group, ElementFilter filter, ElementFilterSelected filterSelected)
        {
            // Empty Groups means no filtering: every catalog field is appended unchecked, then the
            // stored selection is re-applied.
            if (filterSelected.Groups.Count == 0)
            {
                foreach (var item in filter.Fields)
                {
                    AddNewField(item, false);
                }
                SelectSelected(filterSelected);
            }
            else
            {
                // For Common, the first match among Architectural, Mechanical and Host decides the
                // anchor, in that order. Document and Level are then put at the very top.
                if (group == "Common")
                {
                    // Document and Level are looked up on their own because
                    // InsertInListViewAfterIndex skips both names. Only the first catalog match of
                    // each is used.
                    List<Field> document = filter.Fields.Where(x => x.Name == "Document").ToList();
                    List<Field> level = filter.Fields.Where(x => x.Name == "Level").ToList();
                    if (filterSelected.Groups.Any(x => x == "Architectural"))
                    {
                        // Anchor search: if no item carries the "Room Number" tag, the loop ends
                        // and no Common fields other than Document and Level are added.
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Room Number")
                            {
                                // Example: "Room Number" at index 4 with Common fields Id and Area
                                // puts Id at 5 and Area at 6. The two top inserts below then shift
                                // them to 7 and 8.
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Common", filter);
                                break;
                            }
                        }
                        if (document != null)
                        {
                            if (document.Count != 0)
                            {
                                Field field = document[0];
                                ListViewItem newItem = new ListViewItem();
                                // Caption priority: an explicit Caption, else the localized mlCode
                                // text with Name as its fallback, else the bare Name. AddNewField
                                // uses the same rule.
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                // Document goes to index 0, and Level is then inserted at 1, so
                                // the list always starts Document, Level.
                                listViewFields.Items.Insert(0, newItem);
                            }
                        }
                        if (level != null)
                        {
                            if (level.Count != 0)
                            {
                                Field field = level[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(1, newItem);
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Mechanical"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Space Number")
                            {
                                // With Mechanical selected, the Common fields follow "Space
                                // Number".
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Common", filter);
                                break;
                            }
                        }
                        if (document != null)
                        {
                            if (document.Count != 0)
                            {
                                Field field = document[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(0, newItem);
                            }
                        }
                        if (level != null)
                        {
                            if (level.Count != 0)
                            {
                                Field field = level[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(1, newItem);
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Host"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Host ID")
                            {
                                // With Host selected, the Common fields follow "Host ID".
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Common", filter);
                                break;
                            }
                        }
                        if (document != null)
                        {
                            if (document.Count != 0)
                            {
                                Field field = document[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(0, newItem);
                            }
                        }
                        if (level != null)
                        {
                            if (level.Count != 0)
                            {
                                Field field = level[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(1, newItem);
                            }
                        }
                    }
                    else
                    {
                        // No anchor group is selected: if the catalog has any Common field, the
                        // whole group is inserted from the top (index -1 + 1 = 0). The break makes
                        // this happen only once.
                        foreach (var item in filter.Fields)
                        {
                            if (item.GroupCollection.Any(x => x == "Common"))
                            {
                                InsertInListViewAfterIndex(listViewFields, -1, "Common", filter);
                                break;
                            }
                        }
                        if (document != null)
                        {
                            if (document.Count != 0)
                            {
                                Field field = document[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(0, newItem);
                            }
                        }
                        if (level != null)
                        {
                            if (level.Count != 0)
                            {
                                Field field = level[0];
                                ListViewItem newItem = new ListViewItem();
                                string caption = field.Name;
                                if (!String.IsNullOrEmpty(field.Caption))
                                {
                                    caption = field.Caption;
                                }
                                else if (!String.IsNullOrEmpty(field.mlCode))
                                {
                                    caption = Localization.GetString(field.mlCode, field.Name);
                                }
                                newItem.Text = caption;
                                newItem.Tag = field.Name;
                                newItem.Checked = false;
                                listViewFields.Items.Insert(1, newItem);
                            }
                        }
                    }
                }
                else if (group == "Mechanical")
                {
                    // Mechanical fields follow "Level" when Common is selected, else "Department"
                    // when Architectural is selected, else they are inserted at the top.
                    if (filterSelected.Groups.Any(x => x == "Common"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Level")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Mechanical", filter);
                                break;
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Architectural"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Department")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Mechanical", filter);
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in filter.Fields)
                        {
                            if (item.GroupCollection.Any(x => x == "Mechanical"))
                            {
                                InsertInListViewAfterIndex(listViewFields, -1, "Mechanical", filter);
                                break;
                            }
                        }
                    }

                }
                else if (group == "Architectural")
                {
                    // Architectural fields follow "Space Number" when Mechanical is selected, else
                    // "Level" when Common is selected, else they are inserted at the top.
                    if (filterSelected.Groups.Any(x => x == "Mechanical"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Space Number")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Architectural", filter);
                                break;
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Common"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            // An item with a null Tag makes ToString throw. The empty catch skips
                            // that item and the search goes on.
                            try
                            {
                                if (item.Tag.ToString() == "Level")
                                {
                                    InsertInListViewAfterIndex(listViewFields, item.Index, "Architectural", filter);
                                    break;
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                    else
                    {
                        foreach (var item in filter.Fields)
                        {
                            if (item.GroupCollection.Any(x => x == "Architectural"))
                            {
                                InsertInListViewAfterIndex(listViewFields, -1, "Architectural", filter);
                                break;
                            }
                        }
                    }
                }
                else if (group == "Host")
                {
                    // Host fields follow "Level" when Common is selected, else "System Type" for
                    // Mechanical, else "Department" for Architectural, else they are inserted at
                    // the top.
                    if (filterSelected.Groups.Any(x => x == "Common"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Level")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Host", filter);
                                break;
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Mechanical"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "System Type")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Host", filter);
                                break;
                            }
                        }
                    }
                    else if (filterSelected.Groups.Any(x => x == "Architectural"))
                    {
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            if (item.Tag.ToString() == "Department")
                            {
                                InsertInListViewAfterIndex(listViewFields, item.Index, "Host", filter);
                                break;
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in filter.Fields)
                        {
                            if (item.GroupCollection.Any(x => x == "Host"))
                            {
                                InsertInListViewAfterIndex(listViewFields, -1, "Host", filter);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Groups without placement rules (Costs, Selected Parameters, Assembly, Group
                    // and others) are appended at the end, leaving out res_Quantity.
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == group))
                        {
                            if (item.Name != "res_Quantity")
                            {
                                AddNewField(item, false);
                            }
                        }
                    }
                }

                // Newly inserted items are created unchecked, so this re-checks the ones already
                // in the selection.
                SelectSelected(filterSelected);
            }

        }

        /// <summary>
        /// Checks every field item whose Tag appears in filterSelected.Fields. It never unchecks an
        /// item, so checks the user has already made stay in place.
        /// </summary>
        private void SelectSelected(ElementFilterSelected filterSelected)
        {
            foreach (ListViewItem it in listViewFields.Items)
            {
                if (filterSelected.Fields.Any(x => x == it.Tag.ToString()))
                {
                    it.Checked = true;
                }
            }
        }

        /// <summary>
        /// Inserts each catalog field of groupName, except Level and Document, one after another
        /// following position index, in catalog order. The parameter hides the field of the same
        /// name, but callers pass that same list. Unlike AddNewField, no check is made for a field
        /// already in the list.
        /// </summary>
        private void InsertInListViewAfterIndex(ListView listViewFields, int index, string groupName, ElementFilter filter)
        {
            foreach (var item in filter.Fields)
            {
                if (item.GroupCollection.Any(x => x == groupName))
                {
                    if (item.Name != "Level")
                    {
                        if (item.Name != "Document")
                        {
                            ListViewItem newItem = new ListViewItem();
                            string caption = item.Name;
                            if (!String.IsNullOrEmpty(item.Caption))
                            {
                                caption = item.Caption;
                            }
                            else if (!String.IsNullOrEmpty(item.mlCode))
                            {
                                caption = Localization.GetString(item.mlCode, item.Name);
                            }
                            newItem.Text = caption;
                            newItem.Tag = item.Name;
                            newItem.Checked = false;
                            // index is advanced before each insert, so the first field goes to
                            // index+1 and the next to index+2. Example: index 3 with fields A and
                            // B gives A at 4 and B at 5, and index -1 starts at 0.
                            listViewFields.Items.Insert(index = index + 1, newItem);
                            AutoResizeColumns();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Entry point after a group checkbox changes, called by RefreshFieldData once the
        /// selection already reflects the new check state. An unchecked group has its fields
        /// removed, and a checked group has them inserted through InsertIntoListView.
        /// </summary>
        public void FillFieldsListView(ElementFilter filter, ElementFilterSelected filterSelected, ListViewItem selectedGroupItem)
        {
            string group = selectedGroupItem.Tag.ToString();
            bool groupChecked = selectedGroupItem.Checked;
            // Groups is empty here only when every group ended up unchecked. The list is then
            // rebuilt from the full catalog.
            if (filterSelected.Groups.Count == 0)
            {
                listViewFields.Items.Clear();
                foreach (var item in filter.Fields)
                {
                    AddNewField(item, false);
                }
                SelectSelected(filterSelected);
            }
            else if (!groupChecked)
            {
                // Only the nine group names tested below are handled. Unchecking any other group
                // leaves the field list unchanged.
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
                if (group == "Group")
                {
                    RemoveFormListView(filter, group, "globalCaptionGroup");
                }
            }

            else
            {
                // When the just-checked group is the only selected one, the list is cleared, so it
                // holds only that group's fields.
                if (filterSelected.Groups.Count == 1)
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
        /// <summary>
        /// Fill the list of fields for the selected groups
        /// </summary>
        public virtual void FillFieldsListView(ElementFilter filter, ElementFilterSelected filterSelected)
        {
            // Builds the list in a fixed group order, skipping any name already present. With
            // Common the order is Document and Level, then Mechanical, Architectural, Common (with
            // Host fields right after "Id"), Costs, Selected Parameters, Assembly, Group. Without
            // Common, Host comes right after Architectural. On the Init path the Common branch is
            // the one taken, since EnforceCommonGroup has just added "Common".
            if (filterSelected.Groups.Any(x => x == "Common"))
            {
                Field document = filter.GetField("Document");
                Field level = filter.GetField("Level");
                // Document and Level are added first so they head the list. The later Common loop
                // finds them already present and adds nothing twice.
                AddFieldEPP2(document);
                AddFieldEPP2(level);
                if (filterSelected.Groups.Any(x => x == "Mechanical"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Mechanical"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Architectural"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Architectural"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Common"))
                {

                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Common"))
                        {
                            if (item.Name != "Level" || item.Name != "Document")
                            {
                                AddFieldEPP2(item);
                                // Host fields are attached right after the Common field named
                                // "Id". In this branch they appear only if the Common group
                                // contains an "Id" field.
                                if (item.Name == "Id")
                                {
                                    if (filterSelected.Groups.Any(x => x == "Host"))
                                    {
                                        if (filterSelected.Groups.Any(x => x == "Host"))
                                        {
                                            foreach (var H in filter.Fields)
                                            {
                                                if (H.GroupCollection.Any(x => x == "Host"))
                                                {
                                                    AddFieldEPP2(H);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (filterSelected.Groups.Any(x => x == "Costs"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Costs"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Selected Parameters"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Selected Parameters"))
                        {
                            // "Quantity" and "res_Quantity" are left out of the Selected
                            // Parameters fields in both branches.
                            if (item.Name != "Quantity")
                            {
                                if (item.Name != "res_Quantity")
                                {
                                    AddFieldEPP2(item);
                                }
                            }
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Assembly"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Assembly"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Group"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Group"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
            }
            else
            {
                // Without Common there is no "Id" anchor, so the Host fields are added as a block
                // after Architectural.
                if (filterSelected.Groups.Any(x => x == "Mechanical"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Mechanical"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Architectural"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Architectural"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Host"))
                {

                    if (filterSelected.Groups.Any(x => x == "Host"))
                    {
                        foreach (var item in filter.Fields)
                        {
                            if (item.GroupCollection.Any(x => x == "Host"))
                            {
                                AddFieldEPP2(item);
                            }
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Costs"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Costs"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }

                if (filterSelected.Groups.Any(x => x == "Selected Parameters"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Selected Parameters"))
                        {

                            if (item.Name != "Quantity")
                            {
                                if (item.Name != "res_Quantity")
                                {
                                    AddFieldEPP2(item);
                                }
                            }

                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Assembly"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Assembly"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
                if (filterSelected.Groups.Any(x => x == "Group"))
                {
                    foreach (var item in filter.Fields)
                    {
                        if (item.GroupCollection.Any(x => x == "Group"))
                        {
                            AddFieldEPP2(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Precondition: a non-empty list, of which only the first field is used. That field is
        /// added checked when its name is in the current selection and unchecked otherwise, unless
        /// a field item with that name is already listed.
        /// </summary>
        public void AddFieldEPP(List<Field> document)
        {

            if (document != null)
            {
                Field field = document[0];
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
        }
        /// <summary>
        /// Adds a field once, keyed by name: checked if _filterSelected.Fields names it, unchecked
        /// otherwise, and nothing if the list already has an item with that Tag. Init must set
        /// _filterSelected before any fill that calls this.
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
        /// Guarantees the selection contains "Common". A null Groups list, or one without "Common",
        /// is replaced by a list holding only "Common", so other groups stored there are dropped.
        /// Example: ["Mechanical"] with no fields becomes Groups ["Common"] and Fields ["Level"].
        /// </summary>
        private void EnforceCommonGroup(ElementFilterSelected selectedFilter)
        {
            if (selectedFilter.Groups != null)
            {
                bool hasCommon = false;
                foreach (string group in selectedFilter.Groups)
                {
                    // Blank entries are skipped rather than compared.
                    if (!String.IsNullOrWhiteSpace(group))
                    {
                        if (group == "Common")
                        {
                            AddLevelField(selectedFilter);
                            hasCommon = true;
                        }
                    }
                }
                if (!hasCommon)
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
        /// Gives the selection a default field: Level is added only when Fields is null or empty. A
        /// non-empty list is left as it is.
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

        /// <summary>
        /// Order matters here. EnforceCommonGroup runs before the originals are captured, so the
        /// restored lists also contain Common and Level. _filterSelected and _filter are set before
        /// any fill, because AddFieldEPP2 and the XML loaders read them. Both lists are emptied so
        /// that repeated calls start fresh.
        /// </summary>
        public void Init(ElementFilter filter, ElementFilterSelected filterSelected)
        {
            EnforceCommonGroup(filterSelected);
            _isLoaded = false;
            _filterSelected = filterSelected;
            _filter = filter;
            originalSelectedFields = filterSelected.Fields;
            originalSelectedGroups = filterSelected.Groups;
            listViewFields.Items.Clear();
            listViewGroups.Items.Clear();

            // FromXml fills both lists when it finds stored data. The branch below builds them
            // from the catalog when it does not.
            if (!FromXml())
            {
                #region Old Stuff
                listViewFields.Items.Clear();
                #region Orig
                FillFieldsListView(_filter, _filterSelected);
                AddGroups(filter, filterSelected);
                // Called last because it removes and re-adds the Selected Parameters fields once
                // the group list exists.
                RefreshSelectedParametersFields(filter, filterSelected);
                #endregion
                #endregion
            }
            else
            {
                // Refreshing Selected Parameters can push those fields to the end, so the stored
                // positions are applied again afterwards.
                RefreshSelectedParametersFields(filter, filterSelected);
                AddSelectedFieldsWithIndexes(_filterSelected);
            }
            // After a fresh fill nothing is selected yet, so this normally leaves both move
            // buttons disabled.
            SetMoveButtons();
        }

        /// <summary>
        /// Selected groups come first, checked and in selection order. Every other catalog group
        /// follows unchecked, in catalog order, skipping names already listed. An exception while
        /// building an entry only skips that group.
        /// </summary>
        private void AddGroups(ElementFilter filter, ElementFilterSelected filterSelected)
        {
            foreach (string item in filterSelected.Groups)
            {
                try
                {
                    Group group = filter.GetGroup(item);
                    ListViewItem newItem = new ListViewItem();
                    // Text is the localized mlCode caption with the group Name as its fallback.
                    // The Tag keeps the Name that the other methods compare against.
                    newItem.Text = Localization.GetString(group.mlCode, group.Name);
                    newItem.Tag = group.Name;
                    newItem.Checked = true;
                    listViewGroups.Items.Add(newItem);
                }
                catch
                {

                }
            }
            if (_filter.Groups != null)
            {
                foreach (var item in _filter.Groups)
                {
                    try
                    {
                        if (!ContainsGroup(item.Name))
                        {
                            ListViewItem newItem = new ListViewItem();
                            newItem.Text = Localization.GetString(item.mlCode, item.Name);
                            newItem.Tag = item.Name;
                            listViewGroups.Items.Add(newItem);
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// When the Selected Parameters group is checked (found by its localized caption), this
        /// removes every field item that either belongs to that group in the catalog or has no
        /// catalog entry. It then re-adds the group's fields through InsertIntoListView, which
        /// appends them, drops res_Quantity and re-applies the checks.
        /// </summary>
        private void RefreshSelectedParametersFields(ElementFilter filter, ElementFilterSelected filterSelected)
        {
            foreach (ListViewItem item in listViewGroups.Items)
            {
                if (item.Text == Localization.GetString("globalCaptionSelectedParemeters"))
                {
                    if (item.Checked)
                    {
                        foreach (ListViewItem listItem in listViewFields.Items)
                        {
                            // Starts true, so an item whose Tag matches no catalog field is
                            // removed as well.
                            bool notPresentedInEpp = true;
                            foreach (var fieldInFilter in _filter.Fields)
                            {
                                if (listItem.Tag as string == fieldInFilter.Name)
                                {
                                    notPresentedInEpp = fieldInFilter.GroupCollection.Any(x => x == "Selected Parameters");
                                    break;
                                }
                            }
                            if (notPresentedInEpp)
                            {
                                listViewFields.Items.Remove(listItem);
                            }
                        }

                        this.InsertIntoListView(item.Tag.ToString(), filter, filterSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Older storage format: rebuilds the lists from the full field and group set the catalog
        /// deserializes, keeping the stored order. It returns false, so Init builds from the
        /// catalog, when that set or the current selection is null.
        /// </summary>
        private bool FromXmlOld()
        {
            ElementFilterSelected filterAll = _filter.DeserializeAllFields();
            ElementFilterSelected filterSelected = _filter.DeserializeSelected();
            ElementFilterSelected current = _filterSelected;
            if (filterAll != null && current != null)
            {
                #region Fiels
                foreach (string item in filterAll.Fields)
                {
                    // A name missing from the catalog makes field.Name throw. The catch below
                    // skips that entry and keeps loading the rest.
                    Field field = _filter.GetField(item);
                    try
                    {
                        // A stored field is checked when the current selection names it, and
                        // unchecked otherwise.
                        if (_filterSelected.Fields.Any(x => x == field.Name))
                        {
                            if (!ContainsField(field.Name))
                            {
                                AddNewField(field, true);
                            }
                        }
                        if (!ContainsField(field.Name))
                        {
                            if (field != null)
                            {
                                if (field.GroupCollection != null)
                                {
                                    AddNewField(field, false);
                                }
                                else
                                    AddNewField(field, false);
                            }
                            else
                                AddNewField(field, false);
                        }
                    }
                    catch
                    {

                    }
                }
                #endregion
                #region Groups
                // Only groups in the stored set are listed, since Init cleared the group list. A
                // group is checked when the current selection contains it.
                if (filterAll.Groups != null)
                {
                    foreach (string item in filterAll.Groups)
                    {
                        try
                        {
                            Group group = _filter.GetGroup(item);
                            if (!ContainsGroup(group.Name))
                            {
                                ListViewItem newItem = new ListViewItem();
                                newItem.Text = Localization.GetString(group.mlCode, group.Name);
                                newItem.Tag = group.Name;
                                if (current.Groups.Any(x => x == group.Name))
                                {
                                    newItem.Checked = true;
                                }
                                listViewGroups.Items.Add(newItem);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                #endregion
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Newer storage format: the selection has an Indexes list parallel to Fields, where
        /// Indexes[i] is the list position of Fields[i]. The lists are then built from the catalog
        /// and each selected field is moved to its stored position. Lengths that differ, or a
        /// missing Indexes, fall back to FromXmlOld.
        /// </summary>
        private bool FromXml()
        {

            if (_filterSelected.Indexes != null && _filterSelected.Indexes.Count == _filterSelected.Fields.Count)
            {
                #region Fiels
                listViewFields.Items.Clear();
                FillFieldsListView(_filter, _filterSelected);
                AddGroups(_filter, _filterSelected);
                AddSelectedFieldsWithIndexes(_filterSelected);
                #endregion
                return true;
            }
            else
            {
                return FromXmlOld();
            }
        }

        /// <summary>
        /// Moves each selected field that is present in the list to its stored position, walking
        /// the catalog order. Example: Fields ["Level","Area"] with Indexes [0,3] moves Level to 0
        /// and Area to 3. The parameter hides the field of the same name, and any exception while
        /// handling one field skips only that field.
        /// </summary>
        private void AddSelectedFieldsWithIndexes(ElementFilterSelected _filterSelected)
        {
            foreach (var item in _filter.Fields)
            {
                try
                {
                    if (_filterSelected.Fields.Any(x => x == item.Name))
                    {
                        if (ContainsField(item.Name))
                        {
                            SelectField(item.Name, _filterSelected.Indexes[_filterSelected.Fields.IndexOf(item.Name)]);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Moves the item tagged name to newIndex. A target past the end is clamped to the last
        /// position: with 5 items, 9 becomes 4. A name not in the list, or an item already in
        /// place, leaves the list unchanged.
        /// </summary>
        private void SelectField(string name, int newIndex)
        {
            int maxItemsCount = listViewFields.Items.Count;
            if (!(newIndex < maxItemsCount))
            {
                newIndex = maxItemsCount - 1;
            }
            int currentIndex = -1;
            // The loop does not stop at a match, so with duplicate tags the last one wins.
            foreach (ListViewItem it in listViewFields.Items)
            {
                var tag = it.Tag as string;
                if (tag == name)
                    currentIndex = it.Index;
            }

            if (!(currentIndex == -1))
            {
                if (!(currentIndex == newIndex))
                {
                    ListViewItem toBeMovedItem = listViewFields.Items[currentIndex];
                    listViewFields.Items.RemoveAt(currentIndex);
                    listViewFields.Items.Insert(newIndex, toBeMovedItem);
                }
            }
        }

        /// <summary>
        /// Appends one field item using the caption priority Caption, localized mlCode, then Name.
        /// The add is skipped when an item's displayed text already equals the field name. The
        /// column is resized afterwards so long captions stay visible.
        /// </summary>
        public void AddNewField(Field field, bool itemChecked)
        {
            ListViewItem newItem = new ListViewItem();
            string caption = field.Name;
            if (!String.IsNullOrEmpty(field.Caption))
            {
                caption = field.Caption;
            }
            else if (!String.IsNullOrEmpty(field.mlCode))
            {
                caption = Localization.GetString(field.mlCode, field.Name);
            }
            newItem.Text = caption;
            newItem.Tag = field.Name;
            newItem.Checked = itemChecked;
            if (!ListViewItemsConains(newItem.Tag as string))
            {
                listViewFields.Items.Add(newItem);
            }
            AutoResizeColumns();
        }
        /// <summary>
        /// Matches on displayed Text, unlike ContainsField, which matches on the Tag.
        /// </summary>
        public bool ListViewItemsConains(string value)
        {
            foreach (ListViewItem listItem in listViewFields.Items)
            {
                if (listItem.Text == value)
                {
                    return true;
                }
            }
            return false;
        }

        private void AddNewFieldString(string field, bool itemChecked)
        {
            ListViewItem newItem = new ListViewItem();
            string caption = field;
            if (!String.IsNullOrEmpty(field))
            {
                caption = field;
            }
            newItem.Text = field;
            newItem.Tag = field;
            newItem.Checked = itemChecked;
            if (ListViewItemsConains(newItem.Tag as string))
            {
                listViewFields.Items.Add(newItem);
            }
        }

        /// <summary>
        /// Matches on the Tag (the field name), so two fields with the same caption count as
        /// different. The fill methods rely on it to avoid adding a field twice.
        /// </summary>
        public bool ContainsField(string name)
        {

            foreach (ListViewItem listItem in listViewFields.Items)
            {
                var tag = listItem.Tag as string;
                if (tag == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches group items on the Tag, which holds the untranslated group Name.
        /// </summary>
        private bool ContainsGroup(string name)
        {
            foreach (ListViewItem listItem in listViewGroups.Items)
            {
                var tag = listItem.Tag as string;
                if (tag == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after a group checkbox has changed. Common cannot be unchecked: it is checked
        /// again, which raises this event once more, and that call returns at the Common branch.
        /// Any other change rebuilds the selection and field list. If no field is left checked,
        /// Level is checked so that the selection never ends up empty.
        /// </summary>
        public virtual void listViewGroups_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            try
            {
                if (_isLoaded)
                {
                    string groupName = e.Item.Tag as string;
                    if (!String.IsNullOrWhiteSpace(groupName))
                    {
                        if (groupName == "Common")
                        {
                            if (!e.Item.Checked)
                            {
                                // Setting Checked here raises ItemChecked again, and that second
                                // call returns on the Common branch because the item is now
                                // checked.
                                e.Item.Checked = true;
                                return;
                            }
                            return;
                        }
                    }
                    RefreshFieldData(e.Item);

                    if (listViewFields.CheckedItems.Count == 0)
                    {
                        ListViewItem levelItem = null;
                        foreach (ListViewItem item in listViewFields.Items)
                        {
                            string fieldName = item.Tag as string;
                            if (!String.IsNullOrWhiteSpace(fieldName))
                            {
                                if (fieldName == "Level")
                                {
                                    levelItem = item;
                                }
                            }
                        }
                        if (levelItem != null)
                        {
                            // Checking Level raises listViewFields_ItemCheck for that item.
                            listViewFields.Items[listViewFields.Items.IndexOf(levelItem)].Checked = true;
                        }
                    }
                }

            }
            catch
            {

            }

        }
        /// <summary>
        /// Copies the checkbox states of both lists into the selection, then updates the field list
        /// for the group that changed. Fields are read before the list is altered, so the check
        /// state of fields about to be removed is kept in the selection.
        /// </summary>
        public void RefreshFieldData(ListViewItem selectedGroupItem)
        {
            //Составить список отобранных параметров
            List<string> fields = new List<string>();
            foreach (ListViewItem item in listViewFields.Items)
            {
                if (item.Checked)
                {
                    fields.Add(item.Tag as string);
                }
            }

            // Составить список отобранных форм
            List<string> groups = new List<string>();
            foreach (ListViewItem item in listViewGroups.Items)
            {
                if (item.Checked)
                    groups.Add(item.Tag as string);
            }
            //Изменить содержимое объекта "выбранные параметры"
            _filterSelected.Fields = fields;
            // New list objects replace the selection's lists, so the ones captured in Init are not
            // changed.
            _filterSelected.Groups = groups;

            FillFieldsListView(_filter, _filterSelected, selectedGroupItem);
        }
        /// <summary>
        /// Drops every unchecked field item from the list.
        /// </summary>
        private void RemoveNotChecked()
        {

            foreach (ListViewItem listItem in listViewFields.Items)
            {
                if (!listItem.Checked)
                {
                    listViewFields.Items.Remove(listItem);
                }
                else
                {
                    List<string> groups = new List<string>();
                    foreach (ListViewItem item in listViewGroups.Items)
                    {
                        if (item.Checked)
                            groups.Add(item.Tag as string);
                    }
                    if (groups.Count > 0)
                    {
                        foreach (string group in groups)
                        {
                            foreach (Field field in _filter.Fields)
                            {
                                if (field.Name == listItem.Tag.ToString())
                                {
                                    bool included = false;
                                    if (field.GroupCollection.Count > 0)
                                    {
                                        for (int i = 0; i < field.GroupCollection.Count; i++)
                                        {
                                            if (field.GroupCollection[i] == group)
                                            {
                                                included = true;
                                            }
                                        }
                                    }
                                    if (!included)
                                    {
                                        listViewFields.Items.Remove(listItem);
                                    }
                                    else
                                    {
                                        listViewFields.Items.Remove(listItem);
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Moves each selected item up one place, leaving any item already at the top. Example:
        /// selected at index 2, it goes to 1 and stays selected because the reinserted item is
        /// reselected.
        /// </summary>
        private void btMoveUp_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem listItem in listViewFields.SelectedItems)
            {
                if (listItem.Index > 0)
                {
                    int iIndex = listItem.Index;
                    ListViewItem item = listItem;
                    listViewFields.Items.RemoveAt(iIndex);
                    listViewFields.Items.Insert(iIndex - 1, item).Selected = true;
                }
            }
            SetMoveButtons();
        }
        /// <summary>
        /// Walks the selected items from last to first, so the lowest item moves first and makes
        /// room. Example: items 1 and 2 selected in a list of 5 gives 2 to 3, then 1 to 2.
        /// </summary>
        private void btMoveDown_Click(object sender, EventArgs e)
        {
            for (int i = listViewFields.SelectedItems.Count - 1; i >= 0; i += -1)
            {
                ListViewItem item = listViewFields.SelectedItems[i];
                if (item.Index < listViewFields.Items.Count - 1)
                {
                    int iIndex = item.Index;
                    ListViewItem itemToMove = item;
                    listViewFields.Items.RemoveAt(iIndex);
                    listViewFields.Items.Insert(iIndex + 1, itemToMove).Selected = true;
                }
            }
            SetMoveButtons();
        }
        /// <summary>
        /// Both buttons start enabled. With no selection both are disabled. Otherwise Up is
        /// disabled if any selected item is first and Down if any is last.
        /// </summary>
        public void SetMoveButtons()
        {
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
        /// The lists are serialized before the selection is restored, so the stored order and
        /// checks come from the list views, not from _filterSelected. The full field set is also
        /// written when the selection lacks an Indexes list matching its field count. The form is
        /// then closed with DialogResult OK.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            _filter.SerializeSelected(listViewFields, listViewGroups);
            if (_filterSelected.Indexes != null && _filterSelected.Indexes.Count == _filterSelected.Fields.Count)
            {

            }
            else
            {
                _filter.SerializeAllFields(listViewFields, listViewGroups);
            }
            // Hands back the list objects captured in Init, undoing the swaps RefreshFieldData
            // made during editing.
            _filterSelected.Fields = originalSelectedFields;
            _filterSelected.Groups = originalSelectedGroups;
            Form form = this.FindForm();
            form.DialogResult = DialogResult.OK;
            form.Close();
        }
        public virtual void listViewFields_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            SetMoveButtons();
        }
        /// <summary>
        /// ItemCheck fires before the state changes, so CheckedItems still counts the old state and
        /// NewValue can still be overridden. The selection is cleared first. An item being checked
        /// then becomes selected so the move buttons apply to it. An item being unchecked is
        /// blocked, or replaced by Level, when it is the last checked item.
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
                    string fieldName = listViewFields.Items[e.Index].Tag as string;
                    if (!String.IsNullOrWhiteSpace(fieldName))
                    {
                        if (fieldName == "Level")
                        {
                            if (e.NewValue == CheckState.Unchecked)
                            {
                                // Level is the last checked field, so the uncheck is cancelled by
                                // forcing NewValue back to Checked.
                                if (listViewFields.CheckedItems.Count == 1)
                                {
                                    e.NewValue = CheckState.Checked;
                                }
                            }
                        }
                        else
                        {
                            // Another field is the last checked one. Example: only Area is checked
                            // and the user unchecks it, so Level is checked instead and ends up
                            // the only checked field.
                            if (listViewFields.CheckedItems.Count == 1)
                            {
                                if (e.NewValue == CheckState.Unchecked)
                                {
                                    ListViewItem levelItem = null;
                                    foreach (ListViewItem item in listViewFields.Items)
                                    {
                                        string name = item.Tag as string;
                                        if (!String.IsNullOrWhiteSpace(name))
                                        {
                                            if (name == "Level")
                                            {
                                                levelItem = item;
                                            }
                                        }
                                    }
                                    if (levelItem != null)
                                    {
                                        // Checking Level here raises this handler again for Level,
                                        // with CurrentValue Unchecked, which selects it.
                                        listViewFields.Items[listViewFields.Items.IndexOf(levelItem)].Checked = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
        }



        private void ElementFilterControl_Load(object sender, EventArgs e)
        {
            _sys = true;
            AutoResizeColumns();
        }

        /// <summary>
        /// A width of -1 sizes the single column to its longest item text. Any exception, such as a
        /// missing column, is ignored.
        /// </summary>
        private void AutoResizeColumns()
        {
            ColumnHeader column;
            try
            {
                column = listViewFields.Columns[0];
                column.Width = -1;
            }
            catch
            {
            }
        }

        private void listViewGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void listViewGroups_Click(object sender, EventArgs e)
        {
            _sys = false;
        }

        /// <summary>
        /// Closes the host form without calling either serializer.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            Form form = this.FindForm();
            form.Close();
        }

        private void bottomnPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// The split container follows the button table's width only when that width exceeds 168,
        /// the control's designed width.
        /// </summary>
        private void tableLayoutPanel2_Resize(object sender, EventArgs e)
        {
            if (tableLayoutPanel2.Width > 168)
            {
                splitContainer1.Width = tableLayoutPanel2.Width;
            }
        }

        private void listViewGroups_Click_1(object sender, EventArgs e)
        {
            listViewGroups_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.listViewFields = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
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
            this.bottomnPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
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
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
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
        #endregion
    }
}
