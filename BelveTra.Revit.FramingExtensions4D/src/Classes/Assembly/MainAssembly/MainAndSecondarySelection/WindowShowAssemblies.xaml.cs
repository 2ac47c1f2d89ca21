/*
 * Code-behind for the assemblies window. It builds a ShowAssembliesVM from the application and the
 * command provider, makes it the DataContext, and forwards list selections and command clicks to
 * it.
 */
using BelveTra.CommonControls.Models.Commands;

using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Assembly.MainAssembly.MainAndSecondarySelection
{
    /// <summary>
    /// The modeless assemblies window of MainAndCopiesShowManager: main assemblies with their
    /// copies, and the provider's commands (ShowAssembliesVM).
    /// </summary>
    public partial class WindowShowAssemblies : Window
    {
        private readonly ShowAssembliesVM _vm;

        public WindowShowAssemblies(UIApplication uiApp, ActionCommandProvider commandProvider, BitmapImage icon)
        {
            _vm = new ShowAssembliesVM(uiApp, commandProvider);
            InitializeComponent();
            // Without an icon the window keeps its default icon.
            if (icon != null)
                Icon = icon;
            DataContext = _vm;
        }

        public string ModelessDomainName { get => _vm.ModelessDomainName; set => _vm.ModelessDomainName = value; }

        public void DocumentIsAboutToChange(bool isAboutToChange)
        {
            _vm.DocumentIsAboutToChange(isAboutToChange);
            // Setting the DataContext to null and back makes every binding read the view model
            // again after the document change notice.
            DataContext = null;
            DataContext = _vm;
        }

        private void ListBoxAssemblies_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection that is not a MainAssemblyAndCopies, or a cleared selection, is passed
            // on as null.
            _vm.SelectMainAndCopies((sender as ListBox)?.SelectedItem as MainAssemblyAndCopies);
        }

        private void ItemsControlCommands_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is taken as the command item, so a click on
            // anything without one passes null.
            _vm.RunCommand((e.OriginalSource as FrameworkElement)?.DataContext as ActionCommandItem);
        }
    }
}
