/*
 * Extension predicates that sort ArrayFromTopBottom values into a top-anchored family and a
 * bottom-anchored family, and each pair-based value counts as part of its plain counterpart's
 * family.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class ArrayFromTopBottomUtils
  {
    public static bool IsFromTop(this ArrayFromTopBottom enu)
    {
      return enu == ArrayFromTopBottom.FromHigherElementInPairFromTop || enu == ArrayFromTopBottom.FromTop;
    }

    public static bool IsFromBottom(this ArrayFromTopBottom enu)
    {
      return enu == ArrayFromTopBottom.FromHigherElementInPairFromBottom || enu == ArrayFromTopBottom.FromBottom;
    }

    /// <summary>
    /// FromMiddle joins the bottom family only here, so a middle array gives true from this method
    /// but false from both IsFromTop and IsFromBottom.
    /// </summary>
    public static bool IsFromBottomWithCenter(this ArrayFromTopBottom enu)
    {
      return IsFromBottom(enu) || enu == ArrayFromTopBottom.FromMiddle;
    }
  }
}
