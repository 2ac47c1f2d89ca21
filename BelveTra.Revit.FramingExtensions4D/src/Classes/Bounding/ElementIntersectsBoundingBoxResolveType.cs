namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    /// <summary>
    /// Kind of Element intersects bounding box resolve (members as the framing code uses them).
    /// </summary>
    public enum ElementIntersectsBoundingBoxResolveType
    {
        None,
        Delete,
        Move,
        NoneForReal,
        DeleteSelf
    }
}
