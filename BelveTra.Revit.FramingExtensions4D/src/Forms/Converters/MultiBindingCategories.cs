/*
 * Filters a List<ElementAndIdAndName> from values[0] down to the Revit category whose id is bound
 * as values[1], returning a new array.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.VM;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class MultiBindingCategories : MarkupExtension, IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (values.Length > 1)
				{
					List<ElementAndIdAndName> result = ((List<ElementAndIdAndName>)values[0]).ToList();
					if (values[1] is ElementId)
					{
						ElementId CatId = (ElementId)values[1];
						if (CatId != ElementId.InvalidElementId)
						{
							// Entries without an element are kept. An element with a null Category
							// throws, and the catch then returns the unfiltered list.
							result.RemoveAll(x => x.Elem != null && x.Elem.Category.Id != CatId);

							return result.ToArray();
						}

						// An InvalidElementId returns the original list unfiltered, as does a
						// values[1] that is not an ElementId.
						return values?.FirstOrDefault();
					}
				}
			}
			catch { }

			return values?.FirstOrDefault();
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException("Not implemented");
		}

		public override object ProvideValue(IServiceProvider serviceProvider) => this;
	}
}
