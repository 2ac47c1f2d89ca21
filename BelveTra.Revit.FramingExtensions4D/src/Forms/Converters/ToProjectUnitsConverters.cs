/*
 * Multi-value converters that show Revit length and angle values in the project's display units
 * and parse edited text back through MyUnit. Each Convert takes the raw value first and the Revit
 * Document second, and stores that Document in its property. ConvertBack reuses the stored
 * Document, so it depends on an earlier successful Convert or on the property being set directly.
 * The length and angle converters also accept an optional StorageEnum third value that switches to
 * integer (and, for lengths, boolean) handling, and they keep that choice for ConvertBack. A
 * failure shows "0" on the way in.
 */
using BelveTra.Revit.UnitUtilities;
using Autodesk.Revit.DB;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class ToProjectUnitsConverter : MarkupExtension, IMultiValueConverter
    {
        public Document Document { get; set; }

        public ToProjectUnitsConverter() {}

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // Runs only with exactly two values whose second is a Document. values[0] must be
                // a boxed double; an int or any other type makes the cast throw and yields "0".
                if (values.Length == 2 && values[1] != null && (values[1] is Document) && values[0] != DependencyProperty.UnsetValue)
                {
                    double value = (double)values[0];
                    var document = values[1] as Document;
                    if(document != null)
                    {
                        // Kept for ConvertBack, which gets no Document of its own.
                        Document = document;
                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(value, document, false, null, -1);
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
                string stringValue = value.ToString();
                bool converted = false;
                // Document here is whatever the last successful Convert stored, or the value set
                // on the property directly.
                double doubleValue = MyUnit.ConvertLengthToApiFromVisibleStringValue(stringValue, Document, ref converted);
                if (converted) return new object[] { doubleValue };
            }
            catch { }
            // A parse failure writes nothing back, so the source keeps its old value.
            return new object[] { System.Windows.Data.Binding.DoNothing };
        }

        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }

    /// <summary>
    /// Takes the Document from values[1] or, failing that, from values[2], and passes false where
    /// the base class passes true as the third MyUnit argument. With only two values and no
    /// Document in values[1], reading values[2] throws and the catch shows "0".
    /// </summary>
    public class ToProjectLengthUnitsTwoDocumentsConverter : ToProjectLengthUnitsConverter
    {
        /// <summary>
        /// This Convert never reads a StorageEnum, so storageEnum stays Double unless set from
        /// markup, and the inherited ConvertBack parses the text as a length.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                if (values.Length >= 2 && values[0] != DependencyProperty.UnsetValue && ((values[1] != null && (values[1] is Document)) || (values[2] != null && (values[2] is Document))))
                {
                    Document document = values[1] as Document;
                    if (document == null)
                        document = values[2] as Document;
                    double value = (double)values[0];
                    if (document != null)
                    {
                        Document = document;
                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(value, document, false, null, -1);
                    }
                }
            }
            catch
            {
            }
            return "0";
        }
    }
    public class ToProjectLengthUnitsConverter : MarkupExtension, IMultiValueConverter
    {
        public Document Document { get; set; }
        /// <summary>
        /// Starts as Double and is overwritten by each Convert that receives a third value, so
        /// ConvertBack uses the storage type from the most recent Convert.
        /// </summary>
        public StorageEnum storageEnum { get; set; } = StorageEnum.Double;
        public ToProjectLengthUnitsConverter() { }
        public virtual object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                if (values.Length >= 2 && values[1] != null && (values[1] is Document) && values[0] != DependencyProperty.UnsetValue)
                {
                    try
                    {
                        // The storage switch applies only with exactly three values; an unset
                        // third value falls through to length formatting.
                        if (values.Length == 3 && values[2] != DependencyProperty.UnsetValue)
                        {
                            var en = (StorageEnum)values[2];
                            storageEnum = en;
                            switch (en)
                            {
                                case StorageEnum.Integer:
                                    // The value's text must be a whole number: 3.0 prints as "3"
                                    // and parses, while 2.5 makes int.Parse throw. That exception
                                    // is swallowed, so the value is shown as a length instead.
                                    int i = int.Parse(values[0].ToString());
                                    return i.ToString();

                                case StorageEnum.Boolean:
                                    // Returns a bool rather than text: 1 gives true and any other
                                    // whole number gives false.
                                    return int.Parse(values[0].ToString()) == 1 ? true : false;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                    double value = (double)values[0];
                    var document = values[1] as Document;
                    if (document != null)
                    {
                        Document = document;
                        return MyUnit.ConvertLengthFromApiToVisibleStringValue(value, document, true, null, -1);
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
            double doubleValue = 0;
            try
            {
                string stringValue = value.ToString();

                // The storage switch is used only when the MultiBinding has three bindings,
                // matching the three values Convert expects.
                if (targetTypes != null && targetTypes.Length == 3)
                {
                    switch (storageEnum)
                    {
                        case StorageEnum.Double:
                            break;
                        case StorageEnum.Integer:
                            // Integer text is returned as a double; non-numeric text throws and
                            // ends as DoNothing.
                            return new object[] { System.Convert.ToDouble(stringValue) };
                        case StorageEnum.Boolean:
                            bool resultBool;
                            // Text that TryParse cannot read as a boolean still writes 0 back
                            // rather than nothing.
                            if (Boolean.TryParse(stringValue, out resultBool))
                                doubleValue = resultBool == true ? 1 : 0;
                            return new object[] { doubleValue };
                    }
                }

                bool parsedWithError = false;
                // The flag is true when the text parsed; a bad entry writes nothing back.
                doubleValue = MyUnit.ConvertLengthToApiFromVisibleStringValue(stringValue, Document, ref parsedWithError);
                if (parsedWithError) return new object[] { doubleValue };
            }
            catch { }
            return new object[] { System.Windows.Data.Binding.DoNothing };
        }

        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }

    public class ToProjectAngleUnitsConverter : MarkupExtension, IMultiValueConverter
    {
        public Document Document { get; set; }
        public StorageEnum storageEnum { get; set; }
        public ToProjectAngleUnitsConverter() { }

        /// <summary>
        /// Same flow as the length converter, but only Integer storage gets special handling, and
        /// values go through MyUnit's angle methods.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                if (values.Length >= 2 && values[1] != null && (values[1] is Document) && values[0] != DependencyProperty.UnsetValue)
                {
                    try
                    {
                        if (values.Length == 3 && values[2] != DependencyProperty.UnsetValue)
                        {
                            var en = (StorageEnum)values[2];
                            storageEnum = en;
                            switch (en)
                            {
                                case StorageEnum.Integer:
                                    int i = int.Parse(values[0].ToString());
                                    return i.ToString();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                    }
                    double value = (double)values[0];
                    var document = values[1] as Document;
                    if (document != null)
                    {
                        Document = document;
                        return MyUnit.ConvertAngleFromApiToVisibleStringValue(value, document, false, null, -1);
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
                string stringValue = value.ToString();

                // Only Integer storage with three bindings bypasses the angle parser; every other
                // storage type is parsed as an angle.
                if (targetTypes != null && targetTypes.Length == 3)
                {
                    switch (storageEnum)
                    {
                        case StorageEnum.Integer:
                            return new object[] { System.Convert.ToDouble(stringValue) };
                    }
                }

                bool parsedWithError = false;
                double doubleValue = MyUnit.ConvertAngleToApiFromVisibleStringValue(stringValue, Document, ref parsedWithError);
                if (parsedWithError) return new object[] { doubleValue };
            }
            catch { }
            return new object[] { System.Windows.Data.Binding.DoNothing };
        }

        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }
}
