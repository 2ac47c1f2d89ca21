/*
 * Lets the user pick and order the fields of an ElementFilter in a checkable list, optionally
 * narrowed by a second checkable list of groups. Init must run first: it fills both lists from the
 * filter and a saved ElementFilterSelected and only then turns on the event handlers through
 * _isLoaded. Checking a group rebuilds the field list through RemoveNotChecked and
 * RefreshFieldData. Once the group list has been clicked, checking a group also re-sorts fields by
 * their per-group order. OK passes both lists to the filter's SerializeSelected and closes the
 * host form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls.DataSerializations;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Controls
{
	public class ElementFilterControl : UserControl
	{
		/// <summary>
		/// Source of every field and group; set by Init, and read by most handlers, so they need
		/// Init to have run.
		/// </summary>
		private ElementFilter _filter;
		/// <summary>
		/// Saved selection given to Init; RefreshFieldData re-checks its field names after each
		/// rebuild.
		/// </summary>
		private ElementFilterSelected _filterSelected;
		internal ListView listViewFields;
		private SplitContainer splitContainer1;
		private TableLayoutPanel tableLayoutPanel1;
		internal ListView listViewGroups;
		internal Panel bottomnPanel;
		private Button buttonOK;
		private Button buttonMoveDown;
		private Button buttonMoveUp;
		private ColumnHeader columnHeader1;
		private Button buttonCancel;
		private TableLayoutPanel tableLayoutPanel2;
		private TableLayoutPanel tableLayoutPanel3;
		/// <summary>
		/// Stays false while Init fills the lists, so the check events raised by that filling
		/// neither rebuild fields nor change the selection.
		/// </summary>
		bool _isLoaded = false;
		/// <summary>
		/// True until the group list is clicked; while true, group check changes skip the reorder
		/// pass in listViewGroups_ItemChecked.
		/// </summary>
		bool _sys = true;
		private IContainer components = null;

		#region constructors
		
		//Constructor of class
		public ElementFilterControl()
		{
			InitializeComponent();
			// Skips localization when the control is shown in the designer.
			if(!DesignMode)
			{
				Localization.SetControlsText(this);
			}
		}
		#endregion

		public ElementFilterSelected GetElementFilterSelected
		{
			get
			{
				return _filterSelected;
			}
		}
		
		public void Init(ElementFilter filter, ElementFilterSelected filterSelected)
		{
			_isLoaded = false;
			_filterSelected = filterSelected;
			_filter = filter;
			listViewFields.Items.Clear();
			listViewGroups.Items.Clear();
			// Saved fields go first, in saved order and checked; names that GetField does not find
			// are skipped.
			foreach (string f in filterSelected.Fields)
			{
				Field field = filter.GetField(f);
				if (field != null)
				{
					AddNewField(field, true);
				}
			}
			// Every other field is appended unchecked, with the Tag name as the key that keeps
			// duplicates out.
			foreach (Field field in _filter.Fields)
			{
				if (!ContainsField(field.Name))
				{
					AddNewField(field, false);
				}
			}
			foreach (string group in filterSelected.Groups)
			{
				var g = filter.GetGroup(group);
				ListViewItem item = new ListViewItem();
				item.Text = Localization.GetString(g.mlCode, g.Name);
				item.Tag = g.Name;
				item.Checked = true;
				listViewGroups.Items.Add(item);
			}
			// With no saved groups the group list is hidden and its height is added to the
			// splitter distance so the field list takes the space, e.g. 205 + 121 = 326.
			if(filterSelected.Groups.Count == 0)
            {
				int groupListMargin = listViewGroups.Height;
				listViewGroups.Visible = false;
				splitContainer1.SplitterDistance = splitContainer1.SplitterDistance + groupListMargin;
            }
			// A null group collection leaves only the saved groups in the list.
			if(_filter.Groups != null)
            {
				foreach (var group in _filter.Groups)
				{
					if (!ContainsGroup(group.Name))
					{
						ListViewItem item = new ListViewItem();
						item.Text = Localization.GetString(group.mlCode, group.Name);
						item.Tag = group.Name;
						listViewGroups.Items.Add(item);
					}
				}
			}
			SetMoveButtons();
			// Set last, so that only user actions from here on reach the check handlers.
			_isLoaded = true;
		}

		/// <summary>
		/// Display text is the Caption if set, else the localized mlCode, else the Name; the Tag is
		/// always the Name, which every lookup in this control compares against.
		/// </summary>
		private void AddNewField(Field field, bool itemChecked)
		{
			ListViewItem item = new ListViewItem();
			string text = field.Name;
			if (!string.IsNullOrEmpty(field.Caption))
			{
				text = field.Caption;
			}
			else if (!string.IsNullOrEmpty(field.mlCode))
			{
				text = Localization.GetString(field.mlCode, field.Name);
			}
			item.Text = text;
			item.Tag = field.Name;
			item.Checked = itemChecked;
			listViewFields.Items.Add(item);
		}

		/// <summary>
		/// Linear search over the Tag names of the field items.
		/// </summary>
		private bool ContainsField(string name)
		{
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

		private bool ContainsGroup(string name)
		{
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
		
		private void listViewGroups_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			if (_isLoaded)
			{
				RefreshFieldData();
			}

            // First moves each selected field up one place, like btMoveUp_Click. Then, for each
            // checked group in list order, it collects every field item whose field lies in that
            // group and has an order entry for it. Each item is collected once only, so the first
            // matching group fixes its order value. The collected items are sorted by
            // ListViewItemSorterForDefaultIndexes and replace the whole list, so items that were
            // not collected leave it.
            if (!_sys)
            {
				foreach (ListViewItem item in listViewFields.SelectedItems)
				{
					if (item.Index > 0)
					{
						var index = item.Index;
						var swap = item;
						listViewFields.Items.RemoveAt(index);
						listViewFields.Items.Insert(index - 1, swap).Selected = true;
					}
				}
				List<string> checkedGroups = new List<string>();
				foreach (ListViewItem group in listViewGroups.Items)
				{
					if (group.Checked)
					{
						checkedGroups.Add(group.Tag as string);
					}
				}

				List<ListViewFieldsOrderListClass> sortedFieldsList = new List<ListViewFieldsOrderListClass>();

				foreach (string checkedGroup in checkedGroups)
				{
					foreach (ListViewItem item in listViewFields.Items)
					{
						foreach(Field field in _filter.Fields)
						{
							if (field.Name == item.Tag.ToString())
							{
								for (int i = 0; i < field.GroupCollection.Count; i++)
								{
									if(field.GroupCollection[i] == checkedGroup)
									{
										int defaultOrder = item.Index;
										ListViewItem swap = item;
										for (int j = 0; j < field.fieldOrderIndex.Count; j++)
										{
											if (field.fieldOrderIndex[j].fieldGroupAppearance == checkedGroup)
											{
												int orderInGroup = field.fieldOrderIndex[j].orderIndexInGroup;
												ListViewFieldsOrderListClass newItemForSort =
													new ListViewFieldsOrderListClass(swap, defaultOrder, orderInGroup, item.Checked);
												bool allreadyAdded = false;
												foreach (ListViewFieldsOrderListClass addedItem in sortedFieldsList)
												{
													if (addedItem.clone == item)
													{
														allreadyAdded = true;
													}
												}
												if (!allreadyAdded)
												{
													sortedFieldsList.Add(newItemForSort);
												}
												// Only the first order entry for this group is used.
												break;
											}
										}			
									}	
								}
							}
						}
					}
				}
				sortedFieldsList.Sort(new ListViewItemSorterForDefaultIndexes());
                // The list is cleared only when something will refill it, so it is not emptied
                // when no field has order data for the checked groups.
                if (sortedFieldsList.Count > 0)
                {
					listViewFields.Items.Clear();
				}
				foreach(ListViewFieldsOrderListClass item in sortedFieldsList)
                {
					listViewFields.Items.Add(item.clone);
				}
				
			}
		}

		/// <summary>
		/// Drops unchecked or out-of-group items, then appends fields that are not yet listed: all
		/// fields when no group is checked, otherwise fields in any checked group. Appended text
		/// comes from mlCode only, not from Caption. Finally it re-checks any listed item whose
		/// name is in the saved selection.
		/// </summary>
		private void RefreshFieldData()
		{
			RemoveNotChecked();
			List<string> checkedGroups = new List<string>();
			foreach (ListViewItem group in listViewGroups.Items)
			{
				if (group.Checked)
				{
					checkedGroups.Add(group.Tag as string);
				}
			}
			if (checkedGroups.Count == 0)
			{
				foreach (Field field in _filter.Fields)
				{
					if (!ContainsField(field.Name))
					{
						ListViewItem item = new ListViewItem();
						item.Text = Localization.GetString(field.mlCode, field.Name);
						item.Tag = field.Name;
						listViewFields.Items.Add(item);
					}
				}
			}
			else
			{
				foreach (string checkedGroup in checkedGroups)
				{
					foreach (Field field in _filter.Fields)
					{
						for (int i = 0; i < field.GroupCollection.Count; i++)
						{
							if (field.GroupCollection[i] == checkedGroup)
							{
								if (!ContainsField(field.Name))
								{
									ListViewItem item = new ListViewItem();
									item.Text = Localization.GetString(field.mlCode, field.Name);
									item.Tag = field.Name;
									listViewFields.Items.Add(item);
								}
							}
						}
					}
				}
			}
			foreach (string fields in _filterSelected.Fields)
            {
				foreach (ListViewItem viewItems in listViewFields.Items)
				{
					if (!viewItems.Checked)
					{
						if (viewItems.Tag.ToString() == fields)
						{
							viewItems.Checked = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// An unchecked item is removed. A checked item is removed on the pass for any checked
		/// group its field does not list. With A and B checked, a field in A only is therefore
		/// dropped on the B pass.
		/// </summary>
		private void RemoveNotChecked()
        {
            foreach (ListViewItem item in listViewFields.Items)
            {
				if(!item.Checked)
                {
					listViewFields.Items.Remove(item);
                }
                else
                {
					List<string> checkedGroups = new List<string>();
					foreach (ListViewItem group in listViewGroups.Items)
					{
						if (group.Checked)
						{
							checkedGroups.Add(group.Tag as string);
						}
					}
					if(checkedGroups.Count > 0)
                    {
						foreach (string checkedGroup in checkedGroups)
						{
							foreach (Field field in _filter.Fields)
							{
								if (field.Name == item.Tag.ToString())
								{
									bool isChcecked = false;
									if(field.GroupCollection.Count > 0)
                                    {
										for (int i = 0; i < field.GroupCollection.Count; i++)
										{
											if (field.GroupCollection[i] == checkedGroup)
											{
												isChcecked = true;
											}
										}
									}
									if (!isChcecked)
									{
										listViewFields.Items.Remove(item);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each selected item moves one place up; an item already at the top stays. The re-inserted
		/// item is selected again so the selection follows it.
		/// </summary>
		private void btMoveUp_Click(object sender, EventArgs e)
		{
			foreach (ListViewItem item in listViewFields.SelectedItems)
			{
				if (item.Index > 0)
				{
					var index = item.Index;
					var swap = item;
					listViewFields.Items.RemoveAt(index);
					listViewFields.Items.Insert(index - 1, swap).Selected = true;
				}
			}			
			SetMoveButtons();
		}

		private void btMoveDown_Click(object sender, EventArgs e)
		{
			// Walks the selection from the bottom, so that adjacent selected items each move down
			// instead of swapping with one another.
			for (int i = listViewFields.SelectedItems.Count - 1; i >= 0; i--)
			{
				ListViewItem item = listViewFields.SelectedItems[i];
				if (item.Index < listViewFields.Items.Count - 1)
				{
					var index = item.Index;
					var swap = item;
					listViewFields.Items.RemoveAt(index);
					listViewFields.Items.Insert(index + 1, swap).Selected = true;
				}
			}
			SetMoveButtons();
		}

		/// <summary>
		/// Both buttons are off with no selection; a selected item at the top or bottom turns off
		/// the matching direction.
		/// </summary>
		private void SetMoveButtons()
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
		/// Needs the control to sit on a form; DialogResult is set before Close so the caller sees
		/// OK.
		/// </summary>
		private void btOK_Click(object sender, EventArgs e)
		{
			_filter.SerializeSelected(listViewFields, listViewGroups);
			Form thisForm = FindForm();
			thisForm.DialogResult = DialogResult.OK;
			thisForm.Close();
		}

		private void listViewFields_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			SetMoveButtons();
		}

		/// <summary>
		/// ItemCheck fires before the state changes, so CurrentValue Unchecked means the item is
		/// being checked. After loading, that item becomes the only selection, which also refreshes
		/// the move buttons through ItemSelectionChanged.
		/// </summary>
		private void listViewFields_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			foreach (ListViewItem item in listViewFields.SelectedItems)
			{
				item.Selected = false;
			}
			if (e.CurrentValue == CheckState.Unchecked && _isLoaded)
			{
				listViewFields.Items[e.Index].Selected = true;
			}
		}

        private void ElementFilterControl_Load(object sender, EventArgs e)
        {
			_sys = true;
		}

        private void listViewGroups_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After a user click on the group list, later group checks also run the reorder pass.
        /// </summary>
        private void listViewGroups_Click(object sender, EventArgs e)
        {
			_sys = false;
		}

        /// <summary>
        /// Closes without serializing and without setting DialogResult.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
			FindForm().Close();
        }

        private void bottomnPanel_Paint(object sender, PaintEventArgs e)
        {

        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Fields sit in the top split panel, and groups and buttons in the bottom one, which
		/// FixedPanel.Panel2 keeps fixed in size, so resizing grows the field list.
		/// </summary>
		private void InitializeComponent()
		{
			this.listViewFields = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.splitContainer1 = new SplitContainer();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.listViewGroups = new ListView();
			this.bottomnPanel = new Panel();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.buttonMoveUp = new Button();
			this.buttonCancel = new Button();
			this.buttonMoveDown = new Button();
			this.buttonOK = new Button();
			this.tableLayoutPanel3 = new TableLayoutPanel();
			((ISupportInitialize)this.splitContainer1).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.bottomnPanel.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// listViewFields
			// 
			this.listViewFields.CheckBoxes = true;
			this.listViewFields.Columns.AddRange(new ColumnHeader[] { this.columnHeader1 });
			this.listViewFields.Dock = DockStyle.Fill;
			this.listViewFields.FullRowSelect = true;
			this.listViewFields.HeaderStyle = ColumnHeaderStyle.None;
			this.listViewFields.HideSelection = false;
			this.listViewFields.Location = new Point(3, 3);
			this.listViewFields.Name = "listViewFields";
			this.listViewFields.Size = new Size(155, 199);
			this.listViewFields.TabIndex = 4;
			this.listViewFields.UseCompatibleStateImageBehavior = false;
			this.listViewFields.View = View.Details;
			this.listViewFields.ItemCheck += new ItemCheckEventHandler(this.listViewFields_ItemCheck);
			this.listViewFields.ItemSelectionChanged += new ListViewItemSelectionChangedEventHandler(this.listViewFields_ItemSelectionChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Width = 150;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.FixedPanel = FixedPanel.Panel2;
			this.splitContainer1.Location = new Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = Orientation.Horizontal;
			this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel3);
			this.splitContainer1.Panel1.RightToLeft = RightToLeft.No;
			this.splitContainer1.Panel2.Controls.Add(this.tableLayoutPanel1);
			this.splitContainer1.Panel2.RightToLeft = RightToLeft.No;
			this.splitContainer1.Size = new Size(161, 394);
			this.splitContainer1.SplitterDistance = 205;
			this.splitContainer1.TabIndex = 6;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.listViewGroups, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.bottomnPanel, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.Size = new Size(161, 185);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// listViewGroups
			// 
			this.listViewGroups.CheckBoxes = true;
			this.listViewGroups.Dock = DockStyle.Fill;
			this.listViewGroups.FullRowSelect = true;
			this.listViewGroups.HideSelection = false;
			this.listViewGroups.Location = new Point(3, 3);
			this.listViewGroups.Name = "listViewGroups";
			this.listViewGroups.Size = new Size(155, 121);
			this.listViewGroups.TabIndex = 4;
			this.listViewGroups.UseCompatibleStateImageBehavior = false;
			this.listViewGroups.View = View.List;
			this.listViewGroups.ItemChecked += new ItemCheckedEventHandler(this.listViewGroups_ItemChecked);
			this.listViewGroups.SelectedIndexChanged += new EventHandler(this.listViewGroups_SelectedIndexChanged);
			this.listViewGroups.Click += new EventHandler(this.listViewGroups_Click);
			// 
			// bottomnPanel
			// 
			this.bottomnPanel.Anchor = AnchorStyles.Bottom;
			this.bottomnPanel.AutoSize = true;
			this.bottomnPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.bottomnPanel.Controls.Add(this.tableLayoutPanel2);
			this.bottomnPanel.Location = new Point(0, 127);
			this.bottomnPanel.Margin = new Padding(0);
			this.bottomnPanel.Name = "bottomnPanel";
			this.bottomnPanel.Size = new Size(161, 58);
			this.bottomnPanel.TabIndex = 5;
			this.bottomnPanel.Paint += new PaintEventHandler(this.bottomnPanel_Paint);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSize = true;
			this.tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.buttonMoveUp, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.buttonCancel, 1, 1);
			this.tableLayoutPanel2.Controls.Add(this.buttonMoveDown, 1, 0);
			this.tableLayoutPanel2.Controls.Add(this.buttonOK, 0, 1);
			this.tableLayoutPanel2.Location = new Point(0, 0);
			this.tableLayoutPanel2.Margin = new Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel2.Size = new Size(162, 58);
			this.tableLayoutPanel2.TabIndex = 2;
			// 
			// buttonMoveUp
			// 
			this.buttonMoveUp.Location = new Point(3, 3);
			this.buttonMoveUp.Name = "buttonMoveUp";
			this.buttonMoveUp.Size = new Size(75, 23);
			this.buttonMoveUp.TabIndex = 0;
			this.buttonMoveUp.Text = "btMoveUp";
			this.buttonMoveUp.UseVisualStyleBackColor = true;
			this.buttonMoveUp.Click += new EventHandler(this.btMoveUp_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new Point(84, 32);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 1;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new EventHandler(this.btCancel_Click);
			// 
			// buttonMoveDown
			// 
			this.buttonMoveDown.Location = new Point(84, 3);
			this.buttonMoveDown.Name = "buttonMoveDown";
			this.buttonMoveDown.Size = new Size(75, 23);
			this.buttonMoveDown.TabIndex = 0;
			this.buttonMoveDown.Text = "btMoveDown";
			this.buttonMoveDown.UseVisualStyleBackColor = true;
			this.buttonMoveDown.Click += new EventHandler(this.btMoveDown_Click);
			// 
			// buttonOK
			// 
			this.buttonOK.Location = new Point(3, 32);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.UseVisualStyleBackColor = true;
			this.buttonOK.Click += new EventHandler(this.btOK_Click);
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.AutoSize = true;
			this.tableLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel3.ColumnCount = 1;
			this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel3.Controls.Add(this.listViewFields, 0, 0);
			this.tableLayoutPanel3.Dock = DockStyle.Fill;
			this.tableLayoutPanel3.Location = new Point(0, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 1;
			this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel3.Size = new Size(161, 205);
			this.tableLayoutPanel3.TabIndex = 5;
			// 
			// ElementFilterControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Margin = new Padding(3, 3, 3, 0);
			this.Name = "ElementFilterControl";
			this.Size = new Size(161, 394);
			this.Load += new EventHandler(this.ElementFilterControl_Load);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((ISupportInitialize)this.splitContainer1).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.bottomnPanel.ResumeLayout(false);
			this.bottomnPanel.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.ResumeLayout(false);
		}
    }
}
