/*
 * A WPF value converter, also usable as a markup extension, that turns an enum value into display
 * text read from attributes on its field. It first uses a LocalizedAttribute's Description. When
 * the field has no LocalizedAttribute, it looks up the LocalizationKeyAttribute through
 * FramingLocalizationUtils. Otherwise it falls back to the member name.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Markup;
using System.Reflection;
using System.Linq;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Attributes;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
    public class MultilangEnumerationConv : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The result is empty only when value is null, or when its ToString names no public
            // field, as with a non-enum object or a flags combination such as "A, B". In those
            // cases the input value is returned unchanged.
            string strValue = GetMultilanguageString(value);
            if (!string.IsNullOrEmpty(strValue))
            {
                return strValue;
            }

            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return "AA";
        }
        public static string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                // For an enum, each named member is a public static field, so ToString gives the
                // name used to look the field up.
                var field = enumValue.GetType().GetField(enumValue.ToString());
                if (field != null)
                {
                    var attributes = (LocalizedAttribute[])field.GetCustomAttributes(typeof(LocalizedAttribute), false);
                    // The LocalizationKeyAttribute is consulted only when the field has no
                    // LocalizedAttribute at all.
                    if(attributes == null || !attributes.Any())
                    {
                        var localizationKeyAttributes = (LocalizationKeyAttribute[])field.GetCustomAttributes(typeof(LocalizationKeyAttribute), false);
                        if(localizationKeyAttributes.Any())
                        {
                            return localizationKeyAttributes[0].GetLocalizedString((key, defaultValue) => FramingLocalizationUtils.GetString(key, defaultValue));
                        }

                    }

                    // A LocalizedAttribute with an empty Description, or no attributes at all,
                    // yields the member name. For example, Side.Left gives "Left".
                    return attributes.Length > 0 && !string.IsNullOrEmpty(attributes[0].Description) ? attributes[0].Description : enumValue.ToString();
                }
            }


            return string.Empty;
        }

        /// <summary>
        /// Returning itself lets XAML write the converter inline as a markup extension, without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
