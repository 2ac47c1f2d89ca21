/*
 * Code-behind for a validation report dialog with OK and cancel buttons. Each button sets
 * DialogResult and closes the window, so a ShowDialog caller learns which one was chosen.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.PreFrameValidate.View
{
    /// <summary>
    /// Логика взаимодействия для ValidatorReport.xaml
    /// </summary>
    public partial class ValidatorReport : Window
    {
        public ValidatorReport()
        {
            InitializeComponent();
        }

        private void ButtonOK_OnClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns true, signalling that the user accepted the report.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false, the same value a caller gets when the window is closed
            // without setting DialogResult.
            DialogResult = false;
            Close();
        }
    }
}
