/*
 * Finds a localized label for one enum value from attributes on its field. EnumerationExtension
 * calls it as its second choice, after DescriptionAttribute.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Attributes;
using System;
using System.Linq;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
  public class LocalizedEnum : MultilangEnumerationExtension
  {
    public LocalizedEnum(Type enumType) : base(enumType, false)
    {
    }

    public override string GetMultilanguageString(object enumValue)
    {
      // A LocalizationKeyAttribute wins and is resolved through
      // FramingLocalizationUtils.GetString; otherwise a non-empty LocalizedAttribute description
      // is used.
      if (enumValue != null)
      {
        FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
        if (field != null)
        {
          LocalizationKeyAttribute[] keyAttributes = (LocalizationKeyAttribute[]) field.GetCustomAttributes(typeof (LocalizationKeyAttribute), false);
          if (keyAttributes.Any<LocalizationKeyAttribute>())
            return keyAttributes[0].GetLocalizedString((Func<string, string, string>) ((key, defaultValue) => FramingLocalizationUtils.GetString(key, defaultValue)));
          LocalizedAttribute[] localizedAttributes = (LocalizedAttribute[]) field.GetCustomAttributes(typeof (LocalizedAttribute), false);
          if (localizedAttributes.Length != 0 && !string.IsNullOrEmpty(localizedAttributes[0].Description))
            return localizedAttributes[0].Description;
        }
      }
      // An empty string means no label was found, which lets callers fall back to the member name.
      // A null value or a name with no field also ends here.
      return string.Empty;
    }
  }
}
