/*
 * Registers menu commands built from functions that take a UIApplication. Each function is wrapped
 * in an action on a UIDocument, which hands the document's application to the function, and an
 * icon is optional.
 */
using BelveTra.CommonControls.Models.Commands;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.Providers
{
    public class SplitMenuCommandProvider : ActionCommandProvider
    {
        public SplitMenuCommandProvider() : base()
        {
            InitCommands();
        }

        private void InitCommands()
        {
            
        }

        public void AddToolCommandAction(Func<UIApplication, Result> toolCommandItem, string name, string displayName, string tooltip)
        {
            AddToolCommandAction( toolCommandItem,  name,  displayName,  tooltip,  null);
        }
        public void AddToolCommandAction(Func<UIApplication, Result> toolCommandItem, string name, string displayName, string tooltip, Image icon)
        {
            // The Result returned by the wrapped function is discarded by the action.
            AddCommand(name, displayName, tooltip, icon, new Action<UIDocument>(x => toolCommandItem(x.Application)));
        }

        /// <summary>
        /// Returns a new provider, not this instance, with a separator already added; commands
        /// added to this instance are not carried over to it.
        /// </summary>
        public SplitMenuCommandProvider GetCommandProvider()
        {
            var scp = new SplitMenuCommandProvider();
            scp.AddSeparator();
            return scp;
        }
    }
}
