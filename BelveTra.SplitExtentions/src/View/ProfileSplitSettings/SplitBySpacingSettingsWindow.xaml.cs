/*
 * Code-behind for a dialog whose behaviour comes from a ViewModelBase data context. On load it can
 * optionally move itself to the mouse position, then calls ViewLoaded on the view model. CloseView
 * has the shape of a handler for the view model's Close event. It and the Closed handler both
 * detach that handler, so the view model keeps no reference to a closed window.
 */
using System;
using System.Windows;
using BelveTra.Revit.WPFStyles.Base;
using BelveTra.Common.UI;
using BelveTra.Revit.WPFStyles;
using BelveTra.Revit.WPFStyles.Interfaces;

namespace BelveTra.SplitExtentions.View.ProfileSplitSettings
{
    /// <summary>
    /// Interaction logic for SplitBySpacingSettingsWindow.xaml
    /// </summary>
    public partial class SplitBySpacingSettingsWindow : Window
    {
        private bool _setlocationByMouse;

        public SplitBySpacingSettingsWindow(bool setlocationByMouse)
        {
            InitializeComponent();
            _setlocationByMouse = setlocationByMouse;
            this.Loaded += OptionsMainView_Loaded;
            this.Closed += OptionsMainView_Closed;
        }

        private void OptionsMainView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_setlocationByMouse == true)
            {
                WindowStateSettingsHelper.SetFormLocationByMouse(this);
            }


                (this.DataContext as ViewModelBase)?.ViewLoaded();
        }

        /// <summary>
        /// A label text XAML can bind to, defaulting to "Panel Width/Split Spacing" when the caller
        /// sets nothing.
        /// </summary>
        public static readonly DependencyProperty PanelSplitSpacingSizeLabelProperty =
         DependencyProperty.Register(
             "PanelSplitSpacingSizeLabel", typeof(string), typeof(SplitBySpacingSettingsWindow),
             new PropertyMetadata("Panel Width/Split Spacing"));

    public string PanelSplitSpacingSizeLabel
        {
            get
            {
                return (string) GetValue(PanelSplitSpacingSizeLabelProperty);
            }
            set
            {
                SetValue(PanelSplitSpacingSizeLabelProperty, value);
            }
        }

        /// <summary>
        /// Setting DialogResult requires the window to have been opened with ShowDialog. The Closed
        /// handler is removed first because the view-model handler is already detached here.
        /// </summary>
        public void CloseView(bool b)
        {
            DialogResult = b;

            var viewModel = this.DataContext as ViewModelBase;
            if (viewModel != null)
               { viewModel.Close -= CloseView; }
            Closed -= OptionsMainView_Closed;
            Close();
        }

        /// <summary>
        /// Covers closes that bypass CloseView, such as the title-bar button, by detaching the
        /// view-model handler.
        /// </summary>
        private void OptionsMainView_Closed(object sender, EventArgs e)
        {
            var viewModel = this.DataContext as ViewModelBase;
            if (viewModel != null)
                viewModel.Close -= CloseView;
        }


    }
}
