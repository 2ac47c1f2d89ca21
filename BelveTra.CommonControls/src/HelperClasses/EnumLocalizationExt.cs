/*
 * Reads the text of the DescriptionAttribute on an enum member. Derived attributes such as
 * LocalizedAttribute also match, so their overridden Description supplies the returned text.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace BelveTra.CommonControls.HelperClasses
{
    public static class EnumLocalizationExt
    {
        public static string GetDescription(this Enum value)
        {
            try
            {
                Type type = value.GetType();
                string name = Enum.GetName(type, value);

                if (name != null)
                {
                    FieldInfo field = type.GetField(name);
                    if (field != null)
                    {
                        if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is
                            DescriptionAttribute
                            attr)
                        {
                            return attr.Description;
                        }
                    }
                }

                // Reached when the value has no declared name (for example an undeclared number or
                // combined flags) or its member lacks the attribute; callers get null, not the
                // enum name.
                return null;
            }
            catch
            {
                // Ignored
            }

            // Reached only when the lookup throws.
            return value.ToString();
        }
    }
}
