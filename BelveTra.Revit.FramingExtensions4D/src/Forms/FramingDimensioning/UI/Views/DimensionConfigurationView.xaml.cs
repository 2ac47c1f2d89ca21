/*
 * Code-behind for a WPF user control that adds no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Views
{
	/// <summary>
	/// Interaction logic for DimensionConfigurationView.xaml
	/// </summary>
	public partial class DimensionConfigurationView : UserControl
	{
		public DimensionConfigurationView()
		{
			// Creates the element tree declared in the XAML.
			this.InitializeComponent();
		}
	}
}
