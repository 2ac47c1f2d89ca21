/*
 * Trims the cut-setting choices for a configuration. When the configuration in values[1] targets
 * walls, floors or roofs, the CutWallFloorRoof member is dropped from the member array in
 * values[0]. Every other case hands back values[0] untouched.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class CutSettingsValuesConverter : MarkupExtension, IMultiValueConverter
	{
		public CutSettingsValuesConverter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (!(values[0] == null || values[1] == null))
				{
					BuiltInCategory category = SmartDetailSupportedCategories.GetBuiltInCategoryFromName((values[1] as SmartDetailsConfiguration).ElementCategory);
					if (category == BuiltInCategory.OST_Walls || category == BuiltInCategory.OST_Floors || category == BuiltInCategory.OST_Roofs)
					{
						MultilangEnumerationExtension.EnumerationMember[] members = values[0] as MultilangEnumerationExtension.EnumerationMember[];
						// ToList copies the bound array, so RemoveAll leaves the source array
						// unchanged.
						List<MultilangEnumerationExtension.EnumerationMember> enumerationMembers = members.ToList();
						enumerationMembers.RemoveAll(x => (CutConnectedElementWithDetailType)x.Value == CutConnectedElementWithDetailType.CutWallFloorRoof);
						return enumerationMembers.ToArray();
					}
				}
			}
			catch
			{
			}

			// A null or empty values gives null. A null values[1], any other category or a caught
			// exception returns the unfiltered values[0].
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
