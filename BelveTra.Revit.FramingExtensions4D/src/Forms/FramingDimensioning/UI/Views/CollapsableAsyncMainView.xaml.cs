/*
 * Shows the async main view model in a window that a button from the template shrinks to a narrow
 * strip and widens back. The first size change with a non-zero previous width records the full
 * width and pins it, so that from then on only the height follows the content. A collapse
 * requested earlier through SetStartAsCollapsed is applied again at that moment. The button
 * handler switches width, arrow icon and title together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;
using BelveTra.Revit.WPFStyles.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    /// <summary>
    /// Interaction logic for CollapsableAsyncMainView.xaml
    /// </summary>
    public partial class CollapsableAsyncMainView : Window
    {
        private double _widthOnStart;
        /// <summary>
        /// The strip width. IsCollapsed compares against it with a tolerance, while the click
        /// handler compares exactly.
        /// </summary>
        private readonly double _widthCollapsed = 58;
        private string _title = string.Empty;
        private bool _startCollapsed = false;
        public CollapsableAsyncMainView(AsyncMainViewModel viewModel, string title = null)
        {
            _title = title;
            InitializeComponent();
            DataContext = viewModel;
            this.SizeChanged += OnWindowSizeChanged;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // The close button sits in the window template, so its templated parent is the window
            // itself.
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        protected void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var newWidth = e.NewSize.Width;
            var prevWidth = e.PreviousSize.Width;
            // Runs once, because _widthOnStart is zero only until it is set here. A pass whose
            // previous width is zero is skipped.
            if (_widthOnStart == 0 && prevWidth != 0)
            {
                _widthOnStart = newWidth;
                // With SizeToContent set to Height, WPF no longer sizes the width to the content,
                // so the explicit Width set next stays fixed and can be restored later.
                SizeToContent = SizeToContent.Height;
                this.Width = newWidth;

                // Setting the width just above would undo an earlier collapse, so the collapse is
                // applied again here and its flag cleared.
                if (_startCollapsed)
                {
                    SetStartAsCollapsed();
                    _startCollapsed = false;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            var btnCollapse = GetTemplateChild("btnCollapse");
            if (btnCollapse != null)
            {
                ((Button)btnCollapse).Click += btnCollapseClick;
            }
            base.OnApplyTemplate();
        }

        public void SetStartAsCollapsed()
        {
            _startCollapsed = true;
            var btnCollapse = GetTemplateChild("btnCollapse");
            Width = _widthCollapsed;
            if (btnCollapse != null)
            {
                // Expects the button content to be a XamlImage and switches its template to the
                // right-arrow icon resource.
                var image = ((Button)btnCollapse).Content as XamlImage;
                ((FrameworkElement)image).SetResourceReference(Control.TemplateProperty, "Icon_ArrowsRight");
            }
        }

        public bool IsCollapsed()
        {
            // Allows one unit of tolerance. For example, a width of 58.4 counts as collapsed,
            // while 59.5 does not.
            return Math.Abs(Width - _widthCollapsed) < 1.0;
        }

        private void btnCollapseClick(object sender, RoutedEventArgs e)
        {
            // Expanding restores the width recorded on the first size change and shows the
            // left-arrow icon.
            if (Width == _widthCollapsed)
            {
                Width = _widthOnStart;
                var image = ((Button)sender).Content as XamlImage;
                ((FrameworkElement)image).SetResourceReference(Control.TemplateProperty, "Icon_ArrowsLeft");
                // The title passed to the constructor is shown only while the window is expanded.
                // Collapsing clears it.
                Title = _title;
            }
            else
            {
                Width = _widthCollapsed;
                var image = ((Button)sender).Content as XamlImage;
                ((FrameworkElement)image).SetResourceReference(Control.TemplateProperty, "Icon_ArrowsRight");
                Title = "";
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }
    }
}
