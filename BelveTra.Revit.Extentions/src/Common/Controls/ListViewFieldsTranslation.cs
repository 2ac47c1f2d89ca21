/*
 * Maps three fixed English group labels to localized text when the UI language is not English. Any
 * other value, or English itself, passes through unchanged.
 */
using Ac.Mui;
using System.Text;

namespace BelveTra.Revit.Extentions.Common.Controls
{
  public class ListViewFieldsTranslation
  {
    public static string TranslateGroupField(string value)
    {
      if (Localization.Language == "en")
      {
        return value;
      }

      // Matching is exact and case-sensitive, so "identity data" would not be translated.
      if (value == "Identity Data")
      {
        return Localization.GetString("labelIdentityData", "Identity Data.");
      }
      else if (value == "Other")
      {
        return Localization.GetString("labelOther", "Other.");
      }
      else if (value == "Graphics")
      {
        return Localization.GetString("labelGraphics", "Graphics.");
      }

      return value;
    }
  }
}
