using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Creates or updates the king studs beside an opening. The members of a side's king block
    /// stand outward of the opening's side line, past the trimmers, and run over the height of the
    /// frame's profile at their position between the bottom and the top plates. Locked members are left alone; a slot whose
    /// position misses the profile loses its member.
    /// </summary>
    public class KingUpdater
    {
        private readonly FramingHost _frameHost;
        private readonly TotalFrame _frame;
        private readonly Document _doc;
        private readonly string _openingUid;
        private readonly Level _level;
        private readonly IProfileIntersectionProvider _intersectManager;

        public KingUpdater(FramingHost frameHost, TotalFrame frame, string openingUid, Level level, IProfileIntersectionProvider intersectManager,
            WallFramingManager frameManager, IDeletedVerticalOpeningElementsManager deletedElementManager)
        {
            _frameHost = frameHost;
            _frame = frame;
            _doc = frameHost.Document;
            _openingUid = openingUid;
            _level = level;
            _intersectManager = intersectManager;
        }

        public KingUpdater(FramingHost frameHost, TotalFrame frame, FrameOpening fOpening, Level level, IProfileIntersectionProvider intersectManager,
            WallFramingManager frameManager, IDeletedVerticalOpeningElementsManager deletedElementManager)
            : this(frameHost, frame, fOpening.OpeningInfo.OpeningUID, level, intersectManager, frameManager, deletedElementManager)
        {
        }

        /// <summary>
        /// Both sides of a single opening, each pushed outward by the opening offset, the trimmer
        /// width and the king's additional offset.
        /// </summary>
        public void CreateUpdateKingStuds(FrameOpening fOpening)
        {
            var kingType = fOpening.OpeningSettings.CustomKingType;
            var leftToRight = _frame.CommonWallFrameInfo.FrameV.LeftToRight;

            CreateUpdateKingStudsBySide(kingType.CustomKingTypeLeft, fOpening.KingStudsManager.GetLeftSegment(),
                leftToRight.Negate(), fOpening.GetSideOffsetForKingLeft(), FrameSide.Left);
            CreateUpdateKingStudsBySide(kingType.IsSymetrical ? kingType.CustomKingTypeLeft : kingType.CustomKingTypeRight, fOpening.KingStudsManager.GetRightSegment(),
                leftToRight, fOpening.GetSideOffsetForKingRight(), FrameSide.Right);
        }

        /// <summary>
        /// Places the king block's members on one side: the block is laid out from the side line,
        /// moved by offset in the push direction, one member per slot of the segment.
        /// </summary>
        public void CreateUpdateKingStudsBySide(CustomConnectionBase kingBlock, VerticalFrameSegment segment, XYZ pushDirection, double offset, FrameSide side)
        {
            try
            {
                if (kingBlock == null || segment?.ProfileCurve == null || segment.ProfileCurve.IsAnyBeamLocked(_doc))
                    return;

                var fv = _frame.CommonWallFrameInfo.FrameV;
                var start = segment.ProfileCurve.GetLine().GetEndPoint(0) + pushDirection * offset;
                var items = new CustomJoinAnalyzer(kingBlock, _frame.GetCurrentLayerWidth(), _doc, null, null, _frame.GetIFamilySymbolAndDimensionDataProvider())
                    .AnalyzeT(XYZ.Zero, pushDirection, fv.Normal, fv.Normal, 0);

                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, _doc);
                var beamsManager = segment.ProfileCurve.FramingBeamsMngr;

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var framingBeam = beamsManager.FramingBeams[i];
                    var beam = framingBeam.GetBeam(_doc) as FamilyInstance;
                    if (beam != null && BeamCreator.IsBeamLocked(beam))
                        continue;

                    var point = start + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;
                    _intersectManager.ProvideIntersection(_doc, point, fv.BottomToTop, out XYZ bottom, out XYZ top);
                    if (bottom == null || top == null || bottom.IsAlmostEqualTo(top))
                    {
                        framingBeam.RemoveAll(_doc);
                        continue;
                    }

                    // From the centre line of the plates' last connectable member, by half of whose flange the family cuts the member back.
                    double bottomFlange = BottomProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, null), topFlange = TopProfileInsertLineCalculator.GetLastConnectableElementFlange(_frame, _doc, null);
                    var insertLine = LineUtils.NewLineBound(bottom + fv.BottomToTop * (BottomProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, null) - bottomFlange / 2),
                        top - fv.BottomToTop * (TopProfileInsertLineCalculator.GetBlockHeight(_frame, _doc, null) - topFlange / 2));
                    if (beam != null)
                    {
                        beam.AssignLocationCurve(insertLine, item.Symbol.Symbol);
                    }
                    else
                    {
                        beam = BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameHost.UniqueId, _doc, item.Symbol.Symbol, _level, insertLine,
                            _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, _openingUid, false);
                        beamsManager.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                    }
                    BeamCreator.SetBottomFlange(beam, bottomFlange);
                    BeamCreator.SetTopFlange(beam, topFlange);
                }
            }
            catch
            {
            }
        }
    }
}
