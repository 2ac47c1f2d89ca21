/*
 * Builds ready-to-use ribbon menu items (push buttons, pulldowns, split buttons, stacks and
 * separators) from partly filled descriptions, generic command types or Command objects. Most
 * factory methods return a new item rather than the one passed in. Missing names, titles, images,
 * tooltips and long descriptions are resolved through the MenuBuilder given to the constructor.
 * Lookups use the item name plus a suffix such as "16", "32", "Ribbon", "Tooltip" or
 * "TooltipLong", and any string result containing "$" is treated as not found, which triggers a
 * fallback key or clears the value. The container builders rebuild their children by type, keep
 * some child instances as given and modify them, and drop the kinds they do not accept.
 */
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.MenuBuilder.Ribbon
{
    public class Menu
    {
        /// <summary>
        /// Supplies item-type classification, localized strings and localized bitmaps; every lookup
        /// in this class goes through it.
        /// </summary>
        private MenuBuilder _menuBuilder;

        public Menu(MenuBuilder menuBuilder)
        {
            _menuBuilder = menuBuilder;
        }

        /// <summary>
        /// With no Name set, GetPushItem names the item after typeof(T).Name and derives its
        /// images, title, tooltips and full class name from that.
        /// </summary>
        public IMenuItem CreatePushItem<T>()
        {
            PushMenuItem pushitem = new PushMenuItem()
            {
                ClassType = typeof(T),
            };

            return GetPushItem(pushitem);
        }

        /// <summary>
        /// A non-empty name replaces the type name as the lookup key, but the type name is still
        /// tried as a fallback for images, title and tooltips the name does not resolve; a null or
        /// empty name behaves like the parameterless overload.
        /// </summary>
        public IMenuItem CreatePushItem<T>(string name, string title = null)
        {
            PushMenuItem pushitem = new PushMenuItem()
            {
                ClassType = typeof(T),
                Name = name,
                Title = title,
            };

            return GetPushItem(pushitem);
        }

        /// <summary>
        /// The title is used as given; the name and every other lookup still come from
        /// typeof(T).Name.
        /// </summary>
        public IMenuItem CreatePushItemWithTitle<T>(string title)
        {
            PushMenuItem pushitem = new PushMenuItem()
            {
                ClassType = typeof(T),
                Title = title
            };

            return GetPushItem(pushitem);
        }

        /// <summary>
        /// Returns a new PushMenuItem built from the argument, or null when it has neither Name nor
        /// ClassType; the argument itself is never returned.
        /// </summary>
        public IMenuItem CreatePushItem(PushMenuItem pushitem)
        {           
            return GetPushItem(pushitem);
        }

        /// <summary>
        /// Copies the command's fields directly with no localized lookups, so images or tooltips
        /// the command lacks stay empty.
        /// </summary>
        public IMenuItem CreatePushItem(Command command)
        {
            return CreateMenuItem(command, new PushMenuItem());
        }

        /// <summary>
        /// The flag only takes effect if the result later passes through GetPullDownItem, as inside
        /// a stack, where true copies each push child's small image into its large image.
        /// </summary>
        public IMenuItem CreatePullDownItem(Command command, bool? useSmallImagesForPulldownChildItems = null)
        {
            return CreateMenuItem(command, new PulldownMenuItem() { UseSmallImagesForChildItems = useSmallImagesForPulldownChildItems });
        }

        /// <summary>
        /// Unlike the Command overload, this goes through GetPullDownItem, so it returns null for
        /// an empty name and fills images, title and tooltips from localized lookups.
        /// </summary>
        public IMenuItem CreatePullDownItem(string name, string title, IList<IMenuItem> items, bool? useSmallImagesForPulldownChildItems = null)
        {
            PulldownMenuItem pulldownItem = new PulldownMenuItem()
            {
                Name = name,
                Title = title,
                Items = items,
                UseSmallImagesForChildItems = useSmallImagesForPulldownChildItems,
            };

            return GetPullDownItem(pulldownItem);
        }

        /// <summary>
        /// The branch follows MenuBuilder's classification of the item passed in, so callers pass a
        /// fresh PushMenuItem or PulldownMenuItem to get the matching fields; only the push branch
        /// also copies ClassName.
        /// </summary>
        private IMenuItem CreateMenuItem(Command command, IMenuItem menuItem)
        {
            var menuItemType = _menuBuilder.GetMenuItemType(menuItem);

            menuItem.Name = command.Name;
            menuItem.Title = command.Text;

            if(menuItemType == MenuItemType.Push)
            {
                PushMenuItem result = menuItem as PushMenuItem;

                result.ClassName = command.ClassName;
                result.LongDescription = command.LongDescription;
                result.ToolTipImage = command.ToolTipImage;
                result.SmallImage = command.SmallImage;
                result.LargeImage = command.LargeImage;
                result.ToolTip = command.ToolTip;
                result.LongDescription = command.LongDescription;

                return result;
            }

            if (menuItemType == MenuItemType.Pull)
            {
                PulldownMenuItem result = menuItem as PulldownMenuItem;

                result.LongDescription = command.LongDescription;
                result.ToolTipImage = command.ToolTipImage;
                result.SmallImage = command.SmallImage;
                result.LargeImage = command.LargeImage;
                result.ToolTip = command.ToolTip;
                result.LongDescription = command.LongDescription;

                return result;
            }

            // Any other item type gets only Name and Title from the command.
            return menuItem;
        }

        /// <summary>
        /// Delegates to the IMenuItem overload, so a null or empty name becomes a fresh GUID
        /// string.
        /// </summary>
        public IMenuItem CreateSeparator(string name = null)
        {
            return CreateSeparator(new SeparatorMenuItem()
            {
                Name = name
            });
        }

        /// <summary>
        /// Always returns a new separator carrying only the input's name and Parent; no other
        /// property is copied.
        /// </summary>
        public IMenuItem CreateSeparator(IMenuItem menuItem)
        {
            // The GUID gives unnamed separators distinct names, e.g. two unnamed separators in one
            // pulldown get different names.
            var name = string.IsNullOrEmpty(menuItem.Name) ? Guid.NewGuid().ToString() : menuItem.Name;

            return new SeparatorMenuItem()
            {
                Name = name,
                Parent = menuItem.Parent,
            };
        }

        /// <summary>
        /// Builds a fresh split button from a SplitMenuItem, keeping push children and rebuilt
        /// separators; pulldowns and other kinds are dropped.
        /// </summary>
        public IMenuItem CreateSplitMenuItem(IMenuItem menuItem)
        {
            SplitMenuItem splitMenuItem = menuItem as SplitMenuItem;

            // Visibility is set before the name check, so an unnamed input still yields an empty
            // split item with the same IsVisible rather than null.
            SplitMenuItem result = new SplitMenuItem()
            {
                Items = new List<IMenuItem>(),
                IsVisible = menuItem.IsVisible,
            };

            if (string.IsNullOrEmpty(splitMenuItem.Name)) return result;

            result.Name = splitMenuItem.Name;
            result.Title = splitMenuItem.Title;
            result.IsSynchronizedWithCurrentItem = splitMenuItem.IsSynchronizedWithCurrentItem;

            if (splitMenuItem.Items != null)
            {
                foreach (var item in splitMenuItem.Items)
                {
                    // Push children are added as the same instances, so later changes to them are
                    // shared with the input.
                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Push)
                    {
                        result.Items.Add(item);
                        continue;
                    }

                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Separator)
                    {
                        result.Items.Add(CreateSeparator(item));
                        continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for an unnamed input, unlike CreateSplitMenuItem, which returns an empty
        /// item.
        /// </summary>
        public IMenuItem CreateStackMenuItem(IMenuItem menuItem)
        {
            StackMenuItem stackMenuItem = menuItem as StackMenuItem;

            // Holds the current child's resulting name for the Item1 to Item3 slots; it is reset
            // to empty after each child, so separators and skipped pulldowns leave an empty slot.
            string name = string.Empty;

            if (string.IsNullOrEmpty(stackMenuItem.Name)) return null;

            int itemCounter = 0;

            StackMenuItem result = new StackMenuItem
            {
                Items = new List<IMenuItem>(),
                Name = stackMenuItem.Name,
                UseMenuItemLargeImage = stackMenuItem.UseMenuItemLargeImage,
                ShowMenuItemTitle = stackMenuItem.ShowMenuItemTitle,
            };

            if (stackMenuItem.Items != null)
            {
                foreach (IMenuItem item in stackMenuItem.Items)
                {
                    // Pulldowns are rebuilt through GetPullDownItem; an unnamed one yields null,
                    // but it still takes a position in the counter.
                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Pull)
                    {
                        IMenuItem pullDown = GetPullDownItem(item);
                        if (pullDown != null)
                        {
                            name = pullDown.Name;
                            result.Items.Add(pullDown);
                        }
                    }

                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Push)
                    {
                        name = item.Name;
                        result.Items.Add(item);
                    }

                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Separator)
                    {
                        result.Items.Add(CreateSeparator(item));
                    }

                    // The counter advances for every child, including separators and dropped
                    // items. Example: children push "A", a separator and pulldown "B" give Item1
                    // "A", Item2 empty and Item3 "B"; a fourth child is added to Items but sets no
                    // slot.
                    itemCounter++;

                    result.Item1 = itemCounter == 1 ? name : result.Item1;
                    result.Item2 = itemCounter == 2 ? name : result.Item2;
                    result.Item3 = itemCounter == 3 ? name : result.Item3;

                    // The split flag is read from the input pulldown, not the rebuilt copy, for
                    // the same slot position.
                    if (_menuBuilder.GetMenuItemType(item) == MenuItemType.Pull)
                    {
                        result.IsSplitItem1 =
                            itemCounter == 1 ? (item as PulldownMenuItem).IsSplitButton :
                            result.IsSplitItem1;
                        result.IsSplitItem2 =
                            itemCounter == 2 ? (item as PulldownMenuItem).IsSplitButton :
                            result.IsSplitItem2;
                        result.IsSplitItem3 =
                            itemCounter == 3 ? (item as PulldownMenuItem).IsSplitButton :
                            result.IsSplitItem3;
                    }

                    name = string.Empty;
                }
            }

            // Negating a null bool? gives null, so large images are cleared when
            // UseMenuItemLargeImage is false or unset and kept only when it is true. Push children
            // are the caller's instances, so their LargeImage is cleared as well.
            if (!result.UseMenuItemLargeImage ?? true) 
            {
                foreach (IMenuItem item in result.Items)
                {
                    item.LargeImage = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new pulldown with images, title, tooltip and long description resolved from
        /// Name, holding push children and rebuilt separators; other child kinds are dropped.
        /// </summary>
        public IMenuItem GetPullDownItem(IMenuItem menuItem)
        {
            PulldownMenuItem item = menuItem as PulldownMenuItem;

            // An unnamed pulldown returns null. A stack that holds one leaves it out of its
            // Items.
            if (string.IsNullOrEmpty(item.Name)) return null;

            PulldownMenuItem result = new PulldownMenuItem();

            result.Items = new List<IMenuItem>();
            result.UseSmallImagesForChildItems = item.UseSmallImagesForChildItems;

            result.Name = item.Name;

            // An explicit image wins; otherwise the localized bitmap named after the item plus
            // "16" or "32" is used, e.g. "Tools16" and "Tools32" for a pulldown named Tools.
            result.SmallImage = item.SmallImage != null ? item.SmallImage : _menuBuilder.GetLocalizedBitmap(result.Name + "16");
            result.LargeImage = item.LargeImage != null ? item.LargeImage : _menuBuilder.GetLocalizedBitmap(result.Name + "32");

            // Without an explicit title, GetTitle tries the name plus "Ribbon", then the bare
            // name.
            if(!string.IsNullOrEmpty(item.Title))
            {
                result.Title = item.Title;
            }
            else if(!string.IsNullOrEmpty(item.Name))
            { 
                result.Title = GetTitle(result.Name);
            }
            else
            {
                result.Title = ".";
            }

            result.ToolTip = GetTooltip(result, item);
            result.LongDescription = GetLongDescription(result, item);

            if (item.Items != null)
            {
                foreach (var subItem in item.Items)
                {
                    // Parent is set on the input child itself, so the caller's items are tagged
                    // with this pulldown's name; it must happen before CreateSeparator, which
                    // copies Parent from the child.
                    subItem.Parent = item.Name;

                    if (_menuBuilder.GetMenuItemType(subItem) == MenuItemType.Push)
                    {
                        // When the flag is true, each push child's LargeImage is overwritten with
                        // its SmallImage on the shared instance.
                        if(result.UseSmallImagesForChildItems ?? false)
                        {
                            subItem.LargeImage = subItem.SmallImage;
                        }

                        result.Items.Add(subItem);
                        continue;
                    }

                    if (_menuBuilder.GetMenuItemType(subItem) == MenuItemType.Separator)
                    {
                        result.Items.Add(CreateSeparator(subItem));
                        continue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a new push item, or returns null when there is neither a Name nor a ClassType to
        /// name it from.
        /// </summary>
        private IMenuItem GetPushItem(IMenuItem menuItem)
        {
            PushMenuItem pushMenuItem = menuItem as PushMenuItem;

            // Only a caller-supplied name makes the class type name worth trying as a second key,
            // since otherwise the resolved name already is that type name.
            bool isItemNameEnteredManualy = !string.IsNullOrEmpty(pushMenuItem.Name);

            if (string.IsNullOrEmpty(pushMenuItem.Name) && pushMenuItem.ClassType == null) return null;

            PushMenuItem result = new PushMenuItem();

            result.Name = string.IsNullOrEmpty(pushMenuItem.Name) ? pushMenuItem.ClassType.Name : pushMenuItem.Name;
            result.Title = string.IsNullOrEmpty(pushMenuItem.Title) ? pushMenuItem.Title : pushMenuItem.Title;
            // Example: Name "Export" with ClassType ExportCommand first looks up "Export16" and
            // "Export32"; the blocks below then try "ExportCommand16" and "ExportCommand32" for
            // whichever is still null.
            result.SmallImage = pushMenuItem.SmallImage != null ? pushMenuItem.SmallImage : _menuBuilder.GetLocalizedBitmap(result.Name + "16");
            result.LargeImage = pushMenuItem.LargeImage != null ? pushMenuItem.LargeImage : _menuBuilder.GetLocalizedBitmap(result.Name + "32");

            if (isItemNameEnteredManualy && result.SmallImage == null && pushMenuItem.ClassType != null)
            {
                var name = pushMenuItem.ClassType.Name;
                result.SmallImage = _menuBuilder.GetLocalizedBitmap(name + "16");
            }

            if (isItemNameEnteredManualy && result.LargeImage == null && pushMenuItem.ClassType != null)
            {
                var name = pushMenuItem.ClassType.Name;
                result.LargeImage = _menuBuilder.GetLocalizedBitmap(name + "32");
            }

            result.ToolTip = GetTooltip(result, isItemNameEnteredManualy, pushMenuItem);
            result.LongDescription = GetLongDescription(result, isItemNameEnteredManualy, pushMenuItem);

            // A Title set on the input is kept. Otherwise the title comes from the
            // localized lookup for the resolved name.
            result.Title = string.IsNullOrEmpty(pushMenuItem.Title) ? GetTitle(result.Name) : pushMenuItem.Title;

            // If the title for a manual name is still unresolved, the localized string for the
            // bare class type name is used instead.
            if (string.IsNullOrEmpty(pushMenuItem.Title) && result.Title.Contains("$") & isItemNameEnteredManualy && pushMenuItem.ClassType != null)
            {
                var classTypeName = pushMenuItem.ClassType.Name;
                result.Title = _menuBuilder.GetLocalizedString(classTypeName);
            }

            // An explicit ClassName wins, then the type's full name; with neither, a fixed
            // "NoCommandAssigned" value is stored.
            if (!string.IsNullOrEmpty(pushMenuItem.ClassName))
            {
                result.ClassName = pushMenuItem.ClassName;
            }
            else if (pushMenuItem.ClassType != null)
            {
                result.ClassName = pushMenuItem.ClassType.FullName;
            }
            else
            {
                result.ClassName = "NoCommandAssigned";
            }

            return result;
        }

        /// <summary>
        /// Tries the name plus "Tooltip", then, for a manual name, the class type name plus
        /// "Tooltip"; a result still containing "$" becomes an empty string, so no unresolved text
        /// is returned.
        /// </summary>
        private string GetTooltip(PushMenuItem result, bool isItemNameEnteredManualy, PushMenuItem pushMenuItem)
        {
            string tooltip = _menuBuilder.GetLocalizedString(result.Name + "Tooltip");

            if (tooltip.Contains("$") & isItemNameEnteredManualy && pushMenuItem.ClassType != null)
            {
                string classTypeName = pushMenuItem.ClassType.Name;
                tooltip = _menuBuilder.GetLocalizedString(classTypeName + "Tooltip");
            }

            if (tooltip.Contains("$")) tooltip = string.Empty;

            return tooltip;
        }

        /// <summary>
        /// Follows the same fallback chain as the push GetTooltip, with the "TooltipLong" suffix.
        /// </summary>
        private string GetLongDescription(PushMenuItem result, bool isItemNameEnteredManualy, PushMenuItem pushMenuItem)
        {
            string longDescription = _menuBuilder.GetLocalizedString(result.Name + "TooltipLong");

            if (longDescription.Contains("$") & isItemNameEnteredManualy && pushMenuItem.ClassType != null)
            {
                string classTypeName = pushMenuItem.ClassType.Name;
                longDescription = _menuBuilder.GetLocalizedString(classTypeName + "TooltipLong");
            }

            if (longDescription.Contains("$")) longDescription = string.Empty;

            return longDescription;
        }

        /// <summary>
        /// Pulldowns have no class type, so only the name plus "Tooltip" is tried before an
        /// unresolved result is cleared.
        /// </summary>
        private string GetTooltip(PulldownMenuItem result, PulldownMenuItem pulldownMenuItem)
        {
            string tooltip = _menuBuilder.GetLocalizedString(result.Name + "Tooltip");

            if (tooltip.Contains("$")) tooltip = string.Empty;

            return tooltip;
        }

        /// <summary>
        /// Only the name plus "TooltipLong" is tried; an unresolved result becomes empty.
        /// </summary>
        private string GetLongDescription(PulldownMenuItem result, PulldownMenuItem pulldownMenuItem)
        {
            string longDescription = _menuBuilder.GetLocalizedString(result.Name + "TooltipLong");

            if (longDescription.Contains("$")) longDescription = string.Empty;

            return longDescription;
        }

        /// <summary>
        /// Prefers the name plus "Ribbon" and falls back to the bare name; the fallback is returned
        /// even if it still contains "$", and GetPushItem tests for that again.
        /// </summary>
        private string GetTitle(string name)
        {
            string title = _menuBuilder.GetLocalizedString(name + "Ribbon");

            if (title.Contains("$"))
            {
                title = _menuBuilder.GetLocalizedString(name);
            }

            return title;
        }
    }
}
