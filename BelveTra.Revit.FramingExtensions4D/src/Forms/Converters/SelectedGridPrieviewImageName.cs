/*
 * Filters an ordered array of layout-direction members through LayoutDirectionEnumUtils for the
 * SDRule in values[2]. The CategoryIsMech flag is always set to true. The kept members are
 * returned in input order.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class SelectedGridPrieviewImageName : MarkupExtension, IMultiValueConverter
	{
		public SelectedGridPrieviewImageName()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// The null check covers values[0] and values[1], while the rule is read from
				// values[2]. A null values[2] reaches the filter as a null rule. A binding with
				// only two values throws an index error, which the catch turns into the fallback.
				if (!(values[0] == null || values[1] == null))
				{
					MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> rules = members.ToList();
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> kept_rules = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
					foreach (MultilangEnumerationExtensionOrdered.EnumerationMember rule in rules)
					{
						if (LayoutDirectionEnumUtils.IsLayoutDirectionAllowed((LayoutDirection)rule.Value, values[2] as SDRule, true))
						{
							kept_rules.Add(rule);
						}
					}

					return kept_rules.ToArray();
				}
			}
			catch
			{
			}

			// The fallback is the unfiltered values[0], or null when values is null or empty.
			return values?.FirstOrDefault();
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
