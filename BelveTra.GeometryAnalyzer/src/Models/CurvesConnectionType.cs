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
        Common,
        ByVariantPoints,
        /// <summary>Curves joined end to end, the second running the other way.</summary>
        ReversedEndToEnd,
        /// <summary>Other names of AreEqual (a shared edge) and Common (edges lying on one another).</summary>
        Full = AreEqual,
        MULTIPLE = AreEqual,
        Partial = Common,
        LATERAL = Common,
    }
}
