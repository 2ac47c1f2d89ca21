/*
 * Maps a MeasureTo value to a localized caption. When StudTypeUtilities reports a single vertical
 * nogging, Bottom is captioned Start and Top is captioned End.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class MeasureToUtils
  {
    public static string GetCaption(MeasureTo enu, StudType studType)
    {
      switch (enu)
      {
        case MeasureTo.Center:
          return Localization.GetString("globalCaptionCenter");
        case MeasureTo.Bottom:
          if (StudTypeUtilities.IsVerticalNoggingSingle(studType))
          {
            return Localization.GetString("globalCaptionStart");
          }
          return Localization.GetString("globalCaptionBottom");
        case MeasureTo.Top:
          if (StudTypeUtilities.IsVerticalNoggingSingle(studType))
          {
            return Localization.GetString("globalCaptionEnd");
          }
          return Localization.GetString("globalCaptionTop");
      }

      // Any MeasureTo value without a case gets this fixed text instead of a localization lookup.
      return "No transaltion";
    }
  }
}
