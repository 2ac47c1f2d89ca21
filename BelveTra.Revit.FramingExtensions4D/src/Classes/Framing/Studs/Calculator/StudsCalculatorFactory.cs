/*
 * Chooses the stud calculator for a frame using a fixed order of precedence. Alignment with a main
 * frame comes first, but only if a main frame is found; otherwise selection falls through.
 * Alignment by openings comes next. After that the stud spacing type picks a centered or
 * first/last-centered variant, and any other type gets plain by-spacing placement.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.Center;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator
{
  public static class StudsCalculatorFactory
  {
    public static IStudsCalculator Create(WallFramingManager frameManager)
    {
      if (FrameAllignUtils.IsAlignWithMainFramePhysicalElementsNeeded(frameManager.Frame))
      {
        TotalFrame mainFrame = TotalFrameUtils.GetMainFrame(frameManager.FrameHost);
        if (mainFrame != null)
          return (IStudsCalculator) new AlignWithOtherFrameStudsCalculator(frameManager, mainFrame);
      }
      if (StudsBetweenOpeningOptions.IsAlignByOpenings(frameManager?.Frame))
        return (IStudsCalculator) new BetweenOpeningsStudsCalculator(frameManager);
      if (frameManager.Frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.ElementInCenter)
        return (IStudsCalculator) new StudInCenterCalculator(frameManager);
      if (frameManager.Frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.SpacingInCenter)
        return (IStudsCalculator) new SpacingInCenterCalculator(frameManager);
      if (frameManager.Frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.LastCentered)
        return (IStudsCalculator) new LastCenteredCalculator(frameManager);
      return frameManager.Frame.CommonWallFrameInfo.StudSpacingType == Config.SpacingType.FirstCentered ? (IStudsCalculator) new FirstCenteredCalculator(frameManager) : (IStudsCalculator) new BySpacingStudCalculator(frameManager);
    }
  }
}
