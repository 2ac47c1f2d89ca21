namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    /// <summary>
    /// What a segment's start or end flange value is measured against.
    /// </summary>
    public enum StartFlangeType
    {
        Default,
        External,
        Self
    }
}
