/*
 * Collects menu command entries, in insertion order, plus optional extra controls for a menu.
 * Separators and isolate-frame-host markers are stored as ordinary items. They carry reserved
 * names and null callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BelveTra.CommonControls.Models.Commands
{
    public class ActionCommandProvider
    {
        /// <summary>
        /// Optional; when it is null, OnMenuItemsEnded adds nothing.
        /// </summary>
        public List<Control> CustomControls;
        public bool ShowOtherMenus = true;
        private List<ActionCommandItem> _commands = new List<ActionCommandItem>();

        public List<ActionCommandItem> Commands
        {
            get => _commands;
            // Replacing the list swaps the backing store, so later AddCommand calls append to the
            // new list.
            set => _commands = value;
        }

        public void AddCommand(string name, string displayName, string tooltip, Action<UIDocument> callback)
        {
            AddCommand(name, displayName, tooltip, null, callback);
        }

        public void AddCommand(string name, string displayName, string tooltip, System.Windows.Controls.Image icon,
            Action<UIDocument> callback)
        {
            _commands.Add(new ActionCommandItem()
            {
                Name = name,
                DisplayName = displayName,
                CommandActionCallback = callback,
                Tooltip = tooltip,
                Icon = icon
            });
        }

        public void AddSeparator()
        {
            // A marker entry with empty texts and no callback; its reserved name is the only thing
            // that sets it apart from a real command.
            AddCommand("--Separator--", "", "", null);
        }

        public void AddIsolateFrameHostCommands()
        {
            AddCommand("--IsolateFrameHost--", "", "", null);
        }

        public void OnMenuItemsEnded(List<Control> managerMenuItems)
        {
            if (!ReferenceEquals(CustomControls, null))
            {
                // The same control instances are appended after the caller's existing items.
                managerMenuItems.AddRange(CustomControls);
            }
        }
    }
}
