/*
 * Code-behind for a WPF user control whose layout is defined in its XAML markup.
 */
using System.Windows.Controls;

namespace BelveTra.CommonControls.UI.RepositoriesUI.RepositoryPath.View
{
    /// <summary>
    /// Логика взаимодействия для PathView.xaml
    /// </summary>
    public partial class PathView : UserControl
    {
        public PathView()
        {
            // Builds the elements declared in the XAML; without this call the control would have
            // no content.
            InitializeComponent();
        }
    }
}
