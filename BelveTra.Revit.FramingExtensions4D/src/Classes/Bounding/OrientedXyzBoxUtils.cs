/*
 * Builds oriented boxes around a frame's openings, ridges, wall ends and T-joins, and tests curves
 * or member outlines against them. Opening boxes are laid out from each opening's side lines in
 * the frame's own axes (FrameV), and take the current layer width as their depth. Element boxes
 * come from each member's own oriented bounding box and carry its UniqueId. Stud boxes group
 * members either per opening or one per member. The intersection helpers take the lists these
 * builders return. A bare curve is tested against each box, while IsIntersectingBoxesBySolidBound
 * also tests four edge lines of a member placed on the line, so a member whose centre line misses
 * a box still counts when its body reaches in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds.T;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

using BelveTra.Revit.FramingExtensions4D.Classes.Split;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Bounding
{
    /// <summary>
    /// Oriented boxes of a frame's openings, ridges, frame ends and T-joins, and tests of member
    /// lines against them.
    /// </summary>
    public static class OrientedXyzBoxUtils
    {
        /// <summary>
        /// How far a box that is not of real height reaches above and below the opening.
        /// </summary>
        private const double FullHeightReach = 20;

        /// <summary>
        /// One box per opening (that passes the filter) across the frame layer: the opening's
        /// rectangle, with its framing offsets when asked, and reaching over the whole frame
        /// height unless realHeight is set.
        /// </summary>
        public static List<OrientedXYZBox> GetOpeningBoxes(TotalFrame frame, Document doc, bool realHeight, bool withOffsets,
            bool includeGaps, bool includeCutOuts, Predicate<FrameOpening> filter = null)
        {
            var result = new List<OrientedXYZBox>();
            // Every direction below comes from the frame's FrameV, so all opening boxes share one
            // set of axes.
            var fv = frame.CommonWallFrameInfo.FrameV;
            // A null opening list is read as empty and gives an empty result.
            foreach (var opening in frame.FrameOpenings ?? new List<FrameOpening>())
            {
                // A failure while building one opening's box drops only that opening, and the
                // others still get theirs.
                try
                {
                    // Openings without OpeningInfo and openings the filter rejects are skipped;
                    // with no filter every opening is kept.
                    if (opening?.OpeningInfo == null || filter != null && !filter(opening)) continue;
                    var info = opening.OpeningInfo;
                    // The corner math treats end point 0 of each side line as its lower end and
                    // end point 1 as its upper end.
                    var left = info.GetLeftLine(fv);
                    var right = info.GetRightLine(fv);
                    // When offsets are off, or the opening has no OffsetInfo, a new OffsetInfo is
                    // used, so no null reaches the arithmetic below.
                    var offsets = withOffsets ? info.OffsetInfo ?? new OffsetInfo() : new OffsetInfo();
                    // When realHeight is not set, both ends move by FullHeightReach and the top
                    // and bottom offsets are ignored. For example, a left line running from 0 to 7
                    // along BottomToTop gives corners at -20 and 27.
                    double up = realHeight ? offsets.TopOffset : FullHeightReach;
                    double down = realHeight ? offsets.BottomOffset : FullHeightReach;
                    // The left corners move further left by LeftOffset and the right corners
                    // further right by RightOffset, so the offsets widen the box outward.
                    var points = new List<XYZ>
                    {
                        left.GetEndPoint(0) - fv.LeftToRight * offsets.LeftOffset - fv.BottomToTop * down,
                        left.GetEndPoint(1) - fv.LeftToRight * offsets.LeftOffset + fv.BottomToTop * up,
                        right.GetEndPoint(0) + fv.LeftToRight * offsets.RightOffset - fv.BottomToTop * down,
                        right.GetEndPoint(1) + fv.LeftToRight * offsets.RightOffset + fv.BottomToTop * up,
                    };
                    // OpeningUID tags the box so the out-parameter overload of
                    // IsLineIntersectingBoxes can report which opening was hit.
                    var box = new OrientedXYZBox(points, fv.Normal, fv.LeftToRight, frame.GetCurrentLayerWidth())
                    {
                        OpeningUID = info.OpeningUID
                    };
                    result.Add(box);
                }
                catch
                {
                    // an opening without lines gives no box
                }
            }
            return result;
        }

        /// <summary>
        /// As IsLineIntersectingBoxes; intersectingOpeningUid is the OpeningUID of the first box
        /// hit ("" when none is).
        /// </summary>
        public static bool IsLineIntersectingBoxes(Curve curve, List<OrientedXYZBox> boxes, out string intersectingOpeningUid, bool includeIntersectionsOnEdge)
        {
            // The out value is set before any return, so callers always get a string, which is
            // empty when nothing is hit.
            intersectingOpeningUid = "";
            if (curve == null || boxes == null)
            {
                return false;
            }
            // Boxes are tried in list order and the search stops at the first hit, so where boxes
            // overlap the earlier box's uid wins. Null boxes are skipped.
            var hit = boxes.FirstOrDefault(x => x != null && x.IsIntersecting(curve, includeIntersectionsOnEdge));
            if (hit == null)
            {
                return false;
            }
            // A hit box without an OpeningUID, such as an element box, reports an empty uid but
            // still returns true.
            intersectingOpeningUid = hit.OpeningUID ?? "";
            return true;
        }

        /// <summary>
        /// Gives the same test without naming the box. A null curve, a null list or an empty list
        /// gives false.
        /// </summary>
        public static bool IsLineIntersectingBoxes(Curve curve, List<OrientedXYZBox> boxes, bool includeIntersectionsOnEdge)
        {
            return curve != null && boxes != null && boxes.Any(x => x != null && x.IsIntersecting(curve, includeIntersectionsOnEdge));
        }

        /// <summary>
        /// The four edges of a member of the type placed on the line with the given facing.
        /// </summary>
        public static void GetBeamLines(Line line, FamilySymbol fs, XYZ facing, out Line l1, out Line l2, out Line l3, out Line l4)
        {
            // The member's cross-section spans from -cutOffset to +faceOffset along the facing
            // direction and ±height/2 along the side direction.
            BeamOpenClosedFaceUtils.GetFaseSideOffset(fs, out double faceOffset, out double cutOffset);
            double height = FramingBeamUtils.GetH(fs);
            // side is perpendicular to both the line and the facing. For example, with faceOffset
            // 0.1, cutOffset 0.2 and height 0.3, l1 sits at facing·0.1 + side·0.15 and l4 at
            // -facing·0.2 - side·0.15.
            var side = line.Direction.CrossProduct(facing).Normalize();
            // CreateTransformed returns a Curve, and the cast keeps it as a Line, since a
            // translated line is still a line.
            Line Moved(XYZ v) => line.CreateTransformed(Transform.CreateTranslation(v)) as Line;
            l1 = Moved(facing * faceOffset + side * height / 2);
            l2 = Moved(facing * faceOffset - side * height / 2);
            l3 = Moved(facing.Negate() * cutOffset + side * height / 2);
            l4 = Moved(facing.Negate() * cutOffset - side * height / 2);
        }

        /// <summary>
        /// Returns true when the centre line or any of the four edges meets the box. Null edges are
        /// skipped, and a null box gives false.
        /// </summary>
        public static bool IsIntersectingBox(OrientedXYZBox box, Line line, Line l1, Line l2, Line l3, Line l4, bool includeIntersectionsOnEdge)
        {
            return box != null && new[] { line, l1, l2, l3, l4 }.Any(x => x != null && box.IsIntersecting(x, includeIntersectionsOnEdge));
        }

        /// <summary>
        /// Whether a member of the type on the line (facing along the frame) reaches into a box.
        /// </summary>
        public static bool IsIntersectingBoxesBySolidBound(Line line, List<OrientedXYZBox> boxes, FamilySymbol fs, CustomJoinItemAnalyzed item, XYZ leftToRight)
        {
            // With no line, or no boxes at all, nothing can be hit.
            if (line == null || boxes == null || !boxes.Any()) return false;
            // Without a type there is no cross-section, so only the centre line is tested, and
            // touching a box edge counts as a hit.
            if (fs == null) return IsLineIntersectingBoxes(line, boxes, true);
            // With a type, the frame's left-to-right direction serves as the facing, and touching
            // an edge does not count, unlike in the line-only case.
            GetBeamLines(line, fs, leftToRight, out Line l1, out Line l2, out Line l3, out Line l4);
            return boxes.Any(x => IsIntersectingBox(x, line, l1, l2, l3, l4, false));
        }

        /// <summary>
        /// One box per opening around its king and trimmer studs.
        /// </summary>
        public static List<OrientedBoundingBoxFromElements> GetBoxesFromElements(TotalFrame frame, Document doc, double currentLayerWidth, bool includeTopTrimmers, bool includeBottomTrimmers)
        {
            var fv = frame.CommonWallFrameInfo.FrameV;
            var result = new List<OrientedBoundingBoxFromElements>();
            foreach (var opening in frame.FrameOpenings ?? new List<FrameOpening>())
            {
                if (opening == null) continue;
                // King and trimmer studs are always gathered; top and bottom trimmers are gathered
                // only when asked for.
                var beams = GetBeams(doc, opening.KingStudsManager, opening.TrimmerStudsManager);
                if (includeTopTrimmers) beams.AddRange(GetBeams(doc, opening.TopTrimmerStudsManager));
                if (includeBottomTrimmers) beams.AddRange(GetBeams(doc, opening.BottomTrimmerStudsManager));
                // An opening with no members gets no box, so the result can be shorter than the
                // opening list and its index does not match an opening index.
                if (!beams.Any()) continue;
                var box = new OrientedBoundingBoxFromElements(fv.Normal, fv.LeftToRight, fv.BottomToTop);
                // All of the opening's members go into one box in the frame's axes, so that box
                // encloses them together.
                box.Add(beams, true);
                result.Add(box);
            }
            return result;
        }

        public static List<OrientedBoundingBoxFromElements> GetOpeningKingAndTrimmerSeparateBoxes(FrameOpening opening, Document doc, XYZ normal, XYZ leftToRight, XYZ bottomToTop)
        {
            // A null opening makes both managers null, GetBeams skips them, and the result is an
            // empty list.
            return SeparateBoxes(GetBeams(doc, opening?.KingStudsManager, opening?.TrimmerStudsManager), normal, leftToRight, bottomToTop);
        }

        public static List<OrientedBoundingBoxFromElements> GetOpeningTopBottomTrimmersSeparateBoxes(FrameOpening opening, Document doc, XYZ normal, XYZ leftToRight, XYZ bottomToTop)
        {
            return SeparateBoxes(GetBeams(doc, opening?.TopTrimmerStudsManager, opening?.BottomTrimmerStudsManager), normal, leftToRight, bottomToTop);
        }

        private static List<FamilyInstance> GetBeams(Document doc, params TrimmerStudManager[] managers)
        {
            // Null managers and null beams are dropped. The order follows the managers as they are
            // passed, then each manager's beams.
            return managers.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)).Where(x => x != null).ToList();
        }

        private static List<OrientedBoundingBoxFromElements> SeparateBoxes(List<FamilyInstance> beams, XYZ normal, XYZ leftToRight, XYZ bottomToTop)
        {
            // Each member gets its own box, so the space between members is not covered, unlike in
            // GetBoxesFromElements.
            return beams.Select(beam =>
            {
                var box = new OrientedBoundingBoxFromElements(normal, leftToRight, bottomToTop);
                box.Add(new List<FamilyInstance> { beam }, true);
                return box;
            }).ToList();
        }

        public static List<OrientedXYZBox> GetRidgeBoxes(Document doc, List<TopProfileNode> nodes, XYZ startToEnd, XYZ normal, FramingHost frameHost)
        {
            // Only ridges of nodes not marked Deleted are boxed, and a null node list gives an
            // empty result.
            return ElementBoxes(doc, (nodes ?? new List<TopProfileNode>()).Where(x => x?.Ridge != null && !x.Deleted).Select(x => (FrameSegment)x.Ridge));
        }

        public static List<OrientedXYZBox> GetWallEndBoxes(Document doc, Wall wall, List<EndFrameSegment> sideSegments, TotalFrame frame, HostObjectProfileInLayer frameHostProfile)
        {
            // Each member of each end segment gets its own box.
            return ElementBoxes(doc, (sideSegments ?? new List<EndFrameSegment>()).Cast<FrameSegment>());
        }

        /// <summary>
        /// Boxes of the T-join members; a T-join made as a gap in the layer gives gap boxes (the
        /// gap itself when it has no members, as the nogging protection boxes take it).
        /// </summary>
        public static List<OrientedXYZBox> GetTJoinBoxes(Document doc, Wall wall, TJoinManager tJoinsManager, TotalFrame frame, double currentLayerWidth)
        {
            var result = new List<OrientedXYZBox>();
            foreach (var tJoin in tJoinsManager?.TJoins ?? new List<TJoinInfo>())
            {
                // T-joins without a centre segment add nothing.
                if (tJoin?.CenterSegment == null) continue;
                var boxes = ElementBoxes(doc, new[] { (FrameSegment)tJoin.CenterSegment });
                // The gap box is used only when the centre segment gives no member boxes. It is
                // built from the frame normal and the start-to-end direction.
                if (boxes.Count == 0 && tJoin.LayerGap != null)
                    boxes.Add(SplitPlateUtilities.GetGapBox(frame.CommonWallFrameInfo.FrameV.Normal, frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), tJoin.LayerGap));
                // Every box of a join that has a LayerGap is flagged IsGap, whether it came from
                // members or from the gap itself.
                boxes.ForEach(x => x.IsGap = tJoin.LayerGap != null);
                result.AddRange(boxes);
            }
            return result;
        }

        private static List<OrientedXYZBox> ElementBoxes(Document doc, IEnumerable<FrameSegment> segments)
        {
            var result = new List<OrientedXYZBox>();
            // A segment can hold several members, and each member gets a box of its own.
            foreach (var beam in segments.Where(x => x != null).SelectMany(x => x.GetAllBeams(doc)))
            {
                var box = new OrientedBoundingBoxFromElement(beam).GetBox();
                // Members whose oriented box cannot be made are skipped.
                if (box == null) continue;
                // ElemenUid ties the box back to its member through the member's UniqueId.
                box.ElemenUid = beam.UniqueId;
                result.Add(box);
            }
            return result;
        }
    }
}
