/*
 * WPF user control whose code-behind does nothing but load the layout declared in XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for SidingNailingView.xaml
    /// </summary>
    public partial class SidingNailingView : UserControl
    {
        public SidingNailingView()
        {
            // Creates the visual tree from markup.
            InitializeComponent();
        }
    }
}
