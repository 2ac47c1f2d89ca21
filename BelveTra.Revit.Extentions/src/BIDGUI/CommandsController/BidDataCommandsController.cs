/*
 * Builds the bid data grid's context menu and side menu from named commands. A command is
 * registered by name with its click handler and an optional availability test. Executors then make
 * one ToolStripItem per command for each menu, kept in two separate dictionaries, and the items
 * are placed in the requested order. Calls must run in order: set BidData, create the strips,
 * register executors and commands, create and assign the items, insert them, then call
 * HideCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Revit.Extentions.BIDGUI.UserControls;

namespace BelveTra.Revit.Extentions.BIDGUI.CommandsController
{
    /// <summary>A command of the bid data grid: its handler and its items in the two menus.</summary>
    public class BidDataCommand
    {
        public string Name;
        public EventHandler Click;
        /// <summary>Null when the command is always offered.</summary>
        public Func<bool> IsAvailable;
        public ToolStripItem ContextMenuItem;
        public ToolStripItem MenuStripItem;
    }

    public class CommandManager
    {
        /// <summary>
        /// Keyed by command name, which is also the key of the item dictionaries and the name
        /// looked up in the order lists.
        /// </summary>
        public Dictionary<string, BidDataCommand> Commands = new Dictionary<string, BidDataCommand>();
    }

    /// <summary>Makes the menu item of a command.</summary>
    public abstract class CommandExecutor
    {
        public abstract ToolStripItem CreateItem(BidDataCommand command);
    }

    public class ToolStripMenuItemCommandExecutor : CommandExecutor
    {
        /// <summary>
        /// The item's text is the localised string for the command name, and its Name is the raw
        /// command name. Items for the same command in both menus share its click handler.
        /// </summary>
        public override ToolStripItem CreateItem(BidDataCommand command)
        {
            var item = new ToolStripMenuItem(Ac.Mui.Localization.GetString(command.Name)) { Name = command.Name };
            item.Click += command.Click;
            return item;
        }
    }

    /// <summary>
    /// The commands of the bid data grid, shown in the grid's context menu and in the side menu
    /// above it, in the orders GlobalConstants gives.
    /// </summary>
    public class BidDataCommandsController
    {
        public UcBidData BidData;
        public CommandManager _commandManager = new CommandManager();
        public ContextMenuStrip contextMenuStrip;
        public MenuStrip menuStrip;
        protected List<CommandExecutor> _executors = new List<CommandExecutor>();
        readonly Dictionary<string, ToolStripItem> _contextMenuItems = new Dictionary<string, ToolStripItem>();
        readonly Dictionary<string, ToolStripItem> _menuStripItems = new Dictionary<string, ToolStripItem>();

        public BidDataCommandsController() { }

        /// <summary>
        /// BidData must be set before AddCommandsToCommandManager, CreateSideMenuPlaceHolder or
        /// CreateContextMenu, which all read it.
        /// </summary>
        public BidDataCommandsController(UcBidData bidData)
        {
            BidData = bidData;
        }

        public void CreateSideMenuPlaceHolder()
        {
            menuStrip = new MenuStrip { Dock = DockStyle.Top };
            BidData.tableLayoutPanelDynamic.Controls.Add(menuStrip);
        }

        public void CreateContextMenu()
        {
            contextMenuStrip = new ContextMenuStrip();
            BidData.dataGridView.ContextMenuStrip = contextMenuStrip;
        }

        public void RegisterExecutors(List<CommandExecutor> executors)
        {
            _executors = executors;
        }

        public void AddCommand(string name, EventHandler click, Func<bool> isAvailable = null)
        {
            // Adding a name that already exists replaces that command with a new one, which holds
            // no item references yet.
            _commandManager.Commands[name] = new BidDataCommand { Name = name, Click = click, IsAvailable = isAvailable };
        }

        /// <summary>Adds the commands; the grid's own ones in this controller.</summary>
        public virtual void AddCommandsToCommandManager()
        {
            AddCommand(GlobalConstants.menuItemSelectColumn, BidData.menuItemSelectColumn_Click);
            AddCommand(GlobalConstants.menuItemCopyToClipboard, BidData.menuItemCopyToClipboard_Click);
            AddCommand(GlobalConstants.menuItemFilterBySelectedData, BidData.menuItemFilterBySelectedData_Click);
            AddCommand(GlobalConstants.menuItemFilterSelectedEleemnts, BidData.menuItemFilterSelectedEleemnts_Click);
            AddCommand(GlobalConstants.menuItemDistinctValues, BidData.menuItemDistinctValues_Click);
            AddCommand(GlobalConstants.menuItemRemoveFilter, BidData.menuItemRemoveFilter_Click);
            AddCommand(GlobalConstants.menuItemSort, BidData.menuItemSort_Click);
            AddCommand(GlobalConstants.menuItemCopy, BidData.menuItemCopy_Click);
            AddCommand(GlobalConstants.menuItemPaste, BidData.menuItemPaste_Click);
        }

        public void CreateContextMenuItems()
        {
            CreateItems(_contextMenuItems);
        }

        void CreateItems(Dictionary<string, ToolStripItem> items)
        {
            // For each command, only the first executor creates its item, because later executors
            // find the name already taken. Commands that already have an item keep it, so calling
            // this again only fills in new commands. With no executors, nothing is made.
            foreach (BidDataCommand command in _commandManager.Commands.Values)
                foreach (CommandExecutor executor in _executors)
                    if (!items.ContainsKey(command.Name))
                        items[command.Name] = executor.CreateItem(command);
        }

        /// <summary>Also makes the items of commands added after CreateContextMenuItems.</summary>
        public void AssignMenuStripItemInstancesToCommandUiInstances()
        {
            // Each context menu item is then stored on its command. The lookup cannot miss,
            // because items are made only from registered names and commands are never removed.
            CreateItems(_contextMenuItems);
            foreach (var item in _contextMenuItems)
                _commandManager.Commands[item.Key].ContextMenuItem = item.Value;
        }

        /// <summary>Adds the items in the order of the names; "-" is a separator.</summary>
        public void InsertToolStripItemsToContextMenu(ToolStrip menu, List<string> order)
        {
            Insert(menu.Items, _contextMenuItems, order);
        }

        void Insert(ToolStripItemCollection target, Dictionary<string, ToolStripItem> items, List<string> order)
        {
            foreach (string name in order)
            {
                // Names with no matching item are skipped.
                if (name == "-")
                    target.Add(new ToolStripSeparator());
                else if (items.TryGetValue(name, out ToolStripItem item))
                    target.Add(item);
            }
        }

        public void CreateMenuStripItemsFromContexMenuItems()
        {
            // Makes fresh items rather than reusing the context menu ones. A ToolStripItem belongs
            // to one strip at a time, so adding it to the side menu would take it out of the
            // context menu.
            CreateItems(_menuStripItems);
        }

        public void AssignMenuStripInstancesToCommandUiInstances()
        {
            foreach (var item in _menuStripItems)
                _commandManager.Commands[item.Key].MenuStripItem = item.Value;
        }

        public void InsertMenuStripItemsToMenuStripControl(List<string> order)
        {
            // Separators are dropped from the order, so the side menu lists only command items.
            // menuStrip is created by CreateSideMenuPlaceHolder, which must run first.
            Insert(menuStrip.Items, _menuStripItems, order.Where(n => n != "-").ToList());
        }

        /// <summary>Hides the items of the commands that are not offered now.</summary>
        public void HideCommands()
        {
            foreach (BidDataCommand command in _commandManager.Commands.Values)
            {
                // A command with no availability test is always shown. Items not yet assigned to
                // their command are skipped, so this affects only menus filled before it runs.
                bool visible = command.IsAvailable == null || command.IsAvailable();
                if (command.ContextMenuItem != null) command.ContextMenuItem.Visible = visible;
                if (command.MenuStripItem != null) command.MenuStripItem.Visible = visible;
            }
        }
    }
}
