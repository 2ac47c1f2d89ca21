/*
 * Extension predicates over BaysPossitionType that decide whether a bay position may be offered,
 * based on the global host type and on whether the noggings are diagonal, using the L-connection
 * set defined below.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings
{
  public static class BaysPositionTypeExtensions
  {
    /// <summary>
    /// When GLOBAL_STATE.IsWall() is false, every L-connection value is rejected. On walls,
    /// L-connections are rejected only for diagonal noggings, so a wall with isDiagonalNoggings
    /// false accepts every value.
    /// </summary>
    public static bool IsValid(this BaysPossitionType enu, bool isDiagonalNoggings)
    {
      // L corners are valid only for walls
      if (!GLOBAL_STATE.IsWall())
      {
        return !enu.IsLConnection();
      }

      if (isDiagonalNoggings)
      {
        // pro nakosene veci dame pryc vsechny L rohy 
        if (enu.IsLConnection())
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// These six L-prefixed values are the set that IsValid removes.
    /// </summary>
    public static bool IsLConnection(this BaysPossitionType enu)
    {
      return
        enu == BaysPossitionType.LOuterCorner ||
        enu == BaysPossitionType.LInnerCorner ||
        enu == BaysPossitionType.LCorner ||
        enu == BaysPossitionType.LButt ||
        enu == BaysPossitionType.LButtInnerCorner ||
        enu == BaysPossitionType.LButtOuterCorner;
    }

    public static bool IsStartOrEnd(this BaysPossitionType enu)
    {
      return enu == BaysPossitionType.StartSide || enu == BaysPossitionType.EndSide;
    }
  }
}
