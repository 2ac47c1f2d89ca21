using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// Creates or updates the top trimmer studs of an opening: the members of the top trimmer
    /// block stand on the header, at the trimmers' positions, and run up to the top plates.
    /// </summary>
    public class TopTrimmerUpdater
    {
        private readonly FramingHost _frameHost;
        private readonly Document _doc;
        private readonly TotalFrame _frame;
        private readonly FrameOpening _fOpening;
        private readonly Level _level;
        private readonly IProfileIntersectionProvider _intersectManager;

        public TopTrimmerUpdater(FramingHost frameHost, Document doc, TotalFrame frame, FrameOpening fOpening, Level level, IProfileIntersectionProvider intersectManager)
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
            var manager = _fOpening.TopTrimmerStudsManager;
            var trimmerType = _fOpening.OpeningSettings?.CustomTopTrimmerType;
            if (manager == null || trimmerType == null)
                return;

            var fv = _frame.CommonWallFrameInfo.FrameV;
            // The studs start on the header's top member's centre line: at the opening's top edge
            // plus the top offset and the header height, less half that member.
            Line topEdge = _fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(fv, _fOpening, false, false, false);
            double bottomOffset = _fOpening.GetBottomOffsetForTopTrimmer(_doc, _frame);
            System.Func<XYZ, XYZ> bottomAt = point => TrimmerUpdater.GetPointOnLine(point, fv.BottomToTop, topEdge)?.Add(fv.BottomToTop * bottomOffset);
            // They end on the top plates' centre line, as the top cripples do (TopCrippleInsertLineProvider),
            // and take the same flanges, which the family cuts them back by half.
            var header = new SharedSegmentAndHeader(_fOpening, _doc, _frame);
            var plates = Utils.ConnectedSegmentsHelpers.ConnectsToTopBottomProfileHelper.GetFromFrame(_frame);
            System.Func<XYZ, XYZ> topAt = point => plates.GetConnectedTopSegment(point, out XYZ top) is DataClasses.Profile.ProfileSegment plate && top != null
                ? top - fv.BottomToTop * Utils.ProfileTopOffsetCalculator.GetTopOffset(_frame, plate) : null;
            System.Action<FamilyInstance, FramingBeam> setFlanges = (beam, framingBeam) =>
            {
                OpeningUpdater.SetTopSlopeAndFlangeForTopOpening(header, beam, framingBeam, _frame);
                BeamCreator.SetTopFlange(beam, _frame.GetLastConnectableElementFlangeTopPlate(plates.GetConnectedTopSegment(beam.GetLocationCurveCurve().GetEndPoint(0), out _), _doc));
            };

            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.Left, manager.GetLeftSegment(),
                fv.LeftToRight.Negate(), _fOpening.GetSideOffsetForTopTrimmerLeft(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt, setFlanges);
            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.IsSymetrical ? trimmerType.Left : trimmerType.Right, manager.GetRightSegment(),
                fv.LeftToRight, _fOpening.GetSideOffsetForTopTrimmerRight(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt, setFlanges);
        }
    }
}
