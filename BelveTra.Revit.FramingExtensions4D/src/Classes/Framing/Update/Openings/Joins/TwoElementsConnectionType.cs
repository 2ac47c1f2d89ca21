namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins
{
    /// <summary>
    /// Kind of Two elements connection (members as the framing code uses them).
    /// </summary>
    public enum TwoElementsConnectionType
    {
        None,
        L,
        T,
        LeftIsOnBottom
    }
}
