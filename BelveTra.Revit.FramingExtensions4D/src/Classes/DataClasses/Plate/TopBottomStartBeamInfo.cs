/*
 * Settable data for a top or bottom start beam: a lengthen value, an end number and flags for both
 * ends and for start. The three-argument constructor defaults the start flag to true, while the
 * parameterless one leaves it false and LengthenV zero.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate
{
    public class TopBottomStartBeamInfo
    {
        public double LengthenV { get; set; }
        public bool IsFromStart { get; set; }

        public int End { get; set; }
        public bool BothEnds { get; set; }

        public TopBottomStartBeamInfo()
        {

        }

        public TopBottomStartBeamInfo(int end, bool both, bool start = true)
        {
            End = end;
            BothEnds = both;
            IsFromStart = start;
        }
    }
}
