/*
 * Narrows an array of enumeration members, bound as values[0], to the trimmer positions accepted
 * by the join identity bound as values[1], for use as an inline XAML multi-binding converter.
 * Unlike the item-position converter, it first checks that the values array exists and holds at
 * least two entries. Null inputs, a non-identity second value or any exception while casting
 * member values return values[0] unchanged, and a first value that is not this array type yields
 * null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Utilities.Extensions;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.Converters
{
    public class CustomJoinAvailableTrimmerPositions : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values != null && values.Length >= 2 && values[0] != null && values[1] != null)
                {
                    if (values[1] is CustomJoinTypeIdentity identity)
                    {
                        var array = values[0] as EnumerationExtension.EnumerationMember[];
                        return array?.Where(x => identity.IsJoinItemTrimmerPositionValid((BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening.TrimmerType) x.Value)).ToArray();
                    }
                }
            }
            catch
            {
                return values[0];
            }

            return values[0];
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException("Not implemented");
        }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
