/*
 * Code-behind for a WPF dialog window where OK closes it with a true DialogResult and Cancel
 * closes it without one.
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for ThreeFilterWindow.xaml
    /// </summary>
    public partial class ThreeFilterWindow : Window
    {
        public ThreeFilterWindow() => InitializeComponent();

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// DialogResult stays unset here, so ShowDialog returns false.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e) => Close();
    }
}
