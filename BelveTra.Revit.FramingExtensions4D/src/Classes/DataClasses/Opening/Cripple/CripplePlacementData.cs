using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple
{
    /// <summary>
    /// Where the cripples of an opening go: cripple i sits at StartOffset + i * Spacing from the
    /// start of the cripple zone, for NeededCount cripples along a zone of Length.
    /// </summary>
    public class CripplePlacementData
    {
        public int NeededCount { get; set; }
        public double StartOffset { get; set; }
        public double Spacing { get; set; }
        public double Length { get; set; }
        public bool UseFixedNumber { get; set; }
        public CrippleZoneGeometricInfo GeomericInfo { get; set; } = new CrippleZoneGeometricInfo();

        public CripplePlacementData(int neededCount, double startOffset, double spacing, double length, bool useFixedNumber)
        {
            NeededCount = neededCount;
            StartOffset = startOffset;
            Spacing = spacing;
            Length = length;
            UseFixedNumber = useFixedNumber;
        }

        /// <summary>
        /// True when a fixed number of zero cripples is asked for.
        /// </summary>
        public bool IsUseFixedNumberAndZero()
        {
            return UseFixedNumber && NeededCount == 0;
        }
    }

    /// <summary>
    /// The ends of the cripple zone in model coordinates.
    /// </summary>
    public class CrippleZoneGeometricInfo
    {
        public XYZ CrippleZoneStartPoint { get; set; }
        public XYZ CrippleZoneEndPoint { get; set; }
    }
}
