/*
 * Per-nogging limits that relate placement to openings. They hold a placement mode starting at
 * All, an inclusive width range starting at 0 to 10, and a joining distance starting at 0.
 */
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public class NoggingLimits
  {
    private NoggingPlacementLimits _placementLimits = NoggingPlacementLimits.All;
    private double _allowedLengthFrom = 0.0;
    private double _allowedLengthTo = 10.0;
    private double _joinOpeningsIfDistanceLessThan = 0.0;

    public NoggingPlacementLimits PlacementLimits
    {
      get => _placementLimits;
      set => _placementLimits = value;
    }

    public double AllowedLengthFrom
    {
      get => _allowedLengthFrom;
      set => _allowedLengthFrom = value;
    }

    public double AllowedLengthTo
    {
      get => _allowedLengthTo;
      set => _allowedLengthTo = value;
    }

    public double JoinOpeningsIfDistanceLessThan
    {
      get => _joinOpeningsIfDistanceLessThan;
      set => _joinOpeningsIfDistanceLessThan = value;
    }

    /// <summary>
    /// The width range applies only in the four Only modes. For example, OnlyOpenings with range 0
    /// to 10 rejects width 12, while All or SkipOpenings accept any width.
    /// </summary>
    internal bool AllowLength(double openingWidth)
    {
      if (NoggingPlacementLimitsUtils.UseFromToLimits(PlacementLimits))
      {
        // Both limits are inclusive
        return
          DoubleUtilities.IsMoreOrEqual(openingWidth, AllowedLengthFrom) &&
          DoubleUtilities.IsLessOrEqual(openingWidth, AllowedLengthTo);
      }
      // No limits -> all noggings allowed
      return true;
    }

    /// <summary>
    /// Needs SkipOpenings or OnlyOpenings and a joining distance above zero, so the default of 0
    /// leaves joining off.
    /// </summary>
    public bool IsJoinOpeningsEnabled()
    {
      return (PlacementLimits == NoggingPlacementLimits.SkipOpenings ||
               PlacementLimits == NoggingPlacementLimits.OnlyOpenings) &&
              DoubleUtilities.IsMoreThenZero(JoinOpeningsIfDistanceLessThan);
    }
  }
}
