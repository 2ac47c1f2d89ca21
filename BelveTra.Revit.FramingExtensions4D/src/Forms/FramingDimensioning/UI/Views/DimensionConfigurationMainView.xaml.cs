/*
 * Code-behind for the dimension configuration window and several user controls. The window binds
 * its view model and asks it to load once, on the first Loaded event. It closes either when the
 * view model raises Close or when the user closes it, and each path detaches the other's handler
 * first. AsyncView shortens task tooltips as they open; the other controls only load their markup.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewModels;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
    public partial class DimensionConfigurationMainView : Window
    {
        public DimensionConfigurationMainView(DimensionConfigurationMainViewModel viewModel) : this(viewModel, new EmptyViewInitializer()) { }
        public DimensionConfigurationMainView(DimensionConfigurationMainViewModel viewModel, IViewInitializer viewInitializer)
        {
            InitializeComponent();
            viewInitializer.InitializeView(this);
            
            DataContext = viewModel;
            Loaded += Load;
            viewModel.Close += CloseView;
            Closing += ViewClosing;
        }

        private void ViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The Close handler is removed before the view model's CloseView(false), so that call
            // cannot re-enter CloseView while the window is already closing.
            Closing -= ViewClosing;
            ((DimensionConfigurationMainViewModel)DataContext).Close -= CloseView;
            ((DimensionConfigurationMainViewModel)DataContext).CloseView(false);
            this.DialogResult = false;
            DataContext = null;
        }

        private void CloseView(bool result)
        {
            // Closing is detached so Close() does not run ViewClosing and replace the result with
            // false.
            Closing -= ViewClosing;
            ((DimensionConfigurationMainViewModel)DataContext).Close -= CloseView;
            this.DialogResult = result;
            this.Close();
        }

        private void Load(object sender, System.EventArgs args)
        {
            // Unsubscribing first means the view model's Load runs only once, even if the window
            // is loaded again.
            Loaded -= Load;
            ((DimensionConfigurationMainViewModel)DataContext).Load();
        }
    }

    public partial class DiagonalTotalMeasure : UserControl
    {
        public DiagonalTotalMeasure()
        {
            InitializeComponent();
        }
    }

    public partial class AsyncView : UserControl
    {
        public AsyncView()
        {
            InitializeComponent();
        }

        public AsyncView(AsyncMainViewModel viewModel) : this()
        {
            DataContext = viewModel;
        }

        /// <summary>
        /// Acts only for a menu item whose DataContext is a TaskAction with a long tooltip. The
        /// long part is set to Collapsed before the tooltip shows, and the change is announced
        /// through a delayed property change notification.
        /// </summary>
        private void WhenToolTipOpens(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item && item.DataContext is BelveTra.Revit.FramingDimensioning.Common.Executors.TaskAction content && content.CustomTooltip.HasLongTooltip())
            {
                content.CustomTooltip.LongTooltipVisibility = "Collapsed";
                content.CustomTooltip.DelayedOnPropertyChanged();
            }
        }
    }

    public partial class FilteringView : UserControl
    {
        public FilteringView()
        {
            InitializeComponent();
        }
    }

    public partial class MeasureNearDetailsView : UserControl
    {
        public MeasureNearDetailsView()
        {
            InitializeComponent();
        }
    }

    public partial class MeasurementNearDetailsView : UserControl
    {
        public MeasurementNearDetailsView()
        {
            InitializeComponent();
        }
    }

    public partial class SplitDimensionsView : UserControl
    {
        public SplitDimensionsView()
        {
            InitializeComponent();
        }
    }

    public partial class GroupingView : UserControl
    {
        public GroupingView()
        {
            InitializeComponent();
        }
    }
}
