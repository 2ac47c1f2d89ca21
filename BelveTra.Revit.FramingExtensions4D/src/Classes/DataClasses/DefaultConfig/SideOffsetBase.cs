namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// An additional offset of a plate end from the frame host end (first and second side), and
    /// whether it is recalculated by the connection or bisection angle.
    /// </summary>
    public class SideOffsetBase
    {
        public double OffsetFirst { get; set; }

        public double OffsetSecond { get; set; }

        public bool RecalculateOffsetByConnectionAngle { get; set; }

        public bool RecalculateOffsetByBisectionAngle { get; set; }
    }
}
