/*
 * Builds a flattened outline of a wall frame from an OuterProfile and answers intersection queries
 * against it. The constructor pairs each side, top, bottom and vertical/opening segment with a
 * curve pushed onto the profile plane and, where available, its generating beam. It then trims or
 * extends the side curves to the nearest top and bottom lines, and this also rewrites those top
 * and bottom curves. The query methods take a horizontal-like curve (a top or bottom segment,
 * cover plate, pad, sill, header, nogging or additional element), intersect it with side and stud
 * beam lines lengthened by fixed distances, and return the hits sorted along the frame direction.
 * A separate pair of top and bottom line lists, without beams, is used only by the lowest and
 * highest point methods, which join those lines in place before reading their endpoints.
 * Exceptions are caught throughout, so a failure shows up as missing entries, an empty list or
 * XYZ.Zero rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.CollectionExtensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile
{
    /// <summary>
    /// Instances keep changing after construction: the constructor's side trimming replaces curves
    /// in Top and Bottom, and GetLowestPoint and GetHighestPoint rewrite the zero-offset top and
    /// bottom lists. Callers therefore see different geometry depending on which methods have
    /// already run.
    /// </summary>
    public class CalculatedOuterProfile
    {
        /// <summary>
        /// Default sort direction for every intersection result. ShorthenLengthenTo also makes each
        /// rebuilt top or bottom line point along this direction.
        /// </summary>
        private readonly XYZ _frameStartToEndDir;
        /// <summary>
        /// Document used to resolve segment beams in the query methods and handed to the sort
        /// comparers.
        /// </summary>
        private readonly Document _doc;

        /// <summary>
        /// Side profile curves pushed onto the profile plane. After construction each has been
        /// trimmed or extended to meet its nearest top and bottom line, and GetHighestPoint also
        /// reads their endpoints.
        /// </summary>
        private readonly List<CurveAndVerticalSegment> _side = new List<CurveAndVerticalSegment>();
        /// <summary>
        /// Bottom lines from the overload that takes a trailing true flag, stored without beam or
        /// element. Only GetLowestPoint and GetHighestPoint read them, after CloseLines has joined
        /// consecutive lines.
        /// </summary>
        private readonly List<CurveAndBottomProfileSegment> _bottomZero = new List<CurveAndBottomProfileSegment>();
        /// <summary>
        /// Top counterpart of _bottomZero. GetHighestPoint joins these with CloseLines before
        /// reading their endpoints.
        /// </summary>
        private readonly List<CurveAndTopProfileSegment> _topZero = new List<CurveAndTopProfileSegment>();
        /// <summary>
        /// Filled only when the constructor is asked to include split studs. Every
        /// GetVerticalIntersections pass appends these after VerticalAndOpenings, so free nogging
        /// beams count as vertical members too.
        /// </summary>
        private readonly List<CurveAndVerticalSegment> _splitStuds = new List<CurveAndVerticalSegment>();

        /// <summary>
        /// Extension applied to both ends of a vertical beam line before intersecting it. Without
        /// it, a beam line that stops just short of the crossing curve would report no
        /// intersection.
        /// </summary>
        private double _standardLengthenDistance = 0.5;

        /// <summary>
        /// Holds studs and vertical opening segments, followed by horizontal opening segments that
        /// are appended after the side trimming. The opening identifiers from the profile tuples
        /// are carried into each record unchanged.
        /// </summary>
        public List<CurveAndVerticalSegment> VerticalAndOpenings { get; } = new List<CurveAndVerticalSegment>();
        /// <summary>
        /// Top profile lines together with their beams. During construction ShorthenLengthenTo may
        /// replace the curve of whichever top segment lies nearest a side curve.
        /// </summary>
        public List<CurveAndTopProfileSegment> Top { get; } = new List<CurveAndTopProfileSegment>();
        public List<CurveAndBottomProfileSegment> Bottom { get; } = new List<CurveAndBottomProfileSegment>();

        /// <summary>
        /// Steps run in a fixed order: side, bottom, top, verticals, zero bottom, zero top, side
        /// trimming, horizontals, split studs. Trimming needs Top and Bottom to be filled first.
        /// One outer catch wraps everything, so an exception part-way leaves the later lists empty
        /// without any signal.
        /// </summary>
        public CalculatedOuterProfile(OuterProfile profile, WallFramingManager frameManager, Document doc,
            XYZ frameStartToEndDir, TotalFrame frame, FrameDatumPlane profilePlane, NoggingBridgingMode applyBridging,
            bool takeAllWallEndStudsX = false, bool includeSplitedStuds = false, bool isSecondaryStudSystem = false,
            Predicate<EndFrameSegment> shouldBeToExternalWallEndStud = null)
        {
            _frameStartToEndDir = frameStartToEndDir;
            _doc = doc;

            try
            {
                if (profile.SideProfile.Count > 0)
                {
                    foreach (var s in profile.SideProfile)
                    {
                        // A segment connects to the external end stud when its own settings ask
                        // for it and bridging is Short, or when takeAllWallEndStudsX forces it.
                        // For example, the setting on with Long bridging and no force gives false,
                        // and the predicate is then consulted.
                        bool shouldThisBeToExternalWallEndStud = (
                                s.ConnectionConfig.MiscFrameEndSettings.ConnectNoggingToExternalFrameEndStud &&
                                applyBridging == NoggingBridgingMode.Short) || takeAllWallEndStudsX;

                        // The predicate is only asked when the rules above produced false, so it
                        // can add a connection but never remove one.
                        if (!shouldThisBeToExternalWallEndStud && shouldBeToExternalWallEndStud != null)
                        {
                            shouldThisBeToExternalWallEndStud = shouldBeToExternalWallEndStud(s);
                        }

                        // May return several curve/beam pairs for one side segment, and each pair
                        // is projected separately.
                        var l = TotalFrame.GetSideSegmentLineForNogingsNoBeams(profilePlane, s, doc, frameStartToEndDir, frame, shouldThisBeToExternalWallEndStud);

                        foreach (var seg in l)
                        {
                            var projected = ProjectCurveOnCenterPlane(profilePlane, seg);

                            // When a side segment splits into several lines that each carry a
                            // beam, each piece gets its own VerticalFrameSegment whose beam
                            // manager wraps only that beam. The piece then resolves to its own
                            // beam rather than the whole segment's. A single line, or a piece
                            // without a beam, keeps the original segment.
                            if (l.Count > 1 && projected.Item2 != null)
                            {
                                var customSegment = new VerticalFrameSegment(projected.Item1, 1, s.Side);
                                customSegment.ProfileCurve.FramingBeamsMngr =
                                    new FramingBeamsManager(new FramingBeam(projected.Item2, ""));

                                _side.Add(new CurveAndVerticalSegment(projected.Item1, customSegment, projected.Item2, null));
                            }
                            else
                            {
                                _side.Add(new CurveAndVerticalSegment(projected.Item1, s, projected.Item2, null));
                            }
                        }
                    }
                }

                foreach (var seg in profile.BottomProfile)
                {
                    // The out parameters supply the bottom beam and the element stored as the
                    // record's last field; the same pattern is used for the top profile below.
                    Bottom.Add(new CurveAndBottomProfileSegment(
                        TotalFrame.GetBottomSegmentLineForNoggingsNoBeams(out var bottomBeam, out var el, frameManager,
                            doc, seg, frame, profilePlane), seg,
                        bottomBeam, el));
                }

                foreach (var seg in profile.TopProfile)
                {
                    Top.Add(new CurveAndTopProfileSegment(
                        TotalFrame.GetTopSegmentLineForNoggingsNoBeams(frameManager, out var topBeam, out var el, doc,
                            seg, frame, profilePlane), seg,
                        topBeam, el));
                }

                foreach (var v in profile.VerticalsAndOpenings)
                {
                    // Ridge and vertical studs are handled identically. Each may yield several
                    // lines, and each line goes through ProjectCurveOnCenterPlane, which falls
                    // back to the unprojected curve when projection gives null.
                    if (v.Item1.TMP_TAG2 == StudType.RidgeStud.ToString())
                    {
                        var l = TotalFrame.GetStudLineForNogingsNoBeams(v.Item1, doc, frame, profilePlane);

                        foreach (var element in l)
                        {
                            var projected = ProjectCurveOnCenterPlane(profilePlane, element);
                            VerticalAndOpenings.Add(new CurveAndVerticalSegment(projected.Item1, v.Item1, projected.Item2, v.Item2, v.Item3));
                        }
                    }
                    else if (v.Item1.TMP_TAG2 == StudType.VerticalStud.ToString())
                    {
                        var l = TotalFrame.GetStudLineForNogingsNoBeams(v.Item1, doc, frame, profilePlane);

                        foreach (var element in l)
                        {
                            var projected = ProjectCurveOnCenterPlane(profilePlane, element);
                            VerticalAndOpenings.Add(new CurveAndVerticalSegment(projected.Item1, v.Item1, projected.Item2, v.Item2, v.Item3));
                        }
                    }
                    else
                    {
                        // Every other segment type yields one line. Unlike the stud branches, the
                        // result of PushCurveOnPlane is stored exactly as returned.
                        var segmentLine = TotalFrame.GetVerticalAndOpeningSegmentLineForNogingsNoBeams(out var el, v.Item1, doc,
                            frame, profilePlane);

                        if (profilePlane != null)
                        {
                            segmentLine = profilePlane.PushCurveOnPlane(segmentLine);
                        }

                        VerticalAndOpenings.Add(new CurveAndVerticalSegment(segmentLine, v.Item1, el, v.Item2, v.Item3));
                    }
                }

                // Recomputes the same bottom segments through the overload with a trailing true
                // flag. The stored records carry no beam or element and feed only the point
                // queries.
                foreach (var seg in profile.BottomProfile)
                {
                    _bottomZero.Add(new CurveAndBottomProfileSegment(
                        TotalFrame.GetBottomSegmentLineForNoggingsNoBeams(frameManager, doc, seg, frame, profilePlane,
                            true),
                        seg, null, null));
                }

                foreach (var seg in profile.TopProfile)
                {
                    _topZero.Add(new CurveAndTopProfileSegment(
                        TotalFrame.GetTopSegmentLineForNoggingsNoBeams(frameManager, doc, seg, frame, profilePlane,
                            true),
                        seg, null, null));
                }

                // Runs on a reversed copy, so the last side segment is trimmed first. Each trim
                // can replace the nearest top or bottom curve, so a later side curve that shares
                // that neighbour meets the already-modified line. The inner catch keeps a failure
                // here from skipping the horizontal openings and split studs.
                try
                {
                    var reversedSide = new List<CurveAndVerticalSegment>(_side);
                    reversedSide.Reverse();

                    foreach (var curve in reversedSide)
                    {
                        // The top is measured from the curve's end point (index 1) and the bottom
                        // from its start (index 0), so this matching relies on side curves running
                        // bottom to top.
                        curve.C = ShorthenLengthenTo(curve.C, Top);
                        curve.C = ShorthenLengthenTo(curve.C, Bottom, true);
                    }
                }
                catch
                {
                }

                // Horizontal openings are added only after trimming and never take part in it.
                // Their line comes from the same helper with the horizontal flag set and the
                // secondary stud system switch, and they carry no joined opening identifier.
                foreach (var opening in profile.HorizontalsAndOpenings)
                {
                    var l = TotalFrame.GetVerticalAndOpeningSegmentLineForNogingsNoBeams(out var el, opening.Item1, doc,
                        frame, profilePlane, true, isSecondaryStudSystem);
                    VerticalAndOpenings.Add(new CurveAndVerticalSegment(l, opening.Item1, el, opening.Item2, null));
                }

                if (includeSplitedStuds)
                {
                    try
                    {
                        // Each beam of each free nogging becomes a left-side vertical segment that
                        // shares the nogging's beam manager. The beam itself is kept as the
                        // generating element.
                        foreach (var horNogging in frame.VerticalFreeNoggingManager.Noggings2)
                        {
                            foreach (var bm in horNogging.GetAllBeams(doc))
                            {
                                var crvTmp = bm.GetLocationCurveCurve();
                                var vertSegment = new VerticalFrameSegment(crvTmp, 0, FrameSide.Left);
                                vertSegment.ProfileCurve.FramingBeamsMngr = horNogging.ProfileCurve.FramingBeamsMngr;
                                _splitStuds.Add(new CurveAndVerticalSegment(crvTmp, vertSegment, bm, null));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns a new pair with the pushed curve and the same instance. The original pair is
        /// returned unchanged when there is no plane or when the push yields null.
        /// </summary>
        private static Tuple<Curve, FamilyInstance> ProjectCurveOnCenterPlane(FrameDatumPlane profilePlane,
            Tuple<Curve, FamilyInstance> curve)
        {
            Curve curve1 = curve.Item1;


            if (profilePlane != null)
            {
                curve1 = profilePlane.PushCurveOnPlane(curve1);


                if (curve1 != null)
                {
                    return new Tuple<Curve, FamilyInstance>(curve1, curve.Item2);
                }
            }

            return curve;
        }

        /// <summary>
        /// Collects the first crossing of intersectionCurve with side, top and bottom curves and,
        /// if requested, vertical and opening curves. The results are ordered along sortDir, or
        /// along the datum plane's arc when one exists. Each point is kept inside its
        /// CurveAndSegmentInfo, and the bare tuple points are dropped from the result.
        /// </summary>
        public List<CurveAndSegmentInfo> GetIntersections(Curve intersectionCurve, bool includeOpenings,
            XYZ sortDir = null,
            FrameDatumPlane datumPlane = null)
        {
            var res = new List<CurveAndSegmentInfo>();
            try
            {
                var sideInt = new List<Tuple<XYZ, CurveAndSegmentInfo>>();
                foreach (var seg in _side)
                {
                    // Side curves are not tested for parallelism. A side curve with no crossing
                    // simply yields a null point and is skipped.
                    var p = seg.C.GetIntersectPointFirst(intersectionCurve);
                    if (p != null)
                    {
                        sideInt.Add(new Tuple<XYZ, CurveAndSegmentInfo>(p,
                            new CurveAndSegmentInfo(seg, new SegmentInfo(seg.Seg, null), p,
                                seg.ElementUsedToGenerateCurve)));
                    }
                }

                foreach (var seg in Top)
                {
                    // Top and bottom lines parallel to the query line are skipped, because
                    // parallel lines have no single crossing point to report.
                    if (!(intersectionCurve as Line).IsLinesParallel(seg.C as Line))
                    {
                        var p = seg.C.GetIntersectPointFirst(intersectionCurve);
                        if (p != null)
                        {
                            // Top and bottom entries build their SegmentInfo from the profile
                            // curve, UID and tag. Side entries instead wrap the whole segment with
                            // a null tag.
                            sideInt.Add(new Tuple<XYZ, CurveAndSegmentInfo>(p,
                                new CurveAndSegmentInfo(seg,
                                    new SegmentInfo(seg.Seg.ProfileCurve, seg.Seg.UID, seg.Seg.TMP_TAG), p,
                                    seg.ElementUsedToGenerateCurve)));
                        }
                    }
                }

                foreach (var seg in Bottom)
                {
                    if (!(intersectionCurve as Line).IsLinesParallel(seg.C as Line))
                    {
                        var p = seg.C.GetIntersectPointFirst(intersectionCurve);
                        if (p != null)
                        {
                            sideInt.Add(new Tuple<XYZ, CurveAndSegmentInfo>(p,
                                new CurveAndSegmentInfo(seg,
                                    new SegmentInfo(seg.Seg.ProfileCurve, seg.Seg.UID, seg.Seg.TMP_TAG), p,
                                    seg.ElementUsedToGenerateCurve)));
                        }
                    }
                }

                if (includeOpenings)
                {
                    foreach (var opening in VerticalAndOpenings)
                    {
                        var p = opening.C.GetIntersectPointFirst(intersectionCurve);
                        if (p != null)
                        {
                            // Opening entries also carry the opening and joined opening
                            // identifiers, so callers can tell which opening a crossing belongs
                            // to.
                            sideInt.Add(new Tuple<XYZ, CurveAndSegmentInfo>(p,
                                new CurveAndSegmentInfo(opening, new SegmentInfo(opening.Seg, opening.Tag), p,
                                    opening.ElementUsedToGenerateCurve, opening.OpeningUid, opening.JoinedOpeningUid)));
                        }
                    }
                }

                if (sortDir == null)
                {
                    sortDir = _frameStartToEndDir;
                }

                var comp = new TupleXYZCurveAndSegmentInfoByDirectionComparer(sortDir, _doc);
                sideInt.Sort(comp);

                // When the datum plane carries an arc, the list is sorted again with the arc
                // comparer, and this second ordering is the one returned.
                if (datumPlane != null && datumPlane.CurrentArc != null)
                {
                    var comp2 = new TupleXYZCurveAndSegmentInfoByArcComparer(datumPlane.CurrentArc, sortDir, _doc);
                    sideInt.Sort(comp2);
                }

                // res is assigned only here, so any earlier exception returns an empty list rather
                // than partial results.
                res = sideInt.Select(x => x.Item2).ToList();
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// Draws side, top, bottom and vertical curves into GLOBAL_SETTINGS.DocumentStatic rather
        /// than _doc. The zero-offset lists and the split studs are not drawn.
        /// </summary>
        public void Draw()
        {
            try
            {
                _side.ForEachExt((seg) => { DrawUtils.DrawCurve(GLOBAL_SETTINGS.DocumentStatic, seg.C); });
                Top.ForEachExt((seg) => { DrawUtils.DrawCurve(GLOBAL_SETTINGS.DocumentStatic, seg.C); });
                Bottom.ForEachExt((seg) => { DrawUtils.DrawCurve(GLOBAL_SETTINGS.DocumentStatic, seg.C); });
                VerticalAndOpenings.ForEachExt((seg) => { DrawUtils.DrawCurve(GLOBAL_SETTINGS.DocumentStatic, seg.C); });
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each top segment: crossings with side beams lengthened by 0.5 at both ends, then
        /// crossings with studs, openings and split studs via the default flags, which also
        /// lengthen by 0.5. Intersections use the beams' location lines, not the projected _side
        /// curves, and each list is sorted along the frame direction.
        /// </summary>
        public List<Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetTopIntersections()
        {
            var result = new List<Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var seg in Top)
                {
                    var itp = new Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(seg, new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                    // The entry is added before any crossing is found, so a top segment with no
                    // crossings still appears with an empty list.
                    result.Add(itp);
                    foreach (var vSeg in _side)
                    {
                        try
                        {
                            // A side segment without beams throws here, and only that segment is
                            // skipped by the inner catch.
                            Curve line = vSeg.Seg.GetAllBeams(_doc)
                                .FirstOrDefault().GetLocationCurveCurve();

                            line = CurveUtils.LengthenLine(line as Line, _standardLengthenDistance, _standardLengthenDistance);

                            var p = seg.C.GetIntersectPointFirst(line);
                            if (p != null)
                            {

                                itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                            }
                        }
                        catch
                        {
                        }
                    }

                    GetVerticalIntersections(seg.C, itp.Item2);
                    itp.Item2.Sort(vertAndOppDirComparer);
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Same pattern as GetTopIntersections, but against the most top beam of each top cover
        /// plate segment. The plate's CurveFacePlane is stored as the record's element, and all
        /// vertical lines are lengthened by 1.5 instead of 0.5.
        /// </summary>
        public List<Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetTopCoverIntersections(TotalFrame frame, Document doc)
        {
            var result = new List<Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var topCovers = new List<CurveAndTopProfileSegment>();
                foreach (var cover in frame.GetTopCoverPlateSegments())
                {
                    foreach (var segBm in TotalFrameUtils.GetSegmentMostTopBeam(doc, cover))
                    {
                        if (segBm != null)
                        {
                            topCovers.Add(new CurveAndTopProfileSegment(segBm.GetLocationCurveCurve(), cover, segBm,
                                cover.CurveFacePlane));
                        }
                    }
                }

                // Three times the standard extension, giving 1.5. The later lengthenBiggerDistance
                // call uses the same 1.5 on studs.
                var extendDist = 0.5 * 3;

                var comp = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var seg in topCovers)
                {
                    var itp = new Tuple<CurveAndTopProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(seg,
                        new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                    result.Add(itp);
                    foreach (var vSeg in _side)
                    {
                        try
                        {
                            Curve line = vSeg.Seg.GetAllBeams(_doc)
                                .FirstOrDefault().GetLocationCurveCurve();

                            line = CurveUtils.LengthenLine(line as Line, extendDist, extendDist);

                            var p = seg.C.GetIntersectPointFirst(line);
                            if (p != null)
                            {
                                itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                            }
                        }
                        catch
                        {
                        }
                    }

                    // With getMostTopBeam false and lengthenBiggerDistance true, the stud lines
                    // are also lengthened by 1.5 at each end.
                    GetVerticalIntersections(seg.C, itp.Item2, getMostTopBeam: false, lengthenBiggerDistance: true);
                    itp.Item2.Sort(comp);
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Mirror of GetTopCoverIntersections for bottom pad segments. Each pad is still
        /// represented by the beam returned by GetSegmentMostTopBeam, and the same 1.5 extensions
        /// apply.
        /// </summary>
        public List<Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetBottomPadIntersections(TotalFrame frame, Document doc)
        {
            var result = new List<Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var bottomPads = new List<CurveAndBottomProfileSegment>();
                foreach (var cover in frame.GetBottomPadSegments())
                {
                    foreach (var segBm in TotalFrameUtils.GetSegmentMostTopBeam(doc, cover))
                    {
                        if (segBm != null)
                        {
                            bottomPads.Add(new CurveAndBottomProfileSegment(segBm.GetLocationCurveCurve(), cover, segBm,
                                cover.CurveFacePlane));
                        }
                    }
                }

                var extendDist = 0.5 * 3;

                var comp = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var seg in bottomPads)
                {
                    var itp = new Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(seg,
                        new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                    result.Add(itp);
                    foreach (var vSeg in _side)
                    {
                        try
                        {
                            Curve line = vSeg.Seg.GetAllBeams(_doc)
                                .FirstOrDefault().GetLocationCurveCurve();

                            line = CurveUtils.LengthenLine(line as Line, extendDist, extendDist);

                            var p = seg.C.GetIntersectPointFirst(line);
                            if (p != null)
                            {
                                itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                            }
                        }
                        catch
                        {
                        }
                    }

                    GetVerticalIntersections(seg.C, itp.Item2, getMostTopBeam: false, lengthenBiggerDistance: true);
                    itp.Item2.Sort(comp);
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Appends hits from VerticalAndOpenings first and then from _splitStuds, using the same
        /// flags for both. It never sorts, so every caller sorts the combined list afterwards.
        /// </summary>
        private void GetVerticalIntersections(Curve intersectCurve, List<Tuple<XYZ, CurveAndVerticalSegment>> intersections, bool getMostTopBeam = false,
            bool lengthenBiggerDistance = false, bool headerLogic = false)
        {
            GetVerticalIntersections(VerticalAndOpenings, intersectCurve, intersections, getMostTopBeam,
                lengthenBiggerDistance, headerLogic);
            GetVerticalIntersections(_splitStuds, intersectCurve, intersections, getMostTopBeam, lengthenBiggerDistance,
                headerLogic);
        }

        /// <summary>
        /// Extension per end: with headerLogic, bigger plus mostTop gives 0.5, bigger alone 1.5,
        /// mostTop alone 0.5 and neither 0.1. Without headerLogic, bigger gives 1.5, mostTop alone
        /// 0.1 and neither 0.5. For example, a sill queried with getMostTopBeam true and default
        /// flags lengthens each stud by 0.1.
        /// </summary>
        private void GetVerticalIntersections(List<CurveAndVerticalSegment> verticalSegments, Curve intersectCurve,
            List<Tuple<XYZ, CurveAndVerticalSegment>> intersections, bool getMostTopBeam = false, bool lengthenBiggerDistance = false,
            bool headerLogic = false)
        {
            foreach (var s3 in verticalSegments)
            {
                try
                {
                    // Only the segment's first beam is used. A segment with no beams throws, and
                    // the per-segment catch skips it.
                    Curve line = s3.Seg.GetAllBeams(_doc)
                        .FirstOrDefault().GetLocationCurveCurve();


                    if (headerLogic)
                    {
                        if (lengthenBiggerDistance)
                        {
                            if (getMostTopBeam)
                            {
                                line = CurveUtils.LengthenLine(line as Line,
                                    _standardLengthenDistance, _standardLengthenDistance);
                            }
                            else
                            {
                                line = CurveUtils.LengthenLine(line as Line,
                                    1.5, 1.5);
                            }
                        }
                        else
                        {
                            if (getMostTopBeam)
                            {
                                line = CurveUtils.LengthenLine(line as Line,
                                    _standardLengthenDistance, _standardLengthenDistance);
                            }
                            else
                            {
                                line = CurveUtils.LengthenLine(line as Line,
                                    0.1, 0.1);
                            }
                        }
                    }
                    else
                    {
                        if (lengthenBiggerDistance)
                        {
                            line = CurveUtils.LengthenLine(line as Line, 1.5, 1.5);
                        }
                        else
                        {
                            if (getMostTopBeam)
                            {
                                line = CurveUtils.LengthenLine(line as Line, 0.1, 0.1);
                            }
                            else
                            {
                                line = CurveUtils.LengthenLine(line as Line, _standardLengthenDistance,
                                    _standardLengthenDistance);
                            }
                        }
                    }

                    // Only the first crossing point is recorded, so a stud that meets the curve
                    // twice contributes one entry.
                    var p = intersectCurve.GetIntersectPointFirst(line);
                    if (p != null)
                    {
                        intersections.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, s3));
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs two independent passes, over opening sills and then over the bottom segments of
        /// opening sill frames, and appends both into one result. getMostTopBeam selects which sill
        /// beam is used and also picks the stud extension length in GetVerticalIntersections.
        /// </summary>
        public List<Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetSillIntersections(TotalFrame totalWallFrame, Document doc, bool getMostTopBeam = false,
                bool lengthenBiggerDistance = false)
        {
            var result = new List<Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var opSill in totalWallFrame.GetAllOpeningSils())
                {
                    try
                    {
                        FamilyInstance fi = null;
                        // When getMostTopBeam is true the beam comes from GetMostBottomSillBeam
                        // with its flag set; otherwise it comes from GetMostTopSillBeam.
                        if (getMostTopBeam)
                        {
                            fi = opSill.GetMostBottomSillBeam(doc, true);
                        }
                        else
                        {
                            fi = opSill.GetMostTopSillBeam(doc);
                        }

                        var line = fi.GetLocationCurveCurve();
                        // The record keeps the sill's BottomSegment and the chosen beam, so later
                        // code can reach both the beam and its segment.
                        var itp = new Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(
                            new CurveAndFrameOpeningSegment(line, opSill.BottomSegment, fi),
                            new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                        result.Add(itp);

                        GetVerticalIntersections(line, itp.Item2, getMostTopBeam, lengthenBiggerDistance);
                        itp.Item2.Sort(vertAndOppDirComparer);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            // A separate try block, so sill frames are still processed even if the whole first
            // pass fails.
            try
            {
                var vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var opSillFrame in totalWallFrame.GetAllOpeningSillFrames())
                {
                    try
                    {
                        // The foreach casts each returned segment to BottomProfileSegment. A
                        // segment of another type throws, and the per-frame catch then drops the
                        // rest of that frame.
                        foreach (BottomProfileSegment bottomSeg in opSillFrame.GetAllSegments(true))
                        {
                            FamilyInstance fi = null;
                            // getMostTopBeam picks the last beam of the segment; otherwise the
                            // first beam is used.
                            if (getMostTopBeam)
                            {
                                fi = bottomSeg.GetAllBeams(doc).LastOrDefault();
                            }
                            else
                            {
                                fi = bottomSeg.GetAllBeams(doc).FirstOrDefault();
                            }

                            var line = fi.GetLocationCurveCurve();
                            var itp = new Tuple<CurveAndFrameOpeningSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(
                                new CurveAndFrameOpeningSegment(line, bottomSeg, fi),
                                new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                            result.Add(itp);

                            GetVerticalIntersections(line, itp.Item2, getMostTopBeam, lengthenBiggerDistance);

                            itp.Item2.Sort(vertAndOppDirComparer);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// The stud type chooses between top support headers and ordinary headers. Both branches
        /// then pick the beam the same way: the last header beam with its flag set when
        /// getMostTopBeam is true, else the first. With the default getMostTopBeam true and no
        /// bigger distance, studs are lengthened by 0.1.
        /// </summary>
        public List<Tuple<FamilyInstance, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetHeaderIntersections(TotalFrame totalWallFrame, Document doc, StudType headerStudType,
                    bool getMostTopBeam = true, bool lengthenBiggerDistance = false)
        {
            var res = new List<Tuple<FamilyInstance, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                List<OpeningHeader> headerList;
                if (headerStudType == StudType.TopSupportHeaderStud)
                {
                    headerList = totalWallFrame.GetAllOpeningTopSupportHeaders();
                }
                else
                {
                    headerList = totalWallFrame.GetAllOpeningHeaders();
                }

                foreach (var opHeader in headerList)
                {
                    try
                    {
                        // A failure for one header only drops that header, because of the catch
                        // around each iteration.
                        if (headerStudType == StudType.TopSupportHeaderStud)
                        {
                            FamilyInstance hb = null;
                            if (getMostTopBeam)
                            {
                                hb = opHeader.GetLastHeaderBeam(doc, true);
                            }
                            else
                            {
                                hb = opHeader.GetFirstHeaderBeam(doc);
                            }

                            GetHeaderIntersections(getMostTopBeam, hb,
                                res, vertAndOppDirComparer, lengthenBiggerDistance);
                        }
                        else
                        {
                            FamilyInstance hb = null;
                            if (getMostTopBeam)
                            {
                                hb = opHeader.GetLastHeaderBeam(doc, true);
                            }
                            else
                            {
                                hb = opHeader.GetFirstHeaderBeam(doc);
                            }

                            GetHeaderIntersections(getMostTopBeam, hb, res, vertAndOppDirComparer,
                                lengthenBiggerDistance);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return res;
        }

        /// <summary>
        /// The entry is added to the shared result before intersecting, so a header with no stud
        /// crossings still appears with an empty list. headerLogic is not passed, so the non-header
        /// extension table applies.
        /// </summary>
        private void GetHeaderIntersections(bool getMostTopBeam, FamilyInstance headerBeam,
            List<Tuple<FamilyInstance, List<Tuple<XYZ, CurveAndVerticalSegment>>>> headerIntersections,
            TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer xyzDirComparer,
            bool lengthenBiggerDistance = false)
        {
            var itp = new Tuple<FamilyInstance, List<Tuple<XYZ, CurveAndVerticalSegment>>>(headerBeam,
                new List<Tuple<XYZ, CurveAndVerticalSegment>>());
            headerIntersections.Add(itp);


            Curve line = headerBeam.GetLocationCurveCurve();

            GetVerticalIntersections(line, itp.Item2, getMostTopBeam, lengthenBiggerDistance);

            itp.Item2.Sort(xyzDirComparer);
        }

        /// <summary>
        /// Mirror of GetTopIntersections over Bottom: 0.5 extensions for side beams and studs,
        /// sorted along the frame direction.
        /// </summary>
        public List<Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetBottomIntersections()
        {
            var result = new List<Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var seg in Bottom)
                {
                    var itp =
                        new Tuple<CurveAndBottomProfileSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(seg,
                            new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                    result.Add(itp);
                    foreach (var vSeg in _side)
                    {
                        try
                        {
                            Curve line = vSeg.Seg.GetAllBeams(_doc)
                                .FirstOrDefault().GetLocationCurveCurve();

                            line = CurveUtils.LengthenLine(line as Line,
                                _standardLengthenDistance, _standardLengthenDistance);

                            var p = seg.C.GetIntersectPointFirst(line);
                            if (p != null)
                            {
                                itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                            }
                        }
                        catch
                        {
                        }
                    }

                    GetVerticalIntersections(seg.C, itp.Item2);
                    itp.Item2.Sort(vertAndOppDirComparer);
                }
            }
            catch
            {
            }


            return result;
        }

        /// <summary>
        /// Intersects the first beam of each nogging, rather than any profile curve, with side
        /// beams and studs. A nogging without beams throws after its entry was added, so it appears
        /// with an empty list.
        /// </summary>
        public List<Tuple<HorizontalFrameSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetNoggingsIntersections(List<HorizontalFrameSegment> noggings)
        {
            var res = new List<Tuple<HorizontalFrameSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var vertAndOppDirComparer = new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                foreach (var hs in noggings)
                {
                    try
                    {
                        var itp =
                            new Tuple<HorizontalFrameSegment, List<Tuple<XYZ, CurveAndVerticalSegment>>>(hs,
                                new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                        res.Add(itp);

                        var crvNog = hs.GetAllBeams(_doc).FirstOrDefault().GetLocationCurveCurve();

                        foreach (var vSeg in _side)
                        {
                            try
                            {
                                Curve line = vSeg.Seg.GetAllBeams(_doc)
                                    .FirstOrDefault().GetLocationCurveCurve();

                                line = CurveUtils.LengthenLine(line as Line,
                                    _standardLengthenDistance, _standardLengthenDistance);

                                // Side beam lines are lengthened by the standard 0.5, matching the
                                // default extension used for studs just below.
                                var p = crvNog.GetIntersectPointFirst(line);
                                if (p != null)
                                {
                                    itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                                }
                            }
                            catch
                            {
                            }
                        }

                        GetVerticalIntersections(crvNog, itp.Item2);
                        itp.Item2.Sort(vertAndOppDirComparer);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }


            return res;
        }

        /// <summary>
        /// Creates one entry per beam of each horizontal additional element that has a created
        /// segment and profile curve. Each entry is keyed by the beam together with its create
        /// data. A frame without an additional elements manager yields an empty list.
        /// </summary>
        public List<Tuple<Tuple<FamilyInstance, AdditionalElementCreateData>, List<Tuple<XYZ, CurveAndVerticalSegment>>>>
            GetAddhorIntersections(TotalFrame totalWallFrame, Document doc)
        {
            var result = new List<Tuple<Tuple<FamilyInstance, AdditionalElementCreateData>, List<Tuple<XYZ, CurveAndVerticalSegment>>>>();
            try
            {
                var vertAndOppDirComparer =
                    new TupleXYZVerticalCurveAndSegmentInfoByDirectionComparer(_frameStartToEndDir, _doc);
                if (totalWallFrame.AdditionalElementsManager != null)
                {
                    foreach (var addHorMngr in totalWallFrame.AdditionalElementsManager.GetAllHorizontal())
                    {
                        try
                        {
                            if (addHorMngr.CreatedSegment != null && addHorMngr.CreatedSegment.ProfileCurve != null)
                            {
                                var beams = addHorMngr.CreatedSegment.GetAllBeams(doc);
                                foreach (var beam in beams)
                                {
                                    var itp = new Tuple<Tuple<FamilyInstance, AdditionalElementCreateData>,
                                        List<Tuple<XYZ, CurveAndVerticalSegment>>>(
                                        new Tuple<FamilyInstance, AdditionalElementCreateData>(beam, addHorMngr),
                                        new List<Tuple<XYZ, CurveAndVerticalSegment>>());
                                    result.Add(itp);


                                    Curve line = beam.GetLocationCurveCurve();
                                    foreach (var vSeg in _side)
                                    {
                                        try
                                        {
                                            Curve lineVert = vSeg.Seg.GetAllBeams(_doc)
                                                .FirstOrDefault().GetLocationCurveCurve();

                                            lineVert = CurveUtils.LengthenLine(lineVert as Line,
                                                _standardLengthenDistance, _standardLengthenDistance);

                                            // The additional beam's location line is used
                                            // unextended; only the side beam lines are lengthened.
                                            var p = line.GetIntersectPointFirst(lineVert);
                                            if (p != null)
                                            {
                                                itp.Item2.Add(new Tuple<XYZ, CurveAndVerticalSegment>(p, vSeg));
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    GetVerticalIntersections(line, itp.Item2);
                                    itp.Item2.Sort(vertAndOppDirComparer);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }


        /// <summary>
        /// Joins the zero-offset bottom lines, gathers all their endpoints, sorts them along the
        /// given direction and returns the first. No points makes First throw, so XYZ.Zero is
        /// returned. The joining permanently rewrites _bottomZero.
        /// </summary>
        public XYZ GetLowestPoint(Document doc, XYZ frameBottomToTopDirection)
        {
            try
            {
                CloseLines(_bottomZero);


                // The first point after sorting along this direction is taken. GetHighestPoint
                // uses the negated direction to reach the opposite end.
                var comp = new XYZ_ByDirectionComparer(frameBottomToTopDirection);

                var pts = new List<XYZ>();

                foreach (var csw in _bottomZero)
                {
                    // Curves that came back null are skipped, so only real endpoints take part in
                    // the sort.
                    if (csw.C != null)
                    {
                        var start = CurveUtils.GetEndPoint(csw.C, 0);
                        var end = CurveUtils.GetEndPoint(csw.C, 1);

                        pts.Add(start);
                        pts.Add(end);
                    }
                }


                pts.Sort(comp);

                return pts.First();
            }
            catch
            {
            }

            return XYZ.Zero;
        }

        /// <summary>
        /// Walks consecutive pairs and trims or extends both lines to the crossing of their
        /// unbounded versions. For (0,0)-(4,0) and (5,1)-(5,6), the crossing is (5,0), giving
        /// (0,0)-(5,0) and (5,0)-(5,6). The last line is not joined back to the first.
        /// </summary>
        private void CloseLines<T>(List<T> list)
            where T : CurveAndSegmentBase
        {
            try
            {
                for (int i = 0; i < list.Count - 1; i++)
                {
                    var c1 = CurveUtils.MakeUnbound(list[i].C);
                    var c2 = CurveUtils.MakeUnbound(list[i + 1].C);

                    // The next iteration reads list[i + 1] after it has already been rewritten
                    // here, so each join builds on the previous one. Any curve is replaced by a
                    // straight bound line.
                    var intersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(c1, c2);
                    if (intersectionPoint != null)
                    {
                        list[i].C = LineUtils.NewLineBound(CurveUtils.GetEndPoint(list[i].C, 0), intersectionPoint);
                        list[i + 1].C = LineUtils.NewLineBound(intersectionPoint, CurveUtils.GetEndPoint(list[i + 1].C, 1));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Joins the zero-offset top lines, then ranks the endpoints of side, zero top and zero
        /// bottom curves against the negated direction and returns the first. Bottom and side
        /// points are included, so the result still exists when the top lists are empty.
        /// </summary>
        public XYZ GetHighestPoint(Document doc, XYZ frameBottomToTopDirection)
        {
            try
            {
                CloseLines(_topZero);

                var comp = new XYZ_ByDirectionComparer(frameBottomToTopDirection.Negate());

                var pts = new List<XYZ>();
                // The inner catch lets whatever points were gathered before a failure still be
                // sorted and used.
                try
                {
                    foreach (var csw in _side)
                    {
                        if (csw.C != null)
                        {
                            var start = CurveUtils.GetEndPoint(csw.C, 0);
                            var end = CurveUtils.GetEndPoint(csw.C, 1);

                            pts.Add(start);
                            pts.Add(end);
                        }
                    }

                    foreach (var csw in _topZero)
                    {
                        if (csw.C != null)
                        {
                            var start = CurveUtils.GetEndPoint(csw.C, 0);
                            var end = CurveUtils.GetEndPoint(csw.C, 1);

                            pts.Add(start);
                            pts.Add(end);
                        }
                    }

                    foreach (var csw in _bottomZero)
                    {
                        if (csw.C != null)
                        {
                            var start = CurveUtils.GetEndPoint(csw.C, 0);
                            var end = CurveUtils.GetEndPoint(csw.C, 1);

                            pts.Add(start);
                            pts.Add(end);
                        }
                    }
                }
                catch
                {
                }

                pts.Sort(comp);

                return pts.First();
            }
            catch
            {
            }

            return XYZ.Zero;
        }


        /// <summary>
        /// Finds the toSegments entry whose nearer endpoint lies closest to the curve's measure
        /// point, which is end 1 for tops and end 0 for bottoms. It meets the two lines at their
        /// unbounded crossing p, moves that end of the curve to p, and rebuilds the neighbour from
        /// p to its farther end. On any failure the curve is returned unchanged.
        /// </summary>
        private Curve ShorthenLengthenTo<T>(Curve curve, List<T> toSegments, bool shorthenLengthenBottom = false)
            where T : CurveAndSegmentBase
        {
            var res = curve;
            try
            {
                int searchFromEndPoint = 1;
                if (shorthenLengthenBottom)
                {
                    searchFromEndPoint = 0;
                }

                // The measure point is the same for every candidate, and each candidate's distance
                // is the smaller of its two endpoint distances. An empty list makes First throw,
                // which leaves the curve untouched.
                var t = toSegments.Select(o => new { o, start = CurveUtils.GetEndPoint(o.C, 0) })
                    .Select(cst => new { cst, end = CurveUtils.GetEndPoint(cst.o.C, 1) })
                    .Select(csw => new { csw, measurePoint = CurveUtils.GetEndPoint(curve, searchFromEndPoint) })
                    .Select(csz => new { csz, distance = Math.Min(csz.measurePoint.DistanceTo(csz.csw.cst.start), csz.measurePoint.DistanceTo(csz.csw.end)) })
                    .OrderBy(a => a.distance).Select(a => a.csz.csw.cst.o);

                var nearest = t.First();
                // A nearest curve that is not a Line gives null here, and the resulting exception
                // also leaves the curve unchanged.
                var line = nearest.C as Line;

                var l1 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(line, 0), line.GetVectorOfCurve());
                var l2 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(curve, 0), curve.GetVectorOfCurve());

                // Parallel lines give no point, and then neither curve changes.
                var p = IntersectionUtils.GetIntersectPointFirst(l1, l2);
                if (p != null)
                {


                    // For a side curve (0,0,0)-(0,0,9) and a top line (-0.2,0,10)-(5,0,10), p is
                    // (0,0,10). The side curve becomes (0,0,0)-(0,0,10), extended up to the top
                    // line.
                    if (shorthenLengthenBottom)
                    {
                        res = LineUtils.NewLineBound(p, CurveUtils.GetEndPoint(curve, 1));
                    }
                    else
                    {
                        res = LineUtils.NewLineBound(CurveUtils.GetEndPoint(curve, 0), p);
                    }

                    var l1Start = CurveUtils.GetEndPoint(line, 0);
                    var l1End = CurveUtils.GetEndPoint(line, 1);
                    // In the same example p is 0.2 from the top line's start and 5 from its end,
                    // so the top becomes (0,0,10)-(5,0,10), trimmed back to the side curve.
                    if (p.DistanceTo(l1Start) < p.DistanceTo(l1End))
                    {
                        line = LineUtils.NewLineBound(p, l1End);
                    }
                    else
                    {
                        line = LineUtils.NewLineBound(p, l1Start);
                    }

                    // The rebuilt line always starts at p, so it is re-oriented along the frame
                    // direction before being stored.
                    line = line.MakeLineGoDirection(_frameStartToEndDir);


                    // Writes into the shared Top or Bottom record, so later side curves and every
                    // later query see the trimmed line.
                    nearest.C = line;
                }
            }
            catch
            {
            }

            return res;
        }
    }
}
