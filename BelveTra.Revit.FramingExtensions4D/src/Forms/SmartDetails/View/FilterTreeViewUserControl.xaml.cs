/*
 * Code-behind for a WPF user control; its constructor only loads the XAML-defined layout via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for FilterTreeViewUserControl.xaml
    /// </summary>
    public partial class FilterTreeViewUserControl : UserControl
    {
        public FilterTreeViewUserControl() => InitializeComponent();
    }
}
