namespace BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Converters {
	using BelveTra.Revit.FramingExtensions4D.Classes.Roof.Girders.Enums;
	using System;
	using System.Globalization;
	using System.Windows.Data;
	using System.Windows.Markup;

	/// <summary>
	/// Maps a PositionBy value to the pack URI of its picture. It is usable in XAML directly as a
	/// markup extension.
	/// </summary>
	public class PositionByEnumToImage : MarkupExtension, IValueConverter {
		/// <summary>
		/// Convert Enum to image
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value == null) { return null; }

			PositionBy m;
			// Parsing via ToString accepts both enum values and their name strings.
			if (Enum.TryParse(value.ToString(), out m)) {
				string baseP = "pack://application:,,,/BelveTra.Revit.FramingExtensions4D;component/Classes/Roof/Girders/Views/Resources/Images/";
				switch (m) {
					case PositionBy.VerticalDistanceFromTopRidge:
						return baseP + "VerticalDistanceFromTopRidge.png";
					case PositionBy.HorizontalDistanceFromTopRidge:
						return baseP + "HorizontalDistanceFromTopRidge.png";
					case PositionBy.VerticalDistanceFromLevel:
						return baseP + "VerticalDistanceFromLevel.png";
					case PositionBy.HorizontalDistanceFromElement:
						return baseP + "HorizontalDistanceFromElement.png";
				}
			}

			// Values that do not parse or have no picture yield an empty string, whereas a null
			// input yields null.
			return "";
		}

		/// <summary>
		/// Do not support convert back
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		/// <exception cref="NotImplementedException"></exception>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}

		/// <summary>
		/// XAML entry
		/// </summary>
		/// <param name="serviceProvider"></param>
		/// <returns></returns>
		public override object ProvideValue(IServiceProvider serviceProvider) {
			return this;
		}
	}
}
