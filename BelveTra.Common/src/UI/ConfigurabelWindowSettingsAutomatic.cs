using System.Windows;

namespace BelveTra.Common.UI
{
    /// <summary>
    /// Restores a window's place and size from its settings file when it opens and saves them
    /// when it closes.
    /// </summary>
    public static class ConfigurabelWindowSettingsAutomatic
    {
        public static double DefaultWindowDistanceFromLeft = 100;
        public static double DefaultWindowDistanceFromTop = 100;

        public static void BindWindowSettingsToFile(this Window window, string fileName)
        {
            window.SourceInitialized += (sender, e) =>
            {
                var settings = ConfigurableWindowSettings.Get(fileName);
                // A place beyond the current screens (e.g. a removed monitor) is not restored.
                if (settings == null || settings.WindowLocation.X > SystemParameters.VirtualScreenWidth || settings.WindowLocation.Y > SystemParameters.VirtualScreenHeight)
                    return;
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = settings.WindowLocation.X;
                window.Top = settings.WindowLocation.Y;
                if (settings.WindowSize.Width > 0 && settings.WindowSize.Height > 0)
                {
                    window.Width = settings.WindowSize.Width;
                    window.Height = settings.WindowSize.Height;
                }
            };
            window.Closing += (sender, e) => new ConfigurableWindowSettings
            {
                WindowLocation = new Point(window.Left, window.Top),
                WindowSize = new Size(window.ActualWidth, window.ActualHeight),
            }.Pesisit(fileName);
        }
    }
}
