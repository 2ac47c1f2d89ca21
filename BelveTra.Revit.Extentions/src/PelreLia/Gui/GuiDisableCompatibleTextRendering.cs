using System.Windows.Forms;

namespace PelreLia.Gui
{
    /// <summary>
    /// Turns off the GDI+ (compatible) text rendering of a form's buttons, labels and boxes, so they draw their text with GDI.
    /// </summary>
    public static class GuiDisableCompatibleTextRendering
    {
        public static void Run(Control control)
        {
            if (control is ButtonBase button)
                button.UseCompatibleTextRendering = false;
            else if (control is Label label)
                label.UseCompatibleTextRendering = false;
            else if (control is GroupBox groupBox)
                groupBox.UseCompatibleTextRendering = false;
            foreach (Control child in control.Controls)
                Run(child);
        }
    }
}
