/*
 * Gives a localized caption for each NoggingPlacementLimits mode, plus predicates telling whether
 * a mode restricts placement to openings, applies the width range, or permits joining nearby
 * openings. NoggingLimits.AllowLength uses UseFromToLimits to decide whether its width range
 * applies.
 */
using BelveTra.Utilities;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class NoggingPlacementLimitsUtils
  {
    public static string GetCaption(NoggingPlacementLimits enu)
    {
      switch (enu)
      {
        case NoggingPlacementLimits.All:
          return Localization.GetString("globalCaptionPlaceAll");
        case NoggingPlacementLimits.SkipOpenings:
          return Localization.GetString("globalCaptionSkipOpenings");
        case NoggingPlacementLimits.OnlyOpenings:
          return Localization.GetString("globalCaptionOnlyOpenings");
        case NoggingPlacementLimits.OnlyWindowsCat:
          return Localization.GetString("globalCaptionOnlyWindowsCat");
        case NoggingPlacementLimits.OnlyDoorsCat:
          return Localization.GetString("globalCaptionOnlyDoorsCat");
        case NoggingPlacementLimits.OnlyOpeningsCat:
          return Localization.GetString("globalCaptionOnlyOpeningsCat");
      }

      // Any value without a case gets this fixed marker text instead of a lookup.
      return "-NO TRANSLATION-";
    }

    /// <summary>
    /// True for the four Only modes, and false for All and SkipOpenings.
    /// </summary>
    public static bool AllowsOnlyOnSomeKindOfOpening(this NoggingPlacementLimits enu)
    {
      return
        enu == NoggingPlacementLimits.OnlyOpenings ||
        enu == NoggingPlacementLimits.OnlyWindowsCat ||
        enu == NoggingPlacementLimits.OnlyDoorsCat ||
        enu == NoggingPlacementLimits.OnlyOpeningsCat;
    }

    /// <summary>
    /// Tests the same four modes as AllowsOnlyOnSomeKindOfOpening, as a separate predicate for the
    /// width range check.
    /// </summary>
    public static bool UseFromToLimits(NoggingPlacementLimits enu)
    {
      return
        enu == NoggingPlacementLimits.OnlyOpenings || 
        enu == NoggingPlacementLimits.OnlyWindowsCat || 
        enu == NoggingPlacementLimits.OnlyDoorsCat || 
        enu == NoggingPlacementLimits.OnlyOpeningsCat;
    }

    /// <summary>
    /// Matches the mode test inside NoggingLimits.IsJoinOpeningsEnabled. The category-specific Only
    /// modes and All return false.
    /// </summary>
    public static bool AllowsOpeningJoining(NoggingPlacementLimits enu)
    {
      return
        enu == NoggingPlacementLimits.OnlyOpenings ||
        enu == NoggingPlacementLimits.SkipOpenings;
    }
  }
}
