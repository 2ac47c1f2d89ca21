/*
 * Decides whether connection-rule editing is enabled. It answers false only when values[0] is a
 * configuration whose element category resolves to Generic Models or Curtain Wall Panels.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using Autodesk.Revit.DB;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
	public class ConnectionRuleEnabledConverter : MarkupExtension, IMultiValueConverter
	{
		public ConnectionRuleEnabledConverter()
		{
		}

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				if (values[0] != null)
				{
					BuiltInCategory category = SmartDetailSupportedCategories.GetBuiltInCategoryFromName((values[0] as SmartDetailsConfiguration).ElementCategory);
					if (category == BuiltInCategory.OST_GenericModel || category == BuiltInCategory.OST_CurtainWallPanels)
					{
						return false;
					}
				}
			}
			catch
			{
			}

			// A null values[0], a value that is not a SmartDetailsConfiguration, or any failure
			// while resolving the category leaves the result true.
			return true;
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
