namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    /// <summary>
    /// Where an edge of a part lies in the part's profile: on its outer boundary or on a hole.
    /// </summary>
    public enum PartEdgePosition
    {
        SideEdge,
        InnerLoopEdge
    }
}
