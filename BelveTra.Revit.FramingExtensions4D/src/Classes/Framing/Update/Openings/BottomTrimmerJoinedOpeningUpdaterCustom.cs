/*
 * Builds the bottom trimmers under one sill segment of a joined opening from a custom block.
 * CreateUpdateBottomTrimmerBySide analyses the block along a given direction and sizes the
 * segment's framing beams to the member count. For each member it offsets the segment's start
 * point and asks GetBottomTrimmerInsertCurveBase for the line from the profile below up to that
 * point. It then moves, creates or removes the matching beam, while locked beams keep their place.
 */
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    /// <summary>
    /// Creates or updates the bottom trimmers under a sill segment of a joined opening: the members
    /// of the side's bottom trimmer block stand from the frame's profile bottom up to the sill,
    /// laid out from the sill's end along the given direction. Locked members are left alone.
    /// </summary>
    public class BottomTrimmerJoinedOpeningUpdaterCustom
    {
        private readonly WallFramingManager _frameManager;
        private readonly IProfileIntersectionProvider _intersectManager;
        private readonly string _openingUid;
        private readonly SharedSegmentAndSill _sillSegment;
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        public BottomTrimmerJoinedOpeningUpdaterCustom(WallFramingManager frameManager, IProfileIntersectionProvider intersectManager, string openingUid, SharedSegmentAndSill sillSegment)
        {
            _frameManager = frameManager;
            _intersectManager = intersectManager;
            _openingUid = openingUid;
            _sillSegment = sillSegment;
            // Frame and document are read once from the manager and shared by both methods.
            _frame = frameManager.Frame;
            _doc = frameManager.FrameHost.Document;
        }

        /// <summary>
        /// The line from the profile's bottom up to the start of the given line (on the sill), or
        /// null when the profile has nothing below it.
        /// </summary>
        public Line GetBottomTrimmerInsertCurveBase(Line tempLine, SharedSegmentAndSill openingSill, string openingUid)
        {
            var bottomToTop = _frame.CommonWallFrameInfo.FrameV.BottomToTop;
            // The trimmer's upper end is the start of tempLine. Only that point and the frame's up
            // direction are passed to the intersection provider, which returns the bottom point.
            var top = tempLine.GetEndPoint(0);
            _intersectManager.ProvideIntersection(_doc, top, bottomToTop, out XYZ bottom, out _);
            // A line is built only when bottom lies strictly below top along up. Example: with up
            // (0,0,1), top at z 10 and bottom at z 2, the dot product is 8 > 1e-6, giving a line
            // from z 2 to z 10. A bottom at z 10 or above gives null.
            if (bottom == null || (top - bottom).DotProduct(bottomToTop) <= 1e-6)
            {
                return null;
            }
            return LineUtils.NewLineBound(bottom, top);
        }

        public void CreateUpdateBottomTrimmerBySide(BottomTrimmerStudManagerWithCustomBlock manager, VerticalFrameSegment segment, XYZ direction)
        {
            try
            {
                var block = manager?.CustomTrimmerType;
                // One locked beam anywhere on the segment leaves all of its trimmers unchanged.
                if (block == null || segment?.ProfileCurve == null || segment.ProfileCurve.IsAnyBeamLocked(_doc))
                    return;

                var fv = _frame.CommonWallFrameInfo.FrameV;
                var start = segment.ProfileCurve.GetLine().GetEndPoint(0);
                // The block is analysed from the origin, so each item carries only offsets from
                // the segment's start point: one along direction and one across the layer.
                var items = new CustomJoinAnalyzer(block, _frame.GetCurrentLayerWidth(), _doc, null, null, _frame.GetIFamilySymbolAndDimensionDataProvider())
                    .AnalyzeT(XYZ.Zero, direction, fv.Normal, fv.Normal, 0);

                // The loop below indexes FramingBeams by item number and relies on this call to
                // leave one framing beam per item.
                UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, _doc);
                var beamsManager = segment.ProfileCurve.FramingBeamsMngr;

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    var framingBeam = beamsManager.FramingBeams[i];
                    var beam = framingBeam.GetBeam(_doc) as FamilyInstance;
                    if (beam != null && BeamCreator.IsBeamLocked(beam))
                        continue;

                    // Example: start (0,0,0), an offset along direction of (0.5,0,0) and an offset
                    // across of (0,0.1,0) give (0.5,0.1,0).
                    var point = start + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;
                    // The temporary line only carries point as its start; its length plays no part
                    // in the result.
                    var insertLine = GetBottomTrimmerInsertCurveBase(LineUtils.NewLineBound(point, point + fv.BottomToTop), _sillSegment, _openingUid);
                    if (insertLine == null)
                    {
                        // With nothing below this member, its beam is removed but the slot stays
                        // in the list.
                        framingBeam.RemoveAll(_doc);
                        continue;
                    }

                    if (beam != null)
                    {
                        beam.AssignLocationCurve(insertLine, item.Symbol.Symbol);
                    }
                    else
                    {
                        // The new beam is placed on the frame host's level and tagged with the
                        // opening UID.
                        beam = BeamCreator.CreateBeam(_frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, _doc, item.Symbol.Symbol, _doc.GetElement(_frameManager.FrameHost.DirectFrameHost.LevelId) as Level,
                            insertLine, _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value, false, _openingUid, false);
                        // The slot gets a new entry built from the old one, so later runs find
                        // this beam and move it instead of creating another.
                        beamsManager.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                    }
                }
            }
            catch
            {
            }
        }
    }
}
