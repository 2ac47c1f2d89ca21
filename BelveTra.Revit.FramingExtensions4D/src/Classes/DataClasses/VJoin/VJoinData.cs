/*
 * Holds whether a frame end's V join is mitred, non-mitred or neither, as read from its MiterType.
 */
namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin
{
    /// <summary>
    /// V join of a frame end: whether its plates are mitred (WallJoinInfo.GetVJoinData).
    /// </summary>
    public class VJoinData
    {
        public FrameJoinMiterType MiterType { get; set; }

        public VJoinData() { }

        public VJoinData(FrameJoinMiterType miterType)
        {
            MiterType = miterType;
        }

        /// <summary>
        /// A null source leaves MiterType at its default value, so the copy then answers neither
        /// V-join check.
        /// </summary>
        public VJoinData(VJoinData other)
        {
            if (other != null) MiterType = other.MiterType;
        }

        public bool IsVJoinAndMittered()
        {
            return MiterType == FrameJoinMiterType.Miter;
        }

        public bool IsVJoinAndNonMittered()
        {
            return MiterType == FrameJoinMiterType.NonMiter;
        }
    }
}
