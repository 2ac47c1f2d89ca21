/*
 * Narrows the sheet-template entries in values[0] to those matching the configuration string bound
 * as values[1].
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class MultiSheetTemplatesByConfiguration : MarkupExtension, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (values.Length > 1)
				{
					List<ElementIdAndNameAndNumber> result = ((List<ElementIdAndNameAndNumber>)values[0]).ToList();
					if (values[1] is string)
					{
						// An entry is removed only when it has a valid id and non-null
						// AditionalData that differs from values[1]. For values[1] "A", entries
						// tagged "B" are removed. Entries tagged "A", untagged entries and
						// InvalidElementId entries stay.
						result.RemoveAll(x => x.ElementID != ElementId.InvalidElementId && x.AditionalData != null && x.AditionalData != values[1].ToString());

						return result.ToArray();
					}
				}
			}
			catch { }

			// A non-string values[1], fewer than two values or a failed cast returns values[0]
			// unfiltered.
			return values?.FirstOrDefault();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("Not implemented");
		}

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
