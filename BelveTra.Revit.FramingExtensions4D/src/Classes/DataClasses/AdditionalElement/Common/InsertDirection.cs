namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common
{
    /// <summary>
    /// Side of the selected element on which an additional element is inserted.
    /// </summary>
    public enum InsertDirection
    {
        Left,
        Right
    }
}
