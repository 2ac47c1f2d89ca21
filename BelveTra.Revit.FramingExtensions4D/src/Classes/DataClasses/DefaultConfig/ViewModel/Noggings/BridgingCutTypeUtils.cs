/*
 * Produces a localized caption for a bridging cut type, with wording chosen by the element
 * subtype, and also mirrors a cut direction. GetCutTypeCaption first handles vertical free
 * noggings and support studs in the cut-by-others direction, then switches on the subtype. The
 * BracingNogging branch and the default branch also read the global frame host type. Any pair that
 * gets no caption, and any exception, ends at the enum description.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class BridgingCutTypeUtils
  {
    /// <summary>
    /// Swaps the two cut directions. None, and any value not listed, maps to None.
    /// </summary>
    public static BridgingCutType FlipCutType(this BridgingCutType cutType)
    {
      switch (cutType)
      {
        case BridgingCutType.None:
          return BridgingCutType.None;
        case BridgingCutType.BridgingElementCutsOtherElements:
          return BridgingCutType.OtherElementsCutsBridgingElement;
        case BridgingCutType.OtherElementsCutsBridgingElement:
          return BridgingCutType.BridgingElementCutsOtherElements;
      }

      return BridgingCutType.None;
    }

    public static string GetCutTypeCaption(BridgingCutType cutType, BridgingCutTypeSubTypes type)
    {
      try
      {
        // Vertical free noggings
        if ((type == BridgingCutTypeSubTypes.VerticalFreeNogging ||
             type == BridgingCutTypeSubTypes.VerticalSupportStud) &&
            cutType == BridgingCutType.OtherElementsCutsBridgingElement)
        {
          // Only the cut-by-others direction is special-cased for these two subtypes. Their other
          // directions reach the default branch below, where BridgingElementCutsOtherElements
          // gives the studs caption and None gives the don't-cut caption.
          return Localization.GetString("globalCaptionCut");
        }

        switch (type)
        {
          case BridgingCutTypeSubTypes.OpeningElements:
            switch (cutType)
            {
              case BridgingCutType.None:
                // The None cases in this branch and in the plate branch are the only calls that
                // pass a non-empty second argument to GetString.
                return FramingLocalizationUtils.GetString("globalCaptionDontCut", "Don't Cut");
              case BridgingCutType.BridgingElementCutsOtherElements:
                return FramingLocalizationUtils.GetString("globalCaptionCutOtherElements", "");
              case BridgingCutType.OtherElementsCutsBridgingElement:
                return FramingLocalizationUtils.GetString("globalCaptionCut", "");
            }

            // break leaves the switch, so a cut type not listed here falls through to the enum
            // description at the end.
            break;
          case BridgingCutTypeSubTypes.PlateWithStuds:
            switch (cutType)
            {
              case BridgingCutType.None:
                return FramingLocalizationUtils.GetString("globalCaptionDontCut", "Don't Cut");
              case BridgingCutType.BridgingElementCutsOtherElements:
                return FramingLocalizationUtils.GetString("globalCaptionPlateCutsStud", "");
              case BridgingCutType.OtherElementsCutsBridgingElement:
                return FramingLocalizationUtils.GetString("globalCaptionStudCutsPlate", "");
            }

            break;
          // Bracing captions match the BracingNogging branch for None and for the cut-by-others
          // direction, and differ only for BridgingElementCutsOtherElements.
          case BridgingCutTypeSubTypes.BracingVertical:
            if (cutType == BridgingCutType.None)
            {
              return FramingLocalizationUtils.GetString("globalCaptionDontCut", "");
            }

            if (cutType == BridgingCutType.OtherElementsCutsBridgingElement)
            {
              return FramingLocalizationUtils.GetString("globalCaptionCutBracing", "");
            }

            if (cutType == BridgingCutType.BridgingElementCutsOtherElements)
            {
              // Names the studs, whereas the BracingNogging branch names the bridging nogging for
              // this direction.
              return FramingLocalizationUtils.GetString("globalCaptionCutStuds", "");
            }

            break;
          case BridgingCutTypeSubTypes.BracingNogging:
            if (cutType == BridgingCutType.None)
            {
              return FramingLocalizationUtils.GetString("globalCaptionDontCut", "");
            }

            if (cutType == BridgingCutType.OtherElementsCutsBridgingElement)
            {
              return FramingLocalizationUtils.GetString("globalCaptionCutBracing", "");
            }

            if (cutType == BridgingCutType.BridgingElementCutsOtherElements)
            {
              // Any host type other than a wall (the default host type) adds blocking to the caption.
              if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
              {
                return FramingLocalizationUtils
                  .GetString("globalCaptionBracingCutBridgingNoggingBlocking", "");
              }

              return FramingLocalizationUtils
                .GetString("globalCaptionBracingCutBridgingNogging", "");
            }

            break;
          // Handles horizontal subtypes, VerticalNogging, and any subtype without its own case,
          // including vertical free noggings and support studs that pass the first check.
          default:
            // Cut types are defined for horizontal noggings
            if (type == BridgingCutTypeSubTypes.VerticalNogging)
            {
              // Vertical noggings need the cut type flipped
              if (cutType == BridgingCutType.OtherElementsCutsBridgingElement)
              {
                // Example: VerticalNogging with OtherElementsCutsBridgingElement returns the plain
                // cut caption here. VerticalNogging with BridgingElementCutsOtherElements is
                // rewritten to OtherElementsCutsBridgingElement, and so receives the nogging or
                // blocking caption below instead of the studs caption.
                return FramingLocalizationUtils.GetString("globalCaptionCut", "");
              }

              if (cutType == BridgingCutType.BridgingElementCutsOtherElements)
              {
                cutType = BridgingCutType.OtherElementsCutsBridgingElement;
              }
            }

            if (cutType == BridgingCutType.OtherElementsCutsBridgingElement)
            {
              // For this direction, non-wall hosts reuse the same blocking caption key as the
              // BracingNogging branch.
              if (GLOBAL_STATE.FRAME_HOST_TYPE != FrameHostType.WallFrame)
              {
                return FramingLocalizationUtils
                  .GetString("globalCaptionBracingCutBridgingNoggingBlocking", "");
              }

              return FramingLocalizationUtils.GetString("globalCaptionCutNogging", "");
            }

            if (cutType == BridgingCutType.BridgingElementCutsOtherElements)
            {
              return FramingLocalizationUtils.GetString("globalCaptionCutStuds", "");
            }

            if (cutType == BridgingCutType.None)
            {
              return FramingLocalizationUtils.GetString("globalCaptionDontCut", "");
            }

            break;
        }
      }
      catch
      {
        // ignored
      }

      // Reached after a break, after an unmatched value or after a swallowed exception. It returns
      // EnumHellper's description of cutType.
      return EnumHellper.GetDescription(cutType);
    }
  }
}
