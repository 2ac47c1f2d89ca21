/*
 * Two-way multi-binding converter between an area value and its display string, with MyUnit doing
 * the formatting and parsing against a Revit Document. It expects the bound value first, the
 * Document second and optionally a StorageEnum third. Convert saves the Document and StorageEnum
 * into this instance's properties, and ConvertBack relies on those saved values, so a Convert has
 * to run before ConvertBack. The XAML usage returns itself from ProvideValue and serves as its own
 * converter.
 */
using Autodesk.Revit.DB;
using System;


using System.Windows.Data;

using BelveTra.Revit.UnitUtilities;
using System.Windows.Markup;

namespace BelveTra.Revit.WPFStyles.Converters
{
    public class ToProjectAreaUnitsConverter : MarkupExtension, IMultiValueConverter
    {

        public Document Document { get; set; }
        public StorageEnum storageEnum { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Every input that fails this check, such as a missing Document or an unset value, is
            // displayed as "0".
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
                            // When the storage is Integer, the value's text is parsed as an int
                            // and echoed back, so 12 shows as "12". Text such as "12.5" makes
                            // int.Parse throw, and the empty catch sends it on to the area
                            // formatting below.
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

                    // The value must be a boxed double; any other boxed type throws here and the
                    // catch leaves the result at "0".
                    double val = (double)values[0];
                   
                    
                    var doc = values[1] as Document;

                    if (doc != null)
                    {

                        Document = doc;
                        // Unlike the angle and length converters, only the value and the Document
                        // are passed to MyUnit here.
                        return MyUnit.ConvertAreaFromApiToVisibleStringValue(val,doc );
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
                    if (targetTypes.Length==3)
                    {
                        // A stored storageEnum of 0 skips the integer shortcut and goes on to
                        // MyUnit parsing; Integer storage bypasses MyUnit and converts the text
                        // with System.Convert.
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


               


                // Parsing uses the Document saved by the last Convert call, or one assigned in
                // XAML.
                double r= MyUnit.ConvertAreaToApiFromVisibleStringValue(v, Document, ref converted);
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
