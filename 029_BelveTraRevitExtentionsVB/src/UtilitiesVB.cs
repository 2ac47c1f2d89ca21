using System.Windows.Forms;
using Ac.Mui;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.Extentions.VB
{
    /// <summary>
    /// Messages of the insertion rules, shown by their localisation code.
    /// </summary>
    internal static class UtilitiesVB
    {
        internal static void ShowMessage(string mlCode)
        {
            MessageBoxUtilities.ShowMessage(Localization.GetString(mlCode), MessageBoxIcon.Information);
        }
    }
}
