using System.Windows.Forms;

namespace BelveTra.ElementUtils.RevitUiUtils
{
    /// <summary>
    /// Key presses sent to Revit as if typed: they go to the focused window, Revit's own once the
    /// add-in's dialogs are closed.
    /// </summary>
    public static class RevitSendKeys
    {
        /// <summary>
        /// One Escape ends one level of the running command or selection.
        /// </summary>
        public static void PressEscape()
        {
            SendKeys.SendWait("{ESC}");
        }
    }
}
