using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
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
        /// This end's own copy of the connection config picked for its join type.
        /// </summary>
        public RotatableConnectionBase ConnectionConfig { get; set; }

        public double AngleBetweenConnectingWalls { get; set; }

        public bool Rotate180 { get; set; }

        /// <summary>
        /// Set when the side has no curves (FrameEndsCalculator).
        /// </summary>
        public bool IsInTriangleEnd { get; set; }

        public bool IsFSplitedEndAndFlippedToOpposite { get; set; }

        /// <summary>
        /// UniqueId of the element that deleted this frame end's beams ("" when none did).
        /// </summary>
        public string ThisElementUidDeletedThisFrameEndBeams { get; set; } = "";

        /// <summary>
        /// The L-corner sheathing values applied by the last run (RecalculateLCorners).
        /// </summary>
        public FrameEndPreviousSheathingState PreviousSheathingState { get; set; }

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

        public bool IsTriangle() => IsInTriangleEnd;

        public double GetAngleT() => AngleBetweenConnectingWalls;

        /// <summary>
        /// The wall end (0 start, 1 end) this frame end stands at: the left end is the start.
        /// </summary>
        public int GetWallEnd(Wall wall) => Side == FrameSide.Left ? 0 : 1;

        public void GetWallEndFramingSymbol(WallJoinType wallJoinType, Document doc, HostObjectProfileInLayer frameHostProfile,
            TotalFrame totalFrame, out double dimensionInLeftToRightAxis)
        {
            GetWallEndFramingSymbol(ConnectionConfig, EndType, wallJoinType, doc, frameHostProfile, totalFrame, out dimensionInLeftToRightAxis);
        }

        /// <summary>
        /// The width the end members of the connection take along the wall: each item's member
        /// width times its count, summed.
        /// </summary>
        public static void GetWallEndFramingSymbol(RotatableConnectionBase connectionConfig, FrameEndType endType, WallJoinType wallJoinType,
            Document doc, HostObjectProfileInLayer frameHostProfile, TotalFrame totalFrame, out double dimensionInLeftToRightAxis)
        {
            dimensionInLeftToRightAxis = 0;
            var items = connectionConfig?.CustomConnection?.Definition?.Items;
            if (items == null)
            {
                return;
            }

            // Callers measuring a frame's width pass no profile; the frame's layer width is used then.
            double layerWidth = frameHostProfile?.GetCurrentLayerWidth() ?? totalFrame?.GetCurrentLayerWidth() ?? 0;
            foreach (var item in items.Where(x => x.JoinItemDefinition?.Count > 0))
            {
                dimensionInLeftToRightAxis += item.JoinItemDefinition.Count * item.GetItemSideWidth(doc, layerWidth);
            }
        }

        public bool IsEmptyWallEndConfig() => ConnectionConfig?.CustomConnection?.HasDefinedBeams() != true;

        public void InitConnectionConfig(DefaultWallFrameInfo defaultWallFrame)
        {
            ConnectionConfig = PickConnectionConfig(defaultWallFrame, JoinType);
        }

        /// <summary>
        /// A copy of the configuration's connection config for the join type, so changes made on
        /// one frame end stay out of the configuration.
        /// </summary>
        public static RotatableConnectionBase PickConnectionConfig(DefaultWallFrameInfo defaultWallFrame, WallJoinType joinType)
        {
            return PickConnectionConfigFromDefaultConfiguration(defaultWallFrame, joinType)?.CloneXML();
        }

        /// <summary>
        /// The configuration's own connection config object for the join type (null for a join
        /// type without one).
        /// </summary>
        public static RotatableConnectionBase PickConnectionConfigFromDefaultConfiguration(DefaultWallFrameInfo defaultWallFrame, WallJoinType joinType)
        {
            if (WallJoinTypeUtils.IsFJoin(joinType))
            {
                return defaultWallFrame.GetFConnectionConfig(joinType);
            }

            if (WallJoinTypeUtils.IsVJoin(joinType))
            {
                return defaultWallFrame.GetVConnectionConfig(joinType);
            }

            switch (joinType)
            {
                case WallJoinType.T:
                    return defaultWallFrame.TConnectionConfig;
                case WallJoinType.L:
                    return defaultWallFrame.LConnectionConfig;
                case WallJoinType.LI:
                    return defaultWallFrame.LConnectionConfigInternal;
                default:
                    return null;
            }
        }
    }
}
