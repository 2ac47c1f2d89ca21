namespace BelveTra.GeometryAnalyzer.Models
{
    /// <summary>
    /// How two curves relate when cut geometry is compared: not connected, equal, or sharing a
    /// common part.
    /// </summary>
    public enum CurvesConnectionType
    {
        None,
        AreEqual,
        Common
    }
}
