/*
 * Code-behind for a WPF window that only loads its XAML layout; any behavior is defined in that
 * markup.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.UserControls
{
    /// <summary>
    /// Interaction logic for TestMigrateJoinsWindow.xaml
    /// </summary>
    public partial class TestMigrateJoinsWindow : Window
    {
        public TestMigrateJoinsWindow()
        {
            InitializeComponent();
        }
    }
}
