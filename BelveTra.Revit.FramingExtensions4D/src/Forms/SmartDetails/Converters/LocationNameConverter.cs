/*
 * Turns a bound Location into a localized caption. When the configuration's element category is
 * listed in the global swap settings, Start/End-style locations are shown with Top/Bottom captions
 * and the reverse.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Tabs;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using Ac.Mui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class LocationNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or blank first value yields no caption.
            if (values[0] == null || string.IsNullOrWhiteSpace(values[0].ToString()))
            {
                return null;
            }
            Location location = (WorkShop.Location)values[0];
            // The resource key drops "And" from the name, so StartAndEnd looks up
            // "globalCaptionStartEnd".
            var defaultContent = Localization.GetString("globalCaption" + location.ToString().Replace("And", ""));
            SmartDetailsConfiguration smartDetailsConfigurationVM = values[1] as SmartDetailsConfiguration;
            HashSet<string> swapEndTopCategoryNamesHash = SmartDetailsGlobalSettings.GetSwapEndTopCategoryNamesHash();
            // The default caption is kept when the second value is not a SmartDetailsConfiguration
            // or its category is not in the swap set.
            if(smartDetailsConfigurationVM == null || !swapEndTopCategoryNamesHash.Contains(smartDetailsConfigurationVM.ElementCategory))
            {
                return defaultContent;
            }

            Location newValue = location;

            // Example: for a swapped category, Start is shown with the Bottom caption and
            // TopAndBottom with "globalCaptionStartEnd"; any other location keeps its own caption.
            if (location == Location.Start)
            {
                newValue = Location.Bottom;
            }
            else if (location == Location.End)
            {
                newValue = Location.Top;
            }
            else if (location == Location.StartAndEnd)
            {
                newValue = Location.TopAndBottom;
            }
            else if (location == Location.Top)
            {
                newValue = Location.End;
            }
            else if (location == Location.Bottom)
            {
                newValue = Location.Start;
            }
            else if (location == Location.TopAndBottom)
            {
                newValue = Location.StartAndEnd;
            }

            defaultContent = Localization.GetString("globalCaption" + newValue.ToString().Replace("And", ""));
            return defaultContent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
