/*
 * Returns a List<Location> holding only the Location values that LocationEnumUtils allows for the
 * SDRule in values[1], in input order. values[0] supplies an ordered member array.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class LocationCategories : MarkupExtension, IMultiValueConverter
	{
		public LocationCategories()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[1] == null))
				{
					SDRule rule = values[1] as SDRule;
					MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
					List<Location> rules = new List<Location>();
					foreach (MultilangEnumerationExtensionOrdered.EnumerationMember member in members)
					{
						if (LocationEnumUtils.IsLocationAllowed((Location)member.Value, rule))
						{
							// The raw enum value is stored rather than the enumeration member that
							// wraps it. The result is therefore a list of Location values, not a
							// member array like the sibling converters produce.
							rules.Add((Location)member.Value);
						}
					}

					return rules;
				}
			}
			catch
			{
			}
			// On null input or any exception, such as values[0] not being an ordered member array,
			// the SDRule from values[1] is returned.
			return values[1];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("Not implemented");
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return this;
		}
	}
}
