using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
	/// Interaction logic for ConfigurationSelectionMainView.xaml
	/// </summary>
    public partial class ConfigurationSelectionMainView : Window
    {
        /// <summary>
        /// Shared by every instance; assign before constructing the window. When null, the icon
        /// from the markup stays.
        /// </summary>
        public static ImageSource WindowIcon;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">View model</param>
        public ConfigurationSelectionMainView(ConfigurationSelectionMainViewModel viewModel) : this(viewModel, new EmptyViewInitializer())
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">View model</param>
        /// <param name="viewInitializer">View initializer</param>
        public ConfigurationSelectionMainView(ConfigurationSelectionMainViewModel viewModel, IViewInitializer viewInitializer)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the named elements exist, and before the view
            // model is bound.
            viewInitializer.InitializeView(this);
            if (WindowIcon != null)
            {
                Icon = WindowIcon;
            }
            DataContext = viewModel;
            // Lets the view model close the window with an accept or cancel result.
            viewModel.Close += CloseView;
            // Covers closing from the title bar, which bypasses CloseView, so the handler is still
            // detached.
            Closing += ViewClosing;
        }

        /// <summary>
        /// Handles view closing event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Closing event arguments</param>
        private void ViewClosing(object sender, CancelEventArgs e)
        {
            ((ConfigurationSelectionMainViewModel)DataContext).Close -= CloseView;
        }

        /// <summary>
        /// Handles the close event for the view
        /// </summary>
        /// <param name="result">Dialog result</param>
        private void CloseView(bool result)
        {
            ((ConfigurationSelectionMainViewModel)DataContext).Close -= CloseView;
            // Works only when the window was opened with ShowDialog.
            DialogResult = result;
            Close();
        }
    }
}
