/*
 * Code-behind of the WPF dialog bound to ConfigurePathsViewModel. It fills the window title, the
 * radio button labels and the button captions from translated strings. It closes with a true
 * result only after a successful save, and opens the help link when one was given.
 */
using System.Windows;
using BelveTra.CommonControls.Resources;
using BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.ModelView;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.View
{
    /// <summary>
    /// Dialog choosing where configuration files are stored.
    /// </summary>
    public partial class ConfigurePathsView : Window
    {
        private readonly ConfigurePathsViewModel _viewModel;
        private readonly string _helpUrl;

        public ConfigurePathsView(ConfigurePathsViewModel viewModel, string helpUrl)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _helpUrl = helpUrl;
            DataContext = viewModel;
            Title = TranslationUtils.GetString("globalCaptionConfigurationSettings");
            radioPersonal.Content = TranslationUtils.GetString("labelPersonalConfigurations");
            radioShared.Content = TranslationUtils.GetString("labelSharedCompanyProject");
            // The six numbered shared-location labels are built from radioShared's translated
            // caption, so radioShared.Content must be set first. With a caption of "Shared",
            // radioShared3 reads "Shared 3".
            radioShared1.Content = radioShared.Content + " 1";
            radioShared2.Content = radioShared.Content + " 2";
            radioShared3.Content = radioShared.Content + " 3";
            radioShared4.Content = radioShared.Content + " 4";
            radioShared5.Content = radioShared.Content + " 5";
            radioShared6.Content = radioShared.Content + " 6";
            buttonSave.Content = TranslationUtils.GetString("buttonSave");
            buttonCancel.Content = TranslationUtils.GetString("buttonCancel");
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false the dialog result is left unset and the window stays open
            // for another try or Cancel.
            if (_viewModel.Save()) DialogResult = true;
        }

        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(_helpUrl)) Ac.Gui.Controls.HttpLinkLauncher.OpenLink(_helpUrl);
        }
    }
}
