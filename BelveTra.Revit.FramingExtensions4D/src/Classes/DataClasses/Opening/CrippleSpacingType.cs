namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Kind of Cripple spacing (members as the framing code uses them).
    /// </summary>
    public enum CrippleSpacingType
    {
        Centered,
        OffsetFromStart,
        FromStart,
        FromEnd
    }
}
