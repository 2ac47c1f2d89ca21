/*
 * Header variant of the custom header/sill updater. It takes the custom header join type and the
 * header's rotate-by-slope flag from the opening settings. It shifts segments by the opening's top
 * offset, taken at each segment's angle to the ground. Side lengthening comes from the header side
 * offsets for the standard header stud type. Each placed beam is registered as a header stud.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;

using BelveTra.Geometry;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame
{
    public class ComplexHeaderUpdater : ComplexHeaderSillBase
    {
        public ComplexHeaderUpdater(FrameOpening fOpening, WallFramingManager frameManager) 
            : base(fOpening, frameManager)
        {
            // Assigned after the base constructor has run; the base constructor does not read
            // _customConnection.
            _customConnection = fOpening.OpeningSettings.CustommHeaderType;
            _rotateBySlope = FOpening.OpeningHeader.RotateBySlope;
            // Matches the base default, but the value is stated because the model calculation and
            // miter fill branch on it.
            _isHeader = true;
        }
        
        protected override void UpdateParametersSpecificToBottomPlateOnly(ProfileSegment segment, FamilyInstance beam, CustomJoinItemAnalyzed item, bool x)
        {
            // Each placed beam is registered as a header stud, with the extend-ends flag of its
            // join item.
            HeaderUpdaterBase.OnHeaderAdded(beam, false, StudType.HeaderStud, null, null, item.Item.JoinItemDefinition.ExtendEnds);
        }
        
        protected override double GetRightSideLengthen()
        {
            return HeaderStartEndDataSetter.GetSideOffsetForHeaderRight(FOpening, _doc, Frame, GLOBAL_SETTINGS.StandartHeaderStudType).FinalOffset;
        }

        protected override double GetLeftSideLengthen()
        {
            return HeaderStartEndDataSetter.GetSideOffsetForHeaderLeft(FOpening, _doc, Frame, GLOBAL_SETTINGS.StandartHeaderStudType).FinalOffset;
        }

        protected override double GetOffsetPerpendicularToSegment(ProfileSegment segment)
        {
            // The angle between the segment and the ground is passed in, so sloped segments get
            // the top offset for their own slope.
            return FOpening.GetTopOffset(BeamCreator.GetAnglePerpendicularyWithGround(DatumPlane.FrameHost.Fv, segment.ProfileCurve.GetVector()));
        }

        protected override XYZ GetXAxis(ProfileSegment segment)
        {
            // Uses the same formula as the base, so header offsets go to the side given by the
            // negated cross product.
            return segment.ProfileCurve.GetVector().CrossProduct(_fv.Normal).Negate();
        }
    }
}
