/*
 * Sill variant of the custom header/sill updater. It passes isSill to the base and takes the
 * custom sill join type and the sill's rotate-by-slope flag. It offsets segments by the opening's
 * bottom offset along an x axis that points opposite to the header's. Each placed beam is
 * registered as a sill.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class ComplexSillUpdater : ComplexHeaderSillBase
    {
        public ComplexSillUpdater(FrameOpening fOpening, WallFramingManager frameManager) 
            : base(fOpening, frameManager, "", true)
        {
            _customConnection = fOpening.OpeningSettings.CustomSillType;
            _rotateBySlope = FOpening.OpeningSill.RotateBySlope;
            // Setting this to false makes the profile calculation and the miter fill treat the
            // segments as a sill.
            _isHeader = false;
        }

        protected override void UpdateParametersSpecificToBottomPlateOnly(ProfileSegment segment, FamilyInstance beam, CustomJoinItemAnalyzed item, bool x)
        {
            // Each placed beam is registered as a sill, with the extend-ends flag of its join
            // item.
            SillUpdaterBase.OnSillAdded(beam, false, null, null, item.Item.JoinItemDefinition.ExtendEnds);
        }

        protected override double GetRightSideLengthen()
        {
            return HeaderStartEndDataSetter.GetSideOffsetForSillRight(FOpening, _doc, Frame).FinalOffset;
        }

        protected override double GetLeftSideLengthen()
        {
            return HeaderStartEndDataSetter.GetSideOffsetForSillLeft(FOpening, _doc, Frame).FinalOffset;
        }

        protected override double GetOffsetPerpendicularToSegment(ProfileSegment segment)
        {
            // Unlike the header, the offset does not depend on the segment's slope.
            return FOpening.GetBottomOffset(true);
        }

        protected override XYZ GetXAxis(ProfileSegment segment)
        {
            // The cross product is not negated, so sill beams are offset to the side opposite the
            // header's.
            return segment.ProfileCurve.GetVector().CrossProduct(_fv.Normal);
        }
    }
}
