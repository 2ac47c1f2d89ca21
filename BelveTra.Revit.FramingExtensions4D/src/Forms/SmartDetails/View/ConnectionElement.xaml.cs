using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for ConnectionElement.xaml
    /// </summary>
    public partial class ConnectionElement : UserControl
    {
        /// <summary>
        /// Builds the empty grid from the XAML, so the control shows nothing of its own.
        /// </summary>
        public ConnectionElement() => InitializeComponent();
    }
}
