namespace BelveTra.ElementUtils
{
  /// <summary> Extensions for <see cref="RoofBeamType"/> enumeration. </summary>
  public static class RoofBeamTypeExtensions
  {
    /// <summary> Gets the English caption of the given <see cref="RoofBeamType"/>. </summary>
    /// <param name="enu"> The extended <see cref="RoofBeamType"/>. </param>
    /// <returns> Returns the English caption of the given <see cref="RoofBeamType"/>. </returns>
    public static string GetCaption(this RoofBeamType enu)
    {
      // The captions are fixed English strings, independent of localization, and match the enum
      // names.
      switch (enu)
      {
        case RoofBeamType.Rafter:
          return "Rafter";
        case RoofBeamType.Hip:
          return "Hip";
        case RoofBeamType.Valley:
          return "Valley";
        case RoofBeamType.Ridge:
          return "Ridge";
        case RoofBeamType.Trimer:
          return "Trimer";
        case RoofBeamType.Girder:
          return "Girder";
        case RoofBeamType.Sleeper:
          return "Sleeper";
        default:
          // Values outside the declared members fall back to their numeric or name text.
          return enu.ToString();
      }
    }
  }
}
