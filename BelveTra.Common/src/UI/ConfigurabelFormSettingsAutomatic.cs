/*
 * Hooks a WinForms form's Load and FormClosing events to one settings file, so that the place and
 * size saved when it closes are restored the next time it loads.
 */
using System.Windows.Forms;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Restores a form's place and size from its settings file when it loads and saves them when
    /// it closes (the WinForms form of ConfigurabelWindowSettingsAutomatic).
    /// </summary>
    public static class ConfigurabelFormSettingsAutomatic
    {
        public static void BindFormSettingsToFile(Form form, string fileName)
        {
            form.Load += (sender, e) =>
            {
                var settings = ConfigurableWindowSettings.Get(fileName);
                // A saved place whose X or Y is past the virtual screen's width or height is
                // skipped, and the form keeps its own start position.
                if (settings == null || settings.WindowLocation.X > SystemInformation.VirtualScreen.Width || settings.WindowLocation.Y > SystemInformation.VirtualScreen.Height)
                    return;
                form.StartPosition = FormStartPosition.Manual;
                // The saved coordinates are doubles, and the cast truncates them (120.7 becomes
                // 120).
                form.Location = new System.Drawing.Point((int)settings.WindowLocation.X, (int)settings.WindowLocation.Y);
                // A saved size of zero or less keeps the form's designed size, while the place is
                // still restored.
                if (settings.WindowSize.Width > 0 && settings.WindowSize.Height > 0)
                    form.Size = new System.Drawing.Size((int)settings.WindowSize.Width, (int)settings.WindowSize.Height);
            };
            // IsExpanded is not set here, so it is saved as false.
            form.FormClosing += (sender, e) => new ConfigurableWindowSettings
            {
                WindowLocation = new System.Windows.Point(form.Left, form.Top),
                WindowSize = new System.Windows.Size(form.Width, form.Height),
            }.Pesisit(fileName);
        }
    }
}
