/*
 * Builds the end-connection choices for a rule editor. Each EndConnections value is passed to
 * ElementConnectionEnumUtils one member at a time, together with the SDRule bound as values[1].
 * values[0] must be an ordered multilingual member array.
 */
using BelveTra.GlobalConstants;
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
	/// <summary>
	/// Keeps only the end connection members allowed for the rule in
	/// values[1]; order is preserved from the input.
	/// </summary>
	public class ElementConnectionOrderer : MarkupExtension, IMultiValueConverter
	{
		public ElementConnectionOrderer()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[1] == null))
				{
					// If values[0] is some other type, the as cast yields null and ToList throws,
					// which leads to the fallback below.
					MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> rules = members.ToList();
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> kept_rules = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
					foreach (MultilangEnumerationExtensionOrdered.EnumerationMember rule in rules)
					{
						// Matching members are kept.
						if (ElementConnectionEnumUtils.IsConnectionAllowed((EndConnections)rule.Value, values[1] as SDRule))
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
			// On null input or any exception, the SDRule from values[1] is returned instead of a
			// member list.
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
