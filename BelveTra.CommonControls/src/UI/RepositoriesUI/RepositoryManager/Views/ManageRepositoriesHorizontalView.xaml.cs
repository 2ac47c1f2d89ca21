using System.Windows.Controls;
using BelveTra.CommonControls.Resources;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryManager.Views
{
    /// <summary>
    /// A row to pick, save, save as and delete configurations of a repository.
    /// </summary>
    public partial class ManageRepositoriesHorizontalView : UserControl
    {
        public ManageRepositoriesHorizontalView()
        {
            InitializeComponent();
            labelConfiguration.Content = TranslationUtils.GetString("labelConfiguration");
            buttonSave.Content = TranslationUtils.GetString("buttonSave");
            buttonSaveAs.Content = TranslationUtils.GetString("buttonSaveAs");
            buttonDelete.Content = TranslationUtils.GetString("buttonDelete");
        }
    }
}
