namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common
{
    /// <summary>
    /// Point from which the offset of an additional element is measured.
    /// </summary>
    public enum MeasureDirection
    {
        FromStart,
        FromEnd,
        FromSelected,
        FromSelectedExternal,
        FromInsertedPoint
    }
}
