namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening
{
    /// <summary>
    /// Kind of Opening sill (members as the framing code uses them).
    /// </summary>
    public enum OpeningSillType
    {
        S0Y0X,
        S1Y0X,
        CustomSillType
    }
}
