using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.VJoin;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// The studs at one end of the frame (FrameEndsCalculator): the end line, how the wall joins
    /// the next one there and the frame end built for that join.
    /// </summary>
    public class EndFrameSegment : VerticalFrameSegment
    {
        public WallJoinType JoinType { get; set; }

        public FrameEndType EndType { get; set; }

        /// <summary>
        /// End type written to the framing family (0 is a wall end).
        /// </summary>
        public int EndTypeToAssignToFramingFamily { get; set; }

        public VJoinData VJoinData { get; set; }

        /// <summary>
        /// Default constructor for Xml serializer
        /// </summary>
        public EndFrameSegment() { }

        public EndFrameSegment(Curve curve, int endTypeToAssignToFramingFamily, FrameSide sideOfScrew,
            FrameEndType endType, WallJoinType joinType, VJoinData vJoinData)
            : base(curve, 0, sideOfScrew)
        {
            EndTypeToAssignToFramingFamily = endTypeToAssignToFramingFamily;
            EndType = endType;
            JoinType = joinType;
            VJoinData = vJoinData;
        }
    }
}
