using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.PlateSplitFromFrameEnds;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Utilities.SerializationUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig
{
    /// <summary>
    /// Configuration of a frame end connection (L, T, V, free end or window end): the join block,
    /// the side stud and end offsets, the blocking and the plate splits at that end.
    /// </summary>
    public class RotatableConnectionBase : CommonTypeInfoBase
    {
        public FrameEndType ConnectionJoinType { get; set; } = FrameEndType._0Y0X0Z;

        public CustomConnectionBase CustomConnection { get; set; }

        public PlatesSplitInfo PlatesSplitInfo { get; set; } = new PlatesSplitInfo();

        public MiscFrameEndSettings MiscFrameEndSettings { get; set; } = new MiscFrameEndSettings();

        public double SideStudOffset { get; set; }
        public double SideStudOffsetBisecting { get; set; }
        public double SideStudOffsetSecond { get; set; }
        public double SideStudOffsetSecondBisecting { get; set; }
        public bool RecalculateSideStudOffsetByConnectionAngle { get; set; }
        public bool RecalculateeSideStudEndOffsetByBisectionAngle { get; set; }
        public bool RecalculateSideStudOffsetSecondByConnectionAngle { get; set; }
        public bool RecalculateeSideStudEndOffsetSecondByBisectionAngle { get; set; }

        public double FrameHostEndOffset { get; set; }
        public double FrameHostEndOffsetSecond { get; set; }
        public bool AddCoreThicknessToFrameHostEndOffset { get; set; }
        public bool RecalculateEndOffsetByConnectionAngle { get; set; }
        public bool RecalculateEndOffsetByBisectionAngle { get; set; }
        public bool RecalculateFrameEndOffsetByMainFrame { get; set; }

        public double BlockLength { get; set; }
        public double BlockMaxSpacing { get; set; }
        /// <summary>
        /// The "block bottom offset" switch of the join's blocking (a checkbox in the join view
        /// model, preset on for an L join without a blocking offset).
        /// </summary>
        public bool BlockBottomOffset { get; set; }

        public bool LinkToWall { get; set; }
        public bool BuildInPlace { get; set; }
        public int NumberOfElementsInLinkOrBuild { get; set; }

        public RotatableConnectionBase()
        {
        }

        public RotatableConnectionBase(RotatableConnectionBase from) : base(from)
        {
            CopySettings(from);
        }

        /// <summary>
        /// Copies the connection settings (not the member type); the join block and the plate and
        /// misc settings are copied, not shared.
        /// </summary>
        public void CopySettings(RotatableConnectionBase from)
        {
            if (from == null) return;
            ConnectionJoinType = from.ConnectionJoinType;
            CustomConnection = Copy(from.CustomConnection);
            PlatesSplitInfo = Copy(from.PlatesSplitInfo) ?? new PlatesSplitInfo();
            MiscFrameEndSettings = Copy(from.MiscFrameEndSettings) ?? new MiscFrameEndSettings();
            SideStudOffset = from.SideStudOffset;
            SideStudOffsetBisecting = from.SideStudOffsetBisecting;
            SideStudOffsetSecond = from.SideStudOffsetSecond;
            SideStudOffsetSecondBisecting = from.SideStudOffsetSecondBisecting;
            RecalculateSideStudOffsetByConnectionAngle = from.RecalculateSideStudOffsetByConnectionAngle;
            RecalculateeSideStudEndOffsetByBisectionAngle = from.RecalculateeSideStudEndOffsetByBisectionAngle;
            RecalculateSideStudOffsetSecondByConnectionAngle = from.RecalculateSideStudOffsetSecondByConnectionAngle;
            RecalculateeSideStudEndOffsetSecondByBisectionAngle = from.RecalculateeSideStudEndOffsetSecondByBisectionAngle;
            FrameHostEndOffset = from.FrameHostEndOffset;
            FrameHostEndOffsetSecond = from.FrameHostEndOffsetSecond;
            AddCoreThicknessToFrameHostEndOffset = from.AddCoreThicknessToFrameHostEndOffset;
            RecalculateEndOffsetByConnectionAngle = from.RecalculateEndOffsetByConnectionAngle;
            RecalculateEndOffsetByBisectionAngle = from.RecalculateEndOffsetByBisectionAngle;
            RecalculateFrameEndOffsetByMainFrame = from.RecalculateFrameEndOffsetByMainFrame;
            BlockLength = from.BlockLength;
            BlockMaxSpacing = from.BlockMaxSpacing;
            BlockBottomOffset = from.BlockBottomOffset;
            LinkToWall = from.LinkToWall;
            BuildInPlace = from.BuildInPlace;
            NumberOfElementsInLinkOrBuild = from.NumberOfElementsInLinkOrBuild;
        }

        private static T Copy<T>(T from) where T : class
        {
            return from == null ? null : Serializer.DeserializeXml(Serializer.SerializeXml(from), typeof(T), false) as T;
        }
    }

    /// <summary>
    /// Frame end settings that are not offsets or splits.
    /// </summary>
    public class MiscFrameEndSettings
    {
        public bool ConnectNoggingToExternalFrameEndStud { get; set; }
    }
}
