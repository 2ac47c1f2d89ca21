/*
 * WPF code-behind for a user control whose whole layout is defined in its paired XAML markup.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig
{
    /// <summary>
    /// Interaction logic for NailersMarkingConfigView.xaml
    /// </summary>
    public partial class NailersMarkingConfigView : UserControl
    {
        public NailersMarkingConfigView()
        {
            // Builds the control from its XAML.
            InitializeComponent();
        }
    }
}
