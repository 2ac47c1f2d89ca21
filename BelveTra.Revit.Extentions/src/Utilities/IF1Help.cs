using System.Windows.Forms;

namespace BelveTra.Revit.Extentions.Utilities
{
    /// <summary>
    /// A form that opens the tool's help when the user presses F1.
    /// </summary>
    public interface IF1Help
    {
        void OpenHelp(object sender, HelpEventArgs hlpevent);
    }
}
