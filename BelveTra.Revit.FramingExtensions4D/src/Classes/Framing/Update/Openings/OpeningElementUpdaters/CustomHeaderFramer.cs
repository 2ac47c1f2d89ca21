using System;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Cripple;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters
{
    /// <summary>
    /// Creates or updates the header (or top support header) of an opening from its custom
    /// connection: the members are laid out from the header segment in the layout direction, each
    /// running along the segment. Locked members are left alone.
    /// </summary>
    public class CustomHeaderFramer
    {
        private readonly WallFramingManager _frameManager;
        private readonly StudType _studType;

        public CustomHeaderFramer(WallFramingManager frameManager, StudType studType)
        {
            _frameManager = frameManager;
            _studType = studType;
        }

        public CustomConnectionBase GetCustomHeader(SharedSegmentAndHeaderSimple header)
        {
            return _studType == StudType.TopSupportHeaderStud
                ? (header as SharedSegmentAndHeader)?.TopSupportHeaderSettings?.CustomConnection
                : header?.HeaderSettings?.CustomConnection;
        }

        public void CreateUpdateOpeningHeader(FrameOpening fOpening, SharedSegmentAndHeaderSimple header, OffsetInfo offsets)
        {
            var segment = (_studType == StudType.TopSupportHeaderStud ? fOpening.TopSupportHeader : fOpening.OpeningHeader)?.TopSegment;
            if (segment?.ProfileCurve == null)
            {
                return;
            }
            var up = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
            // The header lies on the opening's offsets, where the trimmers and cripples take its
            // underside: up by the top offset and over the left and right offsets (the segment
            // runs from left to right).
            var start = segment.ProfileCurve.GetStartPoint() + up * (offsets?.TopOffset ?? 0);
            var end = segment.ProfileCurve.GetEndPoint() + up * (offsets?.TopOffset ?? 0);
            LineUtils.LengthenLine(ref start, ref end, offsets?.LeftOffset ?? 0, offsets?.RightOffset ?? 0);
            CreateUpdateCustomHeader(GetCustomHeader(header), start, up, end, segment, up,
                null, null, fOpening.OpeningInfo.OpeningUID, true, null, null);
        }

        public void CreateUpdateCustomHeader(CustomConnectionBase block, XYZ start, XYZ layoutDirection, XYZ end, ProfileSegment segment, XYZ bottomToTop,
            HorOpeningElementConnectionData left, HorOpeningElementConnectionData right, string openingUid, bool setStartEndData,
            Func<double, double> lengthenModifier, Func<Tuple<CripplePlacementData, Line>> getTopCrippleData)
        {
            PlaceAlongSegment(_frameManager, block, start, end, layoutDirection, segment, left, right, openingUid);
        }

        /// <summary>
        /// One member per item of the block, from start to end (lengthened by the connections),
        /// moved by the item's place in the layout.
        /// </summary>
        internal static void PlaceAlongSegment(WallFramingManager frameManager, CustomConnectionBase block, XYZ start, XYZ end, XYZ layoutDirection,
            ProfileSegment segment, HorOpeningElementConnectionData left, HorOpeningElementConnectionData right, string openingUid)
        {
            try
            {
                var doc = frameManager.FrameHost.Document;
                var frame = frameManager.Frame;
                if (block == null || segment?.ProfileCurve == null || segment.ProfileCurve.IsAnyBeamLocked(doc))
                    return;

                var fv = frame.CommonWallFrameInfo.FrameV;
                var along = (end - start).Normalize();
                start -= along * (left?.Lengthen ?? 0);
                end += along * (right?.Lengthen ?? 0);
                var items = new CustomJoinAnalyzer(block, frame.GetCurrentLayerWidth(), doc, null, null, frame.GetIFamilySymbolAndDimensionDataProvider())
                    .AnalyzeT(XYZ.Zero, layoutDirection, fv.Normal, fv.Normal, 0);

                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, doc);
                var beamsManager = segment.ProfileCurve.FramingBeamsMngr;

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var framingBeam = beamsManager.FramingBeams[i];
                    var beam = framingBeam.GetBeam(doc) as FamilyInstance;
                    if (beam != null && BeamCreator.IsBeamLocked(beam))
                        continue;

                    var move = item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;
                    var insertLine = LineUtils.NewLineBound(start + move, end + move);
                    if (beam != null)
                    {
                        beam.AssignLocationCurve(insertLine, item.Symbol.Symbol);
                    }
                    else
                    {
                        beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), frameManager.FrameHost.UniqueId, doc, item.Symbol.Symbol, frameManager.FrameHostLevel, insertLine,
                            frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, openingUid, false);
                        beamsManager.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                    }
                    CustomJoinUpdaterUtils.SetRowParameter(beam, item);
                }
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Creates or updates the sill of an opening from its custom connection, laid out downward
    /// from the sill segment.
    /// </summary>
    public class CustomSillFramer
    {
        private readonly WallFramingManager _frameManager;

        public CustomSillFramer(WallFramingManager frameManager)
        {
            _frameManager = frameManager;
        }

        public void CreateUpdateOpeningSill(FrameOpening fOpening, OffsetInfo offsets)
        {
            var segment = fOpening.OpeningSill?.BottomSegment;
            if (segment?.ProfileCurve == null)
            {
                return;
            }
            var up = _frameManager.Frame.CommonWallFrameInfo.FrameV.BottomToTop;
            // The sill lies on the opening's offsets, as the header does: down by the bottom offset
            // and over the left and right offsets.
            var start = segment.ProfileCurve.GetStartPoint() - up * (offsets?.BottomOffset ?? 0);
            var end = segment.ProfileCurve.GetEndPoint() - up * (offsets?.BottomOffset ?? 0);
            LineUtils.LengthenLine(ref start, ref end, offsets?.LeftOffset ?? 0, offsets?.RightOffset ?? 0);
            CreateUpdateCustomSill(fOpening.OpeningSettings.CustomSillType, start, up.Negate(), end, segment, up,
                null, null, fOpening.OpeningInfo.OpeningUID, true, null);
        }

        public void CreateUpdateCustomSill(CustomConnectionBase block, XYZ start, XYZ layoutDirection, XYZ end, ProfileSegment segment, XYZ bottomToTop,
            HorOpeningElementConnectionData left, HorOpeningElementConnectionData right, string openingUid, bool setStartEndData,
            Func<Tuple<CripplePlacementData, Line>> getBottomCrippleData)
        {
            CustomHeaderFramer.PlaceAlongSegment(_frameManager, block, start, end, layoutDirection, segment, left, right, openingUid);
        }

        /// <summary>
        /// The sill segment's line, on the opening profile, below which (by the bottom offset) the
        /// sill's members are laid out downwards and the studs below take their ends (less the
        /// bottom offset and the sill height, GetTopOffsetForBottomTrimmer), or null without a sill
        /// segment.
        /// </summary>
        public static Line GetSillLine(FrameOpening fOpening, TotalFrame frame, Document doc)
        {
            try
            {
                return fOpening?.OpeningSill?.BottomSegment?.ProfileCurve?.GetLine();
            }
            catch
            {
                return null;
            }
        }
    }
}
