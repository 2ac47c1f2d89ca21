/*
 * Multi-binding converter for lengths that takes exactly two values: the length and then a Revit
 * Document. Convert formats the length through MyUnit and saves the Document, and ConvertBack
 * parses text with that saved Document, writing nothing back when parsing fails.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectUnitsConverter : MarkupExtension, IMultiValueConverter
    {

        public Document Document { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            try
            {
                // The value count must be exactly two, so a third binding makes the display "0".
                if ((values.Length == 2) && (values[1] != null) && (values[1] is Document) && (values[0] != System.Windows.DependencyProperty.UnsetValue))
                {
                    double val = (double)values[0];


                    var doc = values[1] as Document;

                    if (doc != null)
                    {

                        Document = doc;
                        // The third argument is false here, whereas the length converters pass
                        // true.
                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(val, doc, false, null, -1d);
                    }





                }


            }
            catch
            {

            }

            return "0";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string s = value.ToString();

                bool converted = false;
                // The Document comes from the last Convert, so a ConvertBack that runs before any
                // Convert has no Document from the binding.
                double v = MyUnit.ConvertLengthToApiFromVisibleStringValue(s, Document, ref converted);
                // Nothing is written back when the text does not parse.
                if (!converted) return new object[] { System.Windows.Data.Binding.DoNothing };
                return new object[] { v };

            }

            catch
            {

            }

            return new object[] { System.Windows.Data.Binding.DoNothing };



        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
