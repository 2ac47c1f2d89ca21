/*
 * Filters an array of enumeration members, bound as values[0], down to the join item positions
 * that the join identity bound as values[1] accepts, so a WPF multi-binding offers only valid
 * choices. ProvideValue returns the instance so it can be used inline in XAML. A null entry, a
 * non-identity second value or an exception while casting member values returns the input
 * unfiltered. A public static overload applies the same filter to a list for callers outside
 * bindings, and ConvertBack always throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.View.Converters
{
    public class CustomJoinAvailableItemPositions : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (values[0] != null && values[1] != null)
                {
                    if (values[1] is CustomJoinTypeIdentity identity)
                    {
                        return GetValid(values, identity);
                    }
                }
            }
            catch
            {
                return values[0];
            }

            return values[0];
        }

        private static object GetValid(object[] values, CustomJoinTypeIdentity identity)
        {
            // The as cast yields null when values[0] is not exactly this array type, and the
            // converter then returns null rather than the original value.
            var array = values[0] as MultilangEnumerationExtension.EnumerationMember[];
            return array?.Where(x => identity.IsJoinItemPositionValid((JoinItemPossition) x.Value)).ToArray();
        }

        public static List<MultilangEnumerationExtension.EnumerationMember> GetValid(List<MultilangEnumerationExtension.EnumerationMember> allPositionTypes,
            CustomJoinTypeIdentity identity)
        {
            return allPositionTypes.Where(x => identity.IsJoinItemPositionValid((JoinItemPossition) x.Value)).ToList();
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
