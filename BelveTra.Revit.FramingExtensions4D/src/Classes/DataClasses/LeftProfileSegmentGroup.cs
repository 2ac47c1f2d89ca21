namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The plate segments of the left side of the frame profile, in order.
    /// </summary>
    public class LeftProfileSegmentGroup<T> : ProfileSegmentGroup<T>
    {
    }
}
