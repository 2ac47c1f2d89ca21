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

        /// <summary>Each field's caption is the text of its localisation code, or its name where the code has none.</summary>
        internal static void SetCaptions(ref Common.Controls.DataSerializations.ElementFilter filter)
        {
            foreach (var field in filter.Fields)
                field.Caption = Localization.GetString(field.mlCode ?? field.Name, field.Name);
        }
    }
}
