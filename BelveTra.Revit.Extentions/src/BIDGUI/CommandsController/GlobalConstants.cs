/*
 * Holds the bid data grid's command names, each string equal to the name of its constant, and
 * builds the ordered lists of names that lay out the grid's context menu and side menu. Both lists
 * begin with the show-elements command from ElementViewControl, and "-" entries sit between groups
 * of commands.
 */
using System.Collections.Generic;

namespace BelveTra.Revit.Extentions.BIDGUI.CommandsController
{
    /// <summary>The command names of the bid data grid (also their text codes) and their menu orders.</summary>
    public static class GlobalConstants
    {
        public const string menuItemSelectColumn = "menuItemSelectColumn";
        public const string menuItemCopyToClipboard = "menuItemCopyToClipboard";
        public const string menuItemFilterBySelectedData = "menuItemFilterBySelectedData";
        public const string menuItemFilterSelectedEleemnts = "menuItemFilterSelectedEleemnts";
        public const string menuItemDistinctValues = "menuItemDistinctValues";
        public const string menuItemRemoveFilter = "menuItemRemoveFilter";
        public const string menuItemSort = "menuItemSort";
        public const string menuItemCopy = "menuItemCopy";
        public const string menuItemPaste = "menuItemPaste";
        public const string menuItemDeleteRows = "menuItemDeleteRows";
        public const string menuItemCopyValue = "menuItemCopyValue";
        public const string menuItemChangeValue = "menuItemChangeValue";
        public const string menuItemSortMark = "menuItemSortMark";
        public const string menuItemCopyHostElementMark = "menuItemCopyHostElementMark";
        public const string menuItemSetSwingDirection = "menuItemSetSwingDirection";
        public const string menuItemCreateSchedule = "menuItemCreateSchedule";

        /// <summary>The grid's context menu; with the element commands when asked.</summary>
        public static List<string> GetMainElementContextMenuCommandsOrder(bool withElementCommands)
        {
            // The general part comes first: show elements, then the selection and clipboard
            // commands, then after "-" the filter and sort commands. This part is present whether
            // or not element commands are asked for.
            var order = new List<string> { ElementViewController.ElementViewControl.menuItemShowElements, menuItemSelectColumn, menuItemCopyToClipboard, menuItemCopy, menuItemPaste, "-",
                menuItemFilterBySelectedData, menuItemFilterSelectedEleemnts, menuItemDistinctValues, menuItemRemoveFilter, menuItemSort };
            // When asked for, a further "-" and six element commands follow the sort command;
            // menuItemChangeValue appears in neither list.
            if (withElementCommands)
                order.AddRange(new[] { "-", menuItemDeleteRows, menuItemCopyValue, menuItemSortMark, menuItemCopyHostElementMark, menuItemSetSwingDirection, menuItemCreateSchedule });
            return order;
        }

        /// <summary>The side menu: the element commands.</summary>
        public static List<string> GetMainElementCommandsOrderWithElementViewControl()
        {
            // The same six element commands in another order, with sort mark first after show
            // elements and delete rows last, and no "-" entries.
            return new List<string> { ElementViewController.ElementViewControl.menuItemShowElements, menuItemSortMark, menuItemCopyValue, menuItemCopyHostElementMark, menuItemSetSwingDirection, menuItemCreateSchedule, menuItemDeleteRows };
        }
    }
}
