/*
 * Two-way multi-binding converter between an angle value and its display string, with formatting
 * and parsing done by MyUnit against a Revit Document. The binding passes the value first, the
 * Document second and an optional StorageEnum third. Convert stores the Document and StorageEnum
 * on this instance, and ConvertBack reads them later, so ConvertBack depends on an earlier
 * Convert. ProvideValue returns this instance, so the XAML usage itself is the converter.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectAngleUnitsConverter : MarkupExtension, IMultiValueConverter
    {

        public Document Document { get; set; }
        public StorageEnum storageEnum { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // If index 1 holds no Document, or index 0 is unset, the display falls through to "0".
            if (
                (values.Length >= 2) &&
                (values[1] != null) &&
                (values[1] is Document) 
                && (values[0] != System.Windows.DependencyProperty.UnsetValue)
                )
            {
                try
                {
                    if (values.Length == 3)
                    {
                        if (values[2] != System.Windows.DependencyProperty.UnsetValue)
                        {
                            // Integer storage shows the value as a whole number, so a boxed int 5
                            // gives "5". A double such as 3.7 fails int.Parse, and the swallowed
                            // exception lets the double path below format it instead.
                            storageEnum = (StorageEnum)values[2];
                            switch (storageEnum)
                            {
                                case StorageEnum.Integer:

                                    return int.Parse(values[0].ToString()).ToString();
                            }


                        }
                    }

                }
                catch (Exception)
                {


                }
                try
                {

                    // This is an unboxing cast, so only a boxed double gets through; a boxed int 5
                    // without integer storage throws here and ends at "0".
                    double val = (double)values[0];


                    var doc = values[1] as Document;

                    if (doc != null)
                    {

                        Document = doc;
                        return MyUnit.ConvertAngleFromApiToVisibleStringValue(val, doc, false, null, -1d);
                    }





                }
                catch
                {

                }
            }

            return "0";
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string v = value.ToString();

                bool converted = false;

                if (targetTypes != null)
                {
                    if (targetTypes.Length == 3)
                    {
                        // With integer storage the text is returned as a plain double and MyUnit
                        // is skipped; storageEnum keeps the value the last Convert stored.
                        if (storageEnum != 0)
                        {

                            switch (storageEnum)
                            {
                                case StorageEnum.Integer:

                                    return new object[] { System.Convert.ToDouble(v) };
                            }

                        }
                        else
                        {
                            converted = false;
                        }
                    }
                }





               // Document is the one the last Convert stored, unless it was set directly on the
               // extension in XAML.
               double r =  MyUnit.ConvertAngleToApiFromVisibleStringValue(v, Document, ref converted);
               // The flag tells whether the text parsed; if not, nothing is written back.
               if (!converted) return new object[] { System.Windows.Data.Binding.DoNothing };


                return new object[] { r };

            }
            catch
            {

            }

            // Nothing is written back when parsing throws.
            return new object[] { System.Windows.Data.Binding.DoNothing };

        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
