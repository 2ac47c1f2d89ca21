namespace BelveTra.Revit.FramingExtensions4D.Classes.WorkShop.ViewManagement.Rotate
{
    /// <summary>
    /// Rotation of a section view. On a whole configuration None means that each view item's own
    /// rotation is used; on a view item it means no rotation (NoRotation and NoRotate are the same
    /// value under the names the callers use).
    /// </summary>
    public enum ViewSectionRotation
    {
        None = 0,
        NoRotation = 0,
        NoRotate = 0,
        Rotate90 = 1,
        Rotate90CounterClockwise = 2,
        Rotate180 = 3,
        Rotate180CounterClockwise = 4
    }
}
