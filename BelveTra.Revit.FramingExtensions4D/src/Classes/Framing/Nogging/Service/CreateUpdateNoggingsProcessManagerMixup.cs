/*
 * Creates the noggings of one wall frame in a fixed series of passes, each walking one group of
 * nogging managers and handing every enabled manager that passes a predicate to
 * NoggingsUpdater.CreateUpdateNoggings. The passes run in this order: long verticals, long
 * horizontals, a cleanup of horizontal beams that hit plates, short verticals, short horizontals,
 * verticals split by other elements, long verticals split by horizontals, the vertical-free
 * manager, and then cut openings. The frame polygon, vertical stud symbol and opening box lists
 * are computed once and shared by all passes. Each helper returns true only when the user has
 * cancelled through the progress bar, and that true ends the whole sequence.
 */
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service
{
    public class CreateUpdateNoggingsProcessManagerMixup
    {
        public bool CreateNoggings(WallFramingManager fMngr,
            List<OrientedXYZBox> tJoinBoxes,
            FramingUpdater reUpdater,
            List<OrientedXYZBox> openingBoxes)
        {
            // Built from reUpdater's frame manager, not from fMngr, and shared by both horizontal
            // passes so they use one splitter.
            var autoNoggingSplitter = new AutoNoggingSplitter(reUpdater._frameManager);

            var realOpeningBoxes = new List<OrientedXYZBox>();
            var defaultFrameInfo = fMngr.Frame.GetDefaultFrameInfo();
            // Openings come from the frame's document. The T-join boxes flagged IsGap are
            // appended, so gaps at T-joins count as openings at real height for the horizontal and
            // cut-opening passes.
            realOpeningBoxes = OrientedXyzBoxUtils.GetOpeningBoxes(fMngr.Frame, fMngr.FrameHost.Document, true, false, true, true);
            realOpeningBoxes.AddRange(tJoinBoxes.FindAll(x => x.IsGap));

            var hasLogConfig = fMngr.Frame.GetDefaultFrameInfo().DefaultCommonFramingSettings.ConfigType == Config.ConfigurationType.WoodLog;
            // Initialises every nogging manager on the frame, and must run before any of the
            // manager lists below are read.
            NoggingsManagerUtils.InitAllNoggingsManagers(fMngr.FrameHost, fMngr.Frame, defaultFrameInfo, fMngr.FrameHost.Document, false);
            var boxes = new List<OrientedBoundingBoxFromElements>();
            var isVerticalNoggingPriority =
                NoggingsUpdater.ShouldVerticalNoggingsBePlacedPriorToHorizontal(
                    defaultFrameInfo.VerticalNoggingsConfiguration);
           var vertStud = fMngr.FramingSymbols.VerticalStudSymbol.Symbol;
            var framePolygon = fMngr.GetFramePolygon();
            
            // True if any enabled manager in NoggingManagers is set to split other noggings. In
            // that case every enabled long vertical counts as split by horizontals.
            var horSplitingVerticalExists = fMngr.Frame.NoggingManagers.Managers.Any(nm =>
                nm.Settings.Settings.InsertNoggings && nm.Settings.Settings.ThisElementsSplitsOtherNoggings);

            // Matches an enabled long vertical manager that is split either by its own setting or
            // because some horizontal splits others.
            bool VerticalLongIsSplitByHor(NoggingsManager nm)
                =>  nm.Settings.Settings.InsertNoggings && NoggingMixupProcessBase.IsUseLongNoggingsVertical(nm) &&
                    (nm.Settings.Settings.OtherElementsSplitsThisNogging || horSplitingVerticalExists);
            // Collected once. It chooses the first-pass filter below and later decides whether the
            // deferred long-vertical pass runs.
            var verticalsSplitedByHor = fMngr.Frame.VerticalNoggingManagers.Managers.Where(VerticalLongIsSplitByHor).ToList();

            bool LongVerticalOrHorizontalNotSplitedByHor(NoggingsManager nm)=>
                NoggingMixupProcessBase.IsUseLongNoggingsVertical(nm) && !VerticalLongIsSplitByHor(nm);

            // By default the first pass takes all long verticals. If any are split by horizontals,
            // the first pass takes only the unsplit ones, and the split ones wait until after the
            // horizontal passes.
            Predicate<NoggingsManager> longVerticalFilter = NoggingMixupProcessBase.IsUseLongNoggingsVertical;
            if (verticalsSplitedByHor.Any())
            {
                longVerticalFilter = LongVerticalOrHorizontalNotSplitedByHor;
            }

            // A true result here means the user cancelled, so the remaining passes are skipped.
            if (CreateVerticalNoggings(fMngr, reUpdater, openingBoxes, framePolygon, vertStud, longVerticalFilter))
            {
                return true;
            }

            // Computed once and passed as the boxes argument to both horizontal passes, so
            // horizontal noggings are kept off the plates.
            var protectionBoxes =
                LimiitingFrameBoxesUtils.GetProtectionBoxesCantOverlapPlates(fMngr.Frame, fMngr.FrameHost);

            if (CreateHorizontal(fMngr, reUpdater, openingBoxes, framePolygon, realOpeningBoxes, vertStud, protectionBoxes,
                    NoggingMixupProcessBase.IsUseLongNoggings, autoNoggingSplitter))
            {
                return true;
            }

            // Runs between the long and short passes and deletes horizontal nogging beams that
            // intersect a plate. Any exception is swallowed, so a failed cleanup does not stop the
            // later passes.
            try
            {
                var delete =
                    new DeleteNoggingIfLessThenMinimalDistanceFromPlates(fMngr.Frame,
                        fMngr.FrameHost);

                DocumentUtils.DeleteElements(fMngr.Frame.GetHorizontalNoggingBeams(fMngr.FrameHost.Document).Where(nogging => delete.IsNoggingIntersectingPlate(nogging)).Select(x => x.Id).ToList(), fMngr.FrameHost.Document);
            }
            catch
            {
            }

            // The || chain short-circuits, so a pass runs only while every earlier one has
            // returned false. The helpers check for cancellation only before each manager. The
            // final Progress check catches a cancel during the last cut-opening manager, which
            // would otherwise come back as false.
            if (CreateVerticalNoggings(fMngr, reUpdater, openingBoxes, framePolygon, vertStud,
                    NoggingMixupProcessBase.IsUseShortNoggingsVertical) ||
                CreateHorizontal(fMngr, reUpdater, openingBoxes, framePolygon, realOpeningBoxes, vertStud, protectionBoxes,
                    NoggingMixupProcessBase.IsUseShortNoggings, autoNoggingSplitter) ||
                CreateVerticalNoggings(fMngr, reUpdater, openingBoxes, framePolygon, vertStud,
                    NoggingMixupProcessBase.IsOtherElementsSplitMe) ||
                (verticalsSplitedByHor.Any(vertNM => CreateVerticalNoggings(fMngr, reUpdater, openingBoxes, framePolygon, vertStud,
                     NoggingMixupProcessBase.IsUseLongNoggingsVertical))) ||
                CreateVerticalFree(fMngr, reUpdater, openingBoxes, framePolygon, vertStud, boxes) ||
                CreateCutOpenings(fMngr, reUpdater, openingBoxes, framePolygon, realOpeningBoxes, vertStud, boxes) ||
                (Progress.IsShown && Progress.WasTerminatedByUser))
            {
                return true;
            }

            // False means every pass ran without a cancel.
            return false;
        }

        /// <summary>
        /// Runs over all NoggingManagers and skips managers that are disabled or rejected by
        /// filter. Each one is created with isCutOpenings false, with the protection boxes and the
        /// shared splitter. Returns true only if a cancel is seen before some manager.
        /// </summary>
        private static bool CreateHorizontal(WallFramingManager fMngr,
            FramingUpdater reUpdater,
            List<OrientedXYZBox> openingBoxes,
            FramePolygon framePolygon,
            List<OrientedXYZBox> openingBoxesRealHeight,
            FamilySymbol verticalStudSymbol,
            List<OrientedBoundingBoxFromElements> boxes,
            Predicate<NoggingsManager> filter,
            AutoNoggingSplitter autoNoggingSplitter)
        {
            foreach (var nogManager in fMngr.Frame.NoggingManagers.Managers)
            {
                if (!nogManager.Settings.Settings.InsertNoggings || !filter.Invoke(nogManager))
                    continue;

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                NoggingsUpdater.CreateUpdateNoggings(nogManager,
                    framePolygon,
                    fMngr.FrameHost.Document,
                    fMngr.Frame,
                    fMngr.FrameHost,
                    fMngr.FrameHostProfile,
                    reUpdater,
                    openingBoxes,
                    openingBoxesRealHeight,
                    false,
                    verticalStudSymbol,
                    boxes,
                    autoNoggingSplitter);
            }


            return false;
        }

        /// <summary>
        /// Runs over CutOpeningNoggingManagers with no filter and isCutOpenings true. No splitter
        /// is passed. boxes is the empty list that CreateNoggings created.
        /// </summary>
        private static bool CreateCutOpenings(WallFramingManager fMngr,
            FramingUpdater reUpdater,
            List<OrientedXYZBox> openingBoxes,
            FramePolygon framePolygon,
            List<OrientedXYZBox> openingBoxesRealHeight,
            FamilySymbol verticalStudSymbol,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            foreach (var nogManager in fMngr.Frame.CutOpeningNoggingManagers.Managers)
            {
                if (!nogManager.Settings.Settings.InsertNoggings) continue;

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                var o = nogManager;

                NoggingsUpdater.CreateUpdateNoggings(o,
                    framePolygon,
                    fMngr.FrameHost.Document,
                    fMngr.Frame,
                    fMngr.FrameHost,
                    fMngr.FrameHostProfile,
                    reUpdater,
                    openingBoxes,
                    openingBoxesRealHeight,
                    true,
                    verticalStudSymbol,
                    openingBoxesFromElements);
            }

            return false;
        }

        /// <summary>
        /// Handles the single vertical-free manager only when it is enabled. The plain openingBoxes
        /// list is passed as both the opening list and the real-height list.
        /// </summary>
        private static bool CreateVerticalFree(WallFramingManager fMngr,
            FramingUpdater reUpdater,
            List<OrientedXYZBox> openingBoxes,
            FramePolygon framePolygon,
            FamilySymbol verticalStudSymbol,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            if (fMngr.Frame.VerticalFreeNoggingManager.Settings.Settings.InsertNoggings)
            {
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                NoggingsUpdater.CreateUpdateNoggings(fMngr.Frame.VerticalFreeNoggingManager,
                    framePolygon,
                    fMngr.FrameHost.Document,
                    fMngr.Frame,
                    fMngr.FrameHost,
                     fMngr.FrameHostProfile,
                    reUpdater,
                    openingBoxes,
                    openingBoxes,
                    false,
                    verticalStudSymbol,
                    openingBoxesFromElements);
            }

            return false;
        }

        /// <summary>
        /// For each enabled manager that passes filter, protection boxes against secondary vertical
        /// studs are computed for that manager alone, with a null last argument. No splitter is
        /// passed.
        /// </summary>
        private static bool CreateVerticalNoggings(WallFramingManager fMngr,
            FramingUpdater reUpdater,
            List<OrientedXYZBox> openingBoxes,
            FramePolygon framePolygon,
            FamilySymbol verticalStudSymbol,
            Predicate<NoggingsManager> filter)
        {
            foreach (var nogManager in fMngr.Frame.VerticalNoggingManagers.Managers)
            {
                if (!nogManager.Settings.Settings.InsertNoggings || !filter.Invoke(nogManager)) continue;

                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }

                var opFromEl = LimiitingFrameBoxesUtils.GetProtectionBoxesCantSecondaryVerticalStud(nogManager,
                    fMngr.Frame,
                     fMngr.FrameHost,
                    null);

                NoggingsUpdater.CreateUpdateNoggings(nogManager,
                    framePolygon,
                    fMngr.FrameHost.Document,
                    fMngr.Frame,
                    fMngr.FrameHost,
                     fMngr.FrameHostProfile,
                    reUpdater,
                    openingBoxes,
                    openingBoxes,
                    false,
                    verticalStudSymbol,
                    opFromEl);
            }

            return false;
        }
    }
}
