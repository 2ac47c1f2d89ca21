/*
 * Gathers the wall frame's vertical members (studs, optional additional studs, kings, ridge
 * segments of top and bottom profile nodes, side segments, T-join beams, and cripple and trimmer
 * studs of openings) into one list, sorted with a comparer built from the wall's start-to-end
 * direction. A second method filters that list and pairs each segment with its offset from the
 * first one. Most sources pass through TotalFrameUtils.AddSeparateSegments with a tag naming their
 * origin. Additional-stud and T-join beams are instead wrapped directly as new segments.
 * Exceptions are swallowed, so callers get a possibly partial list instead of an error. The
 * remaining members only forward to updater, frame-end and reflection helpers with this frame as
 * the subject.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;

using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Castle.Core.Internal;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{
    public partial class TotalFrame
    {
        /// <summary>
        /// The studs and additional studs (no kings or trimmers) from the wall start to its end, each with its distance
        /// from the first one along the wall; filter, when given, keeps only the segments it
        /// accepts.
        /// </summary>
        public List<Tuple<VerticalFrameSegment, double>> GetStudAndAdditionalStudSegmentsSortedFromStart(Document doc,
            Predicate<VerticalFrameSegment> filter = null, bool addTJoins = true, bool addOpeningStuds = false, bool includeSegmentsWithNoBeams = false)
        {
            // The wall direction is the axis along which offsets are measured below; it is read
            // once and reused for every segment.
            XYZ startToEndDir = CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            // Kings and a fresh framing manager are turned off and additional studs turned on.
            // Entries with no ProfileCurve are dropped before the filter runs, so the filter never
            // sees a null curve.
            var segments = GetVerticalSegmentsSortedFromStart(doc, addTJoins, addOpeningStuds, includeSegmentsWithNoBeams, false, false, true)
                .Where(x => x?.ProfileCurve != null && (filter == null || filter(x))).ToList();
            // With nothing left after filtering, an empty list is returned; a new list also keeps
            // the later segments[0] access from failing.
            if (!segments.Any())
                return new List<Tuple<VerticalFrameSegment, double>>();

            // The first segment after sorting is the reference point, so its own distance is
            // always 0.
            XYZ first = segments[0].ProfileCurve.GetStartPoint();
            // Distance is the start-point difference projected on the wall direction. For example,
            // first at (0,0,0), direction (1,0,0), another start at (2.5,0.3,0):
            // (2.5,0.3,0)·(1,0,0) = 2.5, and the 0.3 sideways offset is ignored.
            return segments.Select(x => new Tuple<VerticalFrameSegment, double>(x, (x.ProfileCurve.GetStartPoint() - first).DotProduct(startToEndDir))).ToList();
        }

        /// <summary>
        /// The values of every property of this frame, at any depth, that are of the given type.
        /// </summary>
        public List<T> FindPropertiesOfType<T>() where T : class
        {
            // Passes this frame as the root object, so the search covers this frame's own property
            // graph.
            return BelveTra.ElementUtils.ReflectionUtils.ReflectionUtils.FindPropertiesOfType<T>(this);
        }

        public bool AllowTJoin(List<Split.SegmentSplitInfo> gapByTJoiner, Utils.WallAndInteger wai, WallFramingManager framingManager)
        {
            // Forwards to FramingUpdater.AllowTJoin with this frame as its first argument; the
            // answer comes entirely from that method.
            return Framing.Update.FramingUpdater.AllowTJoin(this, gapByTJoiner, wai, framingManager);
        }

        public void FlipFsplitedJoinsIfNeeded(Document doc)
        {
            // Forwards to FrameEndsCalculator with this frame and the document; any change happens
            // there.
            Framing.FrameEnds.FrameEndsCalculator.FlipFsplitedJoinsIfNeeded(this, doc);
        }

        /// <summary>
        /// Each flag switches one source of segments on or off. initalizeNewFramingManager decides
        /// whether beam-derived segments get their own manager or reuse their parent's.
        /// includeSegmentsWithNoBeams is passed to every AddSeparateSegments call and also controls
        /// whether T-join center segments are added.
        /// </summary>
        public List<VerticalFrameSegment> GetVerticalSegmentsSortedFromStart(Document doc,
            bool addTJoins = true,
            bool addOpeningStuds = false,
            bool includeSegmentsWithNoBeams = false,
            bool includeKings = true,
            bool initalizeNewFramingManager = false,
            bool includeAdditionalStuds = false)
        {
            // Created before the try so that whatever was collected before an exception is still
            // returned.
            var verticalSegments = new List<VerticalFrameSegment>();

            try
            {
                // This direction is handed to every AddSeparateSegments call and to the comparer
                // used for the final sort.
                XYZ startToEndDir = CommonWallFrameInfo.StartToEndDirection.GetXYZ();

                // Regular studs come first. They carry an empty tag, so later code can tell them
                // from kings, sides, cripples and trimmers by TMP_TAG.
                this.GetStudSegments(true)
                    .ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                    string.Empty, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));

                //Include additional studs
                if (AdditionalElementsManager?.Vertical != null & includeAdditionalStuds)
                {
                    // The non-short-circuit & evaluates both operands, but no exception is
                    // possible: a null manager yields a null Vertical and the test is false. The
                    // block runs only when both conditions hold.
                    foreach (var additionalStud in AdditionalElementsManager.Vertical)
                    {
                        // Additional studs whose CreatedSegment is null are skipped entirely.
                        if (additionalStud?.CreatedSegment != null)
                        {
                            //Generate beam segments
                            int i = 0;

                            // i numbers only the non-null beams of this stud. Together with
                            // TMP_TAG3 holding the parent UID, TMP_TAG2 identifies each
                            // beam-derived segment.
                            foreach (var additionalStudBeam in additionalStud.CreatedSegment.GetAllBeams(doc))
                            {
                                if (additionalStudBeam != null)
                                {
                                    // Each beam becomes its own segment from the beam's location
                                    // curve, with 0 and FrameSide.Left as fixed constructor
                                    // arguments.
                                    var seg = new VerticalFrameSegment(additionalStudBeam.GetLocationCurveCurve(), 0, Frame.FrameSide.Left);
                                    seg.TMP_TAG = "AdditionalStud";
                                    seg.TMP_TAG2 = i++.ToString();
                                    seg.TMP_TAG3 = additionalStud.CreatedSegment.UID;

                                    if (initalizeNewFramingManager)
                                    {
                                        // A new manager holding just this beam.
                                        seg.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(additionalStudBeam, ""));
                                    }
                                    else
                                    {
                                        // The parent segment's manager is assigned instead, so all
                                        // beams of one additional stud point at the same manager.
                                        seg.ProfileCurve.FramingBeamsMngr = additionalStud.CreatedSegment.ProfileCurve.FramingBeamsMngr;
                                    }

                                    verticalSegments.Add(seg);
                                }
                            }

                            // Besides its beam segments, each additional stud also adds one
                            // segment for its whole profile curve carrying the stud's UID. Unlike
                            // T-join center segments, this does not depend on
                            // includeSegmentsWithNoBeams.
                            verticalSegments.Add(new VerticalFrameSegment(additionalStud.CreatedSegment.ProfileCurve.GetCurve(), 0, Frame.FrameSide.Left)
                            {
                                UID = additionalStud.CreatedSegment.UID
                            });
                        }
                    }
                }

                //Include Kings:
                if (includeKings)
                {
                    // Every returned segment, trimmers included, is added with the king tag.
                    var kings = this.GetAllOpeningsKingAndTrimmerSegments();

                    // A null result is skipped, so a frame with no openings adds no kings.
                    if (kings != null)
                    {
                        kings.ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                            GLOBAL_PARAMETERS.TMP_KING_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                    }
                }

                //Include profile nodes:
                if (TopProfileNodes != null && TopProfileNodes.Count > 0)
                {
                    // Only a node's Ridge is added, with an empty tag; nodes without a ridge add
                    // nothing.
                    foreach (TopProfileNode node in TopProfileNodes)
                    {
                        if (node.Ridge != null)
                        {
                            TotalFrameUtils.AddSeparateSegments(node.Ridge, ref verticalSegments, doc, startToEndDir,
                            string.Empty, false, initalizeNewFramingManager, includeSegmentsWithNoBeams);
                        }
                    }
                }
                // Bottom nodes are handled exactly like top nodes, one Ridge segment per node that
                // has one.
                if (BottomProfileNodes != null && BottomProfileNodes.Count > 0)
                {
                    foreach (BottomProfileNode node in BottomProfileNodes)
                    {
                        if (node.Ridge != null)
                        {
                            TotalFrameUtils.AddSeparateSegments(node.Ridge, ref verticalSegments, doc, startToEndDir,
                            string.Empty, false, initalizeNewFramingManager, includeSegmentsWithNoBeams);
                        }
                    }
                }

                //Include sides
                if (SideSegments != null)
                {
                    // This writes the side tag onto the frame's own SideSegments objects, so they
                    // keep TMP_SIDE_TAG after the method returns, not only inside the result.
                    SideSegments.ForEach(x => x.TMP_TAG = GLOBAL_PARAMETERS.TMP_SIDE_TAG);
                    SideSegments.ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                    GLOBAL_PARAMETERS.TMP_SIDE_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                }

                #region TJoins

                // The T-join block has its own catch. A failure on one T-join stops the remaining
                // T-joins but lets opening studs and the sort still run.
                try
                {
                    if (addTJoins)
                    {
                        if (TJoinsManger != null && TJoinsManger.TJoins != null)
                        {
                            foreach (var tJoin in TJoinsManger.TJoins)
                            {
                                if (tJoin?.CenterSegment != null)
                                {
                                    // The center segment's beams are queried from the document, so
                                    // the T-join members reflect current model beams.
                                    var beams = tJoin.CenterSegment.GetAllBeams(doc);

                                    if (beams.Any())
                                    {
                                        int i = 0;

                                        foreach (var otherBeam in beams)
                                        {
                                            if (otherBeam != null)
                                            {
                                                // Only beams passing IsVectorsEqualAnySide against
                                                // the wall direction become segments; i counts only
                                                // those, so their TMP_TAG2 values stay consecutive.
                                                if (otherBeam.FacingOrientation.IsVectorsEqualAnySide(startToEndDir))
                                                {
                                                    // Built the same way as additional-stud beams:
                                                    // location curve, offset 0, left side.
                                                    var seg = new VerticalFrameSegment(otherBeam.GetLocationCurveCurve(), 0, Frame.FrameSide.Left);

                                                    seg.TMP_TAG = GLOBAL_PARAMETERS.TMP_TJOIN_TAG;
                                                    seg.TMP_TAG2 = i++.ToString();
                                                    seg.TMP_TAG3 = tJoin.CenterSegment.UID;

                                                    if (initalizeNewFramingManager)
                                                    {
                                                        seg.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(new FramingBeam(otherBeam, ""));
                                                    }
                                                    else
                                                    {
                                                        // Without a fresh manager, every beam segment of
                                                        // this T-join reuses the center segment's manager.
                                                        seg.ProfileCurve.FramingBeamsMngr = tJoin.CenterSegment.ProfileCurve.FramingBeamsMngr;
                                                    }

                                                    verticalSegments.Add(seg);
                                                }
                                            }
                                        }
                                    }

                                    // The center segment itself is added only under this flag,
                                    // whether or not any of its beams were added above.
                                    if (includeSegmentsWithNoBeams)
                                    {
                                        verticalSegments.Add(tJoin.CenterSegment);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                #endregion TJoins

                #region Opening studs

                // This catch covers the whole opening loop. A null FrameOpenings, for example,
                // ends up here and adds no opening studs.
                try
                {
                    if (addOpeningStuds)
                    {
                        foreach (var opening in FrameOpenings)
                        {
                            #region Cripple studs

                            // Each of the four stud kinds per opening has its own try. A failure
                            // in bottom cripples still lets top cripples and trimmers of the same
                            // opening be added.
                            try
                            {
                                //Add simple openings
                                if (opening.BottomCrippleStudsManager != null)
                                {
                                    // Studs from the opening's own manager.
                                    opening.BottomCrippleStudsManager.GetAllSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_BOTTOM_CRIPPLE_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));

                                }

                                //Add from joined openings
                                if (opening.IsJoinedOpening())
                                {
                                    // For a joined opening, its cripples are added as well, with
                                    // the same tag, in addition to the opening's own.
                                    opening.JoinedOpening.GetAllBottomCrippleSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_BOTTOM_CRIPPLE_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                //Add simple openings
                                if (opening.TopCrippleStudsManager != null)
                                {
                                    // Same pattern for top cripples, tagged as top cripples.
                                    opening.TopCrippleStudsManager.GetAllSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }

                                //Add from joined openings
                                if (opening.IsJoinedOpening())
                                {
                                    // Joined openings contribute their top cripples as well.
                                    opening.JoinedOpening.GetAllTopCrippleSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_TOP_CRIPPLE_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }
                            }
                            catch
                            {
                            }

                            #endregion Cripple studs

                            #region Trimmers

                            try
                            {
                                //Add simple openings
                                if (opening.HasTopTrimmers())
                                {
                                    // Top trimmers are guarded by HasTopTrimmers() rather than a
                                    // null check on the manager.
                                    opening.TopTrimmerStudsManager.GetAllSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_TOP_TRIMMER_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }

                                //Add from joined openings
                                if (opening.IsJoinedOpening())
                                {
                                    // Joined-opening top trimmers are added under the same
                                    // top-trimmer tag.
                                    opening.JoinedOpening.GetAllTopTrimmerSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_TOP_TRIMMER_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }
                            }
                            catch
                            {
                            }

                            try
                            {
                                //Add simple openings
                                if (opening.BottomTrimmerStudsManager != null)
                                {
                                    // Bottom trimmers follow the same pattern as bottom cripples,
                                    // guarded by a null check on their manager.
                                    opening.BottomTrimmerStudsManager.GetAllSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_BOTTOM_TRIMMER_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }

                                //Add from joined openings
                                if (opening.IsJoinedOpening())
                                {
                                    // Last source collected; the joined opening's bottom trimmers.
                                    opening.JoinedOpening.GetAllBottomTrimmerSegments().
                                    ForEach(x => TotalFrameUtils.AddSeparateSegments(x, ref verticalSegments, doc, startToEndDir,
                                    GLOBAL_PARAMETERS.TMP_BOTTOM_TRIMMER_TAG, false, initalizeNewFramingManager, includeSegmentsWithNoBeams));
                                }
                            }
                            catch
                            {
                            }

                            #endregion Trimmers
                        }
                    }
                }
                catch
                {
                }

                #endregion Opening studs

                // Final order is decided only by this comparer, built from the wall direction and
                // the document, not by the order segments were added. List.Sort is not stable, so
                // segments the comparer rates equal may come out in any order.
                var c = new VerticalFrameSegmentByDirectionComparer(startToEndDir, doc);
                // The sort sits inside the outer try. If an earlier step throws past the inner
                // catches, the list is returned unsorted, in collection order.
                verticalSegments.Sort(c);
            }
            catch
            {
            }

            // Never null; at worst empty or partial when an exception was swallowed.
            return verticalSegments;
        }
    }
}
