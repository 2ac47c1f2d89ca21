namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    /// <summary>
    /// Whether an edge of a part is free or lies on an edge of another part.
    /// </summary>
    public enum PartEdgeType
    {
        FreeSideEdge,
        SideEdgeJoinsWithOtherPart
    }
}
