namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model
{
    /// <summary>
    /// Kind of opening a custom join belongs to.
    /// </summary>
    public enum FrameOpeningType
    {
        StandardOpening
    }
}
