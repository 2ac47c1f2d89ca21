/*
 * Creates or refreshes the framing members of a joined opening, meaning several openings that
 * share header and sill segments. CreateUpdate is the entry point. When horizontal updates are
 * allowed, it runs an init and data-preparation pass and builds the header and sill. When vertical
 * updates are allowed, it then builds trimmers, kings, bottom and top trimmers, top and bottom
 * cripples and header braces, and finally sets start and end data. Between steps it checks the
 * progress dialog and returns true only when the user stopped the run. The steps share the opening
 * stored by Init, so Init must run before the helpers that read _jOpening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.OpeningModel.Configurations;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Bottom;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Cripples.Lengthen;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Joins;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings
{
    public partial class JoinedOpeningUpdater : InBetweenBase
    {
        #region Private Fields
        /// <summary>
        /// Alignment targets for bottom cripples when the tool setting for auto-aligning cripples
        /// with studs is off. In that case they are passed to the bottom cripple updater in place
        /// of the wall's vertical segments.
        /// </summary>
        private readonly List<VerticalFrameSegment> _topCripplesFroBottomCrippleAllign = new List<VerticalFrameSegment>();
        #endregion Private Fields
        
        /// <summary>
        /// Keeps one cripple stud manager per shared sill segment, matched by position, and places
        /// bottom cripples along each sill. Returns true only if the user terminated progress; all
        /// other outcomes, including swallowed exceptions, return false.
        /// </summary>
        public bool CreateUpdateBottomCrippleStuds(Classes.DataClasses.Opening.JoinedFrameOpening jOpening)
        {
            try
            {
                if (jOpening.BottomCrippleManagers == null)
                {
                    jOpening.BottomCrippleManagers = new List<Classes.DataClasses.Opening.CrippleStudManager>();
                }
                else
                {
                    var newCount = jOpening.SillPool.SharedSegments.Count;
                    // Surplus managers are trimmed to the segment count. Example: 5 managers and 3
                    // sill segments give start 3 and count 2, so the beams of managers 3 and 4 are
                    // deleted and both entries are removed.
                    if (jOpening.BottomCrippleManagers.Count > newCount)
                    {
                        var start = newCount;
                        var count = jOpening.BottomCrippleManagers.Count - start;

                        // Beams are deleted from the document before the list entries are removed,
                        // because afterwards no manager would reference them.
                        for (var i = start; i < jOpening.BottomCrippleManagers.Count; i++)
                        {
                            DocumentUtils.DeleteElements(jOpening.BottomCrippleManagers[i].GetAllBeams(_doc), _doc);
                        }

                        jOpening.BottomCrippleManagers.RemoveRange(start, count);
                    }
                }

                // Position of the existing manager to reuse for the current sill segment. It only
                // advances when a segment gets past the manager assignment below.
                var crippleMngrIndex = 0;

                foreach (var sharedSillSegment in jOpening.SillPool.SharedSegments)
                {
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    // Settings come from the biggest of the openings that share this sill segment.
                    var openingConfig = jOpening.FindBiggestOpening(sharedSillSegment.SharedSegment.SharedSegment.SharedBetween);
                    var defaultCripples = openingConfig.OpeningSettings;

                    var s = sharedSillSegment;
                    var sillLine = sharedSillSegment.SharedSegment.GetOriginalLine(_frameVectors, _jOpening);

                    // Each end of the sill is reduced by the summed widths of the bottom trimmer
                    // managers attached to this segment on that side. Example: two left trimmers
                    // of width 0.125 give shortenLeft 0.25, which is passed negated to
                    // LengthenLine.
                    var shortenLeft = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == s.Uid).ToList()
                        .Where(x => x.LeftStuds.Side == FrameSide.Left)
                        .Sum(x => x.GetWidth(Frame, _doc));

                    var shortenRight = jOpening.BottomTrimmerManagers.FindAll(x => x.AttachedToUid == s.Uid).ToList()
                        .Where(x => x.LeftStuds.Side == FrameSide.Right)
                        .Sum(x => x.GetWidth(Frame, _doc));

                    sillLine = sillLine.LengthenLine(-shortenLeft, -shortenRight);

                    try
                    {
                        Line newLine;

                        // The special-case lengthening applies at the left end only when the first
                        // in-between is the most-left one and the left king custom type has no
                        // left count. The right end works the same way. Any failure falls back to
                        // the shortened sill line.
                        try
                        {
                            newLine = new LengthenCrippleZoneSpecialCaseJoinedOpening(_wallFramingManager, sharedSillSegment.SharedSegment.InBetweens.FirstOrDefault().IsMostLeftInBetweenInJoinedOpening
                            && !jOpening.LeftKingManager.CustomKingType.HasCount(FrameSide.Left), sharedSillSegment.SharedSegment.InBetweens.LastOrDefault().IsMostRightInBetweenInJoinedOpening
                            && !jOpening.RightKingManager.CustomKingType.HasCount(FrameSide.Right), jOpening.LeftTrimmerManager.CustomTrimmerType, jOpening.RightTrimmerManager.CustomTrimmerType)
                                .LengthenSillCrippleZone(sillLine, null);
                        }
                        catch
                        {
                            newLine = sillLine;
                        }

                        // The symbol is picked in precedence order: the default stud symbol, then
                        // the bottom cripple block's connection symbol, then the first and then
                        // the second trimmer type if their settings ask for it. A later non-null
                        // pick overrides an earlier one, and an exception keeps the last
                        // successful pick.
                        var cripleFamilySymbolToUse = _verticalStudFS;

                        try
                        {
                            if (openingConfig != null)
                            {
                                cripleFamilySymbolToUse = openingConfig.OpeningSettings?.BottomCrippleBlock?.CustomConnection?.Definition?.GetFirstSymbol(_doc, _coreLayerWidth);
                            }

                            try
                            {
                                // Bottom trimmer settings are chosen from the in-betweens of all
                                // sill segments, not only the current one.
                                var bottomTrimmerCripplesSettingsToUse = PickBottomTrimmerSettingsForSillIfToPlaceBottomCripples(jOpening.SillPool?.SharedSegments.SelectMany(x => x.InBetweens));

                                if (bottomTrimmerCripplesSettingsToUse.UseFirstTrimerTypeForBottomCripple)
                                {
                                    var fs = bottomTrimmerCripplesSettingsToUse.GetFirstSymbol(_doc, _coreLayerWidth, cripleFamilySymbolToUse, true);
                                    if (fs != null)
                                    {
                                        cripleFamilySymbolToUse = fs;
                                    }
                                }

                                if (bottomTrimmerCripplesSettingsToUse.UseSecondTrimerTypeForBottomCripple)
                                {
                                    var fs = bottomTrimmerCripplesSettingsToUse.GetFirstSymbol(_doc, _coreLayerWidth, cripleFamilySymbolToUse, false);
                                    if (fs != null)
                                    {
                                        cripleFamilySymbolToUse = fs;
                                    }
                                }
                            }
                            catch { }
                        }
                        catch { }

                        CrippleStudManager crippleManager;

                        // An existing manager at this position is reused and updated in place. The
                        // fresh manager that CreateBottomCrippleManager returns in that case is
                        // discarded. Otherwise a new manager is appended.
                        if (jOpening.BottomCrippleManagers.Count > crippleMngrIndex)
                        {
                            crippleManager = jOpening.BottomCrippleManagers[crippleMngrIndex];
                            CreateBottomCrippleManager(newLine, defaultCripples, crippleManager);
                        }
                        else
                        {
                            crippleManager = CreateBottomCrippleManager(newLine, defaultCripples);
                            jOpening.BottomCrippleManagers.Add(crippleManager);
                        }

                        crippleMngrIndex++;

                        // When auto-align is off, the field list replaces the wall's segments and
                        // the flag is forced to true, so the updater always aligns to one list or
                        // the other.
                        var autoAllign = Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value;
                        var allingVerticalSegments = _verticalSegmenstForCripples;
                        var length = newLine.ApproximateLength;
                        var placementData = crippleManager.GetCripplePlacementData(length, _frame, _doc);

                        if (!autoAllign)
                        {
                            allingVerticalSegments = _topCripplesFroBottomCrippleAllign;
                            autoAllign = true;
                        }

                        var updater = BottomCrippleUpdaterFactory.Create(_wallFramingManager, null, _intersectManager, sharedSillSegment, crippleManager, jOpening.OpeningUid, 0, autoAllign, allingVerticalSegments, openingConfig?.OpeningSettings?.BottomCrippleBlock?.CustomConnection);

                        // Validity is tested looking downward, along the negated bottom-to-top
                        // vector. For an invalid sill the manager's members are deleted, but the
                        // manager stays in the list at its position.
                        var isValid = IsJoinedSillBottomValid(sharedSillSegment, _intersectManager, _frameVectors.BottomToTop.Negate());

                        if (isValid)
                        {
                            updater.CreateUpdateBottomCrippleBySide(placementData, newLine, true);
                        }
                        else
                        {
                            FrameDeleter.Delete(crippleManager, _doc);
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

            return false;
        }

        /// <summary>
        /// Seeds a manager with one left vertical segment that starts at the sill start and runs 2
        /// units along BottomToTop. Example: start (0,0,0) with BottomToTop (0,0,1) gives a segment
        /// to (0,0,2). When existing is given, the settings and a new left side curve go to
        /// existing, and the seed segment shares existing's left beams manager. The returned value
        /// is still the new manager.
        /// </summary>
        private CrippleStudManager CreateBottomCrippleManager(Line originalSillLine, DefaultOpeningFrameInfoBase openingSettings, CrippleStudManager existing = null)
        {
            var u = originalSillLine.GetEndPoint(0);
            var l2 = LineUtils.NewLineBound(u, u + _frameVectors.BottomToTop * 2);

            var leftManager = new VerticalFrameSegment(l2, 0, FrameSide.Left);
            var crippleManager = new Classes.DataClasses.Opening.CrippleStudManager(0);
            crippleManager.LeftStuds.Segments.Add(leftManager);
            crippleManager.OpeningLeftSideCurve = new ProfileCurve(l2);

            crippleManager.ApplySettings(openingSettings.BottomCrippleBlock.Settings);

            if (existing != null)
            {
                existing.ApplySettings(openingSettings.BottomCrippleBlock.Settings);
                var l = existing.GetLeftSegment();
                leftManager.ProfileCurve.FramingBeamsMngr = l.ProfileCurve.FramingBeamsMngr;
                existing.OpeningLeftSideCurve = new ProfileCurve(l2);
            }

            return crippleManager;
        }

        #region Private Methods

        /// <summary>
        /// Returns the cached calculation model without computing or changing anything.
        /// </summary>
        internal JoinedOpeningCalculationModel GetCalculationModel()
        {
            return _calculationModel;
        }
        #endregion Private Methods

        /// <summary>
        /// Vertical wall segments are collected only when the auto-align tool setting is on;
        /// otherwise the field stays null, and bottom cripple alignment falls back to
        /// _topCripplesFroBottomCrippleAllign.
        /// </summary>
        public JoinedOpeningUpdater(FramingHost frameHost, Level frameHostLevel, TotalFrame frame, double coreLayerWidth, ProfileIntersectionProvider intersectManager,
            FrameVectors frameVectors, FamilySymbol verticalStudfs, WallFramingManager wallFramingManager) :
            base(frameHost, frame, frameVectors)
        {
            _intersectManager = intersectManager;
            _coreLayerWidth = coreLayerWidth;
            _wallFramingManager = wallFramingManager;
            _frameHostLevel = frameHostLevel;
            _verticalStudFS = verticalStudfs;
            _verticalSegmenstForCripples = Frame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value ? OpeningUpdater.GetVerticalSegments(_doc, frame, _wallFramingManager) : null;
        }

        /// <summary>
        /// Sets only the host, frame, vectors and core width. The intersect manager, wall framing
        /// manager, stud symbol and level stay unset, so this constructor gives no values for steps
        /// that read those fields.
        /// </summary>
        public JoinedOpeningUpdater(FramingHost frameHost, TotalFrame frame,
            FrameVectors frameVectors, double coreLayerWidth) :
            base(frameHost, frame, frameVectors)
        {
            _coreLayerWidth = coreLayerWidth;
            _frameHost = frameHost;
            Frame = frame;
            _frameVectors = frameVectors;
        }

        public bool PlaceTopTrimmersOnlyOnMostLeftAndRightOpening = true;

        /// <summary>
        /// Each stage is gated by the update mode, and the stage order matters: bottom cripples
        /// read the bottom trimmer managers created earlier in the same pass. Exceptions are
        /// swallowed and yield false.
        /// </summary>
        public bool CreateUpdate(Classes.DataClasses.Opening.JoinedFrameOpening jOpening, OpeningUpdateMode updateMode)
        {
            try
            {
                if (updateMode.IsHorizontalUpdateAllowed())
                {
                    // Init comes first because the migration and trimmer-nulling steps read
                    // _jOpening.
                    Init(jOpening);
                    MigrateTopSupportHeadersToOwnCollection();

                    CalculateIntermediateData(jOpening, true);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    // Gaps up to 0.1 times the stud symbol's GetB value count as zero. Example: a
                    // value of 0.125 treats gaps of 0.0125 or less as closed.
                    NulifyInBetweenTrimmersIfGapBetweenOpeningsIsZero(_verticalStudFS.GetB());

                    CreateUpdateHeaderSill(jOpening);
                }

                if (updateMode.IsVerticalUpdateAllowed())
                {
                    CreateUpdateTrimmer(jOpening);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    CreateUpdateKing(jOpening);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    // True for Wood configurations. For others it becomes true only when the
                    // sill's cripple settings have TopCripplesPlacingByVirtualHeader set to false.
                    // A null setting or an exception leaves it false, which selects the
                    // special-case bottom trimmers.
                    var crippleBottomTrimmersForWoodCommented = _frame.GetConfigurationType() == BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood;
                    if (!crippleBottomTrimmersForWoodCommented)
                    {
                        try
                        {
                            var topCripplesPlacingByVirtualHeader = PickCrippleSettingsForSillIfToPlaceTrimmers(jOpening.SillPool?.SharedSegments.SelectMany(x => x.InBetweens))?.TopCripplesPlacingByVirtualHeader;
                            if (topCripplesPlacingByVirtualHeader.HasValue)
                            {
                                crippleBottomTrimmersForWoodCommented = !topCripplesPlacingByVirtualHeader.Value;
                            }
                        }
                        catch { }
                    }
                    if (crippleBottomTrimmersForWoodCommented)
                    {
                        CreateUpdateBottomTrimmers(jOpening);
                    }
                    else
                    {
                        CreateUpdateBottomTrimmersSpecialCaseAsTopTrimmers(jOpening);
                    }

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }


                    // Shorter bottom trimmers in a two-segment join are suppressed only when the
                    // flag is set and the configuration is not Wood.
                    CreateUpdateTopTrimmers(jOpening, DoNotPlaceShorterBottomTrimmersInTwoSegmentJoin &&_frame.GetConfigurationType() !=  BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config.ConfigurationType.Wood);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    CreateUpdateTopCrippleStuds(jOpening);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    // Bottom cripples run after the trimmers because their sill lines are
                    // shortened by the bottom trimmer widths.
                    CreateUpdateBottomCrippleStuds(jOpening);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    CreateUpdateOpeningHeaderDiagonalBraces(jOpening);
                }

                if (updateMode.IsVerticalUpdateAllowed())
                {
                    // Start and end data are set from the joins only after every member above
                    // exists, still under the vertical-update gate.
                    new StartEndDataSetter(_frame).SetFromJoins(jOpening, _frameHost.Document);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }

                    SetSillHeaderStartData(jOpening);
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Only inner in-betweens are affected, never the most-left or most-right one. Their
        /// trimmer configuration is nulled when the gap width is at most one tenth of the
        /// tolerance.
        /// </summary>
        private void NulifyInBetweenTrimmersIfGapBetweenOpeningsIsZero(
            double tolerance)
        {
            try
            {
                var listOfInbetweensToApply = _jOpening.InBetweens.InBetweens.Where(x => !x.IsMostLeftInBetweenInJoinedOpening && !x.IsMostRightInBetweenInJoinedOpening && x.InBetween.GapWidth.IsLessOrEqual(0.1 * tolerance));
                foreach (var inB in listOfInbetweensToApply)
                {
                    inB.Config.Trimmer.Nulify();
                }
            }
            catch { }
        }

        public void Init(Classes.DataClasses.Opening.JoinedFrameOpening jOpening)
        {
            _jOpening = jOpening;
        }

        /// <summary>
        /// Moves every header segment that has a top support header into TopSupportPool, creating
        /// the pool if needed. It then clears the top support header and its settings on all header
        /// segments. After one run nothing is left to migrate, so repeated calls add no duplicates.
        /// </summary>
        private void MigrateTopSupportHeadersToOwnCollection()
        {
            try
            {
                if (_jOpening.HeaderPool != null)
                {
                    var toMigrate = _jOpening.HeaderPool.SharedSegments.Select(x => x).Where(x => x.TopSupportHeader != null).ToList();
                    if (toMigrate.Any())
                    {
                        if (_jOpening.TopSupportPool == null)
                        {
                            _jOpening.TopSupportPool = new Classes.DataClasses.Opening.SharedHeadersSimple();
                        }

                        foreach (var item in toMigrate)
                        {
                            _jOpening.TopSupportPool.SharedSegments.Add(new Classes.DataClasses.Opening.SharedSegmentAndHeaderSimple(item, _doc, _frame));
                        }

                        _jOpening.HeaderPool.SharedSegments.ForEach(x =>
                        {
                            x.TopSupportHeader = null;
                            x.TopSupportHeaderSettings = null;
                        });
                    }

                }
            }
            catch
            {
            }
        }
    }
}
