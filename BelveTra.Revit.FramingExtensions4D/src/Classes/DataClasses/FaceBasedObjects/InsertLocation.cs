namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.FaceBasedObjects
{
    /// <summary>
    /// Face or edge of a member on which a face-based object is placed.
    /// </summary>
    public enum InsertLocation
    {
        None,
        Top,
        Bottom,
        ExternalFlangeFace,
        InternalFlangeFace,
        OpenFace,
        ClosedFace,
        TopAndFrontEdge,
        TopAndRearEdge,
        BottomAndFrontEdge,
        BottomAndRearEdge
    }
}
