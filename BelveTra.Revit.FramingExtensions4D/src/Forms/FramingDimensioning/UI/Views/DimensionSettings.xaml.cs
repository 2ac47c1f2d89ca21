/*
 * WPF user control whose visual content comes wholly from its XAML; the constructor only loads it.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
    /// Interaction logic for DimensionSettings.xaml
    /// </summary>
    public partial class DimensionSettings : UserControl
    {
        public DimensionSettings()
        {
            InitializeComponent();
        }
    }
}
