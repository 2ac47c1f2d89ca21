using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Dialog of the Revit template project; its DataContext is the ConfigureRevitTemplateFilesConfig
    /// that Save writes and whose Import transfers the template's standards.
    /// </summary>
    public partial class ConfigureFilePaths : Window
    {
        private readonly string _helpUrl;

        public ConfigureFilePaths(string helpUrl)
        {
            InitializeComponent();
            _helpUrl = helpUrl;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as ConfigureRevitTemplateFilesConfig)?.Persist();
            DialogResult = true;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_helpUrl)) Ac.Gui.Controls.HttpLinkLauncher.OpenLink(_helpUrl);
        }
    }
}
