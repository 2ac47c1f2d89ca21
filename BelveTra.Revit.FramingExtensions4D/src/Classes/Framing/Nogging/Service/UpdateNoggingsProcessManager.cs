/*
 * Refreshes the existing noggings of the frame held by a FramingUpdater. The constructor fixes the
 * frame, host, document and splitter. UpdateAllNoggings orders the vertical and horizontal passes
 * by ShouldVerticalNoggingsBePlacedPriorToHorizontal, then updates cut openings. Every manager
 * goes through UpdateNoggings, which rebuilds its noggings through
 * NoggingsUpdater.CreateUpdateNoggings, or deletes its elements through FrameDeleter when
 * insertion is off. Cancellation through Progress is checked between managers. Most exceptions are
 * swallowed per manager or per pass, so one failure does not stop the rest.
 * UpdateVerticalFreeNoggings is not part of UpdateAllNoggings.
 */
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Split.NoggingSplit;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils.FrameElements.Limits;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Service
{
    public class UpdateNoggingsProcessManager
    {
        private readonly WallFramingManager _frameManager;
        protected readonly TotalFrame _frame;
        private readonly FramingHost _frameHost;
        private readonly Document _doc;
        private readonly FramingUpdater _framingUpdater;
        /// <summary>
        /// Passed only on the horizontal path. The vertical, cut-opening and vertical-free updates
        /// pass null instead.
        /// </summary>
        protected AutoNoggingSplitter _autoNoggingSplitter;

        /// <summary>
        /// Every field comes from the updater. _frameHost and _doc are the frame manager's host and
        /// that host's document, and all creates and deletes go to that document.
        /// </summary>
        public UpdateNoggingsProcessManager( FramingUpdater framingUpdater)
        {
            _framingUpdater = framingUpdater;
            _frameManager = _framingUpdater._frameManager;
            _frame = _framingUpdater._frame;
            _frameHost = _frameManager.FrameHost;
            _doc = _frameManager.FrameHost.Document;
            _autoNoggingSplitter = new AutoNoggingSplitter(framingUpdater?._frameManager);
        }

        /// <summary>
        /// With vertical priority the order is verticals, horizontals, cut openings. Without it the
        /// order is horizontals, verticals, cut openings. If the horizontal pass returns true (a
        /// cancel), the verticals and cut openings after it are skipped and true is returned.
        /// </summary>
        public virtual bool UpdateAllNoggings(List<OrientedXYZBox> realOpeningBoxes,
             List<OrientedXYZBox> openingBoxesRealHeight,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            var result = false;
            // Decided from the vertical managers, so it fixes whether verticals run before or
            // after horizontals.
            var isVerticalNoggingPriority =
                NoggingsUpdater.ShouldVerticalNoggingsBePlacedPriorToHorizontal(
                    _frame.VerticalNoggingManagers);
            if (isVerticalNoggingPriority)
            {
                // UpdateVerticalNoggings returns nothing, so cancellation is detected by checking
                // Progress again just after the call.
                UpdateVerticalNoggings(realOpeningBoxes,  nm=>true);
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return true;
                }
            }

           


            if (UpdateHorizontalNoggings(realOpeningBoxes,
                    openingBoxesRealHeight,
                    openingBoxesFromElements,
                    nm=>true))
            {
                result = true;
            }
            else
            {

                // Runs verticals here only when they were not already run before the horizontals,
                // so each vertical manager is updated once.
                if (!isVerticalNoggingPriority)
                {
                    UpdateVerticalNoggings(realOpeningBoxes, nm=>true);
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }
                
                // Cut-opening failures are swallowed and leave result false.
                try
                {
                    UpdateCutOpeningNoggings(realOpeningBoxes,
                        openingBoxesRealHeight,
                        openingBoxesFromElements);
                }
                catch
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true only when a cancel is seen after some manager. That return comes before the
        /// plate cleanup at the end.
        /// </summary>
        public bool UpdateHorizontalNoggings(List<OrientedXYZBox> realOpeningBoxes,
            List<OrientedXYZBox> openingBoxesRealHeight,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements,
            Predicate<NoggingsManager> filter)
        {
            // Computed once for all horizontal managers and passed as their protection boxes.
            var protectionBoxes =
                LimiitingFrameBoxesUtils.GetProtectionBoxesCantOverlapPlates(_frame, _frameHost);

            // Runs before the managers are enumerated, so the loop sees the synced set.
            NoggingsManagerUtils.SyncCount(_frameManager.FrameHost.Document, _frame);

            foreach (var managers in _frame.GetNoggingManagers(true, false, false, false))
            {
                try
                {
                    // Null entries are skipped. An exception from any one manager is swallowed and
                    // the loop moves on.
                    if (managers == null || !filter(managers)) continue;

                    Progress.SetComment(Localization.GetString("messageUpdatingNoggings"));
                    UpdateNoggings(managers,
                        _frame,
                        _frameManager,
                        realOpeningBoxes,
                        openingBoxesRealHeight,
                        false,
                        _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
                        protectionBoxes,
                        _autoNoggingSplitter);

                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return true;
                    }
                }
                catch
                {
                }
            }

            try
            {
                var delete =
                    new DeleteNoggingIfLessThenMinimalDistanceFromPlates(_frame,
                        _frameManager.FrameHost); 
                
                // After all horizontals are updated, deletes horizontal nogging beams that
                // intersect a plate. A failure here is ignored and false is still returned.
                DocumentUtils.DeleteElements(_frame.GetHorizontalNoggingBeams(_doc).Where(nogging=>delete.IsNoggingIntersectingPlate(nogging)).Select(x => x.Id).ToList(), _doc);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Returns silently on cancel, so callers must check Progress themselves. An exception ends
        /// the remaining vertical managers without being reported.
        /// </summary>
        protected void UpdateVerticalNoggings(List<OrientedXYZBox> realOpeningBoxes,
            Predicate<NoggingsManager> filter)
        {
            try
            {
                foreach (var managers in _frame.VerticalNoggingManagers.Managers)
                {
                    if (!filter(managers)) continue;
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return;
                    }
                    UpdateVerticalNoggings(managers, realOpeningBoxes);
                }
            }
            catch
            {
                // if we do not get it
            }
        }

        /// <summary>
        /// Protection boxes against secondary vertical studs are computed per manager with a null
        /// last argument. realOpeningBoxes serves as both the opening list and the real-height
        /// list. No splitter is passed.
        /// </summary>
        protected void UpdateVerticalNoggings(NoggingsManager nm, List<OrientedXYZBox> realOpeningBoxes)
        {
            try
            {
                Progress.SetComment(Localization.GetString("messageUpdatingNoggings"));
                var opFromEls = LimiitingFrameBoxesUtils.GetProtectionBoxesCantSecondaryVerticalStud(nm,
                    _frame,
                     _frameHost,
                    null);
                UpdateNoggings(nm,
                    _frame,
                    _frameManager,
                    realOpeningBoxes,
                    realOpeningBoxes,
                    false,
                    _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
                    opFromEls,

                    null);
            }
            catch
            {
                // not able to create
            }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, noggings are rebuilt when InsertNoggings is
        /// on, or for a vertical-free stud manager when the frame has splitting horizontals.
        /// Otherwise the manager's elements are deleted. The frame polygon, document and host come
        /// from this instance, not from the frame and frameManager arguments. frameManager supplies
        /// only the host profile.
        /// </summary>
        public void UpdateNoggings(NoggingsManager nm,
            TotalFrame frame,
            WallFramingManager frameManager,
            List<OrientedXYZBox> realOpeningBoxes,
             List<OrientedXYZBox> openingBoxesRealHeight,
            bool isCutOpenings,
            FamilySymbol verticalSymbol,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements,
            AutoNoggingSplitter autoNoggingSplitter)
        {
            try
            {
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return;
                }

                if (nm.Settings.Settings.InsertNoggings ||
                    nm.Settings.Settings.StudsType == StudType.VerticalFreeNoggingStud &&
                    VerticalFreeNoggingsFromHorSplitter.HasSplitingHorizontals(frame))
                {
                    var isWoodLog =
                        TotalFrameExtensionMethods.GetConfigurationType(frame) == Config.ConfigurationType.WoodLog;
                    
                    NoggingsUpdater.CreateUpdateNoggings(nm,
                        _framingUpdater.GetFramePolygon(),
                        _doc,
                        frame,
                         _frameHost,
                         frameManager.FrameHostProfile,
                        _framingUpdater,
                        realOpeningBoxes,
                        openingBoxesRealHeight,
                        isCutOpenings,
                        verticalSymbol,
                        openingBoxesFromElements,
                        autoNoggingSplitter,false);
                }
                else
                {
                    FrameDeleter.Delete(nm, _doc);
                }
            }
            catch
            {
                // can not pass building
            }
        }

        /// <summary>
        /// Updates one cut-opening manager through the same UpdateNoggings path, with no splitter,
        /// and swallows any failure.
        /// </summary>
        private void UpdateCutOpeningsNoggings(NoggingsManager nm,
            List<OrientedXYZBox> realOpeningBoxes,
             List<OrientedXYZBox> openingBoxesRealHeight,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                Progress.SetComment(Localization.GetString("messageUpdatingCutOpenings"));
                UpdateNoggings(nm,
                    _frame,
                    _frameManager,
                    realOpeningBoxes,
                    openingBoxesRealHeight,
                    false,
                    _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
                    openingBoxesFromElements,
                    null);
                if (Progress.IsShown && Progress.WasTerminatedByUser)
                {
                    return;
                }
            }
            catch
            {
                // not able to create
            }
        }

        /// <summary>
        /// No InsertNoggings filter is applied here, because UpdateNoggings deletes the noggings of
        /// disabled managers. A cancel stops the loop before the next manager.
        /// </summary>
        protected void UpdateCutOpeningNoggings(List<OrientedXYZBox> realOpeningBoxes,
            List<OrientedXYZBox> openingBoxesRealHeight,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                foreach (var managers in _frame.CutOpeningNoggingManagers.Managers)
                {
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return;
                    }

                    UpdateCutOpeningsNoggings(managers,
                        realOpeningBoxes,
                        openingBoxesRealHeight,
                        openingBoxesFromElements);
                }
            }
            catch
            {
                // if we do not get it
            }
        }

        /// <summary>
        /// Does nothing when the frame has no vertical-free manager. realOpeningBoxes is used for
        /// both box lists, and no splitter is passed.
        /// </summary>
        public void UpdateVerticalFreeNoggings(List<OrientedXYZBox> realOpeningBoxes,
            List<OrientedBoundingBoxFromElements> openingBoxesFromElements)
        {
            try
            {
                if (_frame.VerticalFreeNoggingManager != null)
                {
                    Progress.SetComment(Localization.GetString("messageUpdatingNoggings"));
                    UpdateNoggings(_frame.VerticalFreeNoggingManager,
                        _frame,
                        _frameManager,
                        realOpeningBoxes,
                        realOpeningBoxes,
                        false,
                        _frameManager.FramingSymbols.VerticalStudSymbol.Symbol,
                        openingBoxesFromElements,
                        null);
                }
            }
            catch
            {
            }
        }
    }
}
