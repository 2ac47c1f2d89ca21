/*
 * Two-way multi-binding converter between a length value and its display string, with formatting
 * and parsing delegated to MyUnit using a Revit Document. Its inputs are the value, then the
 * Document, then an optional StorageEnum. Convert records the Document and storage type on the
 * instance, and ConvertBack uses them, so it needs a prior Convert. ProvideValue returns the same
 * object, so the XAML usage is the converter.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectLengthUnitsConverter : MarkupExtension, IMultiValueConverter
    {

        public Document Document { get; set; }
        public StorageEnum storageEnum { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // At least two values are required, with a Document at index 1; when the check fails,
            // the result is "0".
            if (
              (values.Length >= 2) &&
              (values[1] != null) &&
              (values[1] is Document) &&
              (values[0] != System.Windows.DependencyProperty.UnsetValue)
              )
            {
                try
                {
                    if (values.Length == 3)
                    {
                        if (values[2] != System.Windows.DependencyProperty.UnsetValue)
                        {
                            // For Integer storage, a boxed int 7 displays as "7". A non-integral
                            // text like "7.25" throws inside int.Parse, the exception is caught,
                            // and formatting continues with MyUnit below.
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

                    // This unboxing succeeds only for a boxed double, so an int without integer
                    // storage falls through to "0".
                    double val = (double)values[0];


                    var doc = values[1] as Document;

                    if (doc != null)
                    {

                        Document = doc;
                        // The third argument is true here, whereas the angle converter and
                        // ToProjectUnitsConverter pass false.
                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(val, doc, true, null, -1d);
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
                        // Only Integer storage is handled directly, returning the text converted
                        // to a double; any other stored value falls through to MyUnit.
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





                // The Document used here is the one stored by the last Convert, or one set in
                // XAML.
                double r = MyUnit.ConvertLengthToApiFromVisibleStringValue(v, Document, ref converted);
                // The flag tells whether the text parsed; if not, nothing is written back.
                if (!converted) return new object[] { System.Windows.Data.Binding.DoNothing };


                return new object[] { r };

            }
            catch
            {

            }

            // Reached when value is null or parsing throws; DoNothing leaves the source unchanged.
            return new object[] { System.Windows.Data.Binding.DoNothing };

        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
