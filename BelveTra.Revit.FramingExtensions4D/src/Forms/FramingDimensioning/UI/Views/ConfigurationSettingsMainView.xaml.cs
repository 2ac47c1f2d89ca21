/*
 * Hosts the configuration settings window and ties its dialog result to the view model's Close
 * event. Closing can start from either side, and each path detaches the other's handler before
 * acting so that neither runs twice.
 */
using System.Windows;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    public partial class ConfigurationSettingsMainView : Window
    {
        public static System.Drawing.Bitmap WindowIcon { get; set; }

        public ConfigurationSettingsMainView(ConfigurationSettingsMainViewModel viewModel) : this(viewModel, new EmptyViewInitializer()) { }
        public ConfigurationSettingsMainView(ConfigurationSettingsMainViewModel viewModel, IViewInitializer viewInitializer)
        {
            InitializeComponent();
            viewInitializer.InitializeView(this);
            
            DataContext = viewModel;
            viewModel.Close += CloseView;
            Closing += ViewClosing;

            if (WindowIcon != null)
            {
                Icon = ImageUtils.BitmapToImageSource(WindowIcon);
            }
        }

        private void ViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Reached when the window is closed directly. The view model's Close event is detached
            // before its CloseView is called, so that call does not loop back into CloseView here.
            Closing -= ViewClosing;
            ((ConfigurationSettingsMainViewModel)DataContext).Close -= CloseView;
            ((ConfigurationSettingsMainViewModel)DataContext).CloseView(false);
            DialogResult = false;
            DataContext = null;
        }

        private void CloseView(bool result)
        {
            // Detaching Closing first keeps the Close call below from running ViewClosing, which
            // would overwrite the result with false.
            Closing -= ViewClosing;
            ((ConfigurationSettingsMainViewModel)DataContext).Close -= CloseView;

            DialogResult = result;
            Close();
        }
    }
}
