/*
 * Shows the async main view model as this window's data context and strips the minimize and
 * maximize buttons once the native window exists.
 */
using System;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
    /// Interaction logic for AsyncMainView.xaml
    /// </summary>
    public partial class AsyncMainView : Window
    {
        public AsyncMainView(AsyncMainViewModel viewModel)
        {

            InitializeComponent();
            DataContext = viewModel;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native handle only exists after source initialization, so the style change has
            // to wait until this override runs.
            this.HideMinimizeAndMaximizeButtons();
        }
    }
}
