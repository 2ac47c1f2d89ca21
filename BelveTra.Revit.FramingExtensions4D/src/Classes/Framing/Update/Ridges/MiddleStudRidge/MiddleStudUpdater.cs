/*
 * Keeps the frame's middle-stud block in step with the middle-stud ridge settings. CreateUpdate
 * picks where the stud stands and casts through the frame host profile to find its bottom and top.
 * It keeps one VerticalFrameSegment on the frame's MiddleStudManager across updates, then
 * PlaceMembers fits the block's members onto that segment's framing beams by index. Each member is
 * cast again from its own offset point, so it gets its own height. Locked beams are never touched,
 * and any exception ends the update silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges.MiddleStudRidge
{
    /// <summary>
    /// Creates or updates the middle stud of a frame: the members of the middle-stud ridge block
    /// stand at the top of the frame's profile (the ridge of a gable), or at the middle of the
    /// frame when the top has no single highest point, over the profile's whole height. Without
    /// beams in the block the middle stud is deleted. A member that would cross an opening is
    /// left out.
    /// </summary>
    public class MiddleStudUpdater
    {
        /// <summary>
        /// Height tolerance in model units: points within 0.001 of the highest count as peaks.
        /// </summary>
        private const double Tolerance = 0.001;

        private readonly WallFramingManager _frameManager;
        private readonly FrameBoxes _frameBoxes;

        public MiddleStudUpdater(WallFramingManager frameManager, FrameBoxes frameBoxes)
        {
            _frameManager = frameManager;
            _frameBoxes = frameBoxes;
        }

        public void CreateUpdate()
        {
            var frame = _frameManager.Frame;
            var doc = _frameManager.FrameHost.Document;
            try
            {
                var ridge = frame.GetDefaultFrameInfo()?.RidgeSettings?.MiddleStudRidge;
                // With no ridge in the settings, the existing block is deleted and the manager
                // cleared, so a later update with ridges builds it anew.
                if (!ridge.HasRidges())
                {
                    if (frame.MiddleStudManager != null)
                    {
                        FrameDeleter.Delete(frame.MiddleStudManager, doc);
                        frame.MiddleStudManager = null;
                    }
                    return;
                }

                var fv = frame.CommonWallFrameInfo.FrameV;
                var intersector = new IntersectManager(_frameManager.FrameHostProfile.Profile, _frameManager.DatumPlane);
                var position = GetPosition(_frameManager.FrameHostProfile.Profile.Cast<Curve>().ToList(), fv.LeftToRight, fv.BottomToTop);
                intersector.ProvideIntersection(doc, position, fv.BottomToTop, out XYZ bottom, out XYZ top);
                // If the cast misses the profile above or below, nothing changes, and an existing
                // block stays where it was.
                if (bottom == null || top == null) return;

                if (frame.MiddleStudManager == null)
                {
                    frame.MiddleStudManager = new MiddleStudBlockManager();
                }
                var centerLine = LineUtils.NewLineBound(bottom, top);
                // The segment is created once, and afterwards only its curve is replaced, so the
                // framing beams it holds carry over between updates.
                if (frame.MiddleStudManager.Segment == null)
                {
                    frame.MiddleStudManager.Segment = new VerticalFrameSegment(centerLine, 0, FrameSide.Center);
                }
                else
                {
                    frame.MiddleStudManager.Segment.ProfileCurve.SetCurve(centerLine);
                }

                // The members are positioned from the bottom point of the centre line.
                PlaceMembers(frame, doc, frame.MiddleStudManager.Segment, ridge.Block, intersector, bottom);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The single highest end point of the profile, else the point in the middle of the
        /// profile's width.
        /// </summary>
        private static XYZ GetPosition(List<Curve> profile, XYZ leftToRight, XYZ bottomToTop)
        {
            // Each curve gives both end points, so shared corners appear twice; the Distinct below
            // collapses them. An empty profile makes Max throw, and CreateUpdate catches that.
            var points = profile.SelectMany(x => new[] { x.GetEndPoint(0), x.GetEndPoint(1) }).ToList();
            double highest = points.Max(x => x.DotProduct(bottomToTop));
            var peaks = points.Where(x => Math.Abs(x.DotProduct(bottomToTop) - highest) < Tolerance).ToList();
            // Peaks are compared across the frame after rounding to three decimals. A gable with
            // peak (5,7) over eaves at height 4 has one distinct peak, so (5,7) is returned. A
            // flat top at height 4 from x 0 to 10 has two, so the midpoint below is used.
            if (peaks.Select(x => Math.Round(x.DotProduct(leftToRight), 3)).Distinct().Count() == 1)
            {
                return peaks[0];
            }

            double left = points.Min(x => x.DotProduct(leftToRight));
            double right = points.Max(x => x.DotProduct(leftToRight));
            var lowest = points.OrderBy(x => x.DotProduct(bottomToTop)).First();
            // The lowest point is moved along left-to-right to the middle of the width; for that
            // flat top with lowest point (0,0), this gives (5,0).
            return lowest + leftToRight * ((left + right) / 2 - lowest.DotProduct(leftToRight));
        }

        private void PlaceMembers(TotalFrame frame, Document doc, VerticalFrameSegment segment, Joins.CustomFramingJoins.Model.CustomConnectionBase block,
            IntersectManager intersector, XYZ start)
        {
            var fv = frame.CommonWallFrameInfo.FrameV;
            var items = new CustomJoinAnalyzer(block, frame.GetCurrentLayerWidth(), doc, null, null, frame.GetIFamilySymbolAndDimensionDataProvider())
                .AnalyzeT(XYZ.Zero, fv.LeftToRight, fv.Normal, fv.Normal, 0);

            // Called with the item count so that the loop can pair item i with FramingBeams[i].
            UtilsWallPlus.RemoveAddSegmentFramingBeams(segment.ProfileCurve, items.Count, doc);
            var beamsManager = segment.ProfileCurve.FramingBeamsMngr;

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var framingBeam = beamsManager.FramingBeams[i];
                var beam = framingBeam.GetBeam(doc) as FamilyInstance;
                // A locked beam keeps its position and is never removed here.
                if (beam != null && BeamCreator.IsBeamLocked(beam))
                    continue;

                // Each item's translations offset the cast point from the centre line's bottom, so
                // each member gets its own bottom and top.
                var point = start + item.TranslationFromZeroXAxis + item.TranslationFromXAxisToYAxis;
                intersector.ProvideIntersection(doc, point, fv.BottomToTop, out XYZ bottom, out XYZ top);
                var insertLine = bottom != null && top != null && !bottom.IsAlmostEqualTo(top) ? LineUtils.NewLineBound(bottom, top) : null;
                // A member with no cast, a zero-length cast, or a line meeting any opening box has
                // its framing beams removed, while its slot stays in the list.
                if (insertLine == null || _frameBoxes?.OpeningBoxes?.Any(x => x.IsIntersecting(insertLine, false)) == true)
                {
                    framingBeam.RemoveAll(doc);
                    continue;
                }

                if (beam != null)
                {
                    beam.AssignLocationCurve(insertLine, item.Symbol.Symbol);
                }
                else
                {
                    beam = BeamCreator.CreateBeam(frame.GetCreateBeamData(), _frameManager.FrameHost.UniqueId, doc, item.Symbol.Symbol,
                        _frameManager.FrameHost.ParentHost.Level(), insertLine, frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value);
                    // The new beam is stored at the same index, wrapping the old framing beam, so
                    // the next update finds it there.
                    beamsManager.FramingBeams[i] = new FramingBeam(beam, framingBeam, "");
                }
            }
        }
    }
}
