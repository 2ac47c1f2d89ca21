/*
 * Code-behind for a WPF user control; it only builds the layout declared in its XAML when the
 * control is constructed.
 */
using System.Windows.Controls;


namespace BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.View {

    /// <summary>
    /// Interaction logic for HostedElementsUserControlSimple.xaml
    /// </summary>
    public partial class HostedElementsUserControlSimple : UserControl {


        public HostedElementsUserControlSimple () {
            InitializeComponent ();
        }
    }
}
