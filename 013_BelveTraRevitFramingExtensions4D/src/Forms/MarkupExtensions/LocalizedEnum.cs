using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.WPFStyles.Attributes;
using System;
using System.Linq;
using System.Reflection;

namespace BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions
{
  /// <summary>
  /// Localization prefers a LocalizationKey attribute, then a non-empty Localized description,
  /// otherwise empty.
  /// </summary>
  public class LocalizedEnum : MultilangEnumerationExtension
  {
    public LocalizedEnum(Type enumType) : base(enumType, false)
    {
    }

    public override string GetMultilanguageString(object enumValue)
    {
      if (enumValue != null)
      {
        FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
        if (field != null)
        {
          LocalizationKeyAttribute[] attributes1 = (LocalizationKeyAttribute[]) field.GetCustomAttributes(typeof (LocalizationKeyAttribute), false);
          if (attributes1.Any<LocalizationKeyAttribute>())
            return attributes1[0].GetLocalizedString((Func<string, string, string>) ((key, defaultValue) => FramingLocalizationUtils.GetString(key, defaultValue)));
          LocalizedAttribute[] attributes2 = (LocalizedAttribute[]) field.GetCustomAttributes(typeof (LocalizedAttribute), false);
          if (attributes2.Length != 0 && !string.IsNullOrEmpty(attributes2[0].Description))
            return attributes2[0].Description;
        }
      }
      // Empty means no text found; callers such as EnumerationExtension treat it as a signal to
      // fall back to the member name.
      return string.Empty;
    }
  }
}
