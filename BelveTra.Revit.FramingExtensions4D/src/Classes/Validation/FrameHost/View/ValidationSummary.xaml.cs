/*
 * WPF user control whose content lives entirely in its XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class ValidationSummary : UserControl
    {
        public ValidationSummary()
        {
            // Loads the markup; the constructor adds no other logic.
            InitializeComponent();
        }
    }
}
