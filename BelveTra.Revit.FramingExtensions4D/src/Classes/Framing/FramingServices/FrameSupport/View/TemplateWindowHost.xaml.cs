/*
 * WPF dialog window whose OK button closes it with a true dialog result.
 */
using System.Windows;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameSupport.View
{
    public partial class TemplateWindowHost : Window
	{
		public TemplateWindowHost()
		{
			InitializeComponent();
		}

		private void ButtonOkOnClick(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult first lets ShowDialog return true to the caller.
			DialogResult = true;
			Close();
		}
	}
}
