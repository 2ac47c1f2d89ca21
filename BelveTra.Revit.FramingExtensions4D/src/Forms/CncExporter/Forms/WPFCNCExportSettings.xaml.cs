/*
 * Dialog window for editing CNC export settings. The constructor places the window at the last
 * stored position and binds Help to open the help page. It then loads CNCExportSettings through
 * OpenConfig, gives it a DocumentContainer for the current application and uses it as DataContext.
 * OK checks the lengths and the project path before it saves and closes with DialogResult true.
 * Closing stores the position and size in static fields, so the next window opens at the same
 * place.
 */
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Input;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.DataClasses;
using Ac.Mui;
using Localization = Ac.Mui.Localization;
using BelveTra.Revit.Extentions.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Forms.CncExporter.Forms
{
    /// <summary>
    /// Interaction logic for WPFCNCExportSettings.xaml
    /// </summary>
    public partial class WPFCNCExportSettings : Window
    {
        /// <summary>
        /// Static, so the values outlive each window and are shared by every instance; the first
        /// window opens at 100, 100.
        /// </summary>
        private static double locationX = 100;
        private static double locationY = 100;
        public static double height = 385;
        public static double width = 530;
        public string LibraryLocation = string.Empty;

        public string HelpURl = "http://www.vendor.example/tools4revit/";

        public WPFCNCExportSettings(UIApplication uiApp)
        {
            InitializeComponent();
            // This runs after InitializeComponent, so it overrides any Top or Left set in XAML.
            SetPosition();

            // ApplicationCommands.Help carries the F1 gesture, so F1 anywhere in the window opens
            // help.
            CommandBinding cbHelp = new CommandBinding(ApplicationCommands.Help);
            cbHelp.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            cbHelp.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            this.CommandBindings.Add(cbHelp);

            CNCExportSettings settings = CNCExportSettings.OpenConfig();
            // DocHolder is set before the object becomes DataContext; buttonOk_Click does nothing
            // while DocHolder is null.
            settings.DocHolder = new ElementExtentions.DocumentContainer(uiApp);
            this.DataContext = settings;
        }

        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Ac.Gui.Controls.HttpLinkLauncher.OpenLink(HelpURl);
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not CNCExportSettings, the click does nothing and the window
            // stays open.
            CNCExportSettings designObj = this.DataContext as CNCExportSettings;

            if (designObj != null && designObj.DocHolder != null)
            {
                // Both values must be positive. For example, a SawBladeWidth of 0 shows the
                // positive-number message.
                if ((designObj.LogLenght > 0) && (designObj.SawBladeWidth > 0))
                {
                    // For example, LogLenght 6000 with SawBladeWidth 4 passes, while equal values
                    // fail with the saw-blade message.
                    if (designObj.LogLenght > designObj.SawBladeWidth)
                    {
                        // An unsaved project has an empty PathName, so the user is asked to save
                        // it first and the window stays open.
                        if (!string.IsNullOrWhiteSpace(designObj.DocHolder.CurrentProjectDocument.PathName))
                        {
                            // SortByPack is always stored as the inverse of SortByWall, so the
                            // saved config has exactly one of them true.
                            designObj.SortByPack = !designObj.SortByWall;

                            designObj.SaveConfig();
                            ProgressUtilities.Hide(true);
                            DialogResult = true;
                            Close();
                        }
                        else
                        {
                             System.Windows.MessageBox.Show(Localization.GetString("messagePleaseSaveCurrentProjectFileAndCallFunctionAgain"), Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(Localization.GetString("messageSawBladeThicknessLargenThanStock"), Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        e.Handled = false;
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show(Localization.GetString("messageEnterPossitiveNumericValue"), Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    e.Handled = false;
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // This path never calls SaveConfig, so this window persists no edits.
            DialogResult = false;
            Close();
        }

        private void SavePosition()
        {
            locationX = this.Left;
            locationY = this.Top;
            height = this.Height;
            width = this.Width;
        }

        private void SetPosition()
        {
            // Only the position is restored here; the stored height and width are not applied.
            this.Top = locationY;
            this.Left = locationX;
        }

        /// <summary>
        /// Closing fires for OK, Cancel and the title-bar close, so the position is stored on every
        /// route.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SavePosition();
        }
    }
}
