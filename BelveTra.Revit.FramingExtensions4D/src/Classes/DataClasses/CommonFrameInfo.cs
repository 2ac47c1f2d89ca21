using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using BelveTra.CommonControls.Filtering.Implementations.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Forms.RP;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    /// <summary>
    /// What a frame keeps about its host and its own layout: the host it frames, its directions
    /// and slope, the stud spacing and first-stud distances, the plate offsets, and the tool
    /// settings and type filter it was framed with.
    /// </summary>
    public class CommonFrameInfo : IRuleParameterExtendedProvider
    {
        /// <summary>
        /// How much the first or last spacing may exceed the stud spacing (a factor of it).
        /// </summary>
        public static double AllowedSpacingCoef = 1.0;

        public string WallUID { get; set; } = "";
        public string InitialConfigurationName { get; set; } = "";
        public FrameHostType FrameHostType { get; set; } = FrameHostType.WallFrame;
        public WallFunction WallTypeFunction { get; set; } = WallFunction.Exterior;
        public double FrameHostSlope { get; set; }

        /// <summary>
        /// Worked out from the host when framing; not stored (its transform has no XML form).
        /// </summary>
        [XmlIgnore]
        public FrameVectors FrameV { get; set; }
        public BelveTra.Revit.Extentions.Serialization.XYZ StartToEndDirection { get; set; }
        private BelveTra.Revit.Extentions.Serialization.XYZ _endToStartDirection;
        /// <summary>
        /// The reverse of StartToEndDirection unless set.
        /// </summary>
        public BelveTra.Revit.Extentions.Serialization.XYZ EndToStartDirection
        {
            get => _endToStartDirection ?? (StartToEndDirection == null ? null : new BelveTra.Revit.Extentions.Serialization.XYZ(StartToEndDirection.GetXYZ().Negate()));
            set => _endToStartDirection = value;
        }
        public BelveTra.Revit.Extentions.Serialization.XYZ TopProfileCenterPoint { get; set; }
        public double TopProfileCenterPointDistanceFromStart { get; set; }

        public SpacingType StudSpacingType { get; set; } = SpacingType.Start;
        public double Spacing { get; set; } = -1;
        public double SPLM { get; set; } = 2.0;
        public double DGL1 { get; set; } = 2.0;
        public double DGR1 { get; set; } = 2.0;
        public bool SameStartEndOffset { get; set; }
        public bool StudOnCenterIsRequiredByAllign { get; set; }

        public double DOffsetLeft { get; set; }
        public double DOffsetRight { get; set; }
        public double TopOffset { get; set; }
        public double BottomOffset { get; set; }
        public double TopSlopedOffset { get; set; }
        public double BottomSlopedOffset { get; set; }
        public bool TopOffsetIsNotOnFramePlane { get; set; }
        public bool BottomOffsetIsNotOnFramePlane { get; set; }
        public bool TopSlopedOffsetIsNotOnFramePlane { get; set; }
        public bool BottomSlopedOffsetIsNotOnFramePlane { get; set; }

        public ToolSettings ToolsSettings { get; set; } = new ToolSettings();
        public TypesFilter Filter { get; set; } = new TypesFilter();

        /// <summary>
        /// The rows of the configuration window's common tab; the window adds the frame's offset
        /// rows (WallFrameOffsetInfo) to them.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<RuleParameterExtended> RuleParameters { get; set; } = new ObservableCollection<RuleParameterExtended>();

        [XmlIgnore]
        public string GroupName { get; set; } = "Common";

        [XmlIgnore]
        public string TAG { get => GroupName; set { } }

        [XmlIgnore]
        public string DisplayName { get; set; }

        [XmlIgnore]
        public Mark.StudType StudsType { get; set; }

        public void CreateRuleParameters(Document doc, string lengthFormat, string groupIdent)
        {
            RuleParameters = new ObservableCollection<RuleParameterExtended>();
        }

        public CommonFrameInfo()
        {
        }

        /// <summary>
        /// The host this frame was made on, found again by its unique id; null when it is gone.
        /// </summary>
        public FramingHost GetFrameHost(Document doc)
        {
            var host = string.IsNullOrEmpty(WallUID) ? null : doc?.GetElement(WallUID);
            return host == null ? null : new FramingHost(host);
        }

        public void SetDGLR(FrameSide side, double value)
        {
            if (side == FrameSide.Left)
            {
                DGL1 = value;
            }
            else
            {
                DGR1 = value;
            }
        }

        /// <summary>
        /// The last stud distance at the end: what is left of the frame width after the start
        /// distance and the whole stud spacings. FreeBoth keeps the end distance as it was set.
        /// </summary>
        public void RecalculateDGR1(double frameWidth, double leftOffset, double rightOffset, HostObjectProfileInLayer hostProfile, bool allowBiggerThanStudSpacing)
        {
            if (StudSpacingType == SpacingType.FreeBoth)
            {
                return;
            }
            DGR1 = RecalculateDglrFromSpacing(frameWidth - leftOffset - rightOffset - DGL1, SPLM, true, allowBiggerThanStudSpacing);
        }

        /// <summary>
        /// The distance left over at the end of a run of studs: the length less the whole stud
        /// spacings it holds, by 022's SplitUtilities rule (a whole spacing when they fill it
        /// exactly, so that no stud stands on the end; a length up to its allowed coefficient of
        /// spacings kept whole when a bigger first or last spacing is allowed). Without the
        /// remainder the length itself is taken, limited to the spacing unless a bigger first or
        /// last spacing is allowed.
        /// </summary>
        public static double RecalculateDglrFromSpacing(double length, double spacing, bool remainder, bool allowBiggerThanStudSpacing)
        {
            if (spacing <= 0 || length <= 0)
            {
                return Math.Max(0, length);
            }
            if (!remainder)
            {
                return allowBiggerThanStudSpacing ? length : Math.Min(length, spacing * AllowedSpacingCoef);
            }
            return BelveTra.SplitExtentions.Utilities.SplitUtilities.RecalculateDglrFromSpacing(length, spacing, allowBiggerThanStudSpacing);
        }

        /// <summary>
        /// The frame info after taking a configuration: the stud layout and plate offsets come from
        /// the defaults; with keepFrameData the host, directions and slope of the current info stay.
        /// </summary>
        public static CommonFrameInfo ApplyDefaults(CommonFrameInfo current, DefaultFrameInfo defaults, bool keepFrameData)
        {
            var result = keepFrameData && current != null ? current : new CommonFrameInfo();
            // The frame keeps the name of the configuration it was first framed with.
            if (string.IsNullOrEmpty(result.InitialConfigurationName))
            {
                result.InitialConfigurationName = (defaults as FrameConfigurationInfo)?.ConfigurationName ?? "";
            }
            var studs = defaults.DefaultVerticalStudsInfo;
            if (studs != null)
            {
                result.DGL1 = studs.DGL1;
                result.DGR1 = studs.DGR1;
                result.SPLM = studs.SPLM;
                result.Spacing = studs.Spacing;
                result.StudSpacingType = studs.StudSpacingType;
                result.SameStartEndOffset = studs.SameStartEndOffset;
            }
            var offsets = defaults.DefaultWallOffsetsInfo?.Offsets;
            if (offsets != null)
            {
                result.TopOffset = offsets.TopOffset;
                result.BottomOffset = offsets.BottomOffset;
                result.TopSlopedOffset = offsets.TopSlopedOffset;
                result.BottomSlopedOffset = offsets.BottomSlopedOffset;
                result.TopOffsetIsNotOnFramePlane = offsets.TopOffsetIsNotOnFramePlane;
                result.BottomOffsetIsNotOnFramePlane = offsets.BottomOffsetIsNotOnFramePlane;
                result.TopSlopedOffsetIsNotOnFramePlane = offsets.TopSlopedOffsetIsNotOnFramePlane;
                result.BottomSlopedOffsetIsNotOnFramePlane = offsets.BottomSlopedOffsetIsNotOnFramePlane;
            }
            return result;
        }
    }
}
