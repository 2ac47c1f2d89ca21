/*
 * A multi-value converter that yields true only when every bound value is true. An empty set of
 * values also yields true, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.SplitExtentions.View.Converters
{
    public class AllPropertiesValidConvertor: IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            bool allValid = true;
            
            // Each value is cast to bool, and the first false one ends the loop with false.
            foreach (bool b in values)
            {
                if ( b== false)
                { return false; }
            }

            return allValid;
        }



        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
