/*
 * A WPF user control for beam marking settings, exposing two string dependency properties for the
 * singular and plural beam-type labels, which default to "Plate" and "Plates".
 */
using System.Windows;
using System.Windows.Controls;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.MarkingConfig
{
	/// <summary>Interaction logic for BeamsMarkingConfigView.xaml</summary>
	public partial class BeamsMarkingConfigView : UserControl
	{
		/// <summary>
		/// Registered as dependency properties so that bindings and styles can set them per
		/// instance.
		/// </summary>
		public static readonly DependencyProperty BeamTypeSingularProperty = DependencyProperty.Register("BeamTypeSingular", typeof(string),
			typeof(BeamsMarkingConfigView), new PropertyMetadata("Plate"));
		public static readonly DependencyProperty BeamTypePluralProperty = DependencyProperty.Register("BeamTypePlural", typeof(string),
			typeof(BeamsMarkingConfigView), new PropertyMetadata("Plates"));

		public string BeamTypeSingular
		{
			// The getter reads from the property system, not a backing field.
			get =>    (string)GetValue(BeamTypeSingularProperty);
			set => SetValue(BeamTypeSingularProperty, value);
		}

		public string BeamTypePlural
		{
			get =>    (string)GetValue(BeamTypePluralProperty);
			set => SetValue(BeamTypePluralProperty, value);
		}

		/// <summary>
		/// InitializeComponent loads the XAML markup.
		/// </summary>
		public BeamsMarkingConfigView() { InitializeComponent(); }
	}
}
