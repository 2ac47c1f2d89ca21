/*
 * WPF user control whose content, presumably wrapped in a group box, is declared entirely in its
 * paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.View.Templates
{
    /// <summary>
    /// Логика взаимодействия для HostedElementsUserControlGroupBox.xaml
    /// </summary>
    public partial class HostedElementsUserControlGroupBox : UserControl
    {
        public HostedElementsUserControlGroupBox()
        {
            // Loads the XAML-declared elements; it must run before any named child element is
            // used.
            InitializeComponent();
        }
    }
}
