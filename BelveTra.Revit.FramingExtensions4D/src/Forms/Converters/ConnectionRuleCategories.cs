/*
 * Filters connection-direction enumeration members to those that ConnectionEnumUtils allows for
 * the bound rule. values[0] supplies the members, values[2] the SDRule and an optional values[5] a
 * profile category. values[1], values[3] and values[4] are not read.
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
	public class ConnectionRuleCategories : MarkupExtension, IMultiValueConverter
	{
		public ConnectionRuleCategories()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[2] == null))
				{
					// With five or fewer values, or a null values[5], the profile category passed
					// on is null.
					string ProfileCategory = values.Length <= 5 ? null : values[5]?.ToString();
					MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> rules = members.ToList();
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> kept_rules = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
					foreach (MultilangEnumerationExtensionOrdered.EnumerationMember rule in rules)
					{
						if (ConnectionEnumUtils.IsConnectionRuleAllowed((ConnectionDirection)rule.Value, values[2] as SDRule, ProfileCategory))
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
			// Reached on a null values[0] or values[2], or on any exception. For example, a
			// values[0] that is not an ordered member array makes ToList throw. The rule object
			// itself is returned here, not a list.
			return values[2];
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
