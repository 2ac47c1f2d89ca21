/*
 * A modal category picker that binds to the supplied available-categories object and shows the
 * given icon. RESULT receives the Name of the button that closed the window, so the XAML button
 * names are the returned values; Cancel or closing the window leaves RESULT empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Interaction logic for ChooseAssemblyCategory.xaml
    /// </summary>
    public partial class ChooseAssemblyCategory : Window
    {
        public string RESULT = "";
        public ChooseAssemblyCategory(AvailableCategoriesInModel avail, BitmapImage icon)
        {
            InitializeComponent();
            Icon = icon;
            DataContext = avail;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button, because the cast throws otherwise; several XAML buttons
            // share this handler and are told apart only by Name.
            RESULT = ((Button)sender).Name;
            Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
