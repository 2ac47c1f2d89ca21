/*
 * Locates framing members of a TotalFrame by UID by walking its frame openings. The public
 * searches build lazy sequences of managers from the private collectors, scan them in a fixed
 * order and return the first match, so later managers are not enumerated once a hit is found.
 * Cripple stud searches try the CrippleStudManagers of each opening, and of its joined opening,
 * before the ridge cripple managers of the header or sill frame. A null frame, or one without
 * openings, yields empty sequences and a null result.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.Search
{
    public static class FrameSearchExtensions
    {
        /// <summary>
        /// Searches in Bottom Cripples for the VerticalFrameSegment by UID
        /// </summary>
        /// <param name="studUid"></param>
        /// <returns></returns>
        public static VerticalFrameSegment SearchBottomCrippleStuds(this TotalFrame frame, string studUid)
        {
            // Bottom cripple managers are searched before ridge cripples, so a UID present in both
            // resolves to the CrippleStudManager entry.
            var crippleManagers = GetAllBottomCrippleManagers(frame);
            VerticalFrameSegment result = SearchCrippleManagerStuds(crippleManagers, studUid);
            if (result == null)
            {
                // Only reached on a miss; the sill frame's ridge cripples are the fallback, read
                // through its TopCripleRidges property.
                var crippleRidgeManagers = GetAllBottomCrippleRidgeManagers(frame);
                result = SearchCrippleRidgeManagerStuds(crippleRidgeManagers, studUid);
            }
            return result;
        }

        /// <summary>
        /// Searches in Top Cripples for the VerticalFrameSegment by UID
        /// </summary>
        /// <param name="studUid"></param>
        /// <returns></returns>
        public static VerticalFrameSegment SearchTopCrippleStuds(this TotalFrame frame, string studUid)
        {
            var crippleManagers = GetAllTopCrippleManagers(frame);
            VerticalFrameSegment result = SearchCrippleManagerStuds(crippleManagers, studUid);
            if (result == null)
            {
                // Fallback to the header frame's ridge cripples, used only when no top cripple
                // manager holds the UID.
                var crippleRidgeManagers = GetAllTopCrippleRidgeManagers(frame);
                result = SearchCrippleRidgeManagerStuds(crippleRidgeManagers, studUid);
            }
            return result;
        }

        private static VerticalFrameSegment SearchCrippleManagerStuds(IEnumerable<CrippleStudManager> crippleManagers, string studUid)
        {
            foreach (var manager in crippleManagers)
            {
                // Managers are tried in the order the collector yields them: each opening's own
                // manager, then its joined opening's managers; the first non-null hit ends both
                // the loop and the lazy enumeration.
                var result = TotalFrameUtils.SearchStudManagerByBeamUid(manager, studUid);
                if (result != null) { return result; }
            }
            return null;
        }

        private static VerticalFrameSegment SearchCrippleRidgeManagerStuds(IEnumerable<TopRidgeCrippleManager> crippleRidgeManagers, string studUid)
        {
            foreach (var manager in crippleRidgeManagers)
            {
                // A ridge cripple matches when the UID is among the beams of its profile curve's
                // framing beams manager; the cripple segment itself is returned, not the beam.
                var curCrip = manager.CrippleRidges.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                if (curCrip != null) { return curCrip; }
            }
            return null;
        }

        /// <summary>
        /// Returns a list of top cripple managers
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<CrippleStudManager> GetAllTopCrippleManagers(this TotalFrame frame)
        {
            // Because this is an iterator, nothing runs until the caller enumerates; a null frame
            // or one without openings simply yields nothing.
            if(frame != null && frame.HasFrameOpenings())
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening != null)
                    {
                        // The opening's own manager is yielded only when set, ahead of any
                        // managers of its joined opening.
                        if(fOpening.TopCrippleStudsManager != null) { yield return fOpening.TopCrippleStudsManager; }
                        // Joined openings carry their own list of top cripple managers; these are
                        // yielded after the opening's own one, and a null list is skipped.
                        if (fOpening.IsJoinedOpening())
                        {
                            if (fOpening.JoinedOpening.TopCrippleManagers != null)
                            {
                                foreach (var topCrippleManager in fOpening.JoinedOpening.TopCrippleManagers)
                                { yield return topCrippleManager; }
                            }
                        }
                    }
                }
            }
        }

        private static IEnumerable<TopRidgeCrippleManager> GetAllTopCrippleRidgeManagers(this TotalFrame frame)
        {
            if (frame != null && frame.HasFrameOpenings())
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening != null)
                    {
                        // Both the header frame and its ridge manager must exist; openings lacking
                        // either contribute nothing.
                        if(fOpening.HeaderFrame != null && fOpening.HeaderFrame.TopCripleRidges != null)
                        { yield return fOpening.HeaderFrame.TopCripleRidges; }
                    }
                }
            }
        }

        private static IEnumerable<TopRidgeCrippleManager> GetAllBottomCrippleRidgeManagers(this TotalFrame frame)
        {
            if (frame != null && frame.HasFrameOpenings())
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening != null)
                    {
                        // Bottom ridge cripples come from the sill frame, held in a property named
                        // TopCripleRidges just as on the header frame.
                        if (fOpening.SillFrame != null && fOpening.SillFrame.TopCripleRidges != null)
                        { yield return fOpening.SillFrame.TopCripleRidges; }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of bottom cripple managers
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<CrippleStudManager> GetAllBottomCrippleManagers(this TotalFrame frame)
        {
            if (frame != null && frame.HasFrameOpenings())
            {
                foreach (FrameOpening fOpening in frame.FrameOpenings)
                {
                    if (fOpening != null)
                    {
                        // The opening's own bottom manager is yielded only when set, before those
                        // of a joined opening.
                        if(fOpening.BottomCrippleStudsManager != null) { yield return fOpening.BottomCrippleStudsManager; }
                        if(fOpening.IsJoinedOpening())
                        {
                            if(fOpening.JoinedOpening.BottomCrippleManagers != null)
                            {
                                foreach(var bottomCrippleStudManager in fOpening.JoinedOpening.BottomCrippleManagers)
                                { yield return bottomCrippleStudManager; }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of all cripple managers from a frame
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<CrippleStudManager> GetAllCrippleManagers(this TotalFrame frame)
        {
            // Top managers come first, then bottom; both sequences are deferred, so the openings
            // are walked once per collector when the result is enumerated.
            return GetAllTopCrippleManagers(frame).Concat(GetAllBottomCrippleManagers(frame));
        }

        public static ProfileSegment SearchTopBottomSegment(this TotalFrame frame, string segmentUid)
        {
            ProfileSegment res = null;

            // Segments are looked up in a fixed order: bottom profile, bottom pads, top profile,
            // top cover plates, and the first UID match is returned. The null-conditional
            // operators let a null frame, or a null pad or cover plate list, fall through to a
            // null result.
            res = frame?.SearchBottomProfileSegment(segmentUid);
            if (res != null) { return res; }

            res = frame?.GetBottomPadSegments()?.Find(seg => seg.UID == segmentUid);
            if (res != null) { return res; }

            res = frame?.SearchTopProfileSegment(segmentUid);
            if (res != null) { return res; }

            res = frame?.GetTopCoverPlateSegments()?.Find(seg => seg.UID == segmentUid);
            if (res != null) { return res; }

            // Reached only when all four lookups miss, so res is null here.
            return res;
        }
    }
}
