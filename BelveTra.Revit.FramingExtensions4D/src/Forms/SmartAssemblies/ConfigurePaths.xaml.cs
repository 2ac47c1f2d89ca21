using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Dialog of the configuration locations; its DataContext is the ConfigurationPathConfig that
    /// Save writes.
    /// </summary>
    public partial class ConfigurePaths : Window
    {
        private readonly string _helpUrl;

        public ConfigurePaths(string helpUrl)
        {
            InitializeComponent();
            _helpUrl = helpUrl;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_helpUrl)) Ac.Gui.Controls.HttpLinkLauncher.OpenLink(_helpUrl);
        }
    }
}
