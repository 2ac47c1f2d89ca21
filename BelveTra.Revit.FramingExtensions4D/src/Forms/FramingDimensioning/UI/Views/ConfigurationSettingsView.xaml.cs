/*
 * WPF user control whose code-behind only loads the content declared in its XAML.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
    /// Interaction logic for ConfigurationSettingsView.xaml
    /// </summary>
    public partial class ConfigurationSettingsView : UserControl
    {
        public ConfigurationSettingsView()
        {
            // Builds the control's elements from the XAML; without this call the control stays
            // empty.
            InitializeComponent();
        }
    }
}
