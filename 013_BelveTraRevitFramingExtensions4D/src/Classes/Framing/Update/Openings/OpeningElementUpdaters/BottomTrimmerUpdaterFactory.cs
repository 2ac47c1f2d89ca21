using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;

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
    /// block stand at the trimmers' positions from the bottom of the frame up to the sill.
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
            if (manager == null || trimmerType == null)
                return;

            var fv = _frame.CommonWallFrameInfo.FrameV;
            // The studs end under the sill's members, or at the opening's bottom edge without a sill.
            Line underSill = CustomSillFramer.GetSillLine(_fOpening, _frame, _doc) ?? _fOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(fv, _fOpening, false, false, false);
            System.Func<XYZ, XYZ> bottomAt = point => null;
            System.Func<XYZ, XYZ> topAt = point => TrimmerUpdater.GetPointOnLine(point, fv.BottomToTop, underSill);

            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.Left, manager.GetLeftSegment(),
                fv.LeftToRight.Negate(), _fOpening.GetSideOffsetForBottomTrimmerLeft(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt);
            TrimmerUpdater.PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerType.IsSymetrical ? trimmerType.Left : trimmerType.Right, manager.GetRightSegment(),
                fv.LeftToRight, _fOpening.GetSideOffsetForBottomTrimmerRight(_doc, _frame), _fOpening.OpeningInfo.OpeningUID, bottomAt, topAt);
        }
    }
}
