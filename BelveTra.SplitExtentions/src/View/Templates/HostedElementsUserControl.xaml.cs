/*
 * WPF user control with no logic of its own; all of its content comes from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.View.Templates
{
    /// <summary>
    /// Логика взаимодействия для HostedElementsUserControl.xaml
    /// </summary>
    public partial class HostedElementsUserControl : UserControl
    {
        public HostedElementsUserControl()
        {
            // Builds the elements declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
