/*
 * Holds three one-way converters that narrow layout choices. LayoutDirectionFilter asks
 * LayoutDirectionEnumUtils which LayoutDirection members suit the bound SDRule, and accepts either
 * member array type. LayoutDirectionFilterSimple keeps a fixed set of four directions without
 * consulting a rule. LayoutRuleFilter builds a LayoutRuleConverter from the bound direction and
 * two flags, then delegates to it. Each falls back to one of its inputs when inputs are null or
 * something throws.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters;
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
	public class LayoutDirectionFilter : MarkupExtension, IMultiValueConverter
	{
		public LayoutDirectionFilter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[1] == null))
				{
					bool CategoryIsMech = true;
					// TryParse writes false on failure, so the initial true never survives an
					// unparsable parameter. Only "True" text, in any case, gives true. A null
					// parameter throws here, and the fallback is used.
					bool.TryParse(parameter.ToString(), out CategoryIsMech);
					// Both enumeration extension types get identical filtering. A values[0] of any
					// other type skips both branches and reaches the fallback.
					if (values[0] is MultilangEnumerationExtension.EnumerationMember[])
					{
						MultilangEnumerationExtension.EnumerationMember[] members = values[0] as MultilangEnumerationExtension.EnumerationMember[];
						List<MultilangEnumerationExtension.EnumerationMember> rules = members.ToList();
						List<MultilangEnumerationExtension.EnumerationMember> kept_rules = new List<MultilangEnumerationExtension.EnumerationMember>();
						foreach (MultilangEnumerationExtension.EnumerationMember rule in rules)
						{
							if (LayoutDirectionEnumUtils.IsLayoutDirectionAllowed((LayoutDirection)rule.Value, values[1] as SDRule, CategoryIsMech))
							{
								kept_rules.Add(rule);
							}
						}

						return kept_rules.ToArray();
					}
					else if (values[0] is MultilangEnumerationExtensionOrdered.EnumerationMember[])
					{
						MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
						List<MultilangEnumerationExtensionOrdered.EnumerationMember> rules = members.ToList();
						List<MultilangEnumerationExtensionOrdered.EnumerationMember> kept_rules = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
						foreach (MultilangEnumerationExtensionOrdered.EnumerationMember rule in rules)
						{
							if (LayoutDirectionEnumUtils.IsLayoutDirectionAllowed((LayoutDirection)rule.Value, values[1] as SDRule, CategoryIsMech))
							{
								kept_rules.Add(rule);
							}
						}

						return kept_rules.ToArray();
					}
				}
			}
			catch
			{
			}

			// The fallback returns values[2] unchanged, so the binding has to supply at least
			// three values.
			return values[2];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException("Not implemented");

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}

	public class LayoutDirectionFilterSimple : MarkupExtension, IMultiValueConverter
	{
		public LayoutDirectionFilterSimple()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null))
				{
					bool CategoryIsMech = true;
					bool.TryParse(parameter.ToString(), out CategoryIsMech);
					MultilangEnumerationExtensionOrdered.EnumerationMember[] members = values[0] as MultilangEnumerationExtensionOrdered.EnumerationMember[];
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> rules = members.ToList();
					List<MultilangEnumerationExtensionOrdered.EnumerationMember> kept_rules = new List<MultilangEnumerationExtensionOrdered.EnumerationMember>();
					foreach (MultilangEnumerationExtensionOrdered.EnumerationMember rule in rules)
					{
						try
						{
							// Unboxing a Value that is not a LayoutDirection throws. The inner
							// catch drops only that member and keeps going through the list.
							LayoutDirection dir = (LayoutDirection)rule.Value;
							// StartEnd, Center, Start and End are kept in input order. Every other
							// direction, such as ByGravityPoint, is dropped.
							switch (dir)
							{
								case LayoutDirection.StartEnd:
								case LayoutDirection.Center:
								case LayoutDirection.Start:
								case LayoutDirection.End:
									kept_rules.Add(rule);
									break;
							}
						}
						catch
						{
						}
					}

					return kept_rules.ToArray();
				}
			}
			catch
			{
			}

			// Reached when values[0] is null or not an ordered member array, or when the parameter
			// is null.
			return values[2];
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException("Not implemented");

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}

	public class LayoutRuleFilter : MarkupExtension, IMultiValueConverter
	{
		public LayoutRuleFilter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[1] == null || values[2] == null || values[3] == null))
				{
					// This flag is true only for ByGravityPoint. It is handed to
					// LayoutRuleConverter as its converter parameter.
					bool CategoryIsWallByPointDirection = (LayoutDirection)values[1] == LayoutDirection.ByGravityPoint;

					// values[2] and values[3] go through ToString and bool.Parse, so they must be
					// booleans or "True"/"False" text. values[1] must unbox to LayoutDirection.
					// Anything else throws.
					LayoutRuleConverter ruleConv = new LayoutRuleConverter(bool.Parse(values[2].ToString()), bool.Parse(values[3].ToString()), (LayoutDirection)values[1]);

					return ruleConv.Convert(values[0], targetType, CategoryIsWallByPointDirection, culture);
				}
			}
			catch
			{
			}

			// Also reached when any of the first four values is null. values[0] comes back
			// unconverted.
			return values?.FirstOrDefault();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException("Not implemented");

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
