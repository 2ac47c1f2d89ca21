namespace BelveTra.ElementUtils
{
  /// <summary> Roof trim beam type. </summary>
  public enum RoofBeamType
  {
    /// <summary> Rafter. </summary>
    Rafter,
    /// <summary> Hip. </summary>
    Hip,
    /// <summary> Valley. </summary>
    Valley,
    /// <summary> Ridge. </summary>
    Ridge,
    /// <summary> Trimer. </summary>
    Trimer,
    /// <summary> Girder. </summary>
    Girder,
    /// <summary> Sleeper. </summary>
    Sleeper
  }
}
