using System;
using System.Windows.Forms;

namespace Ac.Gui.Forms
{
    /// <summary>
    /// Shows an exception to the user with its details.
    /// </summary>
    public static class ExceptionHandler
    {
        public static void Show(Exception e)
        {
            MessageBox.Show(e.ToString(), e.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
