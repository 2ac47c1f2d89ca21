/*
 * Turns enum values into display text and binds them to WinForms combo boxes. The text comes first
 * from a LocalizedAttribute description, then from a LocalizationKeyAttribute resolved through
 * Ac.Mui localization, and finally from the value's own name. ToList pairs each value with its
 * text, and SetDataSourceForCombobox binds those pairs.
 */
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands.OrientationForm;
using BelveTra.Revit.WPFStyles.Attributes;
using BelveTra.CommonControls.HelperClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Enums
{
  public class EnumHelper
  {
    public static string GetDescription(Enum enumValue)
    {
      if (enumValue != null)
      {
        // A value with no matching field gives null here and falls back to ToString(). For
        // example, an undefined (MyEnum)99 has the name "99".
        var fi = enumValue.GetType().GetField(enumValue.ToString());

        if (fi != null)
        {
          var attributes = (LocalizedAttribute[])fi.GetCustomAttributes(typeof(LocalizedAttribute), false);

          return ((attributes.Length > 0) && !string.IsNullOrEmpty(attributes[0].Description)) ? attributes[0].Description : enumValue.ToString();
        }
      }

      return enumValue?.ToString() ?? string.Empty;
    }

    public static string GetLocalizationKeyDescription(Enum enumValue)
    {
      if (enumValue != null)
      {
        var fi = enumValue.GetType().GetField(enumValue.ToString());

        if (fi != null)
        {
          var attributes = (LocalizationKeyAttribute[])fi.GetCustomAttributes(typeof(LocalizationKeyAttribute), false);

          // The attribute resolves its key through GetMuiString, which delegates to Ac.Mui with
          // the given default.
          string result = attributes.Length > 0 ? attributes[0].GetLocalizedString(new Func<string, string, string>((string key, string defaultValue) => GetMuiString(key, defaultValue))) : null;

          return ((attributes.Length > 0) && !string.IsNullOrEmpty(result)) ? result : enumValue.ToString();
        }
      }

      return enumValue?.ToString() ?? string.Empty;
    }

    public static IList ToList(Type type)
    {
      if (type == null)
      {
        throw new ArgumentNullException("type");
      }
      ArrayList list = new ArrayList();
      Array enumValues = Enum.GetValues(type);

      foreach (Enum value in enumValues)
      {
        string description = GetDescription(value);
        // The localization key is only tried when there is no description or it merely repeats the
        // name. If neither attribute exists, the text is the name.
        if (string.IsNullOrEmpty(description) || value.ToString() == description)
        {
          description = GetLocalizationKeyDescription(value);
        }

        list.Add(new KeyValuePair<Enum, string>(value, description));
      }

      return list;
    }

    public static void SetDataSourceForCombobox(ComboBox comboBox, Type enumType)
    {
      comboBox.DataSource = ToList(enumType);
      // "Value" and "Key" are the property names of KeyValuePair, so the combo box shows the text
      // and returns the enum value.
      comboBox.DisplayMember = "Value";
      comboBox.ValueMember = "Key";
    }

    private static string GetMuiString( string key, string defaultValue)
    {
      return Ac.Mui.Localization.GetString(key, defaultValue);
    }
  }
}
