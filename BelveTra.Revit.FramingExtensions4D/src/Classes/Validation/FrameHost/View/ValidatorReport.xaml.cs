/*
 * Code-behind for a report window whose only behavior of its own is closing itself when its button
 * is clicked.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class ValidatorReport : Window
    {
        public ValidatorReport()
        {
            InitializeComponent();
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
