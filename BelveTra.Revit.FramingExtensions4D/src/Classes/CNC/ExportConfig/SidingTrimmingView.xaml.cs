/*
 * Code-behind for a WPF user control; all visible content comes from its XAML file.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for SidingTrimmingView.xaml
    /// </summary>
    public partial class SidingTrimmingView : UserControl
    {
        public SidingTrimmingView()
        {
            // Loads markup; sets no DataContext itself.
            InitializeComponent();
        }
    }
}
