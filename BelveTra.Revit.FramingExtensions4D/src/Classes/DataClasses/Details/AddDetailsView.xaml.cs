/*
 * Modal dialog for AddDetailsViewModel. The view model's Close event sets DialogResult and closes
 * the window. The handler is removed both on that path and on a direct close, so the view model
 * keeps no reference to a closed view.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Details
{
    public partial class AddDetailsView : Window
    {
        public AddDetailsView(AddDetailsViewModel viewModel)
        {
            this.InitializeComponent();

            this.DataContext = viewModel;
            viewModel.Close += CloseView;
            this.Closing += ViewClosing;
        }

        private void ViewClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((AddDetailsViewModel)this.DataContext).Close -= CloseView;
        }

        private void CloseView(bool result)
        {
            ((AddDetailsViewModel)this.DataContext).Close -= CloseView;
            this.DialogResult = result;
            this.Close();
        }
    }
}
