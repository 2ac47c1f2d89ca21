/*
 * Decides which openings of one framed wall layer may have their sill and header lengthened
 * sideways to the nearest vertical framing, turns that into extra king-stud offsets, and keeps the
 * matching support studs in step. ExtendHeaderSillIfNeeded drives the pass: it removes studs that
 * are no longer wanted, tests each opening side, resets sides that stopped qualifying and hands
 * the rest to ExtendOpeningElements. That method fetches the wall's vertical segments once,
 * intersects each opening's unbounded sill or header line with them, and picks the nearest foreign
 * vertical beyond each end. Studs made here are found again by tags that hold the side and the
 * opening UID.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.AdditionalStud;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical.VerticalSupport;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.UnitUtilities;
using BelveTra.SplitExtentions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend
{
    /// <summary>
    /// One instance works on the single frame, layer plane and opening list given at construction.
    /// The only state it builds up itself is _extendedElements, so a new instance starts from
    /// scratch.
    /// </summary>
    public class ExtendOpeningUtils
    {
        /// <summary>
        /// Static, so it is shared by every instance. When false, ExtendOpeningElements skips every
        /// opening and reports that nothing was extended.
        /// </summary>
        public static bool CalculateOffsetMode = true;

        private TotalFrame _frame;
        private FrameDatumPlane _layerPlane;
        private List<FrameOpening> _frameOpenings;
        private FramingHost _frameHost;
        private Document _doc;
        private FramingUpdater _framingUpdater;

        /// <summary>
        /// Collects openings whose extension was computed against a known sill beam.
        /// ExtendHeaderSillIfNeeded replaces it with an empty list before each extension run, and
        /// only Extend adds to it, and then only when a sill beam is passed.
        /// </summary>
        private List<OpeningHorizontalExtendedTo> _extendedElements = new List<OpeningHorizontalExtendedTo>();

        /// <summary>
        /// The document is taken from frameHost rather than passed separately, so every Revit query
        /// in this class runs against the host's document.
        /// </summary>
        public ExtendOpeningUtils(TotalFrame frame, FrameDatumPlane layerPlane, List<FrameOpening> frameOpenings, FramingHost frameHost, FramingUpdater framingUpdater)
        {
            _framingUpdater = framingUpdater;
            _frameHost = frameHost;
            _frameOpenings = frameOpenings;
            _layerPlane = layerPlane;
            _frame = frame;
            _doc = frameHost.Document;
        }

        /// <summary>
        /// Returns true when at least one opening side received a new extension in this run. The
        /// whole pass sits in one try block, so an exception stops the remaining steps and returns
        /// whatever was recorded so far. The orphan-stud cleanup at the end runs even when the
        /// configuration forbids extensions, so tags left by earlier runs are still removed.
        /// Support studs are inserted only when alreadyExtendedCanAddSupportStuds is true.
        /// </summary>
        public bool ExtendHeaderSillIfNeeded(
            bool alreadyExtendedCanAddSupportStuds = false)
        {
            var atLeastOneOpeningWasExtended = false;
            try
            {
                var isOpeningSillHeaderExtensionsAllowed = ConfigurationTypeUtils.IsOpeningSillHeaderExtensionsAllowed(_frame.GetConfigurationType());
                if (isOpeningSillHeaderExtensionsAllowed)
                {
                    var openingsForExtension = new List<FrameOpening>();

                    // Runs before validity is recomputed, so a side whose trimmer type no longer
                    // asks for extra studs loses them even if the opening still qualifies for
                    // extension.
                    DeleteAdditionalStuAndSupportStudsOfExtendedOpenings();

                    foreach (var fOpening in _frameOpenings)
                    {
                        //CALCULATE WHAT OPENING CAN BE EXTENDED
                        var leftExtensionIsValid = IsValidOpeningForExtension(fOpening, FrameSide.Left);
                        // A side counts as valid if it qualifies for either the sill or the header
                        // stud type, as tested by the two-argument overload.
                        var rightExtensionIsValid = IsValidOpeningForExtension(fOpening, FrameSide.Right);
                        //END CALCULATE WHAT OPENING CAN BE EXTENDED

                        //REFRESH "EXTENDED" STATE FOR FUTURE RECALCULATION
                        var openingExtensionInfo = fOpening.GetExtensionInfo();
                        // A side that was extended before but no longer qualifies gets its extra
                        // king offset zeroed and its flag cleared. A side that still qualifies
                        // keeps both, and because Extend and ExtendJoinedOpening only write sides
                        // whose flag is clear, its earlier offset stays. For a joined opening the
                        // offset lives on the joined opening's outer king manager rather than on
                        // KingStudsManager.
                        if (!leftExtensionIsValid && openingExtensionInfo.IsExtendedLeft)
                        {
                            if (fOpening.IsJoinedOpening())
                            {
                                fOpening.JoinedOpening.LeftKingManager.AdditionalLeftKingsOffset = 0;
                            }
                            else
                            {
                                fOpening.KingStudsManager.AdditionalLeftKingsOffset = 0;
                            }
                            
                            openingExtensionInfo.IsExtendedLeft = false;
                        }
                        // Mirror of the left reset for the right side, using the joined opening's
                        // right king manager when the opening is joined.
                        if (!rightExtensionIsValid && openingExtensionInfo.IsExtendedRight)
                        {
                            if (fOpening.IsJoinedOpening())
                            {
                                fOpening.JoinedOpening.RightKingManager.AdditionalRightKingsOffset = 0;
                            }
                            else
                            {
                                fOpening.KingStudsManager.AdditionalRightKingsOffset = 0;
                            }
                            
                            openingExtensionInfo.IsExtendedRight = false;
                        }
                        //END REFRESH "EXTENDED" STATE FOR FUTURE RECALCULATION

                        if (leftExtensionIsValid | rightExtensionIsValid)
                        {
                            // Both flags are already computed, so the opening is queued whenever
                            // either side qualifies. Which side actually gets extended is decided
                            // again inside Extend or ExtendJoinedOpening.
                            openingsForExtension.Add(fOpening);
                        }
                    }

                    if (openingsForExtension.Count > 0)
                    {
                        // Makes sure AdditionalElementsManager exists before the stud lookups and
                        // insertions below use it.
                        _frame.InitAdditionalManagerIfEmpty();

                        // Cleared for each run so entries from a previous call on the same
                        // instance are not mixed in.
                        _extendedElements = new List<OpeningHorizontalExtendedTo>();
                        // The false argument asks for full extension rather than calculation only.
                        // The result is OR-ed into the running flag.
                        atLeastOneOpeningWasExtended = ExtendOpeningElements(openingsForExtension,
                            false) | atLeastOneOpeningWasExtended;

                        if (alreadyExtendedCanAddSupportStuds)
                        {
                            // Passes true so support studs are actually inserted for openings
                            // whose trimmer type requests them on an extended side.
                            InsertAdditionalStudsAndSupportStudsIfNeeded(openingsForExtension, true);
                        }
                    }
                    
                }

                // Runs after extension so that studs whose opening UID no longer appears in the
                // frame are deleted, whatever the configuration said.
                DeleteAdditionalStudsAndSupportStudsIfOpeningsDisapeared();
            }
            catch { }
            return atLeastOneOpeningWasExtended;
        }

        /// <summary>
        /// Stops at the first opening that is valid on either side and returns true. With an empty
        /// opening list, or when none qualifies, it returns false. Only validity is checked here;
        /// no offsets or flags are changed.
        /// </summary>
        public bool AtLeastOneOpeningRequiresExtension()
        {
            foreach (var fOpening in _frameOpenings)
            {
                var b = IsValidOpeningForExtension(fOpening, FrameSide.Left) || IsValidOpeningForExtension(fOpening, FrameSide.Right);
                if (b)
                {
                    return b;
                }
            }
            return false;
        }

        //CALCULATE WHAT OPENING CAN BE EXTENDED
        public bool IsValidOpeningForExtension(FrameOpening fOpening, FrameSide side, StudType studType)
        {
            // Joined openings are delegated so that their outer trimmer and king managers decide,
            // not the opening's own managers.
            if (fOpening.IsJoinedOpening())
            {
                return IsValidJoinedOpeningForExtension(fOpening.JoinedOpening, side, studType);
            }
            else
            {
                // A side without king studs (HasCount false) never qualifies, whatever the trimmer
                // type asks for.
                var b = fOpening.TrimmerStudsManager.CustomTrimmerType.IsExtendSillAndHeaderRequired(side, studType)
                       && fOpening.GetCustomKingManager(_doc, _frame).HasCount(side)
                       && !fOpening.IsJoinedOpening();

                // The pass-through test matches the stud type. The sill case checks the trimmer's
                // bottom; every other stud type checks its top against the global standard header
                // stud type.
                if (studType == StudType.SillStud)
                {
                    b = b && fOpening.TrimmerStudsManager.BottomCanPassThrough(_doc, side);
                }
                else
                {
                    b = b && fOpening.TrimmerStudsManager.TopCanPassThrough(_doc, GLOBAL_SETTINGS.StandartHeaderStudType, side);
                }
                
                return b;
            }
        }
        /// <summary>
        /// Applies the same rules as the plain-opening test. The left side uses LeftTrimmerManager
        /// and LeftKingManager, and the right side uses their right counterparts. Instead of a king
        /// count, the king type's custom connection must have defined beams.
        /// </summary>
        private bool IsValidJoinedOpeningForExtension(JoinedFrameOpening jOpening, FrameSide side, StudType studType)
        {
            var result = false;
            if (side == FrameSide.Left)
            {
                result = jOpening.LeftTrimmerManager.CustomTrimmerType.IsExtendSillAndHeaderRequired(side, studType)
                         && jOpening.LeftKingManager.CustomKingType.GetCustomConnection(true).HasDefinedBeams();

                if (studType == StudType.SillStud)
                {
                    result = result && jOpening.LeftTrimmerManager.BottomCanPassThrough(_doc, side);
                }
                else
                {
                    result = result && jOpening.LeftTrimmerManager.TopCanPassThrough(_doc, GLOBAL_SETTINGS.StandartHeaderStudType, side);
                }
            }
            else
            {
                result = jOpening.RightTrimmerManager.CustomTrimmerType.IsExtendSillAndHeaderRequired(side, studType)
                         && jOpening.RightKingManager.CustomKingType.GetCustomConnection(true).HasDefinedBeams();

                if (studType == StudType.SillStud)
                {
                    result = result && jOpening.RightTrimmerManager.BottomCanPassThrough(_doc, side);
                }
                else
                {
                    result = result && jOpening.RightTrimmerManager.TopCanPassThrough(_doc, GLOBAL_SETTINGS.StandartHeaderStudType, side);
                }
            }
            return result;
        }
        /// <summary>
        /// A side qualifies when either the sill or the header extension test passes. The update
        /// pass and Extend both use this test.
        /// </summary>
        public bool IsValidOpeningForExtension(FrameOpening fOpening, FrameSide side)
        {
            return IsValidOpeningForExtension(fOpening, side, StudType.SillStud) || IsValidOpeningForExtension(fOpening, side, StudType.HeaderStud);
        }

        /// <summary>
        /// Joined-opening counterpart, used by ExtendJoinedOpening so that a side is tested against
        /// the joined opening's own managers.
        /// </summary>
        public bool IsValidOpeningForExtension(JoinedFrameOpening fOpening, FrameSide side)
        {
            return IsValidJoinedOpeningForExtension(fOpening, side, StudType.SillStud) || IsValidJoinedOpeningForExtension(fOpening, side, StudType.HeaderStud);
        }
        //END CALCULATE WHAT OPENING CAN BE EXTENDED

        private void DeleteAdditionalStudsAndSupportStudsIfOpeningsDisapeared()
        {
            // Finds stored vertical studs whose tag marks them as made by an opening extension,
            // and deletes each group whose opening UID no longer occurs in the frame. Each stud
            // has its own try block, so one failing deletion does not stop the others.
            try
            {
                var extendedStudsWithoutOpening = _frame?.AdditionalElementsManager?.Vertical?.FindAll(IsAdditionalStudFromOpeningHorizontalExtension);
                foreach (var additionalStudExtendedOpening in extendedStudsWithoutOpening)
                {
                    try
                    {
                        // Tags end with "OpeningUid-" plus the UID, and the prefix holds no
                        // hyphen, so the first hyphen sits right before the UID. For a UID "a1-b2"
                        // the tag ends in "OpeningUid-a1-b2", and Substring returns "a1-b2"
                        // intact.
                        var indexOfMinus = additionalStudExtendedOpening.AdditionalElementTag.IndexOf("-");
                        if (indexOfMinus != -1)
                        {
                            var openingUid = additionalStudExtendedOpening.AdditionalElementTag.Substring(indexOfMinus + 1);
                            // The UID is compared with every opening in the frame, not just this
                            // instance's list, so a stud survives while its opening exists
                            // anywhere in the frame.
                            var exist = _frame.FrameOpenings.Any(x => x.OpeningInfo.OpeningUID == openingUid);

                            if (!exist)
                            {
                                // The flag is set before the group call. The whole group sharing
                                // this stud's GroupUid is handed over so that the updater sees all
                                // its members.
                                additionalStudExtendedOpening.DeleteGroup = true;

                                new AdditionalStudUpdater(_frameHost.Document).DeleteAdditionalVerticalGroupIfDeleteNeeded(_frame, new MyGrouping<string, AdditionalVerticalCreateData>(additionalStudExtendedOpening.GroupUid, _frame?.AdditionalElementsManager?.Vertical?.FindAll(x => x.GroupUid == additionalStudExtendedOpening.GroupUid)));
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Regenerates the document first so that the fetched geometry reflects earlier changes. It
        /// then fetches vertical segments once for all openings and extends each opening while
        /// CalculateOffsetMode is on. Returns true if any opening side got a new extension.
        /// </summary>
        private bool ExtendOpeningElements(List<FrameOpening> openingsToExtend, bool onlyCalculateDataDoNotExtendPhysically)
        {
            var atLeastOneWasExtended = false;

            _doc.RegenerateDocument();

            // Vertical segments are gathered with openings included and with support studs from
            // earlier extensions filtered out, so an opening is not extended to a stud this class
            // created.
            var data = GetVerticalSegmentToExtendOpeningsTo(_frame, _doc);

            var pX = _frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            var nX = pX.Negate();

            var dissallowJoins = _frame.CommonWallFrameInfo.ToolsSettings.DissallowJoins.Value;

            foreach (var openingFrameInfo in openingsToExtend)
            {
                if (CalculateOffsetMode)
                {
                    if (openingFrameInfo.IsJoinedOpening())
                    {
                        // A joined opening is processed twice. The first call uses the leftmost
                        // member's lines with isLeft true, and the second uses the rightmost
                        // member's lines with isLeft false, so each outer end is measured from the
                        // member that forms it.
                        if (ExtendJoinedOpening(data, null,
                            openingFrameInfo.JoinedOpening, StudType.SillStud,
                            openingFrameInfo.JoinedOpening.GetMostLeftOpening().OpeningInfo.GetBottomLine(_frame.CommonWallFrameInfo.FrameV),
                            openingFrameInfo.JoinedOpening.GetMostLeftOpening().OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV),
                            true))
                        {
                            atLeastOneWasExtended = true;
                        }

                        if (ExtendJoinedOpening(data, null,
                            openingFrameInfo.JoinedOpening, StudType.SillStud,
                            openingFrameInfo.JoinedOpening.GetMostRightOpening().OpeningInfo.GetBottomLine(_frame.CommonWallFrameInfo.FrameV),
                            openingFrameInfo.JoinedOpening.GetMostRightOpening().OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV),
                            false))
                        {
                            atLeastOneWasExtended = true;
                        }
                    }
                    else
                    {
                        // A plain opening uses its own bottom and top lines in the frame's view.
                        // The bottom line is tried first, and the top line only if the bottom line
                        // meets no vertical.
                        if (Extend(data, null,
                            openingFrameInfo, StudType.SillStud,
                            openingFrameInfo.OpeningInfo.GetBottomLine(_frame.CommonWallFrameInfo.FrameV),
                            openingFrameInfo.OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV)))
                        {
                            atLeastOneWasExtended = true;
                        }
                    }
                }
            }

            return atLeastOneWasExtended;
        }
        /// <summary>
        /// Uses the default fetch settings with vertical noggings added and the extension
        /// support-stud filter applied. Passing includeOpenings as false swaps in settings that
        /// leave opening members out.
        /// </summary>
        public static List<LineBeamAndSegmentUID> GetVerticalSegmentToExtendOpeningsTo(TotalFrame frame, Document doc, bool includeOpenings = true)
        {
            var fetchSettings = FetchVerticalLinesAndBeamsSettings.GetDefaultSettings();
            fetchSettings.Filter = FilterOutAdditionalSupportsExtrendedStuds;
            fetchSettings.VerticalNoggings = true;
            if (!includeOpenings)
            {
                fetchSettings.OpeningSettings = FetchOpeningVerticalLinesAndBeamsSettings.GetNoneSettings();
            }

            var allVerticalRealBeamLines = frame.GetVerticalLinesAndBeams(doc, null, fetchSettings);

            return allVerticalRealBeamLines;
        }

        /// <summary>
        /// For each opening and side, deletes the stored additional stud when the trimmer type does
        /// not want one on an extended side, and does the same for the support stud. Support-stud
        /// checks use the joined opening's left or right trimmer manager when the opening is
        /// joined; additional-stud checks always use TrimmerStudsManager. Any error ends the whole
        /// loop silently.
        /// </summary>
        private void DeleteAdditionalStuAndSupportStudsOfExtendedOpenings()
        {
            try
            {
                foreach (var openingFrameInfo in _frameOpenings)
                {
                    if (!openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertAdditionalStudIfExtended(FrameSide.Left))
                    {
                        // The lookup is by tag, so only studs this class created for this opening
                        // are touched. existingRight is ignored on this branch.
                        GetOpeningAdditionalStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                        if (existingLeft != null)
                        {
                            existingLeft.DeleteGroup = true;

                            // The group passed in is every vertical entry sharing the stud's
                            // GroupUid, with DeleteGroup already set on the one found.
                            new AdditionalStudUpdater(_frameHost.Document).DeleteAdditionalVerticalGroupIfDeleteNeeded(_frame, new MyGrouping<string, AdditionalVerticalCreateData>(existingLeft.GroupUid, _frame.AdditionalElementsManager?.Vertical?.FindAll(x => x.GroupUid == existingLeft.GroupUid)));
                        }
                    }

                    if (!openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertAdditionalStudIfExtended(FrameSide.Right))
                    {
                        GetOpeningAdditionalStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                        if (existingRight != null)
                        {
                            existingRight.DeleteGroup = true;

                            new AdditionalStudUpdater(_frameHost.Document).DeleteAdditionalVerticalGroupIfDeleteNeeded(_frame, new MyGrouping<string, AdditionalVerticalCreateData>(existingRight.GroupUid, _frame.AdditionalElementsManager.Vertical.FindAll(x => x.GroupUid == existingRight.GroupUid)));
                        }
                    }

                    if (!openingFrameInfo.IsJoinedOpening())
                    {
                        if (!openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Left))
                        {
                            // Support studs are held in VerticalSupportStuds, a separate list from
                            // Vertical, and are deleted through the support-stud group updater.
                            GetOpeningSupportStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                            if (existingLeft != null)
                            {
                                existingLeft.DeleteGroup = true;

                                AdditionalVerticalSupportStudGroupUpdater.DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(existingLeft.GroupUid, _frame.AdditionalElementsManager?.VerticalSupportStuds?.FindAll(x => x.GroupUid == existingLeft.GroupUid)));
                            }
                        }

                        if (!openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Right))
                        {
                            GetOpeningSupportStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                            if (existingRight != null)
                            {
                                existingRight.DeleteGroup = true;

                                AdditionalVerticalSupportStudGroupUpdater.DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(existingRight.GroupUid, _frame.AdditionalElementsManager?.VerticalSupportStuds?.FindAll(x => x.GroupUid == existingRight.GroupUid)));
                            }
                        }
                    }
                    else
                    {
                        if (!openingFrameInfo.JoinedOpening.LeftTrimmerManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Left))
                        {
                            GetOpeningSupportStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                            if (existingLeft != null)
                            {
                                existingLeft.DeleteGroup = true;

                                AdditionalVerticalSupportStudGroupUpdater.DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(existingLeft.GroupUid, _frame.AdditionalElementsManager?.VerticalSupportStuds?.FindAll(x => x.GroupUid == existingLeft.GroupUid)));
                            }
                        }

                        if (!openingFrameInfo.JoinedOpening.RightTrimmerManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Right))
                        {
                            GetOpeningSupportStuds(_frame, openingFrameInfo, out var existingLeft, out var existingRight);
                            if (existingRight != null)
                            {
                                existingRight.DeleteGroup = true;

                                AdditionalVerticalSupportStudGroupUpdater.DeleteAdditionalVerticalSupportStudGroupIfDeleteNeeded(_frame, _doc, new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(existingRight.GroupUid, _frame.AdditionalElementsManager?.VerticalSupportStuds?.FindAll(x => x.GroupUid == existingRight.GroupUid)));
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds both additional-stud tags and looks them up in the frame's Vertical list. A
        /// joined opening takes its left tag from its leftmost member and its right tag from its
        /// rightmost member. Either output is null when no entry matches or when the manager or
        /// list is missing.
        /// </summary>
        public static void GetOpeningAdditionalStuds(TotalFrame frame, FrameOpening frameOpening, out AdditionalVerticalCreateData existingLeft, out AdditionalVerticalCreateData existingRight)
        {
            if (frameOpening.IsJoinedOpening())
            {
                var tagLeft = GetAdditionalStudTag(FrameSide.Left, frameOpening.JoinedOpening.GetMostLeftOpening().OpeningInfo.OpeningUID);
                var tagRight = GetAdditionalStudTag(FrameSide.Right, frameOpening.JoinedOpening.GetMostRightOpening().OpeningInfo.OpeningUID);

                existingLeft = frame.AdditionalElementsManager?.Vertical?.FirstOrDefault(x => x.AdditionalElementTag == tagLeft);
                existingRight = frame.AdditionalElementsManager?.Vertical?.FirstOrDefault(x => x.AdditionalElementTag == tagRight);
            }
            else
            {
                var tagLeft = GetAdditionalStudTag(FrameSide.Left, frameOpening.OpeningInfo.OpeningUID);
                var tagRight = GetAdditionalStudTag(FrameSide.Right, frameOpening.OpeningInfo.OpeningUID);

                existingLeft = frame.AdditionalElementsManager?.Vertical?.FirstOrDefault(x => x.AdditionalElementTag == tagLeft);
                existingRight = frame.AdditionalElementsManager?.Vertical?.FirstOrDefault(x => x.AdditionalElementTag == tagRight);
            }
        }

        /// <summary>
        /// Same lookup as GetOpeningAdditionalStuds, but it uses support-stud tags and the
        /// VerticalSupportStuds list. InsertAdditionalStudsAndSupportStudsIfNeeded uses the same
        /// outer-member UIDs when tagging joined openings.
        /// </summary>
        public static void GetOpeningSupportStuds(TotalFrame frame, FrameOpening frameOpening, out AdditionalVerticalAdditionalStudCreateData existingLeft, out AdditionalVerticalAdditionalStudCreateData existingRight)
        {
            if (frameOpening.IsJoinedOpening())
            {
                var tagLeft = GetSupportStudTag(FrameSide.Left, frameOpening.JoinedOpening.GetMostLeftOpening().OpeningInfo.OpeningUID);
                var tagRight = GetSupportStudTag(FrameSide.Right, frameOpening.JoinedOpening.GetMostRightOpening().OpeningInfo.OpeningUID);

                existingLeft = frame.AdditionalElementsManager?.VerticalSupportStuds?.FirstOrDefault(x => x.AdditionalElementTag == tagLeft);
                existingRight = frame.AdditionalElementsManager?.VerticalSupportStuds?.FirstOrDefault(x => x.AdditionalElementTag == tagRight);
            }
            else
            {
                var tagLeft = GetSupportStudTag(FrameSide.Left, frameOpening.OpeningInfo.OpeningUID);
                var tagRight = GetSupportStudTag(FrameSide.Right, frameOpening.OpeningInfo.OpeningUID);

                existingLeft = frame.AdditionalElementsManager?.VerticalSupportStuds?.FirstOrDefault(x => x.AdditionalElementTag == tagLeft);
                existingRight = frame.AdditionalElementsManager?.VerticalSupportStuds?.FirstOrDefault(x => x.AdditionalElementTag == tagRight);
            }
        }

        /// <summary>
        /// Pairs an intersection point and the beam it lies on with the vertical segment it came
        /// from.
        /// </summary>
        private class PointAndElementAndSegment
        {
            public PointAndElement PointAndElement;
            public LineBeamAndSegmentUID Segment;
            public PointAndElementAndSegment(PointAndElement pointAndElement, LineBeamAndSegmentUID segment)
            {
                PointAndElement = pointAndElement;
                Segment = segment;
            }
        }

        /// <summary>
        /// Extends a plain opening toward the nearest vertical framing outside each end of its sill
        /// line, or its header line as a fallback. At least two intersections on the unbounded line
        /// are needed. For each side that is valid and not yet extended, it stores an extra king
        /// offset, sets the side's flag and returns true. An exception returns whatever flag value
        /// was reached.
        /// </summary>
        private bool Extend(List<LineBeamAndSegmentUID> allVerticalRealBeamLines, FamilyInstance sillBeam, FrameOpening fOpening, StudType studType, Line sillLc, Line headerLc)
        {
            var atLeastOneWasExtended = false;

            try
            {
                // A locked sill beam leaves the opening untouched.
                if (BeamCreator.IsBeamLocked(sillBeam))
                {
                    return false;
                }

                var sillLcUnbound = SillLcUnbound(allVerticalRealBeamLines, sillLc, out var sillLcUnboundLine);

                // If the sill line meets no vertical, the header line replaces it. The points
                // below and the recorded segment then come from that line.
                if (sillLcUnbound.Count == 0)
                {
                    sillLc = headerLc;

                    sillLcUnbound = SillLcUnbound(allVerticalRealBeamLines, sillLc, out sillLcUnboundLine);
                }

                // With zero or one intersection nothing is extended and false is returned.
                if (sillLcUnbound.Count > 1)
                {
                    var pointSillLC1 = CurveUtils.GetEndPoint(sillLc, 0);
                    var pointSillLC2 = CurveUtils.GetEndPoint(sillLc, 1);

                    PointAndElementAndSegment nearPoint = null;
                    PointAndElementAndSegment nearPoint2 = null;

                    // The beams returned by the opening's GetAllBeams are excluded below, so none
                    // of them is ever chosen as the target.
                    var allOpeningBeams = fOpening.GetAllBeams(_doc);

                    try
                    {
                        // For the left side, signed distances from the line's start point are
                        // measured along the frame's right-to-left direction, so only
                        // intersections at or left of the start survive, with zero kept within
                        // tolerance. Both branches below act the same way, so the first entry in
                        // ascending order that is not the opening's own beam wins. Example: hits
                        // at 0.0 (own king), 0.5 and 1.2 give the one at 0.5.
                        var sortedData = sillLcUnbound
                            .Select(verctical => new { verctical, distance = pointSillLC1.GetDistanceWithSign(verctical.PointAndElement.Point, _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate()) })
                            .Where(a => a.distance > 0 || DoubleUtilities.IsDoublesEqual(a.distance, 0))
                            .OrderBy(a => a.distance)
                            .Select(a => new { a.verctical, a.distance });

                        if (sortedData.Count() > 0)
                        {
                            foreach (var byDist in sortedData)
                            {
                                var alreadyUsed = allOpeningBeams.Any(x => x.Id.IntegerValue == byDist.verctical.PointAndElement.Element.Id.IntegerValue);
                                if (DoubleUtilities.IsDoublesEqual(byDist.distance, 0))
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                                else
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        // The right side uses the same selection, measured from the line's end
                        // point along the left-to-right direction. Here negative distances are
                        // dropped without the tolerance used on the left.
                        var sortedData = sillLcUnbound
                            .Select(verctical => new { verctical, distance = pointSillLC2.GetDistanceWithSign(verctical.PointAndElement.Point, _frame.CommonWallFrameInfo.FrameV.LeftToRight) })
                            .Where(a => a.distance >= 0)
                            .OrderBy(a => a.distance)
                            .Select(a => new { a.verctical, a.distance });

                        if (sortedData != null && sortedData.Count() > 0)
                        {
                            foreach (var byDist in sortedData)
                            {
                                var alreadyUsed = allOpeningBeams.Any(x => x.Id.IntegerValue == byDist.verctical.PointAndElement.Element.Id.IntegerValue);
                                if (DoubleUtilities.IsDoublesEqual(byDist.distance, 0))
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint2 = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                                else
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint2 = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    if (sillLcUnbound.Count > 0)
                    {
                        if (nearPoint != null || nearPoint2 != null)
                        {
                            // The result becomes true as soon as any neighbour is found, even if
                            // both sides turn out below to be already extended.
                            atLeastOneWasExtended = true;

                            if (nearPoint != null)
                            {
                                // The chosen point is projected back onto the unbounded line. If
                                // the projection returns null, the original end point is kept.
                                pointSillLC1 = ProjectionUtils.GetPointProjected(sillLcUnboundLine, nearPoint.PointAndElement.Point) ?? pointSillLC1;
                            }

                            if (nearPoint2 != null)
                            {
                                pointSillLC2 = ProjectionUtils.GetPointProjected(sillLcUnboundLine, nearPoint2.PointAndElement.Point) ?? pointSillLC2;
                            }

                            var extendedOnOneSideAtLeast = false;
                            if ((!fOpening.OpeningInfo.ExtensionInfo.IsExtendedLeft // since only one extension on side is allowed, we cannot extend second opening in case when first extension was aplled on side (allowed only in 3d joins and not settled for sill and header, just warn user)
                                 && IsValidOpeningForExtension(fOpening, FrameSide.Left)))
                            {
                                var offsetForExt = 0d;
                                if (nearPoint != null)
                                {
                                    // The offset is the span from the projected neighbour point to
                                    // the top line's start, minus half the neighbour's B width,
                                    // the trimmer offset width and the king group width without
                                    // its first stud. Example: span 2.0, B 0.125, trimmer 0.125
                                    // and kings 0.25 give 2.0 - 0.0625 - 0.125 - 0.25 = 1.5625.
                                    offsetForExt = pointSillLC1.GetDistance(fOpening.OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV).GetEndPoint(0), _frame.CommonWallFrameInfo.FrameV.LeftToRight) - nearPoint.PointAndElement.Element.GetB() / 2 - fOpening.TrimmerStudsManager.GetOffsetWidth(FrameSide.Left) - fOpening.GetCustomKingManager(_doc, _frame).GetWidthWithoutFirstElement(FrameSide.Left);
                                }
                                // The offset is written even when no left neighbour was found. In
                                // that case it is 0, while the side is still flagged as extended.
                                fOpening.KingStudsManager.AdditionalLeftKingsOffset = offsetForExt;

                                fOpening.OpeningInfo.ExtensionInfo.IsExtendedLeft = true;

                                extendedOnOneSideAtLeast = true;
                            }

                            if (!fOpening.OpeningInfo.ExtensionInfo.IsExtendedRight
                             && IsValidOpeningForExtension(fOpening, FrameSide.Right))
                            {
                                var offsetForExt = 0d;
                                if (nearPoint2 != null)
                                {
                                    // Right-side counterpart of the offset, measured to the top
                                    // line's end point.
                                    offsetForExt = pointSillLC2.GetDistance(fOpening.OpeningInfo.GetTopLine(_frame.CommonWallFrameInfo.FrameV).GetEndPoint(1), _frame.CommonWallFrameInfo.FrameV.LeftToRight) - nearPoint2.PointAndElement.Element.GetB() / 2 - fOpening.TrimmerStudsManager.GetOffsetWidth(FrameSide.Right) - fOpening.GetCustomKingManager(_doc, _frame).GetWidthWithoutFirstElement(FrameSide.Right);
                                }
                                fOpening.KingStudsManager.AdditionalRightKingsOffset = offsetForExt;

                                fOpening.OpeningInfo.ExtensionInfo.IsExtendedRight = true;

                                extendedOnOneSideAtLeast = true;
                            }

                            // Returning here skips the _extendedElements record below whenever a
                            // side was newly extended.
                            if (extendedOnOneSideAtLeast)
                            {
                                return true;
                            }

                            // A record is kept only when no side was newly extended and a sill
                            // beam was given. The stored segment carries the uid "-1".
                            if (sillBeam != null)
                            {
                                PointAndElement nearPointPoint = null;
                                PointAndElement nearPointPoint2 = null;
                                if (nearPoint != null)
                                {
                                    nearPointPoint = nearPoint.PointAndElement;
                                }
                                if (nearPoint2 != null)
                                {
                                    nearPointPoint2 = nearPoint2.PointAndElement;
                                }

                                _extendedElements.Add(new OpeningHorizontalExtendedTo(fOpening, nearPointPoint, nearPointPoint2, new LineBeamAndSegmentUID(sillLc, "-1", sillBeam, studType)));
                            }
                        }
                    }
                }
            }
            catch { }

            return atLeastOneWasExtended;
        }

        /// <summary>
        /// Joined-opening version of Extend that handles only one outer end per call, chosen by
        /// isLeft. The neighbour search and the offset rule are the same, but the widths come from
        /// the outer trimmer and king managers. Unlike Extend, it returns true only when a side was
        /// actually written.
        /// </summary>
        private bool ExtendJoinedOpening(List<LineBeamAndSegmentUID> allVerticalRealBeamLines, FamilyInstance sillBeam, JoinedFrameOpening fOpening, StudType studType, Line sillLc, Line headerLc, bool isLeft)
        {
            var atLeastOneWasExtended = false;
            try
            {
                if (BeamCreator.IsBeamLocked(sillBeam))
                {
                    return false;
                }

                var sillLcUnbound = SillLcUnbound(allVerticalRealBeamLines, sillLc, out var sillLcUnboundLine);

                if (sillLcUnbound.Count == 0)
                {
                    sillLc = headerLc;

                    sillLcUnbound = SillLcUnbound(allVerticalRealBeamLines, sillLc, out sillLcUnboundLine);
                }

                if (sillLcUnbound.Count > 1)
                {
                    var pointSillLC1 = CurveUtils.GetEndPoint(sillLc, 0);
                    var pointSillLC2 = CurveUtils.GetEndPoint(sillLc, 1);

                    PointAndElementAndSegment nearPoint = null;
                    PointAndElementAndSegment nearPoint2 = null;

                    var allOpeningBeams = fOpening.GetAllBeams(_doc);

                    try
                    {
                        var sortedData = sillLcUnbound
                            .Select(verctical => new { verctical, distance = pointSillLC1.GetDistanceWithSign(verctical.PointAndElement.Point, _frame.CommonWallFrameInfo.FrameV.LeftToRight.Negate()) })
                            .Where(a => a.distance > 0 || DoubleUtilities.IsDoublesEqual(a.distance, 0))
                            .OrderBy(a => a.distance)
                            .Select(a => new { a.verctical, a.distance });

                        if (sortedData.Count() > 0)
                        {
                            foreach (var byDist in sortedData)
                            {
                                var alreadyUsed = allOpeningBeams.Any(x => x.Id.IntegerValue == byDist.verctical.PointAndElement.Element.Id.IntegerValue);
                                if (DoubleUtilities.IsDoublesEqual(byDist.distance, 0))
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                                else
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    try
                    {
                        var sortedData = sillLcUnbound
                            .Select(verctical => new { verctical, distance = pointSillLC2.GetDistanceWithSign(verctical.PointAndElement.Point, _frame.CommonWallFrameInfo.FrameV.LeftToRight) })
                            .Where(a => a.distance >= 0)
                            .OrderBy(a => a.distance)
                            .Select(a => new { a.verctical, a.distance });

                        if (sortedData != null && sortedData.Count() > 0)
                        {
                            foreach (var byDist in sortedData)
                            {
                                var alreadyUsed = allOpeningBeams.Any(x => x.Id.IntegerValue == byDist.verctical.PointAndElement.Element.Id.IntegerValue);
                                if (DoubleUtilities.IsDoublesEqual(byDist.distance, 0))
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint2 = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                                else
                                {
                                    if (!alreadyUsed)
                                    {
                                        nearPoint2 = byDist.verctical;
                                        break; //FIRST
                                    }
                                }
                            }
                        }
                    }
                    catch { }

                    if (sillLcUnbound.Count > 0)
                    {
                        if (nearPoint != null || nearPoint2 != null)
                        {
                            if (nearPoint != null)
                            {
                                pointSillLC1 = ProjectionUtils.GetPointProjected(sillLcUnboundLine, nearPoint.PointAndElement.Point) ?? pointSillLC1;
                            }

                            if (nearPoint2 != null)
                            {
                                pointSillLC2 = ProjectionUtils.GetPointProjected(sillLcUnboundLine, nearPoint2.PointAndElement.Point) ?? pointSillLC2;
                            }

                            var extendedOnOneSideAtLeast = false;
                            if ((!fOpening.ExtensionInfo.IsExtendedLeft // since only one extension on side is allowed, we cannot extend second opening in case when first extension was aplled on side (allowed only in 3d joins and not settled for sill and header, just warn user)
                                && IsValidOpeningForExtension(fOpening, FrameSide.Left))
                                && isLeft)
                            {
                                var offsetForExt = 0d;
                                if (nearPoint != null)
                                {
                                    // Measured to sillLc's start, which is the header line when
                                    // the sill line found nothing. The king width comes from the
                                    // leftmost king manager, while the offset is stored on
                                    // LeftKingManager.
                                    offsetForExt = pointSillLC1.GetDistance(sillLc.GetEndPoint(0), _frame.CommonWallFrameInfo.FrameV.LeftToRight) - nearPoint.PointAndElement.Element.GetB() / 2 - fOpening.LeftTrimmerManager.GetOffsetWidth(FrameSide.Left) - fOpening.GetMostLeftKingManager(_doc, _frame).GetWidthWithoutFirstElement(FrameSide.Left);
                                }
                                fOpening.LeftKingManager.AdditionalLeftKingsOffset = offsetForExt;

                                fOpening.ExtensionInfo.IsExtendedLeft = true;

                                extendedOnOneSideAtLeast = true;
                                atLeastOneWasExtended = true;
                            }

                            if (!fOpening.ExtensionInfo.IsExtendedRight
                                && IsValidOpeningForExtension(fOpening, FrameSide.Right) && !isLeft)
                            {
                                var offsetForExt = 0d;
                                if (nearPoint2 != null)
                                {
                                    // Right end counterpart: measured to sillLc's end, with widths
                                    // from the right trimmer and the rightmost king manager, and
                                    // stored on RightKingManager.
                                    offsetForExt = pointSillLC2.GetDistance(sillLc.GetEndPoint(1), _frame.CommonWallFrameInfo.FrameV.LeftToRight) - nearPoint2.PointAndElement.Element.GetB() / 2 - fOpening.RightTrimmerManager.GetOffsetWidth(FrameSide.Right) - fOpening.GetMostRightKingManager(_doc, _frame).GetWidthWithoutFirstElement(FrameSide.Right);
                                }
                                fOpening.RightKingManager.AdditionalRightKingsOffset = offsetForExt;

                                fOpening.ExtensionInfo.IsExtendedRight = true;

                                extendedOnOneSideAtLeast = true;
                                atLeastOneWasExtended = true;
                            }

                            if (extendedOnOneSideAtLeast)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch { }

            return atLeastOneWasExtended;
        }

        /// <summary>
        /// Makes the given line unbounded and keeps every vertical segment whose line meets it on
        /// the layer plane, pairing each hit with its beam and stud type. Segments that give no
        /// intersection are skipped, so the list may be empty. The unbounded line is returned so
        /// callers can project points onto it.
        /// </summary>
        private List<PointAndElementAndSegment> SillLcUnbound(List<LineBeamAndSegmentUID> allVerticalRealBeamLines, Line sillLc, out Line sillLcUnbound)
        {
            sillLcUnbound = LineUtils.MakeLineUnbound(sillLc);
            var sillLcUnboundListLines = new List<PointAndElementAndSegment>();
            foreach (var vSeg in allVerticalRealBeamLines)
            {
                var confirmedIntersection = _layerPlane.GetLinesIntersectionPointOnPlane(sillLcUnbound, vSeg.SegmentLine);

                if (confirmedIntersection != null)
                {
                    sillLcUnboundListLines.Add(new PointAndElementAndSegment(new PointAndElement(confirmedIntersection, vSeg.SegmentBeam, vSeg.TypeOfStud), vSeg));
                }
            }

            return sillLcUnboundListLines;
        }

        /// <summary>
        /// True only when the created segment's profile curve already lists newStart's element by
        /// unique id. Any null input or exception gives false.
        /// </summary>
        private bool IsLockFromElementEqualToThisAdditionalStud(PointAndElement newStart, AdditionalVerticalCreateData createData)
        {
            try
            {
                if (newStart != null
                    && newStart.Element != null
                    && createData != null
                    && createData.CreatedSegment != null
                    )
                {
                    return createData.CreatedSegment.ProfileCurve.FramingBeamsMngr.IsBeamPresent(newStart.Element.UniqueId);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Creates or updates the tagged support stud for one side of an opening, between sill and
        /// header. The left stud is placed beside the left king. The right stud, with insertOnEnd
        /// set, is measured back from the end of the shorter location line. An existing stud with
        /// the same tag is updated in place; otherwise a new group is formed and added only if
        /// creation succeeds. Any exception returns false.
        /// </summary>
        private bool InsertSupportStud(FamilyInstance sill, FamilyInstance header, FamilyInstance leftKing, FamilyInstance rightKing, FrameSide side, string openingUid, bool insertOnEnd = false)
        {
            var result = false;
            try
            {
                var comparedKingForWidth = leftKing;
                if (side == FrameSide.Right)
                {
                    comparedKingForWidth = rightKing;
                }

                var tag = GetSupportStudTag(side, openingUid);

                var sillLc = LocationUtils.GetLocationCurveLine(sill);
                var headerLc = LocationUtils.GetLocationCurveLine(header);
                // The shorter of the sill and header location lines is the length used for
                // placement at the end.
                var resL = sillLc;
                if (headerLc.ApproximateLength < sillLc.ApproximateLength)
                {
                    resL = headerLc;
                }

                var createData = new AdditionalVerticalCreateData(_frame.AdditionalElementsManager?.AdditionalVerElementSettings);
                var studCreateDataFromPreviousRecalc = _frame.AdditionalElementsManager?.VerticalSupportStuds.FirstOrDefault(x => x.AdditionalElementTag == tag);
                if (studCreateDataFromPreviousRecalc != null)
                {
                    createData = studCreateDataFromPreviousRecalc;
                }

                // zSizeLeft is the settings block's custom join dimension for the current layer
                // width, taken with the frame's bottom-to-top and normal directions.
                var joinDimensionAnalyzer = new CustomJoinDimensionAnalyzer(createData.Settings.Block, _frame.GetCurrentLayerWidth(), _doc);
                var zSizeLeft = joinDimensionAnalyzer.GetCustomDimension(_frame.CommonWallFrameInfo.FrameV.BottomToTop, _frame.CommonWallFrameInfo.FrameV.Normal);

                // The offset puts the stud half a king width plus half the z size from the line
                // start, or the same amount back from the length when inserting at the end.
                // Example: length 3.0, king B 0.125 and z size 0.125 give 0.125 at the start and
                // 2.875 at the end.
                createData.Settings.LockToElementSettings.Offset = comparedKingForWidth.GetB() / 2 + zSizeLeft / 2;
                if (insertOnEnd)
                {
                    createData.Settings.LockToElementSettings.Offset = resL.ApproximateLength - comparedKingForWidth.GetB() / 2 - zSizeLeft / 2;
                }
                createData.Settings.LockToElementSettings.DistanceFromLock = createData.Settings.LockToElementSettings.Offset;

                var boxesFrame = FrameBoxes.GetOpeningBoxesNoHeightWidth(_framingUpdater._frameManager);
                var boxesOpenings = _framingUpdater.GetOpeningBoxesFromElements(false);
                // A stud tagged for this side and opening already exists, so its group is updated
                // with the fresh offsets instead of a second one being created.
                if (studCreateDataFromPreviousRecalc != null)
                {
                    new AdditionalVerticalSupportStudGroupUpdater(_framingUpdater).UpdateAdditionalVerticalSupportStudGroup(boxesFrame, new MyGrouping<string, AdditionalVerticalAdditionalStudCreateData>(createData.GroupUid, new List<AdditionalVerticalAdditionalStudCreateData> { studCreateDataFromPreviousRecalc }), new List<AdditionalVerticalAdditionalStudCreateData> { }, boxesOpenings);
                    result = true;
                }
                else
                {
                    // New studs start from the sill's start point and end at the header's start
                    // point. start is passed by ref and may be changed by
                    // GetCreateDataSupportStud.
                    var start = CurveUtils.GetEndPoint(sillLc, 0);
                    var end = CurveUtils.GetEndPoint(headerLc, 0);

                    var cSill = sill;
                    var cHeader = header;

                    var cCreateData = createData;

                    cCreateData.StartSegment = new LineBeamAndSegmentUID(sillLc, "-1", cSill, StudType.INVALID);
                    cCreateData.StartSegment.PickedSegmentPoint = start;

                    AditionalElementCreator.GetCreateDataSupportStud(cSill, ref start, ref cCreateData, cHeader, end, _frame, _doc);

                    // The offsets are set again after GetCreateDataSupportStud, so these are the
                    // values FormCreateByNumber receives.
                    cCreateData.Settings.LockToElementSettings.Offset = comparedKingForWidth.GetB() / 2 + zSizeLeft / 2;
                    if (insertOnEnd)
                    {
                        cCreateData.Settings.LockToElementSettings.Offset = resL.ApproximateLength - comparedKingForWidth.GetB() / 2 - zSizeLeft / 2;
                    }
                    cCreateData.Settings.LockToElementSettings.DistanceFromLock = cCreateData.Settings.LockToElementSettings.Offset;
                    // The direction from the lock element follows the side being filled.
                    if (side == FrameSide.Left)
                    {
                        cCreateData.Settings.LockToElementSettings.DirectionFromSelected = InsertDirection.Left;
                    }
                    else
                    {
                        cCreateData.Settings.LockToElementSettings.DirectionFromSelected = InsertDirection.Right;
                    }
                    cCreateData.Number = 1;
                    cCreateData.NumberInGroup = 1;
                    cCreateData.Settings.LockToElementSettings.DistanceFromLock = cCreateData.Settings.LockToElementSettings.Offset;

                    // Each new support stud gets its own fresh group id. The tag is set on the
                    // formed data so that later tag lookups and the orphan checks find it.
                    var groupUid = System.Guid.NewGuid().ToString();
                    var supportCreateData = AditionalElementCreator.FormCreateByNumber(cCreateData, cSill, start, groupUid, 0);
                    supportCreateData.AdditionalElementTag = tag;

                    var supportUpdater = new VerticalSupportUpdater(_framingUpdater._frameManager, boxesFrame, boxesOpenings);
                    // The stud is stored in the frame only when the updater reports success, so a
                    // failed creation leaves no tagged entry behind.
                    if (supportUpdater.CreateUpdateSupportStud(supportCreateData as AdditionalVerticalAdditionalStudCreateData, cCreateData as AdditionalVerticalAdditionalStudCreateData))
                    {
                        _frame.AdditionalElementsManager?.VerticalSupportStuds.Add(supportCreateData as AdditionalVerticalAdditionalStudCreateData);
                        result = true;
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Only support studs are inserted here, and only when insertSupportStuds is true. Openings
        /// extended on neither side are skipped. Each attempted side ends with a transaction
        /// commit, whether or not a stud was created. Returns true if any stud was created or
        /// updated.
        /// </summary>
        private bool InsertAdditionalStudsAndSupportStudsIfNeeded(List<FrameOpening> openingsToExtend, bool insertSupportStuds)
        {
            var atLeastOneCreated = false;
            try
            {
                foreach (var openingFrameInfo in openingsToExtend)
                {
                    var openingExtensionInfo = openingFrameInfo.GetExtensionInfo();
                    if (!openingExtensionInfo.IsExtendedLeft && !openingExtensionInfo.IsExtendedRight)
                    {
                        continue;
                    }

                    var openingUid = openingFrameInfo.OpeningInfo.OpeningUID;

                    if (!openingFrameInfo.IsJoinedOpening())
                    {
                        // The single & evaluates both operands, so the trimmer type is queried
                        // even when insertion is off.
                        if (openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Left) & insertSupportStuds)
                        {
                            // Uses the topmost sill beam and the first header beam. If either is
                            // missing nothing is inserted, but the commit below still runs.
                            var sillMost = openingFrameInfo.OpeningSill.GetMostTopSillBeam(_doc);
                            var headerMost = openingFrameInfo.OpeningHeader.GetFirstHeaderBeam(_doc);

                            if (sillMost != null && headerMost != null)
                            {
                                if (InsertSupportStud(sillMost, headerMost, openingFrameInfo.KingStudsManager.GetLeftBeams(_doc).FirstOrDefault(), openingFrameInfo.KingStudsManager.GetRightBeams(_doc).FirstOrDefault(), FrameSide.Left, openingUid))
                                {
                                    atLeastOneCreated = true;
                                }
                            }

                            GlobalTransaction.CommitTransactionWallPlus();
                        }

                        if (openingFrameInfo.TrimmerStudsManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Right) & insertSupportStuds)
                        {
                            var sillMost = openingFrameInfo.OpeningSill.GetMostTopSillBeam(_doc);
                            var headerMost = openingFrameInfo.OpeningHeader.GetFirstHeaderBeam(_doc);

                            if (sillMost != null && headerMost != null)
                            {
                                // The right side passes insertOnEnd as true, so its stud is
                                // measured back from the far end of the sill or header line.
                                if (InsertSupportStud(sillMost, headerMost, openingFrameInfo.KingStudsManager.GetLeftBeams(_doc).FirstOrDefault(), openingFrameInfo.KingStudsManager.GetRightBeams(_doc).FirstOrDefault(), FrameSide.Right, openingUid, true))
                                {
                                    atLeastOneCreated = true;
                                }
                            }

                            GlobalTransaction.CommitTransactionWallPlus();
                        }
                    }
                    else
                    {
                        if (openingFrameInfo.JoinedOpening.LeftTrimmerManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Left) & insertSupportStuds)
                        {
                            // The tag UID switches to the outer member's UID so that it matches
                            // what GetOpeningSupportStuds looks up for a joined opening.
                            openingUid = openingFrameInfo.JoinedOpening.GetMostLeftOpening().OpeningInfo.OpeningUID;

                            // The left side uses the first shared sill and header segments of the
                            // joined opening, and the right side the last ones. A missing pool or
                            // segment leaves the beam null, and insertion is skipped.
                            var sillMost = openingFrameInfo.JoinedOpening.SillPool?.SharedSegments?.FirstOrDefault()?.Sill?.GetMostTopSillBeam(_doc);
                            var headerMost = openingFrameInfo.JoinedOpening.HeaderPool?.SharedSegments?.FirstOrDefault()?.Header?.GetFirstHeaderBeam(_doc);

                            if (sillMost != null && headerMost != null)
                            {
                                // The same left king beam is passed for both king arguments.
                                // InsertSupportStud only reads the one that matches the side.
                                if (InsertSupportStud(sillMost, headerMost, openingFrameInfo.JoinedOpening.LeftKingManager.GetAllBeams(_doc).FirstOrDefault(), openingFrameInfo.JoinedOpening.LeftKingManager.GetAllBeams(_doc).FirstOrDefault(), FrameSide.Left, openingUid))
                                {
                                    atLeastOneCreated = true;
                                }
                            }

                            GlobalTransaction.CommitTransactionWallPlus();
                        }

                        if (openingFrameInfo.JoinedOpening.RightTrimmerManager.CustomTrimmerType.IsInsertSupportStudIfExtended(FrameSide.Right) & insertSupportStuds)
                        {
                            openingUid = openingFrameInfo.JoinedOpening.GetMostRightOpening().OpeningInfo.OpeningUID;

                            var sillMost = openingFrameInfo.JoinedOpening.SillPool?.SharedSegments?.LastOrDefault()?.Sill?.GetMostTopSillBeam(_doc);
                            var headerMost = openingFrameInfo.JoinedOpening.HeaderPool?.SharedSegments?.LastOrDefault()?.Header?.GetFirstHeaderBeam(_doc);

                            if (sillMost != null && headerMost != null)
                            {
                                if (InsertSupportStud(sillMost, headerMost, openingFrameInfo.JoinedOpening.RightKingManager.GetAllBeams(_doc).FirstOrDefault(), openingFrameInfo.JoinedOpening.RightKingManager.GetAllBeams(_doc).FirstOrDefault(), FrameSide.Right, openingUid, true))
                                {
                                    atLeastOneCreated = true;
                                }
                            }

                            GlobalTransaction.CommitTransactionWallPlus();
                        }
                    }
                }
            }
            catch { }

            return atLeastOneCreated;
        }

        /// <summary>
        /// Recognises support studs this class created by their tag prefix. Null or blank tags
        /// return false.
        /// </summary>
        public static bool IsSupportStudFromOpeningHorizontalExtension(AdditionalVerticalAdditionalStudCreateData currentSegment)
        {
            if (currentSegment != null
                && !string.IsNullOrWhiteSpace(currentSegment.AdditionalElementTag)
                && currentSegment.AdditionalElementTag.StartsWith("SupportStudFromOpeningHorizontalExtension"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same prefix test for additional studs. The orphan cleanup uses it to find its
        /// candidates.
        /// </summary>
        internal static bool IsAdditionalStudFromOpeningHorizontalExtension(AdditionalVerticalCreateData currentSegment)
        {
            if (currentSegment != null
                && !string.IsNullOrWhiteSpace(currentSegment.AdditionalElementTag)
                && currentSegment.AdditionalElementTag.StartsWith("AdditionalStudFromOpeningHorizontalExtension"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false for support studs tagged by this class and true for everything else,
        /// including other types and any exception. GetVerticalSegmentToExtendOpeningsTo uses it as
        /// the fetch filter.
        /// </summary>
        public static bool FilterOutAdditionalSupportsExtrendedStuds(object o)
        {
            try
            {
                var converted = o as AdditionalVerticalAdditionalStudCreateData;
                if (converted != null
                    && !string.IsNullOrWhiteSpace(converted.AdditionalElementTag)
                    && converted.AdditionalElementTag.StartsWith("SupportStudFromOpeningHorizontalExtension"))
                {
                    return false;
                }
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Builds "AdditionalStudFromOpeningHorizontalExtension.Left.OpeningUid-" plus the UID, or
        /// ".Right" for any side other than left. The prefix holds no hyphen, so the orphan check
        /// can take everything after the first hyphen as the UID.
        /// </summary>
        private static string GetAdditionalStudTag(FrameSide side, string openingUid)
        {
            var tag = "AdditionalStudFromOpeningHorizontalExtension";
            if (side == FrameSide.Left)
            {
                tag += ".Left";
            }
            else
            {
                tag += ".Right";
            }
            tag += ".OpeningUid-" + openingUid;
            return tag;
        }

        /// <summary>
        /// Same format with the SupportStudFromOpeningHorizontalExtension prefix. A null UID just
        /// leaves the tag ending at the hyphen.
        /// </summary>
        private static string GetSupportStudTag(FrameSide side, string openingUid)
        {
            var tag = "SupportStudFromOpeningHorizontalExtension";
            if (side == FrameSide.Left)
            {
                tag += ".Left";
            }
            else
            {
                tag += ".Right";
            }
            tag += ".OpeningUid-" + openingUid;
            return tag;
        }
    }
}
