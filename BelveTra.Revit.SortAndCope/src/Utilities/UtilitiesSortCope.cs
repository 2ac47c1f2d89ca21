/*
 * Shows a warning message box with only an OK button, its text looked up by code through
 * Localization.GetString and its caption used as given.
 */
using System.Windows.Forms;
using BelveTra.Revit.Extentions;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.SortAndCope.Utilities
{
    using Ac.Mui;

    internal class UtilitiesSortCope
    {
        public static void ShowMessage(string messageCode, string caption)
        {
            var message = Localization.GetString(messageCode);

            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
