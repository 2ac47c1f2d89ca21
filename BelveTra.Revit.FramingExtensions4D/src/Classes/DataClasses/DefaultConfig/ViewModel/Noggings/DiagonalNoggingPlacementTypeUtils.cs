/*
 * Limits which DiagonalNoggingPlacementType values the UI offers: None, OnlySloped and
 * OnlyHorizontal pass, and every other value fails.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class DiagonalNoggingPlacementTypeUtils
  {
    public static bool IsValidEnumValueForUI(this DiagonalNoggingPlacementType enu)
    {
      return enu == DiagonalNoggingPlacementType.None ||
        enu == DiagonalNoggingPlacementType.OnlySloped ||
             enu == DiagonalNoggingPlacementType.OnlyHorizontal;
    }
  }
}
