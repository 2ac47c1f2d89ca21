/*
 * A window that binds the standard Help command (by default F1) to a help page. The constructor
 * registers the binding. Its CanExecute handler always reports true, and running the command opens
 * the URL returned by ConfigAppDomain.GetHelpUrl through HttpLinkLauncher.
 */
using System.Windows;
using System.Windows.Input;
using Ac.Gui.Controls;
using BelveTra.Utilities.AppDomainUtils;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies
{
    /// <summary>
    /// Interaction logic for SmartAssembliesImportTypes.xaml
    /// </summary>
    public partial class SmartAssembliesImportTypes : Window
    {
        public SmartAssembliesImportTypes()
        {
            this.InitializeComponent();
            CommandBinding aCommandBinding = new CommandBinding(ApplicationCommands.Help);
            aCommandBinding.CanExecute += CanHelpExecute;
            aCommandBinding.Executed += HelpExecuted;
            // Registering the binding on the window lets a Help command raised from any focused
            // control inside it reach these handlers.
            CommandBindings.Add(aCommandBinding);
        }

        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            HttpLinkLauncher.OpenLink(ConfigAppDomain.GetHelpUrl(""));
        }
    }
}
