/*
 * Holds the settings of a brace or corner brace as plain properties: placement side and offsets,
 * angle limits, search distance, corner slope and placement, and the cut types for the brace and
 * for noggings.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    /// <summary>
    /// Settings of a brace (or a corner brace): its beam type, where it goes, how it is cut and
    /// which members it cuts.
    /// </summary>
    public class BracingInfo : CommonTypeInfoBase
    {
        public bool IsCornerBrace { get; set; }
        public bool IsFrameSupportBrace { get; set; }
        public bool InsertBraces { get; set; }
        public bool ExternalSide { get; set; }
        /// <summary>
        /// ToExternalSide is the only non-default initial value. A new instance otherwise has false
        /// flags, zero numbers and the default enum values.
        /// </summary>
        public BraceAddPossiton AddToSide { get; set; } = BraceAddPossiton.ToExternalSide;
        public bool BuildInPlace { get; set; }
        public BridgingCutType CutType { get; set; }
        public BridgingCutType CutTypeNogging { get; set; }
        public bool CutTopBottomPlates { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double MinimumAngle { get; set; }
        public double MaximumAngle { get; set; }
        public double MaxSearchDistance { get; set; }
        public double CornerBraceSlope { get; set; }
        /// <summary>
        /// Only meaningful when IsCornerBrace is set, together with CornerBraceSlope.
        /// </summary>
        public CornerBracePlacementType CornerBracePlacementType { get; set; }

        public BracingInfo()
        {
        }
    }
}
