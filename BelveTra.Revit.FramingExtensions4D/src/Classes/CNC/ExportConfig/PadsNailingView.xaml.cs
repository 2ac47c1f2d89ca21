/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for PadsNailingView.xaml
    /// </summary>
    public partial class PadsNailingView : UserControl
    {
        public PadsNailingView()
        {
            // Generated loader for the XAML; must run first.
            InitializeComponent();
        }
    }
}
