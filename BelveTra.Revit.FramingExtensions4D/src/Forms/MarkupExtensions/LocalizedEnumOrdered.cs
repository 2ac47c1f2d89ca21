/*
 * Does what LocalizedEnum does but reads only LocalizationKeyAttribute. A value whose field has
 * just a LocalizedAttribute, or no attribute at all, gives an empty string.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System.Reflection;
using BelveTra.Revit.WPFStyles.Attributes;
using System;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions {
    public class LocalizedEnumOrdered : MultilangEnumerationExtension {
        public LocalizedEnumOrdered( Type enumType ) : base( enumType, false )
        {
        }

        public override string GetMultilanguageString(object enumValue)
        {
            if (enumValue != null)
            {
                FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
                if (field != null)
                {
                    LocalizationKeyAttribute[] attributes = (LocalizationKeyAttribute[])field.GetCustomAttributes(typeof(LocalizationKeyAttribute), false);
                    if (attributes.Any())
                    {
                        // Only the first attribute is used; the lambda passes its key and default
                        // text on to FramingLocalizationUtils.GetString.
                        return attributes[0].GetLocalizedString(
                            (key, defaultValue) => FramingLocalizationUtils.GetString(key, defaultValue)
                        );
                    }
                }
            }
            // Null input, or a value whose ToString names no field, gives an empty string rather
            // than the member name.
            return string.Empty;
        }
    }
}
