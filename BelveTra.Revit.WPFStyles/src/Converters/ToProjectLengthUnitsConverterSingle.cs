/*
 * Single-value length converter that takes its Revit Document from the Doc property instead of the
 * binding. Convert formats a double with MyUnit and shows "0" on any failure, while ConvertBack
 * parses the text back and returns UnsetValue when it cannot.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectLengthUnitsConverterSingle : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Typed as object and cast on each call, so anything that is not a Document makes Convert
        /// show "0" and gives MyUnit a null Document when parsing.
        /// </summary>
        public object Doc { get; set; }
        public ToProjectLengthUnitsConverterSingle()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            try
            {
                if ((value != null) && (value != System.Windows.DependencyProperty.UnsetValue))
                {
                    // The value must be a boxed double; an int or a string throws here and the
                    // catch returns "0".
                    double val = (double)value;


                    var doc = Doc as Document;
                    if (doc != null)
                    {

                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(val, doc, true, null, -1d);
                    }





                }


            }
            catch
            {

            }

            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string s = value.ToString();

                bool converted = false;
                double v = MyUnit.ConvertLengthToApiFromVisibleStringValue(s, Doc as Document, ref converted);
                // Text that does not parse is reported as a conversion error.
                if (!converted) return System.Windows.DependencyProperty.UnsetValue;
                return v;

            }

            catch
            {

            }

            // UnsetValue is returned when parsing fails or value is null, so the binding reports a conversion error.
            return System.Windows.DependencyProperty.UnsetValue;



        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
