using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for PointBased.xaml
    /// </summary>
    public partial class PointBased : UserControl
    {
        /// <summary>
        /// Assigns typeCombobox, which is left without items here.
        /// </summary>
        public PointBased() => InitializeComponent();
    }
}
