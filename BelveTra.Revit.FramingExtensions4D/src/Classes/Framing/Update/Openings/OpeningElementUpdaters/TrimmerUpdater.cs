using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// Creates or updates the trimmer studs beside an opening. The members of a side's trimmer
    /// block stand outward of the opening's side line and run from the frame's bottom, or the
    /// bottom plate's centre line where a plate runs under them (or from the sill, when the
    /// trimmer type starts at the sill), up to the header line. Locked members are left alone; a
    /// slot whose position misses the profile loses its member.
    /// </summary>
    public class TrimmerUpdater
    {
        private readonly WallFramingManager _frameManager;
        private readonly FramingHost _frameHost;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly Level _level;
        private readonly IProfileIntersectionProvider _intersectManager;
        private SlopedHeaderSillData _slopedData;

        public TrimmerUpdater(WallFramingManager frameManager, FramingHost frameHost, TotalFrame frame, Level level, IProfileIntersectionProvider intersectManager)
        {
            _frameManager = frameManager;
            _frameHost = frameHost;
            _frame = frame;
            _doc = frameHost.Document;
            _level = level;
            _intersectManager = intersectManager;
        }

        /// <summary>
        /// Header and sill lines to stop at, used instead of those of the header and sill passed
        /// to CreateUpdateTrimmerBySide.
        /// </summary>
        public void SetSlopedData(SlopedHeaderSillData slopedData)
        {
            _slopedData = slopedData;
        }

        /// <summary>
        /// Both sides of a single opening, each pushed outward by the opening's side offset.
        /// </summary>
        public void CreateUpdateTrimmerStuds(FrameOpening fOpening)
        {
            var trimmerType = fOpening.OpeningSettings?.CustomTrimmerType;
            var manager = fOpening.TrimmerStudsManager;
            if (trimmerType == null || manager == null)
                return;

            var fv = _frame.CommonWallFrameInfo.FrameV;
            var header = new SharedSegmentAndHeader(fOpening, _doc, _frame);
            var sill = new SharedSegmentAndSill(fOpening, _doc, _frame);
            var offsets = fOpening.OpeningInfo.OffsetInfo;
            string openingUid = fOpening.OpeningInfo.OpeningUID;

            SetSlopedData(new SlopedHeaderSillData
            {
                HeaderLine = fOpening.OpeningInfo.GetTopCurveWithBothOpeningOffsets(fv, fOpening, false, false),
                SillLine = fOpening.OpeningInfo.IsOpeningBottomSideValid() ? fOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(fv, fOpening, false, false) : null
            });

            CreateUpdateTrimmerBySide(trimmerType.CustomTypeLeft, manager, manager.GetLeftSegment(), header, sill,
                fv.LeftToRight.Negate(), offsets.LeftOffset, openingUid, new OpeningOffsets());
            CreateUpdateTrimmerBySide(trimmerType.IsSymetrical ? trimmerType.CustomTypeLeft : trimmerType.CustomTypeRight, manager, manager.GetRightSegment(), header, sill,
                fv.LeftToRight, offsets.RightOffset, openingUid, new OpeningOffsets());
        }

        /// <summary>
        /// Places the trimmer block's members on one side: the block is laid out from the side
        /// line, moved by offset in the push direction, one member per slot of the segment.
        /// </summary>
        public void CreateUpdateTrimmerBySide(CustomTrimmerConnection trimmerBlock, SingleTrimmerStudManager trimmerManager, VerticalFrameSegment segment,
            SharedSegmentAndHeader openingHeader, SharedSegmentAndSill openingSill, XYZ pushDirection, double offset, string openingUid, OpeningOffsets openingOffsets)
        {
            var fv = _frame.CommonWallFrameInfo.FrameV;
            Line headerLine = _slopedData?.HeaderLine ?? openingHeader?.Header?.TopSegment?.ProfileCurve?.GetLine();
            Line sillLine = StartsAtSill(trimmerManager.TrimmersType)
                ? _slopedData?.SillLine ?? openingSill?.Sill?.BottomSegment?.ProfileCurve?.GetLine()
                : null;
            // Where a bottom plate runs under the trimmer (found as the studs find theirs), it stands
            // on the plate's centre line with the plate's flange as Bottom Flange, as the studs do.
            var plate = sillLine == null && segment?.ProfileCurve != null ? StudCreatorUpdaterBase.FindPlate(_frame.GetBottomPlateSegments(false), segment.ProfileCurve.GetLine()) : null;
            double plateFlange = BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, plate);
            double onPlate = plate == null ? 0 : BottomProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, plate) - plateFlange / 2;

            PlaceVerticalBlock(_frame, _frameHost, _level, _intersectManager, trimmerBlock, segment, pushDirection, offset, openingUid,
                point => GetPointOnLine(point, fv.BottomToTop, sillLine) ?? GetPointOnLine(point, fv.BottomToTop, plate?.ProfileCurve.GetLine())?.Add(fv.BottomToTop * onPlate),
                point => GetPointOnLine(point, fv.BottomToTop, headerLine), plate == null ? null : (Action<FamilyInstance, FramingBeam>)((beam, framingBeam) => BeamCreator.SetBottomFlange(beam, plateFlange)));
        }

        /// <summary>
        /// Lays the block out from the segment's line, moved by offset in the push direction, one
        /// member per slot of the segment. Each member runs over the profile's height at its
        /// position, from bottomAt (when it gives a point) up to topAt (when it gives a point).
        /// setParameters, when given, is applied to each placed member.
        /// </summary>
        internal static void PlaceVerticalBlock(TotalFrame frame, FramingHost frameHost, Level level, IProfileIntersectionProvider intersectManager,
            CustomConnectionBase block, VerticalFrameSegment segment, XYZ pushDirection, double offset, string openingUid,
            Func<XYZ, XYZ> bottomAt, Func<XYZ, XYZ> topAt, Action<FamilyInstance, FramingBeam> setParameters = null)
        {
            Document doc = frameHost.Document;
            try
            {
                if (block == null || segment?.ProfileCurve == null || segment.ProfileCurve.IsAnyBeamLocked(doc))
                    return;

                var fv = frame.CommonWallFrameInfo.FrameV;
                var start = segment.ProfileCurve.GetLine().GetEndPoint(0) + pushDirection * offset;
                var items = new CustomJoinAnalyzer(block, frame.GetCurrentLayerWidth(), doc, null, null, frame.GetIFamilySymbolAndDimensionDataProvider())
                    .AnalyzeT(XYZ.Zero, pushDirection, fv.Normal, fv.Normal, 0);

                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, doc);
                var beamsManager = segment.ProfileCurve.FramingBeamsMngr;

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var framingBeam = beamsManager.FramingBeams[i];
                    var beam = framingBeam.GetBeam(doc) as FamilyInstance;
                    if (beam != null && BeamCreator.IsBeamLocked(beam))
                        continue;

                    var point = start + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;
                    intersectManager.ProvideIntersection(doc, point, fv.BottomToTop, out XYZ bottom, out XYZ top);
                    bottom = bottomAt(point) ?? bottom;
                    top = topAt(point) ?? top;
                    if (bottom == null || top == null || (top - bottom).DotProduct(fv.BottomToTop) <= 0)
                    {
                        framingBeam.RemoveAll(doc);
                        continue;
                    }

                    var insertLine = LineUtils.NewLineBound(bottom, top);
                    if (beam != null)
                    {
                        beam.AssignLocationCurve(insertLine, item.Symbol.Symbol);
                    }
                    else
                    {
                        beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), frameHost.UniqueId, doc, item.Symbol.Symbol, level, insertLine,
                            frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, openingUid, false);
                        beamsManager.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                    }
                    setParameters?.Invoke(beam, beamsManager.FramingBeams[i]);
                }
            }
            catch
            {
            }
        }

        private static bool StartsAtSill(TrimmerType trimmerType)
        {
            return trimmerType == TrimmerType.SillToHeader || trimmerType == TrimmerType.SillToSplittedHeader ||
                   trimmerType == TrimmerType.SillToTopFrame || trimmerType == TrimmerType.SplittedSillToHeader ||
                   trimmerType == TrimmerType.SplittedSillToSplittedHeader;
        }

        /// <summary>
        /// Where the vertical line through the point crosses the (unbounded) line; null without
        /// a line or a crossing.
        /// </summary>
        internal static XYZ GetPointOnLine(XYZ point, XYZ direction, Line line)
        {
            if (line == null)
                return null;

            return IntersectionUtils.GetCurvesIntersectionPoint(LineUtils.NewLineUnbound(point, direction), CurveUtils.MakeUnbound(line));
        }
    }
}
