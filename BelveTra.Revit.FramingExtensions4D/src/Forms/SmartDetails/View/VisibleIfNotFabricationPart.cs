/*
 * Multi-binding converter that hides an element when values[0] names a category that
 * SmartDetailSupportedCategories treats as fabrication parts, and shows it otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View {
    public class VisibleIfNotFabricationPart:MarkupExtension,IMultiValueConverter {
        public VisibleIfNotFabricationPart() { }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;

        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                
                // The default is Visible. An empty or null array leaves the element shown, and so
                // does a null first value, since its ToString throws and the throw is caught. Any
                // other exception from the category lookup also leaves it shown.
                if(values != null && values.Length > 0) {
                    Autodesk.Revit.DB.BuiltInCategory builtinCategory = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(values[0].ToString());
                    if(SmartDetailSupportedCategories.IfFabricationParts(builtinCategory)) {
                        return Visibility.Collapsed;
                    }
                }

            } catch {

            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Converting back is not supported, so bindings through this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
