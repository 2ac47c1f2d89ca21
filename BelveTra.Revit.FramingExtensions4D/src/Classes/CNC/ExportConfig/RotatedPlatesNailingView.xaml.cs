/*
 * WPF user control with no code of its own; its content comes entirely from XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for RotatedPlatesNailingView.xaml
    /// </summary>
    public partial class RotatedPlatesNailingView : UserControl
    {
        public RotatedPlatesNailingView()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
