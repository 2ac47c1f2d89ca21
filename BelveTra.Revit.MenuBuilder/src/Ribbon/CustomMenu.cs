/*
 * Adjusts existing ribbon controls through the ribbon tree from ComponentManager.Ribbon rather
 * than the Revit UI API. Every lookup finds the tab by Id, then the panel whose source Id ends
 * with \"%\" plus the panel name, then an item whose Id ends with \"%\" plus the item name.
 * CustomizeMenu filters the given items into stacks that request a size or title change and split
 * buttons that are not synchronized, then applies those settings.
 * CreateNamesForUnnamedTopLevelMenuItems gives blank-Id row panels and separators an Id so these
 * suffix lookups can find them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Windows;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class CustomMenu
    {
        /// <summary>
        /// menuItemsList is enumerated twice, once per filter, so it must yield the same items both
        /// times.
        /// </summary>
        public void CustomizeMenu(
            string tabName,
            string panelName,
            IEnumerable<IMenuItem> menuItemsList)
        {
            List<StackMenuItem> stackMenuItemsList = GetStackItemsListToCustomize(menuItemsList);
            CustomizeStackMenuItemsList(tabName, panelName, stackMenuItemsList);

            List<SplitMenuItem> splitMenuItemsList = GetSplitItemsListToCustomize(menuItemsList);
            CustomizeSplitMenuItemsList(tabName, panelName, splitMenuItemsList);
        }

        /// <summary>
        /// Keeps only items whose exact runtime type is StackMenuItem and that set
        /// UseMenuItemLargeImage or ShowMenuItemTitle; stacks with both unset need no change.
        /// </summary>
        private List<StackMenuItem> GetStackItemsListToCustomize(IEnumerable<IMenuItem> menuItemsList)
        {
            List<StackMenuItem> stackMenuItemsList = new List<StackMenuItem>();

            foreach (IMenuItem menuItem in menuItemsList)
            {
                if (menuItem.GetType() == typeof(StackMenuItem))
                {
                    var stackMenuItem = menuItem as StackMenuItem;

                    if (stackMenuItem.UseMenuItemLargeImage != null || stackMenuItem.ShowMenuItemTitle != null)
                    {
                        stackMenuItemsList.Add(stackMenuItem);
                    }
                }
            }

            return stackMenuItemsList;
        }

        /// <summary>
        /// Keeps only exact SplitMenuItem instances whose IsSynchronizedWithCurrentItem is false;
        /// the rest are left as built.
        /// </summary>
        private List<SplitMenuItem> GetSplitItemsListToCustomize(IEnumerable<IMenuItem> menuItemsList)
        {
            List<SplitMenuItem> splitMenuItemsList = new List<SplitMenuItem>();

            foreach (IMenuItem menuItem in menuItemsList)
            {
                if (menuItem.GetType() == typeof(SplitMenuItem))
                {
                    var splitMenuItem = menuItem as SplitMenuItem;

                    if (splitMenuItem.IsSynchronizedWithCurrentItem == false)
                    {
                        splitMenuItemsList.Add(splitMenuItem);
                    }
                }
            }

            return splitMenuItemsList;
        }

        /// <summary>
        /// Two-item stacks (Item3 empty) pass the large-image flag; three-item stacks omit it, so
        /// it defaults to null and their sizes stay as they are. Both apply the title setting, and
        /// stacks with Item1 or Item2 empty are skipped.
        /// </summary>
        private void CustomizeStackMenuItemsList(string tabName, string panelName, List<StackMenuItem> stackItemsList)
        {
            if (stackItemsList.Any() == true)
            {
                foreach (StackMenuItem stackMenuItem in stackItemsList)
                {
                    if (!string.IsNullOrEmpty(stackMenuItem.Item1) &&
                        !string.IsNullOrEmpty(stackMenuItem.Item2) &&
                        string.IsNullOrEmpty(stackMenuItem.Item3) == true)
                    {
                        CustomizeStackMenuItem(
                            tabName,
                            panelName,
                            stackMenuItem.Item1,
                            stackMenuItem.ShowMenuItemTitle,
                            stackMenuItem.IsSplitItem1,
                            stackMenuItem.UseMenuItemLargeImage);

                        CustomizeStackMenuItem(
                            tabName,
                            panelName,
                            stackMenuItem.Item2,
                            stackMenuItem.ShowMenuItemTitle,
                            stackMenuItem.IsSplitItem2,
                            stackMenuItem.UseMenuItemLargeImage);
                    }

                    if (!string.IsNullOrEmpty(stackMenuItem.Item1) &&
                        !string.IsNullOrEmpty(stackMenuItem.Item2) &&
                        !string.IsNullOrEmpty(stackMenuItem.Item3) == true)
                    {
                        CustomizeStackMenuItem(
                            tabName,
                            panelName,
                            stackMenuItem.Item1,
                            stackMenuItem.ShowMenuItemTitle,
                            stackMenuItem.IsSplitItem1);

                        CustomizeStackMenuItem(
                            tabName,
                            panelName,
                            stackMenuItem.Item2,
                            stackMenuItem.ShowMenuItemTitle,
                            stackMenuItem.IsSplitItem2);

                        CustomizeStackMenuItem(
                            tabName,
                            panelName,
                            stackMenuItem.Item3,
                            stackMenuItem.ShowMenuItemTitle,
                            stackMenuItem.IsSplitItem3);
                    }
                }
            }
        }

        private void CustomizeSplitMenuItemsList(string tabName, string panelName, List<SplitMenuItem> splitItemList)
        {
            if (splitItemList.Any() == true)
            {
                foreach (SplitMenuItem splitItem in splitItemList)
                {
                    CustomizeSplitMenuItem(tabName, panelName, splitItem.Name);
                }
            }
        }

        /// <summary>
        /// Does nothing if no row-panel item matches. Size becomes Large only when
        /// useMenuItemLargeImage is true, since false or null keeps the current size, and ShowText
        /// follows showMenuItemTitle, defaulting to true when null. Example: (null, null) keeps the
        /// size and shows the title.
        /// </summary>
        public void CustomizeStackMenuItem(
            string tabName,
            string panelName,
            string itemName,
            bool? showMenuItemTitle = null,
            bool? isSplitButton = null,
            bool? useMenuItemLargeImage = null)
        {
            RibbonItem ribbonItem = GetRibbonItem(tabName, panelName, itemName, MenuItemType.Stack);

            if (ribbonItem == null) return;

            ribbonItem.Size =
                (useMenuItemLargeImage.GetValueOrDefault()) ?
                RibbonItemSize.Large :
                ribbonItem.Size;

            ribbonItem.ShowText =
                showMenuItemTitle.HasValue ? showMenuItemTitle.GetValueOrDefault() : true;
        }

        /// <summary>
        /// If no split button matches, nothing changes; otherwise synchronization is turned off and
        /// the entry at index 0 is removed from its Items.
        /// </summary>
        public void CustomizeSplitMenuItem(string tabName, string panelName, string itemName)
        {
            RibbonItem ribbonItem = GetRibbonItem(tabName, panelName, itemName, MenuItemType.Split);

            if (ribbonItem == null) return;

            (ribbonItem as RibbonSplitButton).IsSynchronizedWithCurrentItem = false;

            RibbonItem ribbonItem_selectedSplitButton = (ribbonItem as RibbonSplitButton)?.Items[0];

            if (ribbonItem_selectedSplitButton != null)
            {
                (ribbonItem as RibbonSplitButton)?.Items?.Remove(ribbonItem_selectedSplitButton);
            }
        }

        /// <summary>
        /// Sets a top-level item visible or hidden, or flips its current visibility when isVisible
        /// is null; a missing tab or panel makes this a no-op.
        /// </summary>
        public void CustomizeMenuItemVisibility(
            string tabName,
            string panelName,
            string itemName,
            bool? isVisible)
        {
            RibbonPanel ribbonPanel = null;

            ribbonPanel = GetRibbonPanel(tabName, panelName, itemName);

            if (ribbonPanel == null) return;

            ChangeItemVisibility(ribbonPanel, itemName, isVisible);
        }

        /// <summary>
        /// Searches row panels for Stack and top-level split buttons for Split; any other type or
        /// any miss returns null.
        /// </summary>
        private RibbonItem GetRibbonItem(string tabName, string panelName, string itemName, MenuItemType menuItemType)
        {
            RibbonItem foundRibbonItem = null;
            RibbonPanel ribbonPanel = null;

            ribbonPanel = GetRibbonPanel(tabName, panelName, itemName);

            if (ribbonPanel == null) return foundRibbonItem;

            if (menuItemType == MenuItemType.Stack)
            {
                foundRibbonItem = FindMenuItemInRibbonRowPanel(ribbonPanel, itemName);
            }
            else if (menuItemType == MenuItemType.Split)
            {
                foundRibbonItem = FindRibbonSplitButton(ribbonPanel, itemName);
            }

            return foundRibbonItem;
        }

        private void GetTopLevelMenuItem(string tabName, string panelName, string itemName)
        {
        }

        /// <summary>
        /// Tabs are matched by Id, not by displayed title, and the first exact match wins.
        /// </summary>
        private RibbonTab GetRibbonTab(RibbonControl ribbon, string tabName)
        {
            foreach (RibbonTab ribbonTab in ribbon.Tabs)
            {
                if (ribbonTab.Id == tabName)
                {
                    return ribbonTab;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by suffix, so a panel named \"Tools\" matches any source Id ending in
        /// \"%Tools\", whatever precedes the \"%\".
        /// </summary>
        private RibbonPanel GetRibbonPanel(RibbonTab ribbonTab, string panelName)
        {
            foreach (RibbonPanel panel in ribbonTab.Panels)
            {
                if (panel.Source.Id.EndsWith("%" + panelName))
                {
                    return panel;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a missing tab as well as a missing panel, so callers need one null
        /// check.
        /// </summary>
        private RibbonPanel GetRibbonPanel(
            string tabName,
            string panelName,
            string itemName)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;

            RibbonPanel ribbonPanel = null;
            RibbonTab ribbonTab = null;

            ribbonTab = GetRibbonTab(ribbon, tabName);

            if (ribbonTab == null) return ribbonPanel;

            ribbonPanel = null;

            ribbonPanel = GetRibbonPanel(ribbonTab, panelName);

            return ribbonPanel;
        }

        /// <summary>
        /// Looks one level deep inside row panels only; items placed directly on the panel are not
        /// considered.
        /// </summary>
        private RibbonItem FindMenuItemInRibbonRowPanel(RibbonPanel ribbonPanel, string itemName)
        {
            foreach (RibbonItem item in ribbonPanel.Source.Items)
            {
                if (item.GetType() == typeof(RibbonRowPanel))
                {
                    RibbonRowPanel rb = item as RibbonRowPanel;

                    foreach (RibbonItem subitem in rb.Items)
                    {
                        if (subitem.Id.EndsWith("%" + itemName))
                        {
                            return subitem;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only top-level items of exact type RibbonSplitButton are checked, so split buttons
        /// inside stacks are not found.
        /// </summary>
        private RibbonItem FindRibbonSplitButton(RibbonPanel ribbonPanel, string itemName)
        {
            foreach (RibbonItem ribbonItem in ribbonPanel.Source.Items)
            {
                if (ribbonItem.GetType() == typeof(RibbonSplitButton))
                {
                    RibbonSplitButton rsb = ribbonItem as RibbonSplitButton;

                    if (ribbonItem.Id.EndsWith("%" + itemName))
                    {
                        return ribbonItem;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs ribbon items with topLevelItemsList by position, so it does nothing unless the
        /// counts are equal. An item with an empty Id gets \"%\" plus the list item's Name only
        /// when a row panel lines up with a StackMenuItem or a separator with a SeparatorMenuItem.
        /// Example: list [stack \"A\", separator \"S\"] against two unnamed items of those kinds
        /// gives Ids \"%A\" and \"%S\".
        /// </summary>
        public void CreateNamesForUnnamedTopLevelMenuItems(
            IList<IMenuItem> topLevelItemsList,
            string tab,
            string panel)
        {
            RibbonControl ribbon = ComponentManager.Ribbon;

            RibbonTab ribbonTab = null;

            ribbonTab = GetRibbonTab(ribbon, tab);

            if (ribbonTab == null) return;

            RibbonPanel ribbonPanel = GetRibbonPanel(ribbonTab, panel);

            if (ribbonPanel == null) return;

            if(!(ribbonPanel.Source.Items.Count() == topLevelItemsList.Count))
            {
                return;
            }

            int index = 0;

            foreach(RibbonItem item in ribbonPanel.Source.Items)
            {
                if(string.IsNullOrEmpty(item.Id) && IsMatchConditionsForCreateName(item, topLevelItemsList[index]))
                {
                    item.Id = "%" + topLevelItemsList[index].Name;
                }

                // Advances for every ribbon item, named or not, to keep the pairing aligned.
                ++index;
            }

        }

        private bool IsMatchConditionsForCreateName(RibbonItem item, IMenuItem menuItem)
        {
            if(item.GetType() == typeof(RibbonRowPanel) && menuItem.GetType() == typeof(StackMenuItem))
            {
                return true;
            }
            else if (item.GetType() == typeof(RibbonSeparator) && menuItem.GetType() == typeof(SeparatorMenuItem))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first item whose Id ends with \"%\" plus itemName changes, and items with a
        /// null Id are skipped. Example: with isVisible null, a visible item is hidden and a second
        /// call shows it again.
        /// </summary>
        private void ChangeItemVisibility(RibbonPanel ribbonPanel, string itemName, bool? isVisible)
        {
            foreach (RibbonItem ribbonItem in ribbonPanel.Source.Items)
            {
                // compare id !
                if (ribbonItem.Id != null && ribbonItem.Id.EndsWith("%" + itemName))
                {
                    if (isVisible.HasValue)
                    {
                        ribbonItem.IsVisible = isVisible.Value;
                    }
                    else
                    {
                        ribbonItem.IsVisible = !ribbonItem.IsVisible;
                    }

                    break;
                }
            }
        }
    }
}
