/*
 * Resolves the display text for an enum value by trying sources in a fixed order. It first uses
 * the Description of a LocalizedAttribute on the enum field, which is localized. It then tries
 * LocalizedEnum's multilanguage string, then OpeningHeaderTypeUtils' description, and finally the
 * value name itself. The generic extension only forwards to the Enum overload.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.Utils
{
    using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
    using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Markup;
    using System.Windows.Media.Media3D;
    using System.Runtime.CompilerServices;


    public static class EnumHellper
    {
        /// <summary>
        /// The same text in extension form (value.GetDescription()).
        /// </summary>
        public static string GetDescription<T>(this T enumValue) where T : struct, Enum
        {
            // The cast to Enum makes overload resolution pick the non-generic method; without it,
            // the call would bind to this generic method again and recurse.
            return GetDescription((Enum)enumValue);
        }

        //for instance, an Enum does not have any Subclasses, 
        //so caching its info during application run serves no purpose :
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDescription(Enum enumValue)
        {
            if (enumValue != null)
            {
                // The field is found by the value's ToString name. Undefined numbers and combined
                // flag values have no single matching field, so for them the attribute step is
                // skipped.
                FieldInfo fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
                if (fieldInfo != null)
                {
                    LocalizedAttribute[] attribs = (LocalizedAttribute[])fieldInfo.GetCustomAttributes(typeof(LocalizedAttribute), false);
                    // Only the first attribute is used; an empty Description falls through to the
                    // next source.
                    if (attribs.Length > 0 && !string.IsNullOrEmpty(attribs[0].Description))
                    {
                        return attribs[0].Description;
                    }
                }
                // A new LocalizedEnum is created on each call, so nothing is cached between
                // lookups.
                string str = new LocalizedEnum(enumValue.GetType()).GetMultilanguageString(enumValue);
                if (!string.IsNullOrEmpty(str))
                {
                    return str;
                }

                string desc = OpeningHeaderTypeUtils.GetDescription(enumValue);
                // Whitespace-only descriptions are rejected here, while the earlier checks reject
                // only empty strings.
                if (!string.IsNullOrWhiteSpace(desc))
                {
                    return desc;
                }
                return enumValue.ToString();
            }
            return enumValue.ToString();
        }
    }
}
