/*
 * Window for a closable view model, such as the value prompt. It closes with the dialog result
 * that the view model reports through its Close event. A static WindowIcon, when set, is applied
 * to every new instance.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Interfaces;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ViewInitiliazers;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views.MessageView
{
    public partial class GetValueView : Window
    {
        public static BitmapImage WindowIcon { get; set; }

        public GetValueView(IClosableViewModel viewModel) : this(viewModel, new EmptyViewInitializer()) { }
        public GetValueView(IClosableViewModel viewModel, IViewInitializer viewInitializer)
        {
            InitializeComponent();
            viewInitializer.InitializeView(this);

            DataContext = viewModel;
            viewModel.Close += CloseView;

            if (WindowIcon != null)
            {
                Icon = WindowIcon;
            }
        }

        /// <summary>
        /// Setting DialogResult before Close() makes that value the result returned by ShowDialog.
        /// </summary>
        private void CloseView(bool value)
        {
            this.DialogResult = value;
            this.Close();
        }
    }
}
