// Stand-in for WPF's PresentationFramework under Mono (see PresentationFramework.csproj): the
// binding converter interfaces, which convert a bound value to the view and back.
using System.Globalization;

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        // Returned by a converter to leave the other side of the binding as it is.
        public static readonly object DoNothing = new object();
    }
}
