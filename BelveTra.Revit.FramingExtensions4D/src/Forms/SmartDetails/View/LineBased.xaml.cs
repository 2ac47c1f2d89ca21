using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View
{
    /// <summary>
    /// Interaction logic for LineBased.xaml
    /// </summary>
    public partial class LineBased : UserControl
    {
        /// <summary>
        /// Assigns typeCombobox, which is left without items here.
        /// </summary>
        public LineBased() => InitializeComponent();
    }
}
