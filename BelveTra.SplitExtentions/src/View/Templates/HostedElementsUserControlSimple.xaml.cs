/*
 * WPF user control with no code-behind logic; its whole layout and bindings live in the paired
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.SplitExtentions.View.Templates
{
    /// <summary>
    /// Логика взаимодействия для HostedElementsUserControlSimple.xaml
    /// </summary>
    public partial class HostedElementsUserControlSimple : UserControl
    {
        public HostedElementsUserControlSimple()
        {
            // Creates the elements declared in the XAML; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
