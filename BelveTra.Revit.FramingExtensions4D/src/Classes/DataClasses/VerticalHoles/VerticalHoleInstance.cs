namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VerticalHoles
{
    /// <summary>
    /// Where a detail or hole family instance is hosted on a member.
    /// </summary>
    public enum VerticalHoleHostType
    {
        Top,
        Bottom
    }

    /// <summary>
    /// One placed detail or hole: its own segment (the family instance) and the members it was
    /// placed on and between.
    /// </summary>
    public class VerticalHoleInstance
    {
        public FrameSegment CreatedSegment { get; set; }

        public VerticalHoleHostType HostedOn { get; set; }

        public LineBeamAndSegmentUID HostSegment { get; set; }

        public LineBeamAndSegmentUID StartStudSegment { get; set; }

        public LineBeamAndSegmentUID EndStudSegment { get; set; }
    }
}
