/*
 * Code-behind of a WPF dialog bound to a ConfigurationPathsViewModel. The constructor sets the
 * data context and the translated button captions. Save closes the window with a true dialog
 * result only when the view model's Save succeeds, and Help opens the given link when there is
 * one.
 */
using System.Windows;
using BelveTra.CommonControls.Resources;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.View
{
    /// <summary>
    /// Dialog choosing, from a list of locations, where configuration files are stored.
    /// </summary>
    public partial class ConfigurationPathsView : Window
    {
        private readonly ConfigurationPathsViewModel _viewModel;
        private readonly string _helpUrl;

        public ConfigurationPathsView(ConfigurationPathsViewModel viewModel, string helpUrl)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _helpUrl = helpUrl;
            DataContext = viewModel;
            buttonSave.Content = TranslationUtils.GetString("buttonSave");
            buttonCancel.Content = TranslationUtils.GetString("buttonCancel");
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog; when Save fails, the
            // window stays open.
            if (_viewModel.Save()) DialogResult = true;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_helpUrl)) Ac.Gui.Controls.HttpLinkLauncher.OpenLink(_helpUrl);
        }
    }
}
