namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement
{
    /// <summary>
    /// Kind of additional element added to a frame.
    /// </summary>
    public enum AdditionalElementType
    {
        Horizontal,
        Vertical,
        SupportStudVertical,
        VerticalBlock
    }
}
