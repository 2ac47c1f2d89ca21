/*
 * Resets the current culture, picks the UI language from app-domain settings with a fallback code,
 * then sets English decimal number formatting.
 */
using BelveTra.Utilities.AppDomainUtils;
using Ac.Mui;

namespace BelveTra.Revit.Extentions.Common.Culture
{
  public static class CultureUtils
  {
    public static void SetUiCulture(string defaultLanguageCode)
    {
      Ac.Mui.Utils.Culture.ResetCurrentCultureToOriginal();

      Ac.Mui.Localization.Language = ConfigAppDomain.GetDesiredLanguage(defaultLanguageCode);

      // Runs after the reset so the reset does not undo this number format.
      Ac.Mui.Utils.Culture.SetEnglishDecimalNumberFormat();
    }
  }
}
