namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    /// <summary>
    /// Kind of Additional horizontal element (members as the framing code uses them).
    /// </summary>
    public enum AdditionalHorizontalElementType
    {
        AddedAsExternalElement,
        Standart
    }
}
