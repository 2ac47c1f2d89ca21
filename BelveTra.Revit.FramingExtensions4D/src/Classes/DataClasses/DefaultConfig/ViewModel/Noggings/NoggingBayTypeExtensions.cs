/*
 * Reports whether a NoggingBayType value is Short, and gives false for every other value.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class NoggingBayTypeExtensions
  {
    public static bool IsShortBays(this NoggingBayType enu)
    {
      return enu == NoggingBayType.Short;
    }
  }
}
