/*
 * Lists the connection kinds a smart detail rule can search for, from plain horizontal or vertical
 * contacts to joins between walls, parts and structural framing, faces, planes and parallel
 * elements.
 */
namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop
{
    /// <summary>
    /// Kind of connection a smart detail rule searches for; None (0) is no valid connection (ConnectionTypeExtensions.IsValidConnection).
    /// </summary>
    public enum ConnectionType
    {
        None = 0,
        /// <summary>
        /// Only Horizontal has an explicit value; each later member is one more, so Vertical is 2,
        /// HorizontalNoIntersection is 3 and XTypeConnection is 26, and inserting a member mid-list
        /// renumbers every member after it.
        /// </summary>
        Horizontal = 1,
        Vertical,
        HorizontalNoIntersection,
        VerticalNoIntersection,
        HorizontalRealIntersection,
        HorizontalOwnNestedConnections,
        VerticalOwnNestedConnections,
        HorizontalConnections,
        VerticalConnections,
        StartEndConnections,
        FloorPerimeter,
        TopAndBottomFaces,
        VerticalParallelElementBelowAbove,
        WallJoins,
        PartJoins,
        StrFramingJoins,
        StrColumnToStrFramingJoins,
        HamerBolts,
        IndependentFree,
        IntersectionsAround,
        IntersectionsOnPlane,
        M,
        Middle,
        OnFace,
        Parallel,
        XTypeConnection,
    }
}
