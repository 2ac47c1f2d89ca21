/*
 * Multi-binding converter that shows an element only for a side rule that meets three further
 * conditions: its X-axis location is double-sided, its location is left-right full, and its
 * connection direction is an L-butt connection. It reads only values[0], as an SDRule.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using System.Windows;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.View {
    public class VisibleIfLButtOnSideFaces:MarkupExtension,IMultiValueConverter {
        public VisibleIfLButtOnSideFaces() { }

        public override object ProvideValue(IServiceProvider serviceProvider) {
            return this;

        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            try {
                // Any other input falls through to Collapsed: a value that is not an SDRule, a
                // null values array, or a null nested member whose access throws, since the throw
                // is caught.
                if(values.Length >= 1) {
                    SDRule sdRule = values[0] as SDRule;
                    if(sdRule != null) {
                        if(sdRule.IsSideRule() && sdRule.XAxis.Location.IsDoubleSidedLocation() && sdRule.XAxis.Location.IsLeftRightFull()
                            && sdRule.ConnTypeSettings.ConnectionDirection.IsLButtConnection()) {
                            return Visibility.Visible;
                        }
                    }
                }
            } catch {
                
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// Converting back is not supported, so bindings through this converter must be one-way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
