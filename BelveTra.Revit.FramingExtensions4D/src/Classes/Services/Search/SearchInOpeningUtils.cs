/*
 * Extension methods on TotalFrame that find, from a beam uid string, the vertical frame segment in
 * one of the frame's openings that holds that beam. Depending on the overload, they also report
 * the opening and the custom connection of the stud manager that matched. Each search walks
 * FrameOpenings in order and returns on the first match, so a uid present in two openings resolves
 * to the earlier one. The out values start as null, and each search runs inside a catch-all. An
 * exception ends the search quietly and returns whatever the segment variable held at that moment.
 * The shorter overloads all forward to a fuller one and discard the out values they do not expose.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using System.Linq;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.Search
{
    public static class SearchInOpeningUtils
    {
        /// <summary>
        /// Same search as the overload below, with the found opening discarded.
        /// </summary>
        public static VerticalFrameSegment SearchTrimmerStuds(this TotalFrame frame, string studUid, bool onlyJoinedOpening = false, bool includeJoinedOpeningMostLeftRightTrimmerManagers = true)
        {
            return SearchTrimmerStuds(frame, studUid, out FrameOpening _, onlyJoinedOpening, includeJoinedOpeningMostLeftRightTrimmerManagers);
        }

        /// <summary>
        /// Only considers openings that have trimmers or are joined; onlyJoinedOpening narrows this
        /// to joined openings. The include flag is passed straight to GetAllTrimmerStudSegments,
        /// and it decides whether a joined opening's outermost left and right trimmer managers are
        /// searched.
        /// </summary>
        public static VerticalFrameSegment SearchTrimmerStuds(this TotalFrame frame, string studUid, out FrameOpening foundOpening, bool onlyJoinedOpening = false, bool includeJoinedOpeningMostLeftRightTrimmerManagers = true)
        {
            VerticalFrameSegment verticalFrame = null;
            foundOpening = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        if (opening != null && (opening.HasTrimmers() || opening.IsJoinedOpening()))
                        {
                            if (onlyJoinedOpening)
                            {
                                if (!opening.IsJoinedOpening())
                                    continue;
                            }

                            // Segments that fail VerticalFrameSegment.HasFramingBeams are dropped
                            // before their FramingBeamsMngr is asked whether it holds the uid.
                            verticalFrame = opening.GetAllTrimmerStudSegments(includeJoinedOpeningMostLeftRightTrimmerManagers).Where(VerticalFrameSegment.HasFramingBeams).FirstOrDefault(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                            if (verticalFrame != null)
                            {
                                foundOpening = opening;
                                return verticalFrame;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return verticalFrame;
        }

        /// <summary>
        /// Uses the same opening selection as SearchTrimmerStuds but searches manager by manager
        /// through TotalFrameUtils.SearchStudManagerByBeamUid. That call also reports which side
        /// matched, and the side picks the custom connection from the manager's CustomTrimmerType.
        /// </summary>
        public static VerticalFrameSegment SearchTrimmerStudsByBeamUid(this TotalFrame frame, string studUid,
            out FrameOpening foundOpening, out CustomConnectionBase customConnection, bool onlyJoinedOpening = false, bool includeJoinedOpeningMostLeftRightTrimmerManagers = true)
        {
            customConnection = null;
            VerticalFrameSegment verticalFrame = null;
            foundOpening = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        // Reset for each opening so a side reported by an earlier opening is not
                        // reused.
                        bool isLeft = false;
                        if (opening != null && (opening.HasTrimmers() || opening.IsJoinedOpening()))
                        {
                            if (onlyJoinedOpening)
                            {
                                if (!opening.IsJoinedOpening())
                                    continue;
                            }
                            foreach (SingleTrimmerStudManager manager in opening.GetAllTrimmerManagers(includeJoinedOpeningMostLeftRightTrimmerManagers))
                            {
                                verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(manager, studUid, out isLeft);
                                if (verticalFrame != null)
                                {
                                    // The null-conditionals leave customConnection null when the
                                    // manager has no custom trimmer type, while the segment is
                                    // still returned.
                                    customConnection = manager?.CustomTrimmerType?.GetCustomConnection(isLeft);
                                    foundOpening = opening;

                                    return verticalFrame;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return verticalFrame;
        }

        /// <summary>
        /// Searches only joined openings, checking the left outermost trimmer manager before the
        /// right one. The opening reported is the iterated opening that owns JoinedOpening.
        /// </summary>
        public static VerticalFrameSegment SearchJoinedOpeningMostLeftRightTrimmerStuds(this TotalFrame frame,
            string studUid, out FrameOpening foundOpening)
        {
            VerticalFrameSegment verticalFrame = null;
            foundOpening = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        if (opening != null && (opening.IsJoinedOpening()))
                        {
                            verticalFrame = opening.JoinedOpening.LeftTrimmerManager.GetAllSegments().Where(VerticalFrameSegment.HasFramingBeams).FirstOrDefault(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                            if(verticalFrame == null)
                            {
                                verticalFrame = opening.JoinedOpening.RightTrimmerManager.GetAllSegments().Where(VerticalFrameSegment.HasFramingBeams).FirstOrDefault(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                            }
                            if (verticalFrame != null)
                            {
                                foundOpening = opening;
                                return verticalFrame;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return verticalFrame;
        }

        public static VerticalFrameSegment SearchKingStudsByBeamUid(this TotalFrame frame, string studUid, bool onlyJoinedOpening = false)
        {
            return SearchKingStudsByBeamUid(frame, studUid, out FrameOpening _, onlyJoinedOpening);
        }

        public static VerticalFrameSegment SearchKingStudsByBeamUid(this TotalFrame frame, string studUid, out CustomConnectionBase customConnection, 
            bool onlyJoinedOpening = false)
        {
            return SearchKingStudsByBeamUid(frame, studUid, out _, out customConnection, onlyJoinedOpening);
        }

        public static VerticalFrameSegment SearchKingStudsByBeamUid(this TotalFrame frame, string studUid, 
            out FrameOpening foundOpening, bool onlyJoinedOpening = false)
        {
            return SearchKingStudsByBeamUid(frame, studUid, out foundOpening, out _, onlyJoinedOpening);
        }


        /// <summary>
        /// For each opening the order is fixed. First come a joined opening's left king manager and
        /// then its right one. After that comes the opening's own KingStudsManager, which is
        /// skipped for non-joined openings when onlyJoinedOpening is set.
        /// </summary>
        public static VerticalFrameSegment SearchKingStudsByBeamUid(this TotalFrame frame, string studUid, 
            out FrameOpening foundOpening, out CustomConnectionBase customConnection, bool onlyJoinedOpening = false)
        {
            customConnection = null;
            VerticalFrameSegment verticalFrame = null;
            foundOpening = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        bool isLeft = false;
                        // The joined-king lookups run before the onlyJoinedOpening filter. They
                        // only apply to joined openings, so that filter can only skip the
                        // opening's own kings.
                        if (opening.IsJoinedOpening())
                        {
                            verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(opening.JoinedOpening.LeftKingManager, studUid, out isLeft);
                            if (verticalFrame != null)
                            {
                                customConnection = opening?.JoinedOpening?.LeftKingManager?.CustomKingType?.GetCustomConnection(isLeft);
                                // A match in the joined kings reports the leftmost opening of the
                                // join, not the opening being iterated. The right-king branch
                                // likewise reports the rightmost opening.
                                foundOpening = opening.JoinedOpening.GetMostLeftOpening();
                                return verticalFrame;
                            }

                            verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(opening.JoinedOpening.RightKingManager, studUid, out isLeft);
                            if (verticalFrame != null)
                            {
                                customConnection = opening?.JoinedOpening?.RightKingManager?.CustomKingType?.GetCustomConnection(isLeft);
                                foundOpening = opening.JoinedOpening.GetMostRightOpening();
                                return verticalFrame;
                            }
                        }

                        if (onlyJoinedOpening)
                        {
                            if (!opening.IsJoinedOpening())
                                continue;
                        }

                        if (opening?.KingStudsManager != null)
                        {
                            verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(opening.KingStudsManager, studUid, out isLeft);
                            if (verticalFrame != null)
                            {
                                // For the opening's own kings, the connection comes from
                                // OpeningSettings.CustomKingType rather than from the manager.
                                customConnection = opening?.OpeningSettings?.CustomKingType?.GetCustomConnection(isLeft);
                                foundOpening = opening;
                                return verticalFrame;
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return verticalFrame;
        }

        /// <summary>
        /// Checks each opening's own BottomTrimmerStudsManager first and then every bottom trimmer
        /// manager of a joined opening. No opening is reported.
        /// </summary>
        public static VerticalFrameSegment SearchBottomTrimmerStuds(this TotalFrame frame, string studUid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            VerticalFrameSegment verticalFrame = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        if (opening != null)
                        {
                            bool isLeft = false;
                            if(opening.BottomTrimmerStudsManager != null)
                            {
                                verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(opening.BottomTrimmerStudsManager, studUid, out isLeft);
                                if (verticalFrame != null)
                                {
                                    customConnection = opening?.OpeningSettings?.CustomBottomTrimmerType?.GetCustomConnection(isLeft);
                                    return verticalFrame;
                                }
                            }

                            if (opening.IsJoinedOpening())
                            {
                                foreach (var manager in opening.JoinedOpening.BottomTrimmerManagers)
                                {
                                    verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(manager, studUid, out isLeft);
                                    if (verticalFrame != null)
                                    {
                                        // For joined-opening bottom trimmers, the manager's
                                        // CustomTrimmerType itself becomes the connection, and the
                                        // matched side is not used.
                                        customConnection = manager?.CustomTrimmerType;
                                        return verticalFrame;
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            catch
            {
            }

            return verticalFrame;
        }

        /// <summary>
        /// Follows the same order as SearchBottomTrimmerStuds. The opening's own top trimmers are
        /// searched only when HasValidTopTrimmers holds, and then the joined opening's
        /// TopTrimmerManagers are searched. In both cases the connection is chosen by the matched
        /// side.
        /// </summary>
        public static VerticalFrameSegment SearchTopTrimmerStuds(this TotalFrame frame, string studUid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            VerticalFrameSegment verticalFrame = null;
            try
            {
                if (frame != null && frame.HasFrameOpenings())
                {
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        if (opening != null)
                        {
                            bool isLeft = false;
                            if(opening.HasValidTopTrimmers())
                            {
                                verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(opening.TopTrimmerStudsManager, studUid, out isLeft);
                                if (verticalFrame != null)
                                {
                                    customConnection = opening?.OpeningSettings?.CustomTopTrimmerType?.GetCustomConnection(isLeft);
                                    return verticalFrame;
                                }
                            }

                            if (opening.IsJoinedOpening())
                            {
                                foreach (TopTrimmerStudManagerWithCustomBlock manager in opening.JoinedOpening.TopTrimmerManagers)
                                {
                                    verticalFrame = TotalFrameUtils.SearchStudManagerByBeamUid(manager, studUid, out isLeft);
                                    if (verticalFrame != null)
                                    {
                                        customConnection = manager?.CustomTopTrimmerType.GetCustomConnection(isLeft);
                                        return verticalFrame;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }

            return verticalFrame;
        }
    }
}
