/*
 * WPF user control whose content is defined wholly by its XAML markup.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Validation.FrameHost.View
{
    public partial class FrameHostValidation : UserControl
    {
        public FrameHostValidation()
        {
            // Without this call the control shows none of its markup.
            InitializeComponent();
        }
    }
}
