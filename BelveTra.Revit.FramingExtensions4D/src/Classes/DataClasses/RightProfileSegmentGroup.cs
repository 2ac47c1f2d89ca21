namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The plate segments of the right side of the frame profile, in order.
    /// </summary>
    public class RightProfileSegmentGroup<T> : ProfileSegmentGroup<T>
    {
    }
}
