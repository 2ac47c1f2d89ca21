namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// Base of the serialized frame data elements (profile curves).
    /// </summary>
    public class BHElement
    {
    }
}
