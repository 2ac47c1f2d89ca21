namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Kind of Cripple (members as the framing code uses them).
    /// </summary>
    public enum CrippleType
    {
        Pratt
    }
}
