using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock
{
    /// <summary>
    /// Where an additional vertical element goes from the element it is locked to: the side, the
    /// direction it is measured in, its offset and the spacing of further copies.
    /// </summary>
    public class LockToElementSettings
    {
        public InsertDirection DirectionFromSelected { get; set; } = InsertDirection.Right;
        public MeasureDirection LockDirectionForm { get; set; } = MeasureDirection.FromSelected;
        public double DistanceFromLock { get; set; }
        public double Offset { get; set; }
        public double Spacing { get; set; } = 1;

        public LockToElementSettings()
        {
        }
    }
}
