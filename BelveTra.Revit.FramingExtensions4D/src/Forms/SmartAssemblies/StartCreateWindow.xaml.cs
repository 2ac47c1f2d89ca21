using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// The configuration pick dialog of assembly creation and update; OK needs a chosen
    /// configuration.
    /// </summary>
    public partial class StartCreateWindow : Window
    {
        private readonly StartDimensioningVM _vm;

        public StartCreateWindow(StartDimensioningVM vm)
        {
            _vm = vm;
            InitializeComponent();
        }

        private void ButtonCreate_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_vm?.SelectedConfigurationName))
                return;
            DialogResult = true;
        }
    }
}
