using System.Windows;
using BelveTra.CommonControls.Resources;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryManager.Views
{
    /// <summary>
    /// Dialog to choose one of several configurations; OK closes it with true.
    /// </summary>
    public partial class ConfigSelectionMainView : Window
    {
        public ConfigSelectionMainView()
        {
            InitializeComponent();
            labelConfiguration.Content = TranslationUtils.GetString("labelConfiguration");
            buttonOk.Content = TranslationUtils.GetString("buttonOK");
            buttonCancel.Content = TranslationUtils.GetString("buttonCancel");
        }
    }
}
