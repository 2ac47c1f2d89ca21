using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.UserControls
{
    /// <summary>
    /// Interaction logic for ConfigurationGroupCombobox.xaml: picks the configuration group of its
    /// data context (AvailableGroups, CurrentGroup).
    /// </summary>
    public partial class ConfigurationGroupCombobox : UserControl
    {
        public ConfigurationGroupCombobox()
        {
            InitializeComponent();
        }
    }
}
