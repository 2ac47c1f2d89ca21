/*
 * Plain data for one menu command: its name, shown text, tooltip, optional WPF icon and the
 * callback run with a Revit UIDocument.
 */
using System;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BelveTra.CommonControls.Models.Commands
{
    public class ActionCommandItem
    {
        #region Properties

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Tooltip { get; set; }
        public Image Icon { get; set; }

        public Action<UIDocument> CommandActionCallback { get; set; }

        #endregion
    }
}
