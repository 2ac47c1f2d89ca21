/*
 * Removes the opening header types that OpeningHeaderTypeUtils rejects for
 * GLOBAL_SETTINGS.StandartHeaderStudType. Only values[0] is read from the binding.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class MultiBindingValidOpeningHeaderType : MarkupExtension, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A null or differently typed values[0] makes ToList throw, and the catch returns
				// values[0] unchanged.
				EnumerationExtension.EnumerationMember[] members = values[0] as EnumerationExtension.EnumerationMember[];
				List<EnumerationExtension.EnumerationMember> enumerationMembers = members.ToList();

				// The criterion is read from GLOBAL_SETTINGS on each conversion, not from a bound
				// value.
				enumerationMembers.RemoveAll(x => !OpeningHeaderTypeUtils.IsConfigurationAllowed((OpeningHeaderType)x.Value, GLOBAL_SETTINGS.StandartHeaderStudType));

				return enumerationMembers.ToArray();
			}
			catch
			{
			}

			return values?.FirstOrDefault();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException("Not implemented");

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
