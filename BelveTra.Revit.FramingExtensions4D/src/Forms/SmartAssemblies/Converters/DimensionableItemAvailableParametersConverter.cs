/*
 * Multi-binding converter that trims the list of parameter items offered for a dimensionable item.
 * values[0] is the full list and values[1] the selected priority item. For openings or closed-loop
 * holes with a single host-side reference, only CustomWidthAndHeight and None entries stay; in
 * every other case, including a null selection, CustomWidthAndHeight is removed. Any exception
 * returns values[0] unchanged, and ConvertBack is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

using BelveTra.Revit.FramingExtensions4D.BIM;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Priority;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.Converters;

public class DimensionableItemAvailableParametersConverter : MarkupExtension, IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            var onlyCustomWidthAndHeight = false;

            // A direct cast: a value of another type throws and falls to the catch, which returns
            // the unfiltered list, while null passes and leaves the flag false.
            var dimensionableItemType =
                (PriorityItemOnOff<DimensionableItemType>)values[1];

            if (dimensionableItemType != null)
            {
                if (dimensionableItemType.Item.IsOpeningOrClosedLoopHole() &&
                    dimensionableItemType.CreateDimensionWithSingleHostSideReference)
                {
                    onlyCustomWidthAndHeight = true;
                }
            }

            // When values[0] is not a List of these items, 'as' yields null, ToList then throws,
            // and the catch returns values[0].
            var allAllignTypes = values[0] as List<CustomBuiltinParameterItem>;

            // Filtering a new list leaves the bound source list untouched.
            allAllignTypes = allAllignTypes.ToList();

            RemoveCustomWidthAndHeight(allAllignTypes, onlyCustomWidthAndHeight);

            return allAllignTypes;
        }
        catch
        {
        }

        return values[0];
    }

    private static void RemoveCustomWidthAndHeight(List<CustomBuiltinParameterItem> allAllignTypes,
        bool removeAllExceptCustomWidthAndHeight)
    {
        // Walking backwards keeps RemoveAt from shifting items not yet checked. Example with the
        // flag set: [None, A, CustomWidthAndHeight] keeps index 2, removes A at index 1, keeps
        // None at index 0, giving [None, CustomWidthAndHeight].
        for (var i = allAllignTypes.Count - 1; i >= 0; i--)
        {
            var toCheck = allAllignTypes[i];

            if (removeAllExceptCustomWidthAndHeight)
            {
                if (toCheck.CustomBuiltinParameter != CustomBuiltInParameters.CustomWidthAndHeight)
                {
                    if (!toCheck.IsNone())
                    {
                        allAllignTypes.RemoveAt(i);
                    }
                }
            }
            else
            {
                if (toCheck.CustomBuiltinParameter == CustomBuiltInParameters.CustomWidthAndHeight)
                {
                    allAllignTypes.RemoveAt(i);
                }
            }
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Not implemented");
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return this;
    }
}
