namespace BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel
{
    /// <summary>
    /// Kind of Extend end (members as the framing code uses them).
    /// </summary>
    public enum ExtendEndType
    {
        ExtendWhenAnyConnection,
        DontExtend,
        ExtendWhenLConnection,
        ExtendWhenTConnection
    }
}
