/*
 * Holds one diagonal brace segment of a frame: which side the brace is added to, its picked start
 * and end points, whether it is built in place, and its bracing settings. The settings are
 * resolved against the owning TotalFrame: GetBraceSettings falls back to the frame's
 * BracingManager defaults, and SetBraceSettings writes them back into the corner or regular slot
 * of that manager.
 */
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public class DiagonalFrameSegment : HorizontalFrameSegment
    {
        private BraceAddPossiton _bracingPossition = BraceAddPossiton.NONE;
        /// <summary>
        /// While the stored value is NONE, the first read resolves it from BracingToExternalSide
        /// and keeps the result. Later changes to BracingToExternalSide have no effect unless the
        /// property is set back to NONE.
        /// </summary>
        public BraceAddPossiton BracingPossition
        {
            get
            {
                if (_bracingPossition == BraceAddPossiton.NONE)
                {
                    if (BracingToExternalSide)
                    {
                        _bracingPossition = BraceAddPossiton.ToExternalSide;
                    }
                    else
                    {
                        _bracingPossition = BraceAddPossiton.ToInternalSide;
                    }
                }
                return _bracingPossition;
            }
            set
            {
                _bracingPossition = value;
            }
        }

        /// <summary>
        /// Added in version 0.9.6
        /// </summary>
        public bool BracingToExternalSide { get; set; } = true;

        /// <summary>
        /// Added in version 0.8.3
        /// </summary>
        public bool BraceDrawDirectionIsFromTopToBottom { get; set; } = false;

        public BracingPickedPointInfo StartInfo { get; set; }

        public BracingPickedPointInfo EndInfo { get; set; }

        public bool BuildInPlace { get; set; }
        public BracingInfo BracingSettings { get; set; }

        public DiagonalFrameSegment()
        { }
        public DiagonalFrameSegment(Curve curve, int number, FrameSide side, BraceAddPossiton bracingPossition, bool buildInPlace, BracingInfo braceSettings) : base(curve, number, side)
        {
            _bracingPossition = bracingPossition;
            BuildInPlace = buildInPlace;
            BracingSettings = braceSettings;
        }

        /// <summary>
        /// With no settings of its own, the segment adopts the frame's
        /// BracingManager.BracingSettings and stamps its resolved BracingPossition onto AddToSide
        /// before returning them.
        /// </summary>
        public BracingInfo GetBraceSettings(TotalFrame frame)
        {
            if (null == BracingSettings)
            {
                BracingSettings = frame.BracingManager.BracingSettings;
                BracingSettings.AddToSide = BracingPossition;
            }
            return BracingSettings;
        }
        public void SetBraceSettings(TotalFrame frame)
        {
            var bracingSettings = this.GetBraceSettings(frame);
            // Corner braces and regular braces are kept in separate manager slots, so the flag
            // decides which one is overwritten.
            if (bracingSettings.IsCornerBrace)
            {
                frame.BracingManager.CornerBracingSettings = bracingSettings;
            }
            else
            {
                frame.BracingManager.BracingSettings = bracingSettings;
            }
        }
    }
}
