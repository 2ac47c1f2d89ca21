/*
 * Hosts a checkable, reorderable list of filter levels with OK and Cancel buttons and reports the
 * chosen levels to its host. Each row is keyed by a GlobalConstants name, shows localized text and
 * starts in alphabetical order, with Category and Level checked by default. Hosts can hide rows,
 * move chosen rows to the top checked, or pin rows near the end through FixCategories. The pinned
 * positions in _fixedIndices then keep those rows checked and unselectable, and stop other rows
 * from moving down into them. SelectedFilter reads back the checked keys, while button clicks and
 * check changes surface as the OkClicked, CancelClicked and SelectionChanged events.
 */
using Ac.Mui;
using BelveTra.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.ElementsFilter.Forms
{
    public partial class ElementFilterControl : UserControl
    {
        /// <summary>
        /// Row positions pinned by FixCategories; null until that call, and every handler that
        /// reads it treats null as having no pinned rows.
        /// </summary>
        private List<int> _fixedIndices = null;

        public ElementFilterControl()
        {
            InitializeComponent();
            Localization.SetControlsText(this);
            // Rows must exist before SetDefaultValues, which finds them by key; Items[key] returns
            // null for a key not yet added.
            InitializeItems();
            SetDefaultValues();
        }

        private void InitializeItems()
        {
            // Name is the key that every other method looks rows up by and that SelectedFilter
            // returns; Text is only the display label.
            var items = new[]
            {
                new ListViewItem() { Name = GlobalConstants.Global_Document },
                new ListViewItem() { Name = GlobalConstants.Global_Level },
                new ListViewItem() { Name = GlobalConstants.Global_Department },
                new ListViewItem() { Name = GlobalConstants.Global_RoomName },
                new ListViewItem() { Name = GlobalConstants.Global_RoomNumber },
                new ListViewItem() { Name = GlobalConstants.Global_Category },
                new ListViewItem() { Name = GlobalConstants.Global_Family },
                new ListViewItem() { Name = GlobalConstants.Global_Type },
                new ListViewItem() { Name = GlobalConstants.Global_Phase },
                new ListViewItem() { Name = GlobalConstants.Global_Mark },
                new ListViewItem() { Name = GlobalConstants.Global_Id },
                new ListViewItem() { Name = GlobalConstants.Global_Functionality },
                new ListViewItem() { Name = GlobalConstants.Global_HostFamily },
                new ListViewItem() { Name = GlobalConstants.Global_HostType },
                new ListViewItem() { Name = GlobalConstants.Global_HostMark },
                new ListViewItem() { Name = GlobalConstants.Global_HostID },
                new ListViewItem() { Name = GlobalConstants.Global_SpaceName },
                new ListViewItem() { Name = GlobalConstants.Global_SpaceNumber },
                new ListViewItem() { Name = GlobalConstants.Global_ZoneName },
                new ListViewItem() { Name = GlobalConstants.Global_SystemType },
                new ListViewItem() { Name = GlobalConstants.Global_SystemName },
                new ListViewItem() { Name = GlobalConstants.Global_BID_Phase },
                new ListViewItem() { Name = GlobalConstants.Global_BID_Keynote },
            };

            foreach (var item in items)
            {
                item.Text = Localization.GetString(item.Name);
            }

            // Sorting uses the localized text, so the starting order depends on the current
            // language.
            listViewFilterLevelList.Items.AddRange(items.OrderBy(i => i.Text).ToArray());
        }

        /// <summary>
        /// Only ever grows the control: Size changes just when the new value is at least as tall
        /// and as wide, so 200x500 replaces 187x493 but 150x600 leaves it unchanged.
        /// </summary>
        private System.Drawing.Size MinimumSize
        {
            get
            {
                return Size;
            }
            set
            {
                if (Size.Height <= value.Height && !(Size.Width > value.Width))
                    Size = value;
            }
        }


        public bool CancelButtonVisible
        {
            get
            {
                return buttonCancel.Visible;
            }
            set
            {
                buttonCancel.Visible = value;
            }
        }

        /// <summary>
        /// Greys, checks and moves each named row toward the end of the list, recording its new
        /// position so the list handlers can keep it checked and in place; names with no matching
        /// row are skipped.
        /// </summary>
        public void FixCategories(IList<string> fixedCategories)
        {
            if(fixedCategories != null)
            {
                _fixedIndices = new List<int>();

                foreach (var cat in fixedCategories)
                {
                    var item = listViewFilterLevelList.Items[cat];

                    if (item != null)
                    {
                        item.ForeColor = SystemColors.InactiveCaptionText;
                        item.Checked = true;

                        // The target is counted back from the list end by the category's position
                        // in fixedCategories; with one category and 23 rows, reverseCatIndex is 0
                        // and index is 22.
                        var reverseCatIndex = fixedCategories.Count - 1 - fixedCategories.IndexOf(item.Name);
                        var index = listViewFilterLevelList.Items.Count - 1 - reverseCatIndex;

                        var oldIndex = item.Index;
                        listViewFilterLevelList.Items.Remove(item);
                        // Removing the row shifts every later row up by one, so positions already
                        // recorded above oldIndex are decremented to stay on their rows.
                        for (int i = 0; i < _fixedIndices.Count; i++)
                            if (_fixedIndices[i] > oldIndex) _fixedIndices[i]--;

                        // After removal the list is one shorter, so in the 23-row example index 22
                        // equals Count and the row is appended rather than inserted.
                        if(index == listViewFilterLevelList.Items.Count)
                        {
                            listViewFilterLevelList.Items.Add(item);
                        }
                        else
                        {
                            listViewFilterLevelList.Items.Insert(index, item);
                        }
                        
                        _fixedIndices.Add(index);
                    }
                }
            }
        }

        /// <summary>
        /// Unchecks every row, then puts the filter's rows at the top, checked, in the filter's
        /// order.
        /// </summary>
        public void SetSelectedLevels(IEnumerable<string> filter)
        {
            if (filter != null)
            {
                foreach(ListViewItem cat in listViewFilterLevelList.Items)
                {
                    cat.Checked = false;
                }

                // Walking the filter backwards while inserting at 0 keeps its order: for [Level,
                // Category], Category goes in first and Level then lands above it.
                for (int i=filter.Count() - 1; i >= 0; i--)
                {
                    listViewFilterLevelList.Items.Remove(listViewFilterLevelList.Items[filter.ElementAt(i)]);

                    // The old row is replaced by a new item carrying the same key and freshly
                    // localized text, so colours set on the old item are not carried over.
                    listViewFilterLevelList.Items.Insert(0, filter.ElementAt(i), Localization.GetString(filter.ElementAt(i)), String.Empty).Checked = true;
                }
            }
        }

        /// <summary>
        /// Same reordering as the other overload, but the key itself is used as the display text
        /// instead of a localized string.
        /// </summary>
        public void SetSelectedLevels(List<string> fieldList, List<string> filter)
        {
            if (filter != null)
            {
                foreach (ListViewItem cat in listViewFilterLevelList.Items)
                {
                    cat.Checked = false;
                }

                for (int i = filter.Count() - 1; i >= 0; i--)
                {
                    listViewFilterLevelList.Items.Remove(listViewFilterLevelList.Items[filter.ElementAt(i)]);

                    listViewFilterLevelList.Items.Insert(0, filter.ElementAt(i), filter.ElementAt(i), string.Empty).Checked = true;
                }
            }
        }

        /// <summary>
        /// Rows are removed entirely, so they can no longer be checked or returned by
        /// SelectedFilter.
        /// </summary>
        public void HideLevels(IEnumerable<string> hiddenCategories)
        {
            if(hiddenCategories != null)
            {
                foreach (var cat in hiddenCategories)
                {
                    listViewFilterLevelList.Items.Remove(listViewFilterLevelList.Items[cat]);
                }
            }
        }

        /// <summary>
        /// Builds a new list on each read from the checked rows' keys, in list order, so the move
        /// buttons change the order the host receives.
        /// </summary>
        public List<string> SelectedFilter
        {
            get
            {
                var filter = new List<string>();

                foreach(var index in listViewFilterLevelList.CheckedIndices)
                {
                    filter.Add(listViewFilterLevelList.Items[(int)index].Name);
                }

                return filter;
            }
        }

        /// <summary>
        /// Both keys must be among the rows added in InitializeItems.
        /// </summary>
        private void SetDefaultValues()
        {
            listViewFilterLevelList.Items[GlobalConstants.Global_Category].Checked = true;
            listViewFilterLevelList.Items[GlobalConstants.Global_Level].Checked = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each selected row swaps with the one above and stays selected; the top row is left where
        /// it is.
        /// </summary>
        private void moveUpButton_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewFilterLevelList.SelectedItems)
            {
                if (item.Index > 0)
                {
                    int index = item.Index;
                    ListViewItem itemToReplace = item;
                    listViewFilterLevelList.Items.RemoveAt(index);
                    listViewFilterLevelList.Items.Insert(index - 1, itemToReplace).Selected = true;
                }
            }
        }

        /// <summary>
        /// Walks the selection from the bottom so adjacent selected rows move as a block: with rows
        /// 3 and 4 selected, 4 moves to 5 before 3 moves to 4.
        /// </summary>
        private void moveDownButton_Click(object sender, EventArgs e)
        {
            for (int i = listViewFilterLevelList.SelectedItems.Count - 1; i >= 0; i--)
            {
                var item = listViewFilterLevelList.SelectedItems[i];

                // A row neither leaves the list end nor moves into a pinned position.
                if (item.Index < listViewFilterLevelList.Items.Count - 1
                    && !(_fixedIndices != null && _fixedIndices.Contains(item.Index + 1)))
                {
                    int index = item.Index;
                    ListViewItem itemToReplace = item;
                    listViewFilterLevelList.Items.RemoveAt(index);
                    listViewFilterLevelList.Items.Insert(index + 1, itemToReplace).Selected = true;
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, new EventArgs());
            }
        }

        private void saveFilterButton_Click(object sender, EventArgs e)
        {
            if (OkClicked != null)
            {
                OkClicked(this, new EventArgs());
            }
        }

        /// <summary>
        /// Pinned rows are stripped from the selection, so the move buttons never act on them; both
        /// buttons are enabled only while another row stays selected.
        /// </summary>
        private void filterLevelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if(_fixedIndices != null)
            {
                foreach(var index in _fixedIndices)
                {
                    if (listViewFilterLevelList.SelectedIndices.Contains(index))
                        listViewFilterLevelList.SelectedIndices.Remove(index);
                }
            }

            buttonMoveDown.Enabled = listViewFilterLevelList.SelectedIndices.Count > 0;
            buttonMoveUp.Enabled = listViewFilterLevelList.SelectedIndices.Count > 0;
        }

        /// <summary>
        /// Fires on every check change, including programmatic ones; the constructor's default
        /// checks run before any host can subscribe.
        /// </summary>
        private void filterLevelList_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, new EventArgs());
        }

        /// <summary>
        /// Overriding NewValue before the change applies keeps pinned rows checked whatever the
        /// user clicks.
        /// </summary>
        private void filterLevelList_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_fixedIndices != null && _fixedIndices.Contains(e.Index))
            {
                e.NewValue = CheckState.Checked;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (OkClicked != null)
            {
                OkClicked(this, new EventArgs());
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, new EventArgs());
            }
        }

        public event EventHandler OkClicked;

        public event EventHandler CancelClicked;

        public event EventHandler SelectionChanged;
    }
}
