namespace BelveTra.Geometry.Polygons.PolygonCut
{
    /// <summary>
    /// Boolean operation applied to two polygons.
    /// </summary>
    public enum GpcOperation
        {
            Difference, /* Pq - Cq */ // It's usual operation for cut
            Intersection, /* Pq ^ Cq */
            XOr, /* Pq - Cq + Cq - Pq */
            Union /* Pq + Cq */
        }
}
