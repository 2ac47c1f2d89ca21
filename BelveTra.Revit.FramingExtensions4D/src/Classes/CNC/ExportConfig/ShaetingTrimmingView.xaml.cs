/*
 * Code-behind for a WPF user control; the constructor only loads the matching XAML layout.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for ShaetingTrimmingView.xaml
    /// </summary>
    public partial class ShaetingTrimmingView : UserControl
    {
        public ShaetingTrimmingView()
        {
            // No DataContext is set here.
            InitializeComponent();
        }
    }
}
