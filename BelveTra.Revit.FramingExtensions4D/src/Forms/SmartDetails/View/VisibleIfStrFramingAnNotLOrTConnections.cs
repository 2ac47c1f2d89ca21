/*
 * Multi-binding converter that expects the rule in values[0] and a category name in values[1]. It
 * shows an element only when the category is structural framing and the rule's connection type
 * returns false from IsLtJoins().
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model.Configurations;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View {
    public class VisibleIfStrFramingAnNotLOrTConnections:MarkupExtension,IMultiValueConverter {
        public VisibleIfStrFramingAnNotLOrTConnections() { }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;

        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                // Needs at least two values; fewer values, or any category other than
                // OST_StructuralFraming, give Collapsed.
                if(values != null && values.Length >= 2) {
                    Autodesk.Revit.DB.BuiltInCategory builtinCategory = SmartDetailSupportedCategories.GetBuiltInCategoryFromName(values[1].ToString());
                    if(builtinCategory == Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming) {

                        SDRule sDRule = values[0] as SDRule;
                        // With a null rule or null ConnTypeSettings the chain yields null, and
                        // null == false evaluates to false, so the element stays collapsed.
                        if(sDRule?.ConnTypeSettings?.ConnectionType.IsLtJoins() == false) {
                            return Visibility.Visible;
                        }
                    }
                }

            } catch {

            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
