/*
 * Single-value length converter that holds its Revit Document in Doc. Its ProvideValue does not
 * return itself; it builds a fresh instance carrying the same Doc, and that copy does the
 * converting. Convert formats a double through MyUnit, with "0" for anything that fails, and
 * ConvertBack parses text back, returning UnsetValue when parsing fails.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectLengthUnitsMarkupExtension : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// This holds the converter instance that the most recent ProvideValue call created and
        /// returned.
        /// </summary>
        ToProjectLengthUnitsMarkupExtension _converter;
        public Document Doc { get; set; }
        public ToProjectLengthUnitsMarkupExtension() { }

        /// <summary>
        /// The argument is cast with as, so a non-Document argument leaves Doc null.
        /// </summary>
        public ToProjectLengthUnitsMarkupExtension(object doc)
        {
            Doc = doc as Document;

        }

        public override object ProvideValue(
            IServiceProvider serviceProvider)
        {
            // Only Doc is copied into the new instance, so properties added later will not reach
            // the returned converter unless they are copied here too.
            _converter = new ToProjectLengthUnitsMarkupExtension(Doc);
            return _converter;
        }




        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {


            try
            {
                if ((value != null) && (value != System.Windows.DependencyProperty.UnsetValue))
                {
                    double val = (double)value;
                    // With no Document set, even a valid double falls through to "0".
                    if (Doc != null)
                    {

                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(val, Doc, true, null, -1d);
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
                double v = MyUnit.ConvertLengthToApiFromVisibleStringValue(s, Doc, ref converted);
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
    }
}
