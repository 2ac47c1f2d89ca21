using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View.SmartDetailsErrorLogItem
{
    /// <summary>
    /// Interaction logic for SmartDetailsReport.xaml: the entries of SmartDetailsErrorLoger.
    /// </summary>
    public partial class SmartDetailsReport : Window
    {
        SmartDetailsErrorLogerVM vm;

        public SmartDetailsReport(string groupingHeader = "")
        {
            InitializeComponent();
            vm = new SmartDetailsErrorLogerVM();
            DataContext = vm;
            ListView.ItemsSource = vm.LogItems;
        }

        /// <summary>
        /// The logger reads DialogResult.Value after the dialog, so closing by OK sets it.
        /// </summary>
        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
