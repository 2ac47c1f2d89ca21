using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.Common.Controls;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Utilities.AppDomainUtils;


namespace BelveTra.Revit.Extentions.Forms
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated]
    public partial class FormListSelector : Form, IF1Help
    {
        private bool _multiSelect = false;
        private bool _useSavedSize = false;
        private readonly List<ListViewItem> _disabledItems = new List<ListViewItem>();
        private bool _showValues;

        public string SelectedText
        {
            get { return (listView.SelectedItems.Count == 1) ? listView.SelectedItems[0].Text : null; }
        }

        public IEnumerable<string> SelectedTexts
        {
            get
            {
                List<string> retVal = new List<string>();
                if (_multiSelect)
                    foreach (ListViewItem item in listView.CheckedItems) retVal.Add(item.Text);
                return retVal;
            }
        }

        public IEnumerable<object> SelectedIds
        {
            get
            {
                var retVal = new List<object>();
                if (_multiSelect)
                    foreach (ListViewItem item in listView.CheckedItems) retVal.Add(item.Tag);
                return retVal;
            }
        }

        public object SelectedId
        {
            get { return (listView.SelectedItems.Count == 1) ? listView.SelectedItems[0].Tag : null; }
        }


        private FormListSelector(bool useSavedSettings)
        {
            Resize += fListSelector_Resize;
            Load += FormListSelector_Load;
            FormClosed += FormListSelector_FormClosed;

            InitializeComponent();

            HelpRequested += OpenHelp;
        }

        public FormListSelector(IEnumerable<KeyValuePair<string, object>> items)
            : this(items, false)
        {
        }

        public FormListSelector(IEnumerable<KeyValuePair<string, object>> items, bool multiSelect)
            : this(string.Empty, items, multiSelect, true, null, null, false, false)
        {
        }

        /// <summary>
        /// Конструктор класса FormListSelector.
        /// </summary>
        /// <param name="items">словарь, где Key - имя отображаемого элемента списка. Value - объект, хранимый внутри элемента списка.</param>
        public FormListSelector(string caption, IEnumerable<KeyValuePair<string, object>> items)
            : this(caption, items, false, true, null, null, false, false)
        {
        }

        public FormListSelector(string caption, IEnumerable<KeyValuePair<string, object>> items,
            bool multiselect, bool autosort, IEnumerable<int> checkedIndices, IEnumerable<int> disabledIndices,
            bool useSavedSettings, bool showValues)
            : this(useSavedSettings)
        {
            _useSavedSize = useSavedSettings;
            _multiSelect = multiselect;

            listView.Sorting = SortOrder.None;
            listView.CheckBoxes = _multiSelect;
            buttonDeselect.Visible = _multiSelect;

            if (!string.IsNullOrEmpty(caption)) Text = caption;

            foreach (var item in items)
            {
                ListViewItem newItem = new ListViewItem(item.Key);
                newItem.SubItems.Add(new ListViewItem.ListViewSubItem(newItem, item.Value != null ? item.Value.ToString() : string.Empty));
                newItem.Tag = item.Value;
                listView.Items.Add(newItem);
            }

            if (multiselect && (checkedIndices != null && checkedIndices.Any()))
            {
                foreach (int index in checkedIndices)
                {
                    ListViewItem listItem = listView.Items[index];
                    listItem.Checked = true;
                }
            }

            if (disabledIndices != null)
            {
                foreach (int index in disabledIndices)
                {
                    ListViewItem listItem = listView.Items[index];
                    listItem.ForeColor = SystemColors.InactiveCaptionText;
                    _disabledItems.Add(listItem);
                }
            }

            if (autosort)
            {
                listView.Sort();
                listView.Sorting = SortOrder.Ascending;
            }
            _showValues = showValues;
            if (showValues)
            {
                listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
                nameColumn.Width = listView.Width - 20 - 45;
                valueColumn.Width = 45;
            }
            else
            {
                listView.HeaderStyle = ColumnHeaderStyle.None;
                listView.Columns.Remove(valueColumn);
                nameColumn.Width = listView.Width - 20;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            listView.SelectedItems.Clear();
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void FormListSelector_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void FormListSelector_Load(object sender, EventArgs e)
        {
            MyGUI.SetFormLocationByMouse(this);
        }

        private void fListSelector_Resize(object sender, EventArgs e)
        {
            if (_showValues)
            {
                nameColumn.Width = listView.Width - 20 - 45;
                valueColumn.Width = 45;
            }
            else
            {
                nameColumn.Width = listView.Width - 20;
            }
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            if (!_multiSelect && listView.SelectedIndices.Count == 1)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void buttonDeselect_Click(object sender, EventArgs e)
        {
            if (_multiSelect)
                foreach (ListViewItem item in listView.Items) item.Checked = false;
        }

        private void listView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // The items themselves are kept, as the sort moves their indices.
            if (_disabledItems.Contains(listView.Items[e.Index]))
            {
                e.NewValue = CheckState.Unchecked;
            }
        }

        public void OpenHelp(object sender, HelpEventArgs hlpevent)
        {
            ConfigAppDomain.ShowHelp();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private System.ComponentModel.IContainer components;
        internal Button buttonOk;
        internal Button buttonCancel;
        internal ListView listView;
        internal ColumnHeader valueColumn;
        internal Button buttonDeselect;
        internal ColumnHeader nameColumn;

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            buttonOk = new Button();
            buttonCancel = new Button();
            listView = new ListView();
            nameColumn = new ColumnHeader();
            valueColumn = new ColumnHeader();
            buttonDeselect = new Button();
            SuspendLayout();
            // 
            // buttonOk
            // 
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOk.Location = new Point(124, 233);
            buttonOk.Name = "buttonOk";
            buttonOk.Size = new Size(75, 23);
            buttonOk.TabIndex = 0;
            buttonOk.Text = "&OK";
            buttonOk.UseVisualStyleBackColor = true;
            buttonOk.Click += okButton_Click;
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Location = new Point(205, 233);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "&Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += buttonCancel_Click;
            // 
            // listView
            // 
            listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            listView.Columns.AddRange(new ColumnHeader[] { nameColumn, valueColumn });
            listView.FullRowSelect = true;
            listView.HeaderStyle = ColumnHeaderStyle.None;
            listView.HideSelection = false;
            listView.Location = new Point(12, 12);
            listView.MultiSelect = false;
            listView.Name = "listView";
            listView.Size = new Size(268, 215);
            listView.Sorting = SortOrder.Ascending;
            listView.TabIndex = 2;
            listView.UseCompatibleStateImageBehavior = false;
            listView.View = View.Details;
            listView.DoubleClick += listView_DoubleClick;
            listView.ItemCheck += listView_ItemCheck;
            // 
            // nameColumn
            // 
            nameColumn.Text = "Name";
            // 
            // valueColumn
            // 
            valueColumn.Text = "Value";
            // 
            // buttonDeselect
            // 
            buttonDeselect.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonDeselect.Location = new Point(12, 233);
            buttonDeselect.Name = "buttonDeselect";
            buttonDeselect.Size = new Size(75, 23);
            buttonDeselect.TabIndex = 3;
            buttonDeselect.Text = "Select none";
            buttonDeselect.UseVisualStyleBackColor = true;
            buttonDeselect.Visible = false;
            buttonDeselect.Click += buttonDeselect_Click;
            // 
            // FormListSelector
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(292, 262);
            Controls.Add(buttonDeselect);
            Controls.Add(listView);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOk);
            MinimizeBox = false;
            MinimumSize = new Size(284, 289);
            Name = "FormListSelector";
            ShowIcon = false;
            Text = "Select item";
            Click += cancelButton_Click;
            ResumeLayout(false);
        }
    }
}
