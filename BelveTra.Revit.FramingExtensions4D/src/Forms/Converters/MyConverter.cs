/*
 * Narrows the dimension position choices to those that fit the selected dimension type.
 * Horizontal, stud and additional stud dimensions lose Left and Right, vertical dimensions lose
 * Bottom and Top, and the remainder is sorted by caption. Other inputs come back unfiltered.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Classes.WorkShop;
using Autodesk.Revit.DB;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Forms.Converters
{
    public class MyConverter : MarkupExtension, IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // values[0] is the member array and values[1] the FrameDimensionType. A non-array
                // first value makes the Any call throw, and the catch returns values[0] as is.
                var container = values[0] as EnumerationExtension.EnumerationMember[];
                if (container.Any(x => x.Value is FrameDimensionPositionType))
                {
                    var type = (FrameDimensionType)values[1];
                    var localizationStruct = container.ToList();
                    switch (type)
                    {
                        case FrameDimensionType.Horizontal:
                        case FrameDimensionType.Studs:
                        case FrameDimensionType.AdditionalStuds:
                            // Each member's value is cast to FrameDimensionPositionType, so an
                            // array that mixes in other enum values throws here and is returned
                            // unfiltered. Example: Vertical with Top, Bottom, Left and Right
                            // leaves Left and Right, ordered by their captions.
                            localizationStruct.RemoveAll(x => (FrameDimensionPositionType)x.Value == FrameDimensionPositionType.Left ||
                                                              (FrameDimensionPositionType)x.Value == FrameDimensionPositionType.Right);
                            localizationStruct = localizationStruct.OrderBy(x => x.Description).ToList();
                            return localizationStruct.ToArray();

                        case FrameDimensionType.Vertical:
                            localizationStruct.RemoveAll(x => (FrameDimensionPositionType)x.Value == FrameDimensionPositionType.Bottom ||
                                                              (FrameDimensionPositionType)x.Value == FrameDimensionPositionType.Top);
                            localizationStruct = localizationStruct.OrderBy(x => x.Description).ToList();
                            return localizationStruct.ToArray();
                        // Other dimension types skip the filter and get the array in its original
                        // order.
                        default:
                            break;
                    }
                }
                return container;
            }
            catch
            {
            }
            return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture) { throw new NotSupportedException("Not implemented"); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }
}
