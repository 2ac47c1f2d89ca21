/*
 * Rebuilds the framing around a wall's openings so that it matches the host's current openings:
 * support headers, headers, sills, header and sill frames with cripple ridges, trimmers, kings and
 * cripples. The entry point compares host openings with the stored ones, deletes the framing of
 * openings that are gone, builds the new ones, then refreshes, sorts and fully updates the merged
 * list. A full update runs a horizontal pass (widest opening first), regenerates the document,
 * then runs a vertical pass with intersection checks on. A post pass follows, and the static
 * overlay manager and cripple segment list are shared by all these steps.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.BetweenOpenings;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Utilities;
using BelveTra.ElementUtils;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.XmlConfigurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Top;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.SideCutOutOpening;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.OpeningModel.Configurations.LayeredTypes;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.TopSupportHeader;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Number;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.OpeningElementUpdaters.PostUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update
{
    /// <summary>
    /// All state lives in static fields, so every call reads and replaces the same overlay manager
    /// and segment lists; callers outside UpdateOpenings see whatever the last update left there.
    /// </summary>
    public static class OpeningUpdater
    {
        /// <summary>
        /// Replaced by each UpdateOpenings call that has at least one opening. Its intersector runs
        /// with checks off during the horizontal pass and on from the vertical pass onward. The
        /// post pass, the cripple ridge updaters and GetEndIntersectionWithSillFrameIfNeeded all
        /// read it, so they need an update to have run first.
        /// </summary>
        public static OpeningOverlayManager OverlayManagerSingelton;

        /// <summary>
        /// Stud segments that cripples are aligned to. It is null when the auto-align setting is
        /// off. It is set before the horizontal pass, may be recomputed in the post pass once kings
        /// exist, and is handed to both cripple updater factories.
        /// </summary>
        public static List<VerticalFrameSegment> _verticalSegmenstForCripples;

        public static void UpdateOpenings(FramingUpdater updater)
        {
            try
            {
                // The updater's frame and manager supply the document, host, profile, level, stud
                // symbol and datum plane used by every step below.
                TotalFrame totalWallFrame = updater._frame;
                WallFramingManager frameManager = updater._frameManager;

                // With no stored opening list there is nothing to compare against, so the method
                // does nothing. Any exception in this block is caught below and ends the update
                // silently.
                if(totalWallFrame.FrameOpenings != null)
                {
                    Document doc = frameManager.FrameHost.Document;

                    // The host's openings are copied into a new list, so that the diff can
                    // recalculate joined openings in it without touching the manager's sequence.
                    var hostOpeningsConverted = frameManager.FrameHostOpenings.ToList();

                    List<FrameOpening> openingsToDelete, openingsToAdd, openingsToUpdate;
                    // Splits openings into three lists: stored ones with no host match (delete),
                    // host ones with no stored match (add), and stored ones matched to a host
                    // opening, which get refreshed profile data (update).
                    GetOpeningChanges(hostOpeningsConverted, totalWallFrame.FrameOpenings, out openingsToDelete, out openingsToAdd, out openingsToUpdate, doc, frameManager.FrameHost, totalWallFrame, frameManager.FrameHostProfile.ProfilePlane);

                    // The framing of removed openings goes first, so the build below does not meet
                    // their old beams.
                    FrameDeleter.Delete(openingsToDelete, updater.Doc);
                    // Builds only the new openings, with every pass including kings and cripples.
                    // An empty add list returns false at once. A true result means the user
                    // cancelled, and the stored opening list is then left unchanged.
                    bool was_terminated_by_user = UpdateOpenings(frameManager.FrameHost, doc, openingsToAdd, frameManager.FramingSymbols.VerticalStudSymbol.Symbol, frameManager.FrameHostLevel, totalWallFrame, updater, frameManager.FrameHostProfile, updater._frameManager);

                    if(was_terminated_by_user)
                    {
                        return;
                    }

                    // Added openings are merged into the update list, so they are processed a
                    // second time in the full update below.
                    openingsToUpdate.AddRange(openingsToAdd);

                    // Openings marked for deletion are dropped from the frame's list here.
                    totalWallFrame.FrameOpenings = openingsToUpdate;

                    foreach(var fOpening in totalWallFrame.FrameOpenings)
                    {
                        // Each opening's info is recomputed against the current frame and profile
                        // before sorting, because sorting and framing read that info.
                        RefreshOpeningInfo(fOpening, doc, totalWallFrame, frameManager);
                    }

                    // The frame keeps its openings ordered along the datum plane's bottom-to-top
                    // direction. The vertical and post passes walk them in this order.
                    totalWallFrame.FrameOpenings = FrameOpeningUtils.SortFrameOpenings(totalWallFrame.FrameOpenings, frameManager.DatumPlane.BottomToTop);

                    // The full update over all kept and added openings. Its cancel result is not
                    // checked, since nothing follows it.
                    UpdateOpenings(frameManager.FrameHost, doc, totalWallFrame.FrameOpenings, frameManager.FramingSymbols.VerticalStudSymbol.Symbol, frameManager.FrameHostLevel, totalWallFrame, updater, frameManager.FrameHostProfile, updater._frameManager);
                }

            }
            catch
            {               
            }
        }

        /// <summary>
        /// Recomputes an opening's info from the document, frame and host profile. For a joined
        /// opening linked to its wall, it then reapplies the wall type's framing configuration to
        /// every single opening inside the join.
        /// </summary>
        public static void RefreshOpeningInfo(FrameOpening fOpening, Document doc, TotalFrame totalWallFrame, WallFramingManager wallFramingMngr)
        {
            fOpening.UpdateInfo(doc, totalWallFrame, wallFramingMngr.FrameHostProfile, fOpening.OpeningInfo.ProfileOfOpening, false);

            // Only joined openings with the wall-link flag get the configuration step. Single
            // openings stop after UpdateInfo.
            if (fOpening.IsJoinedOpening() && fOpening.JoinedOpening.UpdateOpeningByWallLink)
            {
                try
                {
                    // Builds the host object's layer info from the parent host's type. The null
                    // second argument is passed through as it stands.
                    var hostLayerInfo = Ac.Revit.Framing4D.UI.ViewModels.FrameHostTypes.HostObjectAttrbutesAndLayerInfo.GetHostObjectLinkInfoUpdatedLightweightVersion(HostObjectUtilities.GetHostObjectType(wallFramingMngr.FrameHost.ParentHost), null);

                    // The configuration is looked up by the frame's main layer. When no entry
                    // matches, the opening keeps its current settings.
                    HostObjectLayerConfigVM wallHostConfig = hostLayerInfo.FindInConfig(doc, totalWallFrame.LayerInfo.MainLayer);
                    if (wallHostConfig != null)
                    {
                        WallPlusConfigRepository wallPlusMngr = WallPlusConfigRepository.GetConfigurationsRepository();

                        FrameConfigurationInfo config = wallPlusMngr.GetConfiguration(wallHostConfig);
                        if (config != null)
                        {
                            // The configuration's types are checked against the document and the
                            // global caches before they are applied. Its result is not used.
                            config.IsAllTypesValid(doc, GLOBAL_SETTINGS.GlobalBeamsCache, GLOBAL_SETTINGS.GlobalDetailsStatic);

                            // The joined opening is split into its single openings, and each
                            // receives the same configuration.
                            var singleOpenings = fOpening.GetSingleFrameOpenings(false);

                            foreach (var sinfOpening in singleOpenings)
                            {
                                FrameDefaultUtilities.ApplySettingsToOpening(sinfOpening, wallFramingMngr.FrameHost, totalWallFrame, config, false);
                            }

                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Decides whether top trimmers are built; otherwise they are deleted. Either a valid top
        /// edge or an existing header frame is enough. For example, IsTopValid false with a header
        /// frame gives true.
        /// </summary>
        public static bool IsTopCripplesAllowed(FrameOpening fOpening, bool headerFrameExists)
        {
            return fOpening.OpeningInfo.IsTopValid || headerFrameExists;
        }

        /// <summary>
        /// Mirror of the top rule for the bottom: a valid bottom edge or an existing sill frame
        /// enables bottom cripples and bottom trimmers.
        /// </summary>
        public static bool IsBottomCripplesAllowed(FrameOpening fOpening, bool sillFrameExists)
        {
            return fOpening.OpeningInfo.IsBottomValid || sillFrameExists;
        }

        /// <summary>
        /// Last step of an opening's vertical work. Top cripples are always created or updated, and
        /// bottom cripples only when the bottom rule allows. Afterwards, elements inside protection
        /// boxes that the cripple ridge beams cross are deleted.
        /// </summary>
        private static void CreateUpdateCripples(WallFramingManager frameManager, FramingHost frameHost, Document doc, FrameOpening fOpening, TotalFrame frame, IProfileIntersectionProvider intersectManager, bool headerFrameExists, bool sillFrameExists, FamilySymbol topCrippleSymbol)
        {
            // The updater gets the shared header segment, the opening's top offset, the auto-align
            // setting and the static segment list, so cripples can line up with studs when that
            // setting is on.
            var topCrippleUpdater = TopCrippleUpdaterFactory.Create(frameManager, fOpening, intersectManager, topCrippleSymbol, new SharedSegmentAndHeader(fOpening, doc, frame), fOpening.TopCrippleStudsManager, fOpening.OpeningInfo.OpeningUID, fOpening.GetTopOffset(true), frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value, _verticalSegmenstForCripples);
            topCrippleUpdater.CreateUpdateTopCripples(headerFrameExists);

            // The user's cancel stops the method before the bottom cripples and protection
            // cleanup.
            if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
            {
                return;
            }

            if (IsBottomCripplesAllowed(fOpening, sillFrameExists))
            {
                var bottomCrippleUpdater = BottomCrippleUpdaterFactory.Create(frameManager, fOpening, intersectManager, new SharedSegmentAndSill(fOpening, doc, frame), fOpening?.BottomCrippleStudsManager, fOpening.OpeningInfo.OpeningUID, fOpening.GetBottomOffset(true), frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value, _verticalSegmenstForCripples, fOpening.OpeningSettings.BottomCrippleBlock.CustomConnection);
                bottomCrippleUpdater.CreateUpdateBottomCrippleStuds(headerFrameExists);
            }
            else
            {
                // When bottom cripples are not allowed, any left from an earlier update are
                // deleted, so stale studs do not remain.
                FrameDeleter.Delete(fOpening.BottomCrippleStudsManager, doc);
            }

            try
            {
                // Protection boxes mark zones where cripples cannot be added. Each box lists the
                // elements it was built from.
                var protectionBoxes = LimiitingFrameBoxesUtils.GetProtectionBoxesCantAddCripples(frame, frameHost, null);

                // For each top cripple ridge beam of the header frame, every box it crosses has
                // all its other members deleted, while the beam itself is kept by comparing unique
                // ids.
                foreach (var beam in fOpening.HeaderFrame.GetTopCrippleRidgeBeams(doc))
                {
                    var intersctedWithProtection = protectionBoxes.FindAll(protectionBox => protectionBox.IsIntersecting(beam, false));
                    if (intersctedWithProtection.Any())
                    {
                        foreach (OrientedBoundingBoxFromElements protectionBox in intersctedWithProtection)
                        {
                            foreach (var x in protectionBox.members)
                            {
                                if (x.ElemenUid != beam.UniqueId)
                                {
                                    DocumentUtils.DeleteElement(frameHost.Document, x.ElemenUid);
                                }
                            }
                        }
                    }
                }

                // Same cleanup for the sill frame's ridge beams. An exception in the header loop
                // skips this loop as well, because both share one try block.
                foreach (var beam in fOpening.SillFrame.GetTopCrippleRidgeBeams(doc))
                {
                    var intersctedWithProtection = protectionBoxes.FindAll(protectionBox => protectionBox.IsIntersecting(beam, false));
                    if (intersctedWithProtection.Any())
                    {
                        foreach (OrientedBoundingBoxFromElements protectionBox in intersctedWithProtection)
                        {
                            foreach (var x in protectionBox.members)
                            {
                                if (x.ElemenUid != beam.UniqueId)
                                {
                                    DocumentUtils.DeleteElement(frameHost.Document, x.ElemenUid);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Picks the family symbol for top cripples. It is the first symbol of the top cripple
        /// block's custom connection for the given layer width, or the passed default when any link
        /// in that chain is null or no symbol fits.
        /// </summary>
        public static FamilySymbol GetTopCrippleSymbol(FrameOpening fOpening, FamilySymbol fs, Document doc, double currentLayerWidth, bool tryToPrioritizeTrimmerFamily = false)
        {
            FamilySymbol defaultSelection = fs;

            FamilySymbol winnerCrippleBlock = fOpening?.OpeningSettings?.TopCrippleBlock?.CustomConnection?.Definition?.GetFirstSymbol(doc, currentLayerWidth);
            if (winnerCrippleBlock != null)
            {
                defaultSelection = winnerCrippleBlock;
            }

            return defaultSelection;
        }

        /// <summary>
        /// Bottom counterpart of GetTopCrippleSymbol. It reads the bottom cripple block's custom
        /// connection and falls back to the given symbol.
        /// </summary>
        public static FamilySymbol GetBottomCrippleSymbol(FrameOpening fOpening, FamilySymbol fs, Document doc, double currentLayerWidth)
        {
            FamilySymbol defaultSelection = fs;

            FamilySymbol winnerCrippleBlock = fOpening?.OpeningSettings?.BottomCrippleBlock?.CustomConnection?.Definition?.GetFirstSymbol(doc, currentLayerWidth);
            if (winnerCrippleBlock != null)
            {
                defaultSelection = winnerCrippleBlock;
            }

            return defaultSelection;
        }

        /// <summary>
        /// Collects the stud segments that cripples align to. Side segments are recalculated first,
        /// so the calculator works from the current frame edges.
        /// </summary>
        public static List<VerticalFrameSegment> GetVerticalSegments(Document doc, TotalFrame totalWallFrame, WallFramingManager frameManager)
        {
            totalWallFrame.RecalculateDGR1(doc, totalWallFrame.SideSegments, frameManager.FrameHostProfile, totalWallFrame);

            var verticalSegmentsCalculator = BelveTra.Revit.FramingExtensions4D.Classes.Framing.Studs.Calculator.StudsCalculatorFactory.Create(frameManager);
            // The calculator returns the left and right stud groups. Their segments are
            // concatenated, left first, before sorting.
            verticalSegmentsCalculator.GetLeftRightStudGroups(out VerticalFrameSegmentGroup frameSegmentsGroupLeft, out VerticalFrameSegmentGroup frameSegmentsGroupRight);

            var studSegments = new List<VerticalFrameSegment>();
            studSegments.AddRange(frameSegmentsGroupLeft.Segments);
            studSegments.AddRange(frameSegmentsGroupRight.Segments);

            // Sorting along the frame's start-to-end direction gives the cripple updaters segments
            // ordered across the wall instead of grouped by side.
            var comparer = new VerticalFrameSegmentByDirectionComparer(totalWallFrame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), doc);

            studSegments.Sort(comparer);
            return studSegments;
        }

        /// <summary>
        /// Runs the three-phase update over the given openings and returns true only when the user
        /// cancelled. An empty list returns false without touching the overlay manager. When
        /// isCreateFramePhase is set, extending headers and sills is skipped and the post pass may
        /// realign cripples to newly built kings.
        /// </summary>
        public static bool UpdateOpenings(FramingHost frameHost, Document doc, List<FrameOpening> frameOpenings,  FamilySymbol fs, Level l, TotalFrame frame, FramingUpdater updater, HostObjectProfileInLayer wallsProfile, WallFramingManager frameManager, bool isCreateFramePhase = false)
        {
            if (frameOpenings.Any())
            {
                // A fresh overlay manager per call, so kings and trimmers from earlier updates are
                // not mixed in. Checks stay off until the vertical pass, because headers and sills
                // are still being built.
                OverlayManagerSingelton = new OpeningOverlayManager(frame, doc);
                OverlayManagerSingelton.Intersector.CheckIntersections = false;
                // The frame's outline polygon with offsets, taken from the updater and used by the
                // overlay manager's geometry tests.
                OverlayManagerSingelton.FrameProfileWithOffsetsPolygon = FramePolygon.GetFramePolygon(updater);

                if (frameOpenings.Any(x => !x.IsJoinedOpening()))
                {
                    try
                    {
                        // Segments are only needed when at least one single opening exists and
                        // auto-align is on. If computing them throws, the field keeps the value
                        // from the previous update.
                        _verticalSegmenstForCripples = frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value ? GetVerticalSegments(doc, frame, frameManager) : null;
                    }
                    catch
                    {
                    }
                }

                if (!isCreateFramePhase)
                {
                    // Outside the create phase, headers and sills are extended where needed before
                    // any opening is framed. The returned flag is not used.
                    bool headerSillExtended = new ExtendOpeningUtils(frameManager.Frame, frameManager.FrameHostProfile.ProfilePlane, frameOpenings, frameManager.FrameHost, updater).ExtendHeaderSillIfNeeded(false);
                }

                // One intersection provider built on the host profile and datum plane serves every
                // opening in this call.
                ProfileIntersectionProvider intersectManager = new ProfileIntersectionProvider(frameManager.FrameHostProfile.Profile, frameManager.DatumPlane);

                // Collects every opening, so the side cut-out work can run once for all of them in
                // the post pass.
                FramesCutOutOpeningManager allOpeningsSideCutOutManager = new FramesCutOutOpeningManager(frame, frameManager.FrameHost, doc, intersectManager, fs);

                // Joined updaters are created in the horizontal pass and reused by uid in the
                // vertical pass. A joined opening that skipped this loop would fail the later
                // dictionary lookup.
                var joinedOpeningUidToJoinedOpeningUpdaterMap = new Dictionary<string, JoinedOpeningUpdater>();


                // Widest openings are framed first. For example, widths 3.0, 1.2 and 2.0 are
                // handled as 3.0, 2.0, 1.2.
                var orderedFrameOpenings = frameOpenings.OrderByDescending(x => x.OpeningInfo.Width);
                foreach (var fOpening in orderedFrameOpenings)
                {
                    allOpeningsSideCutOutManager.Add(fOpening);
                    // Reset for every opening, so each starts with an empty list.
                    _topCripplesFroBottomCrippleAllign = new List<VerticalFrameSegment>();
                    if (fOpening.IsJoinedOpening())
                    {
                        var idealComplexOpeningOld = new JoinedOpeningUpdater(frameHost, l, frame, wallsProfile.GetCurrentLayerWidth(), intersectManager, frameHost.Fv, fs, frameManager);
                        joinedOpeningUidToJoinedOpeningUpdaterMap.Add(fOpening.JoinedOpening.OpeningUid, idealComplexOpeningOld);
                        // Joined openings get only their horizontal members here; their vertical
                        // members wait for the vertical pass.
                        idealComplexOpeningOld.CreateUpdate(fOpening.JoinedOpening, OpeningUpdateMode.OnlyHorizontalElements);
                    }
                    else
                    {
                        // Side cut-out openings with a profile may be stretched to the frame's end
                        // before framing. The flag decides whether top and bottom side cuts count.
                        if (fOpening.OpeningInfo.HasProfileAndIsSideCutOutOpening(SideCutOutOpeningManager.IncludeTopBottomSideCutOpenings))
                        {
                            new ExtendSideCutOutOpeningToFrameEndService(frameManager).ExtendIfNeeded(fOpening);
                        }

                        // Wide, low openings in wood frames keep only their cripples. With ratio
                        // R, a 2.0 wide, 0.5 high opening qualifies when 2.0 > 0.5·R, that is R <
                        // 4. Zero-size openings and standard Revit openings are excluded.
                        if (fOpening.OpeningInfo.Width > fOpening.OpeningInfo.Height * GLOBAL_SETTINGS.ThinLongOpeningWithOnlyCrriplesWidthToHeightRatio && !DoubleUtilities.IsDoublesEqual(fOpening.OpeningInfo.Width, 0) && !DoubleUtilities.IsDoublesEqual(fOpening.OpeningInfo.Height, 0) && !fOpening.IsStandartRevitOpening(doc) && frame.GetConfigurationType() == Config.ConfigurationType.Wood)
                        {
                            FrameOpeningSettingsApplier.ClearOpeningElementsExceptCripples(fOpening, doc, frame);
                        }

                        // Horizontal pass for single openings: headers and sills are built, kings
                        // and trimmers are not.
                        CreateUpdateOpening(frameHost, doc, fOpening, fs, l, frame, wallsProfile, frameManager, intersectManager, true, false);
                    }

                    if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }

                // Regenerating makes the new headers and sills visible to the intersection queries
                // of the vertical pass.
                DocumentRefreshUtils.RegenerateDocument(doc);

                // Vertical pass over openings in list order. A cancel inside it returns true at
                // once.
                if(CreateUpdateVerticalOpeningElements(frameHost, doc, frameOpenings, fs, l, frame, wallsProfile, frameManager, intersectManager, joinedOpeningUidToJoinedOpeningUpdaterMap))
                {
                    return true;
                }

                // The lambda lets the post pass rerun the vertical pass. Because the parameter is
                // an Action, the lambda's cancel result is discarded.
                if(PostOpeningsUpdate(doc, frameOpenings, allOpeningsSideCutOutManager, frame, frameManager, isCreateFramePhase, () => CreateUpdateVerticalOpeningElements(frameHost, doc, frameOpenings, fs, l, frame, wallsProfile, frameManager, intersectManager, joinedOpeningUidToJoinedOpeningUpdaterMap)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Vertical pass: turns intersection checks on and rebuilds each opening's vertical
        /// members. It returns true when the user cancels between openings.
        /// </summary>
        private static bool CreateUpdateVerticalOpeningElements(FramingHost frameHost, Document doc, List<FrameOpening> frameOpenings, FamilySymbol fs, Level l, TotalFrame frame, HostObjectProfileInLayer wallsProfile, WallFramingManager frameManager, ProfileIntersectionProvider intersectManager, Dictionary<string, JoinedOpeningUpdater> joinedOpeningUidToJoinedOpeningUpdaterMap)
        {
            OverlayManagerSingelton.Intersector.CheckIntersections = true;
            // The intersector is initialised after the horizontal pass and its regeneration, so it
            // works from the members those steps built.
            OverlayManagerSingelton.Intersector.Init();

            foreach (var fOpening in frameOpenings)
            {
                _topCripplesFroBottomCrippleAllign = new List<VerticalFrameSegment>();
                if (!fOpening.IsJoinedOpening())
                {
                    // Single openings: headers are skipped and kings, trimmers and cripples are
                    // built.
                    CreateUpdateOpening(frameHost, doc, fOpening, fs, l, frame, wallsProfile, frameManager, intersectManager, false);
                }

                if (fOpening.IsJoinedOpening())
                {
                    // A joined opening's updater from the horizontal pass is reused here for its
                    // vertical members.
                    var idealComplexOpeningOld = joinedOpeningUidToJoinedOpeningUpdaterMap[fOpening.JoinedOpening.OpeningUid];
                    idealComplexOpeningOld.CreateUpdate(fOpening.JoinedOpening, OpeningUpdateMode.OnlyVerticalElements);
                }

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Final pass. It optionally realigns cripples to new kings, registers every king and
        /// trimmer with the overlay manager, finishes side cut-outs, marks intersecting kings,
        /// removes duplicate support header beams and numbers each opening's elements. It returns
        /// true only on cancel.
        /// </summary>
        private static bool PostOpeningsUpdate(Document doc, List<FrameOpening> frameOpenings, FramesCutOutOpeningManager allOpeningsSideCutOutManager, TotalFrame frame, WallFramingManager frameManager, bool isCreateFramePhase, Action reupdateCripples)
        {
            // Only when creating a frame, with at least one single opening and auto-align on, and
            // when the between-opening alignment depends on kings. Segments are then rebuilt from
            // the studs as they now stand and the vertical pass runs again.
            if (isCreateFramePhase && frameOpenings.Any(x => !x.IsJoinedOpening()) && frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value)
            {
                if (frame.CommonWallFrameInfo.ToolsSettings.StudsBetweenOpeningOptions.AlignmentType.IsKingsDependent())
                {
                    _verticalSegmenstForCripples = GetVerticalSegments(doc, frame, frameManager);
                    reupdateCripples?.Invoke();
                }
            }

            DocumentRefreshUtils.RegenerateDocument(doc);

            foreach (var fOpening in frameOpenings)
            {
                // Kings and trimmers are tagged with the join's uid for joined openings, so all
                // parts of one join share a tag.
                string openingUid = fOpening.OpeningInfo.OpeningUID;
                if (fOpening.IsJoinedOpening())
                {
                    openingUid = fOpening.JoinedOpening.OpeningUid;
                }

                if (fOpening.KingStudsManager != null)
                {
                    var kings = fOpening.GetKingBeams(doc);
                    foreach (var king in kings)
                    {
                        OverlayManagerSingelton.AddKing(king, Mark.StudType.KingStud, openingUid);
                    }
                }

                if (fOpening.TrimmerStudsManager != null)
                {
                    var trimmers = fOpening.GetTrimerBeams(doc);
                    foreach (var trimmer in trimmers)
                    {
                        // Trimmers go through AddKing too, told apart by their stud type.
                        OverlayManagerSingelton.AddKing(trimmer, Mark.StudType.TrimmerStud, openingUid);
                    }
                }

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return true;
                }

            }

            // Runs after every opening has been framed, so cut-out work sees all openings at once.
            allOpeningsSideCutOutManager.PostOpeningsUpdate();

            // Every king and trimmer is registered by now, so overlaps can be marked across
            // openings.
            OverlayManagerSingelton.MarkOutIntersectingKings();
            try
            {
                // Each support header beam is paired with its location curve once, so the
                // duplicate search does not query the model again for every pair.
                var supportHeaderBeams = frame.GetBeams(doc, new List<Mark.StudType> { Mark.StudType.TopSupportHeaderStud });
                var supportHeaderBeamsWithLocCurve = supportHeaderBeams.Select(x => new { Beam = x, LocationCurve = LocationUtils.GetLocationCurveCurve(x) }).ToList();
                // Beams are walked from last to second, and each is compared with the earlier
                // ones. The first equal curve within 0.0001 deletes the later beam. For example,
                // with A, B, C and C equal to A: C is deleted and A and B stay. A beam is only
                // ever compared with lower indexes that have not been deleted.
                for(int i = supportHeaderBeamsWithLocCurve.Count - 1; i > 0; i-- )
                {
                    for (int j = i - 1; j >= 0; j--)
                    {
                        var curve = supportHeaderBeamsWithLocCurve[i];
                        var curve2 = supportHeaderBeamsWithLocCurve[j];

                        if (CurveUtils.IsCurvesEqual(curve.LocationCurve, curve2.LocationCurve, 0.0001))
                        {
                            DocumentUtils.DeleteElement(doc, curve.Beam);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }

            // Numbering comes last, so it sees the final set of members after overlaps and
            // duplicates are handled.
            frameOpenings.ForEach(fOpening => new MostInsideOpeningElementsNumbering(fOpening, doc).Number());
            return false;
        }

        private static void CreateUpdateOpening(FramingHost frameHost, Document doc, FrameOpening fOpening, FamilySymbol fs, Level l, TotalFrame frame, HostObjectProfileInLayer wallsProfile, WallFramingManager frameManager, IProfileIntersectionProvider intersectManager, bool createHeaders = true, bool createKings = true)
        {
            try
            {
                // The width of the host profile's current layer, used for cripple symbol choice
                // and the downstream framing.
                double coreLayerWidth = wallsProfile.GetCurrentLayerWidth();

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                // Created per opening and passed to CreateUpdate and the king updater, then used
                // again below for the horizontal members.
                var deletedElementManager = DeletedVerticalOpeningElementsManagerFactory.Create(frameManager, fOpening);
                // Builds headers and sills and, when createKings is set, trimmers, kings and
                // cripples.
                CreateUpdate(frameHost, doc, fOpening, fs, l, frame, coreLayerWidth, intersectManager, frameManager, deletedElementManager, createHeaders, createKings);
                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                if (createKings)
                {
                    // Start and end data are written only after kings are built, because they
                    // describe those members.
                    StartEndDataSetter startEndDataSetter = new StartEndDataSetter(frame, null);
                    startEndDataSetter.SetStartEndData(fOpening, frameHost.Document);

                    bool allJoinsAreFine = false;

                    try
                    {
                        // Trimmers are rebuilt only when every horizontal element was repaired and
                        // the left or right trimmer's setting asks for a join to the top plate where
                        // the trimmer meets the support header at its end points.
                        allJoinsAreFine = deletedElementManager.FixHorizontalElements();

                        if (allJoinsAreFine && (fOpening.OpeningSettings.CustomTrimmerType.CustomTypeLeft.ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints || fOpening.OpeningSettings.CustomTrimmerType.GetCustomConnection(false).ConnectToTopPlateIfTrimmerToSupportHeaderJoinsWithEndPoints))
                        {
                            TrimmerUpdater updater = new TrimmerUpdater(frameManager, frameHost, frame, l, intersectManager);
                            updater.CreateUpdateTrimmerStuds(fOpening);

                            startEndDataSetter.SetForTrimmers(fOpening, doc);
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
        /// Core per-opening builder. With createHeaders it builds support header, header, header
        /// frame, sill and sill frame. With createKings it builds trimmers, kings, bottom and top
        /// trimmers and cripples. The sloped sill and header manager brackets all of this.
        /// </summary>
        private static void CreateUpdate(FramingHost frameHost, Document doc, FrameOpening fOpening, FamilySymbol fs, Level l, TotalFrame frame, double coreLayerWidth, IProfileIntersectionProvider intersectManager, WallFramingManager frameManager, IDeletedVerticalOpeningElementsManager deletedElementManager, bool createHeaders = true, bool createKings = true)
        {
            // Both flags come from the frame vector and steer header frame, sill frame, cripple
            // and trimmer choices below.
            bool headerFrameExists = FrameOpeningUtils.DoesHeaderFrameExists(fOpening, frame.CommonWallFrameInfo.FrameV);
            bool sillFrameExists = FrameOpeningUtils.DoesSillFrameExists(fOpening, frame.CommonWallFrameInfo.FrameV);

            SlopedSillHeaderManager changesManager = new SlopedSillHeaderManager(sillFrameExists, headerFrameExists, fOpening);
            // PreUpdate runs before any member is built. The finally block runs PostUpdate even on
            // a cancel return or an exception.
            changesManager.PreUpdate();
            try
            {
            if (createHeaders)
            {
                if (fOpening.OpeningInfo.IsTopValid)
                {
                        try
                        {
                            // The support header is placed from the header's top segment line,
                            // then framed as TopSupportHeaderStud beams.
                            TopSupportHeaderManager topSupportHeaderManager = new TopSupportHeaderManager(frameManager, fOpening.OpeningInfo.IsTopValid, fOpening.OpeningHeader.TopSegment.ProfileCurve.GetCurve() as Line);
                            topSupportHeaderManager.CalaculateHeaderPosition(new SharedSegmentAndHeaderSimple(new SharedSegmentAndHeader(fOpening, doc, frame), doc, frame));

                            CustomHeaderFramer cHeaderFramer = new CustomHeaderFramer(frameManager, Mark.StudType.TopSupportHeaderStud);
                            cHeaderFramer.CreateUpdateOpeningHeader(fOpening, new SharedSegmentAndHeaderSimple(new SharedSegmentAndHeader(fOpening, doc, frame), doc, frame), new OffsetInfo());

                            // When header changes are not allowed, the regular header is framed
                            // with recalculated offsets. Otherwise its beams are deleted and the
                            // segment gets a new beam manager built with true.
                            if (!changesManager.IsHeaderChagesAllowed())
                            {
                                CustomHeaderFramer cHeaderFramerv2 = new CustomHeaderFramer(frameManager, Mark.StudType.HeaderStud);
                                cHeaderFramerv2.CreateUpdateOpeningHeader(fOpening, new SharedSegmentAndHeader(fOpening, doc, frame), fOpening.GetOffsetInfoWithRecalculations());

                            }
                            else
                            {
                                DocumentUtils.DeleteElements(fOpening.OpeningHeader.GetAllBeams(doc, true), doc);
                                fOpening.OpeningHeader.TopSegment.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(true);
                            }
                        }
                        catch { }
                }
                else
                {
                    // An invalid top edge removes both the header and the support header.
                    FrameDeleter.Delete(fOpening.OpeningHeader, doc);
                    FrameDeleter.Delete(fOpening.TopSupportHeader, doc);
                }

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                if (headerFrameExists)
                {
                    ComplexHeaderUpdater complexHeaderUpdater = new ComplexHeaderUpdater(fOpening, frameManager);

                    // The top cripple symbol types the ridge block, so ridges match the cripples.
                    FamilySymbol topCrippleSmb = GetTopCrippleSymbol(fOpening, fs, doc, frame.GetCurrentLayerWidth(), false);

                    RidgeBlock ridgeBlock = null;
                    try
                    {
                        // A one-item join named Ridge, placed at ExternalSide1, count 1, typed by
                        // depth from the cripple symbol. If building it throws, ridgeBlock stays
                        // null and is passed on as null.
                        CustomConnectionBase ridgeBlockDef = new CustomConnectionBase();
                        ridgeBlockDef.Definition.ConfigurationName = "Ridge";
                        var first = MigrateTJoinsToCustom.CreateStandard();
                        first.JoinItemDefinition.Position = JoinItemPossition.ExternalSide1;
                        first.JoinItemDefinition.Count = 1;
                        first.TypeDefinition = new SerializedTypeByDepth(topCrippleSmb);
                        ridgeBlockDef.Definition.Items.Add(first);
                        ridgeBlock = new RidgeBlock() { Block = ridgeBlockDef };
                    }
                    catch
                    {
                    }

                    HeaderFrameManager headerFramer = new HeaderFrameManager(frameManager, fOpening);
                    headerFramer.FormHeaderFrameProfile(fOpening, complexHeaderUpdater, ridgeBlock);
                    try
                    {
                        // After the profile is formed, the item's position is set to Standart
                        // before the ridge updater uses the same block. With a null block the step
                        // is skipped through the catch.
                        ridgeBlock.Block.Definition.Items[0].JoinItemDefinition.Position = JoinItemPossition.Standart;
                    }
                    catch
                    {
                    }

                    var crippleRidgeHandler = new BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame.CrippleRidge.CrippleRidgeUpdater(frameManager, fOpening, complexHeaderUpdater, OverlayManagerSingelton, topCrippleSmb, ridgeBlock);
                    crippleRidgeHandler.CreateUpdateCrippleRidges();
                }
                else
                {
                    if (fOpening.HeaderFrame != null)
                    {
                        // Without a header frame, each single header frame left from before is
                        // deleted.
                        var singleFrames = fOpening.HeaderFrame.GetSingleHeaderFrames();
                        foreach (var singleFrame in singleFrames)
                        {
                            BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameDeleter.Delete(singleFrame, doc);
                        }
                    }
                }

                if (fOpening.OpeningInfo.IsBottomValid)
                {
                        // Same rule as the header: the sill is framed only when sill changes are
                        // not allowed, otherwise its beams are removed and its manager replaced.
                        if (!changesManager.IsSillChagesAllowed())
                        {
                            CustomSillFramer cSillFramer = new CustomSillFramer(frameManager);
                            cSillFramer.CreateUpdateOpeningSill(fOpening, fOpening.GetOffsetInfoWithRecalculations());
                        }
                        else
                        {
                            DocumentUtils.DeleteElements(fOpening.OpeningSill.GetAllBeams(doc, true), doc);
                            fOpening.OpeningSill.BottomSegment.ProfileCurve.FramingBeamsMngr = new FramingBeamsManager(true);
                        }
                    }
                else
                {
                    FrameDeleter.Delete(fOpening.OpeningSill, doc);
                }

                if (sillFrameExists)
                {
                    ComplexSillUpdater complexHeaderUpdater = new ComplexSillUpdater(fOpening, frameManager);

                    // Unlike the header branch, the sill symbol uses the core layer width read
                    // earlier.
                    FamilySymbol bottomCrippleSmb = GetBottomCrippleSymbol(fOpening, fs, doc, coreLayerWidth);

                    RidgeBlock ridgeBlock = null;
                    try
                    {
                        // Same Ridge block as the header branch, typed by the bottom cripple
                        // symbol.
                        CustomConnectionBase ridgeBlockDef = new CustomConnectionBase();
                        ridgeBlockDef.Definition.ConfigurationName = "Ridge";
                        var first = MigrateTJoinsToCustom.CreateStandard();
                        first.JoinItemDefinition.Position = JoinItemPossition.ExternalSide1;
                        first.JoinItemDefinition.Count = 1;
                        first.TypeDefinition = new SerializedTypeByDepth(bottomCrippleSmb);
                        ridgeBlockDef.Definition.Items.Add(first);
                        ridgeBlock = new RidgeBlock() { Block = ridgeBlockDef };
                    }
                    catch
                    {
                    }

                    SillFrameManager sillFramer = new SillFrameManager(frameManager, fOpening);
                    sillFramer.FormHeaderFrameProfile(fOpening, complexHeaderUpdater, ridgeBlock);
                    try
                    {
                        ridgeBlock.Block.Definition.Items[0].JoinItemDefinition.Position = JoinItemPossition.Standart;
                    }
                    catch
                    {
                    }

                    var crippleRidgeHandler = new BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.HeaderFrame.CrippleRidge.SillCrippleRidgeUpdater(frameManager, fOpening, complexHeaderUpdater, OverlayManagerSingelton, bottomCrippleSmb, ridgeBlock);
                    crippleRidgeHandler.CreateUpdateCrippleRidges();
                }
                else
                {
                    if (fOpening.SillFrame != null)
                    {
                        var singleFrames = fOpening.SillFrame.GetSingleHeaderFrames();
                        foreach (var singleFrame in singleFrames)
                        {
                            BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FrameDeleter.Delete(singleFrame, doc);
                        }
                    }
                }


                // Regenerating lets the vertical members below find the new horizontal members.
                DocumentRefreshUtils.RegenerateDocument(doc);
            }

            if (createKings)
            {
                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                // Trimmers are built before kings, and kings also get the deleted-element manager.
                TrimmerUpdater trimmerUpdater = new TrimmerUpdater(frameManager, frameHost, frame, l, intersectManager);
                trimmerUpdater.CreateUpdateTrimmerStuds(fOpening);

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                KingUpdater kingUpdater = new KingUpdater(frameHost, frame, fOpening, l, intersectManager, frameManager, deletedElementManager);
                kingUpdater.CreateUpdateKingStuds(fOpening);

                if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                {
                    return;
                }

                // Bottom trimmers follow the bottom cripple rule; when it fails, stale ones are
                // deleted.
                if (IsBottomCripplesAllowed(fOpening, sillFrameExists))
                {
                    var bottomTrimmerUpdater = BottomTrimmerUpdaterFactory.Create(frameManager, frameHost, doc, frame, fOpening, l, intersectManager);
                    bottomTrimmerUpdater.Update();

                    if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                    {
                        return;
                    }
                }
                else
                {
                    FrameDeleter.Delete(fOpening.BottomTrimmerStudsManager, doc);
                }

                // Top trimmers follow IsTopCripplesAllowed; when it fails, stale ones are deleted.
                if (IsTopCripplesAllowed(fOpening, headerFrameExists))
                {
                    var topTrimmerUpdater = TopTrimmerUpdaterFactory.Create(frameManager, frameHost, doc, frame, fOpening, l, intersectManager);
                    topTrimmerUpdater.Update();

                    if (Ac.ProgressBar.Progress.IsShown && Ac.ProgressBar.Progress.WasTerminatedByUser)
                    {
                        return;
                    }
                }
                else
                {
                    FrameDeleter.Delete(fOpening.TopTrimmerStudsManager, doc);
                }

                // Cripples come last, so they can align to the trimmers and kings just built.
                CreateUpdateCripples(frameManager, frameHost, doc, fOpening, frame, intersectManager, headerFrameExists, sillFrameExists, GetTopCrippleSymbol(fOpening, fs, doc, coreLayerWidth, false));
            }
            }
            finally
            {
                changesManager.PostUpdate();
            }
        }

        /// <summary>
        /// Sets a bottom-opening member's top end. A member joined at its end to another element
        /// gets that element's bracing top slope. Otherwise it gets a plain top slope, and a flange
        /// and end values taken from the sill's lowest beam.
        /// </summary>
        public static void SetTopSlopeAndFlangeForBottomOpening(SharedSegmentAndSill openingSill, Element beam, FramingBeam fb, TotalFrame frame)
        {
            try
            {
                // The end join decides the slope alone, and the method returns without touching
                // flanges.
                if(fb != null && fb.JoinstoOnEnd != null)
                {
                    BraceUpdater.SetBracingTopSlope(beam, fb.JoinstoOnEnd.Element as FamilyInstance, frame);
                    return;
                }

                BeamCreator.SetTopSlope(beam, null, null, true, false, false, true);

                if(openingSill != null)
                {
                    var mostBottomSillBeam = openingSill.Sill.GetMostBottomSillBeam(beam.Document, true);
                    // The top offset is asked for with 0; the flange it returns is used only when
                    // a lowest sill beam exists, otherwise the flange is 0.
                    openingSill.GetTopOffsetForBottomTrimmer(0, out double topFlange);

                    if (mostBottomSillBeam != null)
                    {
                        BeamCreator.SetTopFlange(beam, topFlange);
                    }
                    else
                    {
                        BeamCreator.SetTopFlange(beam, 0);
                    }

                    // Each end setting has its own try, so one failure does not stop the others.
                    try
                    {
                        BeamCreator.SetEndTF(beam, mostBottomSillBeam);
                    }
                    catch { }

                    try
                    {
                        BeamCreator.SetEndOffset(beam, mostBottomSillBeam);
                    }
                    catch { }

                    try
                    {
                        BeamCreator.SetEndCutOffset(beam, mostBottomSillBeam);
                    }
                    catch { }

                    try
                    {
                        BeamCreator.SetEndExtension(beam, mostBottomSillBeam);
                    }
                    catch { }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Top-opening counterpart: a start join gives a bracing bottom slope. Otherwise the member
        /// gets a bottom slope, and when setFlanges is set, a bottom flange and start values from
        /// the header's last beam.
        /// </summary>
        public static void SetTopSlopeAndFlangeForTopOpening(SharedSegmentAndHeader openingHeader, Element beam, FramingBeam fb, TotalFrame frame, bool setFlanges = true)
        {
            try
            {
                if (fb?.JoinstoOnStart != null)
                {
                    BraceUpdater.SetBracingBottomSlope(beam, fb.JoinstoOnStart.Element as FamilyInstance, frame);
                    return;
                }

                // The flange is read before the slope is set; with fb null the null-conditional
                // check falls through to here.
                openingHeader.GetBottomOffsetForTopTrimmer(0, out double bottomFlange);

                BeamCreator.SetBottomSlope(beam, null, null, true, false, false, true);

                if (setFlanges)
                {
                    // The last of the header's beams is taken as the top one. With no beams it is
                    // null and passed on as is.
                    var mostTopHeaderBeam = openingHeader.Header.GetAllBeams(beam.Document, true).LastOrDefault();

                    BeamCreator.SetBottomFlange(beam, bottomFlange);

                    try
                    {
                        BeamCreator.SetStartTF(beam, mostTopHeaderBeam);
                    }
                    catch { }

                    try
                    {
                        BeamCreator.SetStartOffset(beam, mostTopHeaderBeam);
                    }
                    catch
                    {
                    }

                    try
                    {
                        BeamCreator.SetStartCutOffset(beam, mostTopHeaderBeam);
                    }
                    catch
                    {
                    }

                    try
                    {
                        BeamCreator.SetStartExtension(beam, mostTopHeaderBeam);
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
        /// Moves the low end of a vertical member onto the sill structure. It tries the sill frame,
        /// then the overlay intersector, and finally the opening's bottom line. It returns the
        /// point with a flag parsed from the sill frame hit.
        /// </summary>
        public static InersectionResult GetEndIntersectionWithSillFrameIfNeeded(Document doc, FrameOpening fOpening, XYZ end, FrameVectorBase fv, FramingBeam framingBeam, SharedSegmentAndSill sill, string openingUid, TotalFrame frame)
        {

            bool startExtended = false;

            if (fOpening != null)
            {
                // The sill frame is tried only for S0Y0X sills or openings whose bottom edge is
                // not valid.
                if (fOpening.OpeningSill.SillType == OpeningSillType.S0Y0X || !fOpening.OpeningInfo.IsBottomValid)
                {
                    if (fOpening.SillFrame != null)
                    {
                        PointAndElement endPS = fOpening.SillFrame.GetIntersection(fOpening, fv, doc, end, false, frame);
                        if (endPS != null)
                        {
                            end = endPS.Point;
                            framingBeam.JoinstoOnEnd = endPS;

                            if (endPS.AdditionalData != null)
                            {
                                // The hit's extra data is parsed as a bool. Unparsable text leaves
                                // startExtended false.
                                Boolean.TryParse(endPS.AdditionalData.ToString(), out startExtended);
                            }
                        }
                    }
                }
            }

            bool is_vertical_line_dependent_opening = fOpening != null && fOpening.OpeningInfo.IsSillSlopedAndSingleLine(fv);
            // The upward search runs for sloped single-line sills, or when the sill's bottom
            // segment is not parallel to the frame's left-to-right vector. A level sill with no
            // slope keeps the end from the first step.
            bool is_thick_sill = is_vertical_line_dependent_opening || !fv.LeftToRight.IsVectorsEqualAnySide(sill.Sill.BottomSegment.ProfileCurve.GetVector());

            if (is_thick_sill)
            {
                // Searches from the end along bottom-to-top for members of this opening, as a
                // bottom cripple. This needs OverlayManagerSingelton to be set by an earlier
                // update.
                PointAndElement endPS = OverlayManagerSingelton.Intersector.IntersectWithElement(end, fv.BottomToTop, fv.Normal, openingUid, Mark.StudType.BottomCripleStud, false, false, false, true, false, true);

                if (endPS != null)
                {
                    end = endPS.Point;
                    framingBeam.JoinstoOnEnd = endPS;
                }
                else
                {
                    // The bottom line fallback applies only when the sill has no beams and an
                    // opening is given. The join is cleared because no element is hit.
                    if (!sill.Sill.GetAllBeams(doc, true).Any())
                    {
                        if (fOpening != null)
                        {
                            Line bottomOpeningLine = fOpening.OpeningInfo.GetBottomCurveWithBothOpeningOffsets(fv, fOpening, true, true, true);
                            // An unbounded vertical line through the end is intersected with the
                            // opening's bottom curve with both offsets. With no crossing the end
                            // stays unchanged.
                            Line bLine = LineUtils.NewLineUnbound(end, fv.BottomToTop);

                            var intersection = IntersectionUtils.GetCurvesIntersectionPoint(bottomOpeningLine, bLine);
                            if (intersection != null)
                            {
                                end = intersection;
                                framingBeam.JoinstoOnEnd = null;
                            }
                        }
                    }
                }
            }

            return new InersectionResult(end, startExtended);
        }

        /// <summary>
        /// Diffs host openings against the frame's openings by IsEqualOpenings. For example, host
        /// {A, B} against stored {A′, C} with A equal to A′ gives update [A′], add [B] and delete
        /// [C].
        /// </summary>
        public static void GetOpeningChanges(List<FrameOpening> wallOpenings, List<FrameOpening> currentFrameOpenings, out List<FrameOpening> openingsToDelete, out List<FrameOpening> openingsToAdd, out List<FrameOpening> openingsToUpdate, Document doc, FramingHost frameHost, TotalFrame totalWallFrame, FrameDatumPlane profilePlane)
        {
            // Joined openings in the host list are recalculated first, so equality checks compare
            // current joins.
            FrameOpeningUtils.RecalculateJoinedOpenings(wallOpenings, totalWallFrame, frameHost, profilePlane);

            openingsToDelete = new List<FrameOpening>();
            openingsToAdd = new List<FrameOpening>();
            openingsToUpdate = new List<FrameOpening>();

            try
            {
                foreach (var wallOpening in wallOpenings)
                {
                    if (wallOpening != null)
                    {
                        FrameOpening existingOpening = null;

                        try
                        {
                            existingOpening = currentFrameOpenings.Find(x => x.IsEqualOpenings(wallOpening));
                        }
                        catch
                        {
                        }

                        if (existingOpening != null)
                        {
                            // Matched openings keep their stored object and framing, but take
                            // validity flags and profile data from the host opening.
                            existingOpening.OpeningInfo.IsBottomValid = wallOpening.OpeningInfo.IsBottomValid;
                            existingOpening.OpeningInfo.IsTopValid = wallOpening.OpeningInfo.IsTopValid;

                            existingOpening.OpeningInfo.ProfileOfOpening = wallOpening.OpeningInfo.ProfileOfOpening;
                            existingOpening.OpeningInfo.ExtendeOutline = wallOpening.OpeningInfo.ExtendeOutline;
                            existingOpening.OpeningInfo.IsOpeningFromProfile = wallOpening.OpeningInfo.IsOpeningFromProfile;

                            if (existingOpening.IsJoinedOpening())
                            {
                                try
                                {
                                    // Sub-openings of a join are paired by uid, and each takes its
                                    // host counterpart's profile.
                                    for (int i = 0; i < existingOpening.JoinedOpening.OpeningsInJoin.Count; i++)
                                    {
                                        existingOpening.JoinedOpening.OpeningsInJoin[i].OpeningInfo.ProfileOfOpening = wallOpening.JoinedOpening.OpeningsInJoin.Find(x => x.OpeningInfo.OpeningUID == existingOpening.JoinedOpening.OpeningsInJoin[i].OpeningInfo.OpeningUID).OpeningInfo.ProfileOfOpening;
                                    }
                                }
                                catch
                                {
                                }
                            }

                            openingsToUpdate.Add(existingOpening);
                        }
                        else
                        {
                            // New openings are added as the host's own objects.
                            openingsToAdd.Add(wallOpening);
                        }
                    }
                }

                foreach (var frameOpening in currentFrameOpenings)
                {
                    FrameOpening opening = null;

                    try
                    {
                        // A stored opening with no equal host opening is marked for deletion. A
                        // comparison that throws also counts as no match.
                        opening = wallOpenings.Find(x => x.IsEqualOpenings(frameOpening));
                    }
                    catch
                    {
                    }

                    if (opening == null)
                    {
                        openingsToDelete.Add(frameOpening);
                    }
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Sets a member's brace insert side, its 1-based row number and, optionally, its
        /// build-in-place flag. With rows present, row 0 gets Right, rows 1 and 2 get Left, and any
        /// other row gets None.
        /// </summary>
        public static void SetSpacingType(int row, Element beam, int rowCount, int builInPlaceRowNumber, bool isTrimmer = false, bool applyBuildInPlace = false)
        {
            NoggingZeroSpacingType type = NoggingZeroSpacingType.None;

            // Non-trimmers need rowCount > 0 to use sides, trimmers need rowCount > 1. For
            // example, a trimmer with rowCount 1 gets None, which sets both inserts to false.
            bool moreThanOneRow = rowCount > 0;
            if (isTrimmer)
            {
                moreThanOneRow = rowCount > 1;
            }

            if (moreThanOneRow)
            {
                if (row == 0)
                {
                    type = NoggingZeroSpacingType.Right;
                }

                if (row == 1)
                {
                    type = NoggingZeroSpacingType.Left;
                }

                if (row == 2)
                {
                    type = NoggingZeroSpacingType.Left;
                }
            }

            switch (type)
            {
                case NoggingZeroSpacingType.None:
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
                    break;
                case NoggingZeroSpacingType.Left:
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, true);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, false);
                    break;
                case NoggingZeroSpacingType.Right:
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_RIGHT, true);
                    FramingParameterUtils.SetParameterValue(beam, GLOBAL_PARAMETERS.BRACE_INSERT_LEFT, false);
                    break;

            }


            // The stored row number is 1-based, so row 0 is written as 1.
            BeamCreator.SetRowNumber(beam, row + 1);
            if (applyBuildInPlace)
            {
                // Only the row whose 1-based number equals builInPlaceRowNumber is marked; for
                // example, row 1 matches builInPlaceRowNumber 2.
                BeamCreator.SetBuildInPlace(beam, row + 1 == builInPlaceRowNumber);
            }
        }

        /// <summary>
        /// Reset to a new empty list before each opening in both passes.
        /// </summary>
        public static List<VerticalFrameSegment> _topCripplesFroBottomCrippleAllign = new List<VerticalFrameSegment>();
    }
}
