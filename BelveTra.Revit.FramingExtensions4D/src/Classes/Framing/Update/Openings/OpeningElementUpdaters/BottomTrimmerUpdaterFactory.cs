/*
 * Places an opening's bottom trimmers from its custom trimmer type; the factory only constructs
 * BottomTrimmerUpdater. Update builds three delegates: the bottom point above the plate, the top
 * point under the sill, and a flange setter. It then hands them, with each side's block, segment,
 * direction and offset, to TrimmerUpdater.PlaceVerticalBlock, doing the left side first.
 */
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    public static class BottomTrimmerUpdaterFactory
    {
        public static BottomTrimmerUpdater Create(WallFramingManager frameManager, FramingHost frameHost, Document doc, TotalFrame frame,
            FrameOpening fOpening, Level level, IProfileIntersectionProvider intersectManager)
        {
            return new BottomTrimmerUpdater(frameHost, doc, frame, fOpening, level, intersectManager);
        }
    }

    /// <summary>
    /// Creates or updates the bottom trimmer studs of an opening: the members of the bottom trimmer
    /// block stand at the trimmers' positions from the bottom plates up to the sill.
    /// </summary>
    public class BottomTrimmerUpdater
    {
        private readonly FramingHost _frameHost;
        private readonly Document _doc;
        private readonly TotalFrame _frame;
        private readonly FrameOpening _fOpening;
        private readonly Level _level;
        private readonly IProfileIntersectionProvider _intersectManager;

        public BottomTrimmerUpdater(FramingHost frameHost, Document doc, TotalFrame frame, FrameOpening fOpening, Level level, IProfileIntersectionProvider intersectManager)
        {
            _frameHost = frameHost;
            _doc = doc;
            _frame = frame;
            _fOpening = fOpening;
            _level = level;
            _intersectManager = intersectManager;
        }

        public void Update()
        {
            var manager = _fOpening.BottomTrimmerStudsManager;
            var trimmerType = _fOpening.OpeningSettings?.CustomBottomTrimmerType;
            // Both a manager and a custom trimmer type are needed; without either, existing
            // trimmers are not touched.
            if (manager == null || trimmerType == null)
                return;

            var fv = _frame.CommonWallFrameInfo.FrameV;
            // The studs end on the lowest sill member's centre line, or at the opening's bottom edge
            // without a sill, each below the bottom offset, and stand on the bottom plates' centre
            // line, as the bottom cripples do (BottomCrippleUpdater.GetBottomCrippleInsertLine), with
            // the same flanges, by half of which the family cuts them back.
            var sill = new SharedSegmentAndSill(_fOpening, _doc, _frame);
            // Falls back to the opening's bottom curve with both offsets when no sill line is
            // returned.
            Line sillLine = CustomSillFramer.GetSillLine(_fOpening, _frame, _doc) ?? _fOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(fv, _fOpening, false, false, false);
            // One offset for all trimmers, later subtracted along up from the point on the sill
            // line.
            double topOffset = sill.GetTopOffsetForBottomTrimmer(_fOpening.GetBottomOffset(true), out _);
            var plates = Utils.ConnectedSegmentsHelpers.ConnectsToTopBottomProfileHelper.GetFromFrame(_frame);
            // Finds the bottom profile segment connected at a point, or null when there is none.
            System.Func<XYZ, DataClasses.Profile.ProfileSegment> plateAt = point => _frame.SearchBottomProfileSegment(plates.GetConnectedBottomSegmentUid(point));
            System.Func<XYZ, XYZ> bottomAt = point =>
            {
                _intersectManager.ProvideIntersection(_doc, point, fv.BottomToTop, out XYZ bottom, out _);
                var plate = plateAt(point);
                // Raises the intersection point by the block height minus half the last
                // connectable flange. Example: a height of 0.3 and a flange of 0.1 raise it by
                // 0.25. No intersection gives null, and no plate leaves the point unraised.
                return bottom == null || plate == null ? bottom : bottom + fv.BottomToTop * (BottomProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, plate)
                    - BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, plate) / 2);
            };
            // Projects along up onto the sill line, then lowers by topOffset. Example: a sill at z
            // 5 and an offset of 0.2 give z 4.8. No projection gives null.
            System.Func<XYZ, XYZ> topAt = point => TrimmerUpdater.GetPointOnLine(point, fv.BottomToTop, sillLine)?.Add(fv.BottomToTop.Negate() * topOffset);
            System.Action<FamilyInstance, FramingBeam> setFlanges = (beam, framingBeam) =>
            {
                OpeningUpdater.SetTopSlopeAndFlangeForBottomOpening(sill, beam, framingBeam, _frame);
                // The plate is looked up at the start point of the beam's location curve.
                BeamCreator.SetBottomFlange(beam, BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, plateAt(beam.GetLocationCurveCurve().GetEndPoint(0))));
            };

            // The left block is laid out along the negated LeftToRight, with the left side offset.
            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.Left, manager.GetLeftSegment(),
                fv.LeftToRight.Negate(), _fOpening.GetSideOffsetForBottomTrimmerLeft(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt, setFlanges);
            // A symmetrical type uses its Left block on both sides; the right block is laid out
            // along LeftToRight.
            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.IsSymetrical ? trimmerType.Left : trimmerType.Right, manager.GetRightSegment(),
                fv.LeftToRight, _fOpening.GetSideOffsetForBottomTrimmerRight(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt, setFlanges);
        }
    }
}
