/*
 * Finds which part of a TotalFrame owns a given beam UID and returns that framing segment.
 * Vertical lookups also return a StudType classification and the CustomConnectionBase block that
 * applies to it. Each low-level search walks one collection of the frame, such as side segments,
 * stud groups, nogging managers, additional or external elements, opening studs, cripples, ridges,
 * T-joins, plates, pads or bracing, and asks the ProfileCurve's FramingBeamsMngr whether it holds
 * the UID. FindVerticalSegmentByBeamUid and SearchAnyHorizontalStud chain these searches in a
 * fixed priority order and stop at the first hit, and FindAnySegmentByBeamUid tries the vertical
 * chain before the horizontal one. Exceptions are swallowed throughout, so a lookup that throws
 * usually surfaces as null. Several hits come back as a new VerticalFrameSegment that carries only
 * the UID, not as the stored segment.
 */
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.AdditionalVerticalBlock;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.External;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;
using System;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.BraceGroups;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Services.Search
{
    /// <summary>
    /// Stateless extension methods over TotalFrame. Nothing is cached between calls, so every call
    /// rescans the frame's collections from the start, and the cost grows with the number of
    /// segments searched before the match.
    /// </summary>
    public static class SegmentsInFameExtensions
    {
        /// <summary>
        /// Поиск segmentа фрейма по UID балки
        /// </summary>
        /// <returns>null - если stud не пренадлежит текущему фрейму</returns>
        public static VerticalFrameSegment FindVerticalSegmentByBeamUid(this TotalFrame frame, string studUid)
        {
            // A null UID returns null before any collection is walked. The deeper overloads have
            // no such guard and pass the UID on to the individual searches, many of which return
            // null for null or whitespace themselves.
            if (studUid == null)
                return null;
            // Delegates to the StudType overload and discards the classification, keeping only the
            // segment.
            return frame.FindVerticalSegmentByBeamUid(studUid, out var tmp);
        }
        /// <summary>
        /// Поиск segmentа фрейма по UID балки
        /// </summary>
        /// <param name="studUid"></param>
        /// <returns>null - если stud не пренадлежит текущему фрейму</returns>
        public static VerticalFrameSegment FindVerticalSegmentByBeamUid(this TotalFrame frame, string studUid, out StudType studType) 
        {
            // Delegates to the full overload and discards the connection block, keeping only the
            // segment and its StudType.
            return frame.FindVerticalSegmentByBeamUid(studUid, out studType, out var tmp);
        }
        /// <summary>
        /// The order of the checks below decides the classification when a UID could sit in more
        /// than one collection. Wall-end studs win over ordinary studs, then come noggings,
        /// additional elements, king, trimmer and cripple studs, ridges, T-joins and finally the
        /// middle stud. Moving a block changes which StudType and connection callers see for such a
        /// UID.
        /// </summary>
        public static VerticalFrameSegment FindVerticalSegmentByBeamUid(this TotalFrame frame, string studUid, out StudType studType, out CustomConnectionBase customConnection )
        {
            // The out values start as INVALID and null, so a UID that matches nothing leaves the
            // caller with INVALID, a null connection and a null result.
            studType = StudType.INVALID;
            VerticalFrameSegment result = null;
            customConnection = null;

            try
            {
                //если это правый или левый сегмент
                result = frame.SearchWallEndStudByBeamUid(studUid);
                if (result != null)
                {
                    studType = StudType.WallEndStud;
                    // SearchWallEndStudByBeamUid casts every side segment to EndFrameSegment while
                    // iterating, so a non-null result is an EndFrameSegment. The connection is
                    // null when that segment has no ConnectionConfig or no CustomConnection.
                    customConnection = (result as EndFrameSegment)?.ConnectionConfig?.CustomConnection;
                    return result;
                }

                //иначе проверяем обычную стойку
                result = frame.SearchVerticalStud(studUid);
                if (result != null)
                {
                    studType = StudType.VerticalStud;
                    customConnection = frame.GetStudBlock();
                    return result;
                }

                //ищем в нобках фрейма
                var horizontalFrameSegment = frame.SearchVerticalNoggingsByBeamUid(studUid, out var foundInManager);
                if (horizontalFrameSegment != null)
                {
                    studType = StudType.VerticalNoggingStud;
                    // The match is a HorizontalFrameSegment, so it is returned as a new
                    // VerticalFrameSegment that carries only the UID. Callers get no ProfileCurve
                    // or geometry from this result.
                    result = new VerticalFrameSegment();
                    result.UID = horizontalFrameSegment.UID;
                    customConnection = foundInManager?.Settings?.Block?.Block;
                    return result;
                }

                //ищем в вертикальных свободных нобках фрейма
                var freeNoggingSegment = frame.SearchVerticalFreeNoggingsByBeamUid(studUid);

                if (freeNoggingSegment != null)
                {
                    studType = StudType.VerticalFreeNoggingStud;
                    result = new VerticalFrameSegment();
                    result.UID = freeNoggingSegment.UID;
                    customConnection = frame?.VerticalFreeNoggingManager?.Settings?.Block?.Block;
                    return result;
                }

                //теперь дополнительные вертикальные элементы
                result = frame.SearchAdditionalVerticalStud(studUid, out customConnection);
                if (result != null)
                {
                    // Additional vertical studs are classified as VerticalStud, the same as
                    // ordinary studs. Only the connection block, taken from the element's
                    // settings, tells them apart.
                    studType = StudType.VerticalStud;
                    return result;
                }

                // Additional vertical blocks are also reported as VerticalStud, with the
                // connection taken from the block's settings.
                result = frame.SearchAdditionalVerticalBlockStud(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.VerticalStud;
                    return result;
                }

                // Support studs get their own type, VerAdditionalElementStud. Like the two
                // searches above, the result carries only the UID.
                result = frame.SearchAdditionalVerticalSupportStud(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.VerAdditionalElementStud;
                    return result;
                }

                //в рамке
                result = frame.SearchKingStudsByBeamUid(studUid, out customConnection, false);
                if (result != null)
                {
                    studType = StudType.KingStud;
                    return result;
                }

                // The opening out value, op, is not used. Only the segment and its connection
                // matter for this classification.
                result = frame.SearchTrimmerStudsByBeamUid(studUid, out var op, out customConnection, false, true);
                if (result != null)
                {
                    studType = StudType.TrimmerStud;
                    return result;
                }

                result = frame.SearchTopTrimmerStuds(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.TopTrimmerStud;
                    return result;
                }

                result = frame.SearchBottomTrimmerStuds(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.BottomTrimmerStud;
                    return result;
                }

                // The cripple searches return no connection. Both cripple cases therefore fall
                // back to the block in the frame's DefaultVerticalStudsInfo.
                result = frame.SearchTopCrippleStuds(studUid);
                if (result != null)
                {
                    customConnection = frame?.DefaultFrameInfo?.DefaultVerticalStudsInfo.Block;
                    studType = StudType.TopCrippleStud;
                    return result;
                }

                result = frame.SearchBottomCrippleStuds(studUid);
                if (result != null)
                {
                    customConnection = frame?.DefaultFrameInfo?.DefaultVerticalStudsInfo.Block;
                    studType = StudType.BottomCripleStud;
                    return result;
                }

                // Top and bottom ridge studs share the RidgeStud type. The connection is picked
                // from RidgeSettings by the ridge's type.
                result = frame.SearchTopRidgeStudsByBeamUid(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.RidgeStud;
                    return result;
                }

                result = frame.SearchBottomRidgeStudsByBeamUid(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.RidgeStud;
                    return result;
                }

                // T-join center segments are checked near the end, so a UID that also sits in a
                // stud group is classified as VerticalStud first.
                result = frame.SearchTJoinStuds(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.TJoinStud;
                    return result;
                }

                // The frame's single middle stud is the last candidate. It is classified as
                // VerticalStud, with the connection taken from the middle-stud ridge settings.
                result = frame.SearchMiddleStudByBeamUid(studUid, out customConnection);
                if (result != null)
                {
                    studType = StudType.VerticalStud;
                    return result;
                }
            }
            catch
            {
            }
            // Reached when no search matched, in which case the result is null, or after an
            // exception was swallowed. In the second case the result and the out values keep
            // whatever had been assigned before the throw.
            return result;
        }

        /// <summary>
        /// Поиск segmentа фрейма по UID балки
        /// </summary>
        public static bool IsAnyPlateStud(this TotalFrame frame, string studUid)
        {
            // True only when the beam lies on a plate or pad. Noggings, openings and bracing are
            // not counted here.
            var innerSearchResult = frame.SearchAnyPlateSegment(studUid);
            return innerSearchResult != null;
        }

        /// <summary>
        /// The searches run in this order: top plate, top pad, bottom plate, bottom pad. The first
        /// segment whose ProfileCurve holds the UID is returned. The bottom searches also cover
        /// uncut segments.
        /// </summary>
        public static ProfileSegment SearchAnyPlateSegment(this TotalFrame frame, string studUid)
        {
            //top
            var innerSearchResult = frame.SearchTopProfileSegmentForRealBeam(studUid);
            if (innerSearchResult != null)
            {
                return innerSearchResult;
            }
            innerSearchResult = frame.SearchTopPadSegmentForRealBeam(studUid);
            if (innerSearchResult != null)
            {
                return innerSearchResult;
            }
            //bot
            innerSearchResult = frame.SearchBottomProfileSegmentForRealBeam(studUid);
            if (innerSearchResult != null)
            {
                return innerSearchResult;
            }
            innerSearchResult = frame.SearchBottomPadSegmentForRealBeam(studUid);
            // The bottom pad search is the last candidate, so its result, which may be null, is
            // returned as it is.
            return innerSearchResult;
        }

        /// <summary>
        /// Returns the same segment as the StudType overload and discards the classification.
        /// </summary>
        public static VerticalFrameSegment SearchAnyHorizontalStud(this TotalFrame frame, string studUid, Document doc)
        {
            return frame.SearchAnyHorizontalStud(studUid, out var tmpStudType);
        }

        /// <summary>
        /// Поиск segmentа фрейма по UID балки
        /// </summary>
        /// <param name="studUid"></param>
        /// <returns>null - если stud не пренадлежит текущему фрейму</returns>
        public static VerticalFrameSegment SearchAnyHorizontalStud(this TotalFrame frame, string studUid, out StudType studType)
        {
            studType = StudType.INVALID;
            VerticalFrameSegment result = null;

            //фрейм
            try
            {
                //если это проем
                var openingSegment = frame.SearchOpeningHorizontalStudByBeamUid(studUid, out studType);
                if (openingSegment != null)
                {
                    // The result is built from the found segment through the VerticalFrameSegment
                    // constructor. The UID is also set explicitly, so the result always carries
                    // the found segment's UID.
                    result = new VerticalFrameSegment(openingSegment)
                    {
                        UID = openingSegment.UID
                    };
                    return result;
                }

                // Searches the nogging managers selected by the first flag of GetNoggingManagers.
                // Cut openings are checked separately in the next step.
                var noggingSegment = frame.SearchNoggingsByBeamUid(studUid);
                if (noggingSegment != null)
                {
                    studType = StudType.NoggingStud;
                    result = new VerticalFrameSegment(noggingSegment)
                    {
                        UID = noggingSegment.UID
                    };
                    return result;
                }

                // Cut openings come from the managers selected by the third flag. They are tried
                // only after ordinary noggings missed.
                var cutOpeningSegment = frame.SearchCutOpeningsByBeamUid(studUid);
                if (cutOpeningSegment != null)
                {
                    studType = StudType.CutOpeningStud;
                    result = new VerticalFrameSegment(cutOpeningSegment)
                    {
                        UID = cutOpeningSegment.UID
                    };
                    return result;
                }

                //sp
                var topProfileSegment = frame.SearchTopProfileSegmentForRealBeam(studUid);
                if (topProfileSegment != null)
                {
                    studType = StudType.TopStud;
                    result = new VerticalFrameSegment(topProfileSegment)
                    {
                        UID = topProfileSegment.UID
                    };
                    return result;
                }

                // A top pad match is also reported as TopStud, so callers cannot tell plate from
                // pad by the type alone.
                var topPadSegment = frame.SearchTopPadSegmentForRealBeam(studUid);
                if (topPadSegment != null)
                {
                    studType = StudType.TopStud;
                    result = new VerticalFrameSegment(topPadSegment)
                    {
                        UID = topPadSegment.UID
                    };
                    return result;
                }

                //sn
                var bottomProfileSegment = frame.SearchBottomProfileSegmentForRealBeam(studUid);
                if (bottomProfileSegment != null)
                {
                    studType = StudType.BottomStud;
                    result = new VerticalFrameSegment(bottomProfileSegment)
                    {
                        UID = bottomProfileSegment.UID
                    };
                    return result;
                }

                // Bottom pad matches share BottomStud with bottom plate matches.
                var bottomPadSegment = frame.SearchBottomPadSegmentForRealBeam(studUid);
                if (bottomPadSegment != null)
                {
                    studType = StudType.BottomStud;
                    result = new VerticalFrameSegment(bottomPadSegment)
                    {
                        UID = bottomPadSegment.UID
                    };
                    return result;
                }

                // Single braces from BracingManager are checked before the braces in brace groups.
                var bracingSegment = frame.SearchBracingBeams(studUid);
                if (bracingSegment != null)
                {
                    studType = StudType.BracingStud;
                    result = new VerticalFrameSegment(bracingSegment)
                    {
                        UID = bracingSegment.UID
                    };
                    return result;
                }

                // Only the brace group item is used here. The group that contains it is discarded.
                var braceGroupItem = frame.SearchBracingGroupBeams(studUid);
                if (braceGroupItem != null)
                {
                    studType = StudType.BracingGroupStud;
                    result = new VerticalFrameSegment(braceGroupItem)
                    {
                        UID = braceGroupItem.UID
                    };
                    return result;
                }

                // SearchAdditionalHorizontalStud already returns a UID-only VerticalFrameSegment,
                // so it is passed on without wrapping.
                var additionalHorizontalSegment = frame.SearchAdditionalHorizontalStud(studUid);
                if (additionalHorizontalSegment != null)
                {
                    studType = StudType.HorAdditionalElementStud;
                    result = additionalHorizontalSegment;
                    return result;
                }

                // External copied and added elements are found through the horizontal chain, yet
                // they are classified as VerAdditionalElementSupportStud.
                var externalFreeSegment = frame.SearchAddedExternalFreeStud(studUid);
                if (externalFreeSegment != null)
                {
                    studType = StudType.VerAdditionalElementSupportStud;
                    result = externalFreeSegment;
                    return result;
                }
            }
            catch
            {
            }

            // Null when nothing matched. After a swallowed exception, studType keeps whatever
            // value had already been written.
            return result;
        }


        #region BracingBeams

        /// <summary>
        /// Returns the first brace in BracingManager.Braces whose ProfileCurve holds the UID, or
        /// null when there is no manager. The single try surrounds the whole loop, so an exception
        /// on one brace ends the scan and gives null even if a later brace would match.
        /// </summary>
        public static DiagonalFrameSegment SearchBracingBeams(this TotalFrame frame, string studUid)
        {
            try
            {
                if (frame.BracingManager != null)
                {
                    foreach (var brace in frame.BracingManager.Braces)
                    {
                        if (brace.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                        {
                            return brace;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Same lookup as the overload below, with the owning group discarded.
        /// </summary>
        public static BraceGroupItem SearchBracingGroupBeams(this TotalFrame frame, string studUid)
        {
            return frame.SearchBracingGroupBeams(studUid, out var tmp);
        }

        /// <summary>
        /// Returns the matching item and reports its group through braceGroup. Groups and their
        /// items are scanned in list order, and on a miss braceGroup stays null.
        /// </summary>
        public static BraceGroupItem SearchBracingGroupBeams(this TotalFrame frame, string studUid, out BraceGroup braceGroup)
        {
            braceGroup = null;
            try
            {
                if (frame.BracingGroupManager?.Groups != null)
                {
                    foreach (var inner in frame.BracingGroupManager.Groups)
                    {
                        foreach (var item in inner.Items)
                        {
                            // As with single braces, an item whose ProfileCurve or manager throws
                            // aborts the whole scan, and the method returns null.
                            if (item.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid))
                            {
                                braceGroup = inner;
                                return item;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        #endregion

        #region noggins


        /// <summary>
        /// Noggings and cut openings
        /// </summary>
        public static HorizontalFrameSegment SearchNoggingsByBeamUid(this TotalFrame frame, string studUid)
        {
            HorizontalFrameSegment result = null;
            try
            {
                result = frame.SearchNoggingsByBeamUid(studUid, out var foundInManager);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Noggings and cut openings
        /// </summary>
        public static HorizontalFrameSegment SearchNoggingsByBeamUid(this TotalFrame frame, string studUid, out NoggingsManager foundInManager)
        {
            HorizontalFrameSegment result = null;
            foundInManager = null;
            try
            {
                var managers = frame.GetNoggingManagers(true, false, false, false);
                foreach (var m in managers)
                {
                    result = frame.SearchInNoggingManager(m, studUid);
                    if (result != null)
                    {
                        foundInManager = m;
                        // Breaking here keeps result and foundInManager paired. Without the break,
                        // a later manager's null result would overwrite the match.
                        break;
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Wrapper that drops the manager out value.
        /// </summary>
        public static HorizontalFrameSegment SearchVerticalNoggingsByBeamUid(this TotalFrame frame, string studUid)
        {
            HorizontalFrameSegment result = null;
            try
            {
                result = frame.SearchVerticalNoggingsByBeamUid(studUid, out var foundInManager);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Same pattern as SearchNoggingsByBeamUid, but over the managers selected by the fourth
        /// flag.
        /// </summary>
        public static HorizontalFrameSegment SearchVerticalNoggingsByBeamUid(this TotalFrame frame, string studUid, out NoggingsManager foundInManager)
        {
            HorizontalFrameSegment result = null;
            foundInManager = null;
            try
            {
                var managers = frame.GetNoggingManagers(false, false, false, true);
                foreach (var m in managers)
                {
                    result = frame.SearchInNoggingManager(m, studUid);
                    if (result != null)
                    {
                        foundInManager = m;
                        break;
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Searches only the frame's VerticalFreeNoggingManager. A null manager is handled inside
        /// SearchInNoggingManager, which gives null.
        /// </summary>
        private static HorizontalFrameSegment SearchVerticalFreeNoggingsByBeamUid(this TotalFrame frame, string studUid)
        {
            HorizontalFrameSegment result = null;
            try
            {
                result = frame.SearchInNoggingManager(frame.VerticalFreeNoggingManager, studUid);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Checks Noggings first and falls back to Noggings2. A null manager or a null list counts
        /// as no match, and any exception inside a Find predicate leaves the result null for the
        /// lists not yet searched.
        /// </summary>
        public static HorizontalFrameSegment SearchInNoggingManager(this TotalFrame frame, NoggingsManager nm,
            string studUid)
        {
            HorizontalFrameSegment result = null;
            try
            {
                if (nm?.Noggings != null)
                {
                    // List.Find returns the first nogging whose ProfileCurve holds the UID, so
                    // list order decides between duplicates.
                    result = nm.Noggings.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                }

                // Noggings2 is consulted only when Noggings had no match, so a UID in both lists
                // resolves to the entry in Noggings.
                if (result == null)
                {
                    if (nm?.Noggings2 != null)
                    {
                        result = nm.Noggings2.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Only cut openings
        /// </summary>
        public static HorizontalFrameSegment SearchCutOpeningsByBeamUid(this TotalFrame frame, string studUid)
        {
            HorizontalFrameSegment result = null;
            try
            {
                result = frame.SearchCutOpeningsByBeamUid(studUid, out var foundInManager);
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Only cut openings
        /// </summary>
        public static HorizontalFrameSegment SearchCutOpeningsByBeamUid(this TotalFrame frame, string studUid, out NoggingsManager foundInManager)
        {
            HorizontalFrameSegment result = null;
            foundInManager = null;
            try
            {
                var managers = frame.GetNoggingManagers(false, false, true, false);
                foreach (var m in managers)
                {
                    result = frame.SearchInNoggingManager(m, studUid);
                    if (result != null)
                    {
                        foundInManager = m;
                        break;
                    }
                }
            }
            catch
            {
            }
            return result;
        }
        #endregion


        /// <summary>
        /// True when either the vertical chain or the horizontal chain finds the UID. This includes
        /// plates, pads, bracing, noggings and external elements, not only studs.
        /// </summary>
        public static bool ContainsElement(this TotalFrame frame, string studUid)
        {
            var tversion = frame.FindAnySegmentByBeamUid(studUid, out var studType);
            return tversion != null;
        }

        public static VerticalFrameSegment FindAnySegmentByBeamUid(this TotalFrame frame, string studUid)
        {
            return frame.FindAnySegmentByBeamUid(studUid, out var studType);
        }

        /// <summary>
        /// The vertical chain runs first, so a UID present in both a vertical and a horizontal
        /// collection is classified vertically. For a UID found nowhere, studType ends as whatever
        /// the horizontal chain left.
        /// </summary>
        public static VerticalFrameSegment FindAnySegmentByBeamUid(this TotalFrame frame, string studUid, out StudType studType)
        {
            studType = StudType.INVALID;
            VerticalFrameSegment result = null;
            try
            {
                result = frame.FindVerticalSegmentByBeamUid(studUid, out studType);
                if (result != null) return result;

                // Runs only after the vertical search returned null. It rewrites studType from its
                // own INVALID start value.
                result = frame.SearchAnyHorizontalStud(studUid, out studType);
                if (result != null) return result;
            }
            catch
            {
            }
            return result;
        }


        /// <summary>
        /// Stoppers.
        /// </summary>
        private static VerticalFrameSegment SearchTJoinStuds(this TotalFrame frame, string uid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            try
            {
                if (frame.TJoinsManger?.TJoins != null)
                {
                    foreach (var tJoinInfo in frame.TJoinsManger.TJoins)
                    {
                        try
                        {
                            if (tJoinInfo.CenterSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid))
                            {
                                customConnection = tJoinInfo?.ConnectionConfig?.CustomConnection;
                                return tJoinInfo.CenterSegment;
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

            return null;
        }


        public static VerticalFrameSegment SearchTopRidgeStudsByBeamUid(this TotalFrame frame, string studUid)
        {
            // A null frame returns null here without searching. Note that the bottom-ridge wrapper
            // makes no such check.
            return frame != null ? frame.SearchTopRidgeStudsByBeamUid(studUid, out var _) : null;
        }

        /// <summary>
        /// Returns the Ridge of the first TopProfileNodes entry whose ridge curve has framing beams
        /// containing the UID. The connection is picked from RidgeSettings for that ridge's type.
        /// </summary>
        public static VerticalFrameSegment SearchTopRidgeStudsByBeamUid(this TotalFrame frame, string studUid, out CustomConnectionBase customConnection)
        {
            customConnection = null;

            VerticalFrameSegment result = null;
            try
            {
                // The null checks and HasFramingBeams filter out nodes without a ridge or without
                // beams before IsBeamPresent is called, so those nodes are skipped instead of
                // throwing.
                var node = frame.TopProfileNodes?.Find(x => x.Ridge?.ProfileCurve?.FramingBeamsMngr != null &&
                                                            x.Ridge.ProfileCurve.HasFramingBeams() &&
                                                            x.Ridge.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                if (node != null)
                {
                    customConnection = frame?.DefaultFrameInfo?.RidgeSettings?.Pick(node?.Ridge?.RidgeType);
                    result = node.Ridge;
                }
            }
            catch
            {
            }

            return result;
        }


        /// <summary>
        /// Delegates directly and discards the connection block.
        /// </summary>
        public static VerticalFrameSegment SearchBottomRidgeStudsByBeamUid(this TotalFrame frame, string studUid)
        {
            return frame.SearchBottomRidgeStudsByBeamUid(studUid, out var _);
        }

        /// <summary>
        /// Mirror of the top ridge search over BottomProfileNodes, with the connection chosen in
        /// the same way by ridge type.
        /// </summary>
        public static VerticalFrameSegment SearchBottomRidgeStudsByBeamUid(this TotalFrame frame, string studUid, out CustomConnectionBase customConnection)
        {
            customConnection = null;

            VerticalFrameSegment result = null;
            try
            {
                var node = frame.BottomProfileNodes?.Find(x => x.Ridge?.ProfileCurve?.FramingBeamsMngr != null &&
                                                               x.Ridge.ProfileCurve.HasFramingBeams() &&
                                                               x.Ridge.ProfileCurve.FramingBeamsMngr.IsBeamPresent(studUid));
                if (node != null)
                {
                    customConnection = frame?.DefaultFrameInfo?.RidgeSettings?.Pick(node?.Ridge?.RidgeType);
                    result = node.Ridge;
                }
            }
            catch
            {
            }

            return result;
        }

        #region Opening

        /// <summary>
        /// Looks up a frame opening by opening UID. A direct match that is not a joined opening is
        /// returned as is. Otherwise the method can look inside joined openings, or use the host's
        /// persisted join data to pick the widest opening that takes part in the join.
        /// </summary>
        public static FrameOpening SearchOpening(this TotalFrame frame, string openingUid, FramingHost frameHost, bool takeInsideFromJoined = false)
        {
            try
            {
                if (frame.HasFrameOpenings())
                {
                    var result = frame.FrameOpenings.Find(x => x.IsEqualOpenings(openingUid));
                    // A joined opening stands for several openings, so both a miss and a joined
                    // match go on to the lookups below.
                    if (result == null || result.IsJoinedOpening())
                    {
                        //add check to take inside opening
                        if (takeInsideFromJoined)
                        {
                            // Each frame opening is expanded through
                            // GetSingleFrameOpenings(false), and the flattened list is searched
                            // for the UID. This finds a single opening that was merged into a
                            // joined one.
                            result = frame
                                .FrameOpenings.SelectMany(x => x.GetSingleFrameOpenings(false))
                                .ToList()
                                .Find(x => x.IsEqualOpenings(openingUid));
                            if (result != null)
                                return result;
                        }

                        // Without a host, the join data cannot be read, so the method returns the
                        // direct match, which is the joined opening, or null.
                        if (frameHost != null)
                        {
                            // The join record is found by the opening UID being listed in a join's
                            // JoinedOpenings.
                            var joinedOpeningManager = JoinedOpeningManager.GetPersisted(frameHost);
                            var openingParticipatesInJoin = joinedOpeningManager.OpeningJoins.Find(x => x.JoinedOpenings.Contains(openingUid));
                            if (openingParticipatesInJoin != null)
                            {
                                var joinedOpenings = frame.FrameOpenings.Where(x => openingParticipatesInJoin.JoinedOpenings.Contains(x.OpeningInfo.OpeningUID)).ToList();
                                // The openings in the join are sorted by width, widest first. For
                                // example, frame openings of width 900 and 1200 that are listed in
                                // the same join give the 1200 one.
                                joinedOpenings = joinedOpenings.OrderByDescending(x => x.OpeningInfo.Width).ToList();
                                // If no frame opening carries a UID from the join, First throws on
                                // the empty list and the catch turns that into a null result.
                                return joinedOpenings.First();
                            }
                        }
                    }
                    // Either a plain, non-joined match or the joined opening or null left after
                    // the lookups above.
                    return result;
                }
            }
            catch
            {
            }

            // Returned when the frame has no openings or when the lookup threw.
            return null;
        }

        #endregion


        #region SearchProfileSegments

        /// <summary>
        /// Delegates to ProfileSegmentUtils.Find over the top left and right groups. This method
        /// has no whitespace guard and no try block of its own, so exceptions from the call reach
        /// the caller.
        /// </summary>
        public static TopProfileSegment SearchTopProfileSegment(this TotalFrame frame, string uid)
        {
            return ProfileSegmentUtils.Find(frame.TopLeftProfileSegmentGroup, frame.TopRightProfileSegmentGroup, uid);
        }

        /// <summary>
        /// Именно ProfileCurve, предназначенный для отрисовки, не сегмент.
        /// </summary>
        public static ProfileSegment SearchTopProfileSegmentForRealBeam(this TotalFrame frame, string uid)
        {
            ProfileSegment result = null;
            try
            {
                // A null, empty or whitespace UID returns null before any group is read.
                if (string.IsNullOrWhiteSpace(uid))
                {
                    return result;
                }

                if (frame.TopLeftProfileSegmentGroup?.Segments != null)
                {
                    try
                    {
                        // Each group has its own try, so an exception while searching the left
                        // group still lets the right group be searched.
                        result = frame.TopLeftProfileSegmentGroup.Segments.Find(x =>
                            x.ProfileCurve?.FramingBeamsMngr != null &&
                            x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch
                    {
                    }
                }

                if (frame.TopRightProfileSegmentGroup?.Segments != null)
                {
                    try
                    {
                        result = frame.TopRightProfileSegmentGroup.Segments.Find(x =>
                            x.ProfileCurve?.FramingBeamsMngr != null &&
                            x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                        if (result != null)
                        {
                            return result;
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

            // Null when neither top group contains the UID.
            return result;
        }

        /// <summary>
        /// Searches the left and right segment groups of TopCover, in that order. Unlike the bottom
        /// pad search, there is no uncut segment list to fall back on here.
        /// </summary>
        public static ProfileSegment SearchTopPadSegmentForRealBeam(this TotalFrame frame, string uid)
        {
            ProfileSegment result = null;
            try
            {
                if (string.IsNullOrWhiteSpace(uid))
                {
                    return result;
                }

                if (frame.TopCover != null)
                {
                    // A missing TopCover or missing segment group is skipped, which gives null
                    // rather than an exception.
                    if (frame.TopCover.LeftSegmentGroup != null && frame.TopCover.LeftSegmentGroup.Segments != null)
                    {
                        try
                        {
                            result = frame.TopCover.LeftSegmentGroup.Segments.Find(x =>
                                x.ProfileCurve != null &&
                                x.ProfileCurve.FramingBeamsMngr != null &&
                                x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                            if (result != null)
                            {
                                return result;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (frame.TopCover.RightSegmentGroup != null && frame.TopCover.RightSegmentGroup.Segments != null)
                    {
                        try
                        {
                            result = frame.TopCover.RightSegmentGroup.Segments.Find(x =>
                                x.ProfileCurve != null &&
                                x.ProfileCurve.FramingBeamsMngr != null &&
                                x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                            if (result != null)
                            {
                                return result;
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
        /// Matches by segment UID, not by beam UID. It tries ProfileSegmentUtils across the bottom
        /// groups first, then compares the UID of each uncut bottom plate segment directly.
        /// </summary>
        public static ProfileSegment SearchBottomProfileSegment(this TotalFrame frame, string uid)
        {
            ProfileSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    result = ProfileSegmentUtils.Find(frame.BottomLeftProfileSegmentGroup, frame.BottomRightProfileSegmentGroup, uid);
                    if (result != null)
                    {
                        return result;
                    }

                    // The uncut list is consulted only when the cut groups gave no match. A UID
                    // present in both is therefore returned from the cut groups.
                    var uncut = frame.GetBottomPlateUnCutSegments();
                    try
                    {
                        result = uncut.Find(x => x.UID == uid);
                        if (result != null)
                        {
                            return result;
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
        /// Beam-based lookup over the bottom plate, checked in this order: left group, right group,
        /// then the uncut bottom plate segments. Whitespace UIDs return null.
        /// </summary>
        public static ProfileSegment SearchBottomProfileSegmentForRealBeam(this TotalFrame frame, string uid)
        {
            ProfileSegment result = null;
            try
            {
                if (string.IsNullOrWhiteSpace(uid))
                {
                    return result;
                }

                if (frame.BottomLeftProfileSegmentGroup != null && frame.BottomLeftProfileSegmentGroup.Segments != null)
                {
                    try
                    {
                        result = frame.BottomLeftProfileSegmentGroup.Segments.Find(x =>
                            x.ProfileCurve != null &&
                            x.ProfileCurve.FramingBeamsMngr != null &&
                            x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch
                    {
                    }
                }


                if (frame.BottomRightProfileSegmentGroup != null && frame.BottomRightProfileSegmentGroup.Segments != null)
                {
                    try
                    {
                        result = frame.BottomRightProfileSegmentGroup.Segments.Find(x =>
                            x.ProfileCurve != null &&
                            x.ProfileCurve.FramingBeamsMngr != null &&
                            x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch
                    {
                    }
                }

                // GetBottomPlateUnCutSegments is called outside the inner try. If it throws, the
                // outer catch ends the search with null.
                var uncut = frame.GetBottomPlateUnCutSegments();
                try
                {
                    result = uncut.Find(x =>
                        x.ProfileCurve != null &&
                        x.ProfileCurve.FramingBeamsMngr != null &&
                        x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                    if (result != null)
                    {
                        return result;
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Beam-based lookup over BottomPad, checked in this order: left group, right group, then
        /// the uncut pad segments. Nothing is searched when BottomPad is null.
        /// </summary>
        public static ProfileSegment SearchBottomPadSegmentForRealBeam(this TotalFrame frame, string uid)
        {
            ProfileSegment result = null;
            try
            {
                if (string.IsNullOrWhiteSpace(uid))
                {
                    return result;
                }

                if (frame.BottomPad != null)
                {
                    if (frame.BottomPad.LeftSegmentGroup != null && frame.BottomPad.LeftSegmentGroup.Segments != null)
                    {
                        try
                        {
                            result = frame.BottomPad.LeftSegmentGroup.Segments.Find(x =>
                                x.ProfileCurve != null &&
                                x.ProfileCurve.FramingBeamsMngr != null &&
                                x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                            if (result != null)
                            {
                                return result;
                            }
                        }
                        catch
                        {
                        }
                    }

                    if (frame.BottomPad.RightSegmentGroup != null && frame.BottomPad.RightSegmentGroup.Segments != null)
                    {
                        try
                        {
                            result = frame.BottomPad.RightSegmentGroup.Segments.Find(x =>
                                x.ProfileCurve != null &&
                                x.ProfileCurve.FramingBeamsMngr != null &&
                                x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                            if (result != null)
                            {
                                return result;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // The uncut pad segments are a fallback used only when neither pad group
                    // matched.
                    var uncut = frame.GetBottomPadUnCutSegments();
                    try
                    {
                        result = uncut.Find(x =>
                            x.ProfileCurve != null &&
                            x.ProfileCurve.FramingBeamsMngr != null &&
                            x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                        if (result != null)
                        {
                            return result;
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

        #endregion


        #region VerticalStud
        /// <summary>
        /// Ищет среди всех вертикальных стоек в фрейме. стойки торцевые не ищет!!!!.
        /// </summary>
        public static VerticalFrameSegment SearchVerticalStud(this TotalFrame frame, string uid)
        {
            VerticalFrameSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    if (frame.VerticalSegmentGroups != null)
                    {
                        foreach (var StubGroup in frame.VerticalSegmentGroups)
                        {
                            try
                            {
                                result = StubGroup.Segments.Find(x => x.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid));
                                if (result != null)
                                {
                                    return result;
                                }
                            }
                            catch
                            {
                            }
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
        /// Finds the additional vertical element through its create data and returns a new segment
        /// carrying only the created segment's UID. The connection comes from the element's
        /// settings.
        /// </summary>
        private static VerticalFrameSegment SearchAdditionalVerticalStud(this TotalFrame frame, string uid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            VerticalFrameSegment result = null;

            try
            {
                var creatDt = frame.SearchAdditionalVerticalStudCreateData(uid);
                if (creatDt != null)
                {
                    // Read only after a match, so a miss leaves customConnection null.
                    customConnection = creatDt?.Settings?.Block;
                    return new VerticalFrameSegment()
                    {
                        UID = creatDt.CreatedSegment.UID,
                    };
                }

            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Walks AdditionalVerticalBlocksManager.Blocks and returns a UID-only segment for the
        /// first block whose created segment holds the beam. The per-block try skips blocks that
        /// throw.
        /// </summary>
        private static VerticalFrameSegment SearchAdditionalVerticalBlockStud(this TotalFrame frame, string uid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    if (frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks != null)
                    {
                        foreach (var dt in frame.AdditionalElementsManager?.AdditionalVerticalBlocksManager?.Blocks)
                        {
                            try
                            {
                                if (dt.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid))
                                {
                                    customConnection = dt?.Settings?.Block;
                                    return new VerticalFrameSegment()
                                    {
                                        UID = dt.CreatedSegment.UID,
                                    };
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the matching AdditionalVerticalCreateData itself, not a segment. This lets
        /// callers reach its settings and created segment.
        /// </summary>
        public static AdditionalVerticalCreateData SearchAdditionalVerticalStudCreateData(this TotalFrame frame, string uid)
        {
            AdditionalVerticalCreateData result = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    if (frame.AdditionalElementsManager?.Vertical != null)
                    {
                        foreach (var dt in frame.AdditionalElementsManager.Vertical)
                        {
                            try
                            {
                                if (dt.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid))
                                {
                                    return dt;
                                }
                            }
                            catch
                            {
                            }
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
        /// Wrapper that drops the connection block and passes returnCreatedSegment through
        /// unchanged.
        /// </summary>
        public static VerticalFrameSegment SearchAdditionalVerticalSupportStud(this TotalFrame frame, string uid, bool returnCreatedSegment = false)
        {
            return frame.SearchAdditionalVerticalSupportStud(uid, out var tmp, returnCreatedSegment);
        }

        /// <summary>
        /// Ищет среди всех дополнительных вертикальных стоек в фрейме. стойки торцевые не ищет!!!!.
        /// </summary>
        public static VerticalFrameSegment SearchAdditionalVerticalSupportStud(this TotalFrame frame, string uid, out CustomConnectionBase customConnection, bool returnCreatedSegment = false)
        {
            customConnection = null;
            VerticalFrameSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    //взяты из норм фермы, стойка играет роль RidgeStud

                    if (frame.AdditionalElementsManager != null && frame.AdditionalElementsManager.VerticalSupportStuds != null)
                    {
                        foreach (var dt in frame.AdditionalElementsManager.VerticalSupportStuds)
                        {
                            try
                            {
                                if (dt.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid))
                                {
                                    customConnection = dt?.Settings?.Block;
                                    result = new VerticalFrameSegment();
                                    result.UID = dt.CreatedSegment.UID;
                                    if (returnCreatedSegment)
                                    {
                                        result.ProfileCurve = dt.CreatedSegment.ProfileCurve;
                                    }
                                    return result;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        #endregion

        #region Horizontal

        /// <summary>
        /// Walks the elements returned by GetAllHorizontal once the Horizontal list is non-null. It
        /// returns a UID-only segment for the first created segment that holds the beam.
        /// </summary>
        private static VerticalFrameSegment SearchAdditionalHorizontalStud(this TotalFrame frame, string uid)
        {
            VerticalFrameSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    if (frame.AdditionalElementsManager?.Horizontal != null)
                    {
                        foreach (var dt in frame.AdditionalElementsManager.GetAllHorizontal())
                        {
                            try
                            {
                                if (dt.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(uid))
                                {
                                    result = new VerticalFrameSegment();
                                    result.UID = dt.CreatedSegment.UID;
                                    return result;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }


        #endregion


        /// <summary>
        /// Copied frame elements are searched before added external elements. The first repository
        /// with a match decides the result.
        /// </summary>
        private static VerticalFrameSegment SearchAddedExternalFreeStud(this TotalFrame frame, string uid)
        {
            VerticalFrameSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid))
                {
                    if (frame.ExternalAdditionalFrameElements != null)
                    {
                        {
                            // Both repositories go through the same public overload, so they are
                            // searched with identical rules.
                            var d = SearchAddedExternalFreeStud(frame, uid, frame.ExternalAdditionalFrameElements.CopiedFrameElements);
                            if (d != null)
                            {
                                return d;
                            }
                        }
                        {
                            var d = SearchAddedExternalFreeStud(frame, uid, frame.ExternalAdditionalFrameElements.AddedExternalFrameElements);
                            if (d != null)
                            {
                                return d;
                            }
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
        /// Tests each element's FrameElement directly instead of a ProfileCurve. The loop does not
        /// stop at a match, so when several elements hold the UID, the last one in the repository
        /// supplies the returned UID.
        /// </summary>
        public static VerticalFrameSegment SearchAddedExternalFreeStud(this TotalFrame frame, string uid, CopiedFrameElementsRepository copiedFrameElementsRepository)
        {
            VerticalFrameSegment result = null;
            if (copiedFrameElementsRepository != null)
            {
                try
                {
                    foreach (var dt in copiedFrameElementsRepository.CopiedFrameElements)
                    {
                        try
                        {
                            if (dt.FrameElement.IsBeamPresent(uid))
                            {
                                result = new VerticalFrameSegment() { UID = dt.FrameElement.UID };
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

            return result;
        }


        //применяется по месту для крайних стоек

        public static VerticalFrameSegment SearchWallEndStudByBeamUid(this TotalFrame frame, string beamUid)
        {
            VerticalFrameSegment result = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(beamUid))
                {
                    if (frame.SideSegments != null)
                    {
                        foreach (EndFrameSegment dt in frame.SideSegments)
                        {
                            try
                            {
                                if (dt.ProfileCurve.FramingBeamsMngr.IsBeamPresent(beamUid))
                                {
                                    result = dt;
                                    return result;
                                }
                            }
                            catch
                            {
                            }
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
        /// The frame has at most one middle stud segment. The null-conditional chain compared with
        /// true treats any missing link as no match, and a hit takes its connection from the
        /// middle-stud ridge settings.
        /// </summary>
        public static VerticalFrameSegment SearchMiddleStudByBeamUid(this TotalFrame frame, string uid, out CustomConnectionBase customConnection)
        {
            customConnection = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(uid) && frame?.MiddleStudManager?.Segment?.ProfileCurve?.FramingBeamsMngr?.IsBeamPresent(uid) == true)
                {
                    customConnection = frame.DefaultFrameInfo.RidgeSettings.MiddleStudRidge.Block;
                    return frame.MiddleStudManager.Segment;
                }
            }
            catch
            {
            }

            return null;
        }

    }
}
