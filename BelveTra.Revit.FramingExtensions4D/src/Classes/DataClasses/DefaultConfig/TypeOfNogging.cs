namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// The kind of blocking row a nogging configuration describes.
    /// </summary>
    public enum TypeOfNogging
    {
        LongNogging,
        VerticalNogging,
        VerticalFreeNogging,
        CutOpeningsNogging,
        HorAdditionalNogging
    }
}
