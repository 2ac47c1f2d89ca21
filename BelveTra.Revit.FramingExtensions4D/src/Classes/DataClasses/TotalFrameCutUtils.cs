/*
 * Removes existing Revit solid-solid and instance-void cuts from framing elements, and copes a
 * bracing element against the family instances near it. Each coping entry point starts from two
 * lists: beams found at the bracing's ends and beams found by a bounding-box search. It narrows
 * the box list with the filter helpers and takes the end beams out of it so they get their own
 * pass. It then passes each list to the coping routines of NewCopingUtilities and
 * ExternalCommandCopingAlong2. The filter helpers each build a new list, and they return their
 * input unchanged when the criterion is null or when an exception is raised.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut.FrameCutters;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.SortAndCope.ExternalCommands;
using BelveTra.Revit.SortAndCope.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses
{

    /// <summary>
    /// Static helpers; several are extension methods on List&lt;FamilyInstance&gt; or
    /// FamilyInstance, so callers can chain them.
    /// </summary>
    public static class TotalFrameCutUtils
    {

        /// <summary>
        /// Calls RemoveCuts on each beam in order. The loop itself has no try, so a null list
        /// throws here, but a failure inside RemoveCuts does not stop the loop.
        /// </summary>
        public static void RemoveCuttings(List<FamilyInstance> beams)
        {
            foreach (var b in beams)
                RemoveCuts(b);

        }

        /// <summary>
        /// Removes only the solid-solid cuts in which other elements cut this beam, not the cuts
        /// this beam makes in others, and not void cuts. Each removal has its own try so that one
        /// failing cut does not stop the rest. The outer try covers the query.
        /// </summary>
        public static void RemoveCuts(Element beam)
        {
            try
            {
                // The loop runs only when the returned collection is a List<ElementId>; a null or
                // any other collection type skips it without error.
                if (SolidSolidCutUtils.GetCuttingSolids(beam) is List<ElementId> cuts)
                {
                    foreach (var cutId in cuts)
                    {
                        try
                        {
                            SolidSolidCutUtils.RemoveCutBetweenSolids(beam.Document, beam, ElementUtils.CollectorUtils.GetElement(beam.Document, cutId));

                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Copes the bracing against nearby framing in up to three passes: opening elements, beams
        /// touching the bracing's ends, and the remaining bounding-box beams. The flags choose
        /// which passes run and which filters apply. Everything sits in one outer try, so an
        /// exception in any step silently skips all the steps after it.
        /// </summary>
        public static void CopeNew(TotalFrame frame,
            bool cutOnlyWithSameFrameBeams,
            Document doc,
            FamilyInstance bracing,
            double copingDistance,
            double topPlateB,
            bool useCut,
            List<FamilyInstance> allFrameBeams,
            bool onlyEnds = false,
            bool onlyBeamsInBBox = false,
            List<FamilyInstance> openingElements = null,
            List<FamilyInstance> beamsToExclude = null,
            bool filterOutColinear = true,
            bool cutPassedElementWithBbox = false,
            List<FamilyInstance> beamsToExcludeTotaly = null,
            bool boundingBoxOnlyFromPassedAllBeams = false,
            bool inverseEndCutting = false,
            bool isSteel = false,
            bool removeFromBoundingBoxBeamsIntersectingAtEnds = false
            )
        {

            try
            {
                // End-touching beams are searched only among allFrameBeams, using topPlateB and
                // the bracing's height from GetH.
                var bemsIntersectingEnds = NewCopingUtilities.GetBeamsIntersectingBemsEnds(doc, bracing, allFrameBeams, topPlateB, bracing.GetH());
                // The bounding-box search is not limited to allFrameBeams unless
                // boundingBoxOnlyFromPassedAllBeams is set below.
                var boxBeams = ElementUtils.CollectorUtils.GetFamilyInstancesByBoundingBoxXYZ(bracing);
                var sameFrameBoxBeams = new List<FamilyInstance>();
                if (cutOnlyWithSameFrameBeams)
                {
                    // Both lists keep only beams that have a segment in frame; with a null frame,
                    // both come back unchanged.
                    boxBeams = FilterOutNotSameFrameBeams(boxBeams, frame);
                    bemsIntersectingEnds = FilterOutNotSameFrameBeams(bemsIntersectingEnds, frame);

                }
                // sameFrameBoxBeams keeps the bounding-box hits after the same-frame filter but before the list,
                // host-frame, exclusion and collinear filters, so the opening coping below can
                // reach elements those later filters remove from boxBeams.
                sameFrameBoxBeams.AddRange(boxBeams);
                // With a null allFrameBeams, boxBeams is left as it is.
                if (boundingBoxOnlyFromPassedAllBeams)
                    boxBeams = FilterOutBeamsNotPresentInList(
                        boxBeams, allFrameBeams);

                // Keeps only beams whose StudInfo FrameUID equals the bracing's. If the bracing
                // has no StudInfo, nothing is filtered. Otherwise any beam without StudInfo is
                // dropped.
                boxBeams = FilterOutNotSameFrameHostBeams(boxBeams, StudInfo.GetStudInfoFromElement(bracing));

                // The three exclusion lists are applied in turn; a null or empty list leaves boxBeams as
                // it is.
                boxBeams = FilterOutBeamsToExclude(
                    boxBeams, beamsToExclude);
                boxBeams = FilterOutBeamsToExclude(
                    boxBeams, beamsToExcludeTotaly);
                boxBeams = FilterOutBeamsToExclude(
                    boxBeams, openingElements);
                // Beams lying on the bracing's own line are removed so they are not coped against
                // it.
                if (filterOutColinear)
                    boxBeams = FilterOutColinearBeams(boxBeams, bracing).ToList();
                // Bounding-box mode; the branch after else is the default end-then-rest flow.
                if (onlyBeamsInBBox)
                {
                    if (!cutPassedElementWithBbox)
                    {
                        if (openingElements != null)
                        {
                            ((Setting_3v2)Settings.Setting_3)
                                .CopeBeamingName = Guid.NewGuid().ToString();
                            // A fresh GUID goes into CopeBeamingName before each MakeCoping2EPP3
                            // call in this method. The cast throws if Setting_3 is not a
                            // Setting_3v2, and the outer catch then ends the method. Only openings
                            // that are also same-frame box hits are coped.
                            ExternalCommandCopingAlong2.MakeCoping2EPP3(
                                doc, bracing, FindCommonBetweenList(openingElements, sameFrameBoxBeams)
                                ,
                                isSteel,
                                copingDistance,
                                true,
                                useCut,
                                false
                                );
                        }
                        // End-intersecting beams are taken out of boxBeams first and coped in their own
                        // pass, so no beam is coped twice with different end settings.
                        if (removeFromBoundingBoxBeamsIntersectingAtEnds)
                        {
                            boxBeams.RemoveAll(x => bemsIntersectingEnds.Any(y => y.Id == x.Id));
                            // This pass copes the end beams without receiving inverseEndCutting,
                            // unlike the box-beam pass that follows.
                            NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, bracing,
                               isSteel,
                                copingDistance,
                                ref bemsIntersectingEnds,
                                useCut,
                                false, false
                                );

                        }
                        // Runs even when boxBeams is empty after the filters and removals above.
                        NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, bracing,
                           isSteel,
                            copingDistance,
                            ref boxBeams,
                            useCut,
                            true,
                            false,
                            inverseEndCutting
                            );

                    }
                    else
                    {
                        ((Setting_3v2)Settings.Setting_3)
                                .CopeBeamingName = Guid.NewGuid().ToString();
                        // Copes all filtered box beams in a single call, with no opening pass and
                        // no separate end pass.
                        ExternalCommandCopingAlong2.MakeCoping2EPP3(
                            doc, bracing, boxBeams
                            ,
                            isSteel,
                            copingDistance,
                            false,
                            useCut,
                            false
                            );
                    }
                }
                else
                {
                    // With no end beams found, the whole block is skipped and boxBeams keeps its
                    // point-located instances.
                    if (bemsIntersectingEnds.Count > 0)
                    {
                        try
                        {

                            // Removal by ElementId equality, so the same beam found by both
                            // searches is coped only in the end pass.
                            boxBeams.RemoveAll(x => bemsIntersectingEnds.Any(y => y.Id == x.Id));

                            // Keeps the bracing out of its own end-coping list.
                            bemsIntersectingEnds.RemoveAll(x => x.Id == bracing.Id);

                            NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, bracing,
                                isSteel,
                                copingDistance,
                                ref bemsIntersectingEnds,
                                useCut,
                                false,
                                false,
                                inverseEndCutting
                                );
                            // Point-located instances are dropped only when end coping ran, so
                            // they stay in boxBeams and reach the next call when no beams touch the
                            // ends.
                            boxBeams.RemoveAll(x => x.Location is LocationPoint);
                        }
                        catch
                        {
                        }
                    }
                    // With onlyEnds set, only the end pass runs. Unlike the other MakeCoping2EPP3
                    // calls in this method, this one gets no fresh CopeBeamingName.
                    if (!onlyEnds)
                        try
                        {
                            // Its own try means a failure here does not reach the outer catch,
                            // although no step follows it anyway.
                            ExternalCommandCopingAlong2.MakeCoping2EPP3(
                                doc, bracing, boxBeams
                                ,
                                isSteel,
                                copingDistance,
                                false,
                                useCut, true);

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
        /// Returns a new list without the beams whose location curve is collinear with the main
        /// beam's curve. If any curve lookup throws, the partial result is discarded and the
        /// original sequence is returned unfiltered.
        /// </summary>
        public static IEnumerable<FamilyInstance> FilterOutColinearBeams(IEnumerable<FamilyInstance> beams, FamilyInstance mainBeam)
        {

            try
            {
                var kept = new List<FamilyInstance>();
                var mainCurve = mainBeam.GetLocationCurveCurve();
                foreach (var b in beams)
                {
                    if (!b.GetLocationCurveCurve().IsCollinearCurves(mainCurve))
                        kept.Add(b);
                }
                return kept;

            }
            catch { }
            return beams;
        }
        /// <summary>
        /// Host-frame filter used by CopeNew. A null studInfo or an exception returns the input
        /// list itself, not a copy.
        /// </summary>
        private static List<FamilyInstance> FilterOutNotSameFrameHostBeams(List<FamilyInstance> beams, StudInfo studInfo)
        {
            try
            {
                var kept = new List<FamilyInstance>();
                if (studInfo != null)
                {
                    foreach (var b in beams)
                    {
                        var beamStudInfo = StudInfo.GetStudInfoFromElement(b);
                        if (beamStudInfo != null && beamStudInfo.FrameUID == studInfo.FrameUID)
                        {
                            kept.Add(b);
                        }
                    }
                    return kept;
                }

            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Keeps beams that FindAnySegmentByBeamUid matches by UniqueId in the frame. A null frame
        /// returns the input unchanged.
        /// </summary>
        private static List<FamilyInstance> FilterOutNotSameFrameBeams(List<FamilyInstance> beams, TotalFrame frame)
        {
            try
            {
                var kept = new List<FamilyInstance>();
                if (frame != null)
                {
                    foreach (var b in beams)
                    {
                        if (SegmentsInFameExtensions.FindAnySegmentByBeamUid(frame, b.UniqueId, out _) != null)
                        {
                            kept.Add(b);
                        }
                    }
                    return kept;
                }

            }
            catch
            {
            }
            return beams;
        }

        /// <summary>
        /// Matching is by ElementId, with one scan of beamsToExclude per beam. A null or empty
        /// exclusion list returns the same list instance, so a caller that later mutates the result
        /// also mutates the input.
        /// </summary>
        public static List<FamilyInstance> FilterOutBeamsToExclude(this List<FamilyInstance> beams, List<FamilyInstance> beamsToExclude)
        {
            try
            {
                var kept = new List<FamilyInstance>();
                if (beamsToExclude != null && beamsToExclude.Count > 0)
                {
                    foreach (var b in beams)
                    {
                        if (!beamsToExclude.Any(x => x.Id == b.Id))
                        {
                            kept.Add(b);
                        }
                    }
                    return kept;

                }
            }
            catch
            {
            }
            return beams;

        }

        /// <summary>
        /// Returns the members of beams2 whose ElementId appears in beams, keeping the order of
        /// beams2. On an exception it returns an empty list, not either input.
        /// </summary>
        private static List<FamilyInstance> FindCommonBetweenList(List<FamilyInstance> beams, List<FamilyInstance> beams2)
        {

            try
            {
                return beams2.FindAll(x => beams.Any(y => y.Id == x.Id));
            }
            catch
            {

            }
            return new List<FamilyInstance>();
        }
        /// <summary>
        /// Unlike FilterOutBeamsToExclude, an empty validBeams here yields an empty result, while
        /// only null leaves beams unchanged. For example, 5 box beams against an empty list gives
        /// 0.
        /// </summary>
        public static List<FamilyInstance> FilterOutBeamsNotPresentInList(List<FamilyInstance> beams, List<FamilyInstance> validBeams)
        {
            try
            {
                var kept = new List<FamilyInstance>();
                if (validBeams != null)
                {
                    foreach (var b in beams)
                    {
                        if (validBeams.Any(x => x.Id == b.Id))
                        {
                            kept.Add(b);
                        }
                    }
                    return kept;

                }
            }
            catch
            {
            }
            return beams;

        }



        /// <summary>
        /// Simpler coping without frame filters. There is no try in this method, so exceptions
        /// reach the caller. End beams go either to MakeCoping4SelectedAutomatic or, when
        /// cutElementsAtEnds is set, to MakeCoping2EPP3.
        /// </summary>
        public static void CopeBracing(Document doc, FamilyInstance bracing, double copingDistance,
            double topPlateB, bool useCut, bool cutElementsAtEnds, bool isSteel)
        {
            // This overload takes no beam list, unlike the one CopeNew uses.
            var bemsIntersectingEnds = NewCopingUtilities.GetBeamsIntersectingBemsEnds(doc, bracing, topPlateB);
            var boxBeams = ElementUtils.CollectorUtils.GetFamilyInstancesByBoundingBoxXYZ(bracing);
            if (bemsIntersectingEnds.Count > 0)
            {
                boxBeams.RemoveAll(x => bemsIntersectingEnds.Any(y => y.Id == x.Id));
                if (!cutElementsAtEnds)
                {
                    NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, bracing,
                       isSteel,
                        copingDistance,
                        ref bemsIntersectingEnds,
                        useCut,
                        false,
                        false,
                        false
                        );
                }
                else
                {
                    ExternalCommandCopingAlong2.MakeCoping2EPP3(
                            doc, bracing, bemsIntersectingEnds
                            ,
                            isSteel,
                            copingDistance,
                            false,
                            useCut, true);

                }
            }

            // The box-beam pass runs whether or not any end beams were found.
            ExternalCommandCopingAlong2.MakeCoping2EPP3(
                doc, bracing, boxBeams
                ,
                isSteel,
                copingDistance,
                false,
                useCut, true);
        }

        /// <summary>
        /// Clears every cut on the bracing, then copes it separately against vertical frame members
        /// and against all other box beams. The cut direction for each group comes from
        /// bracingSettings, and the opening-nogging cutter runs last. This method has no try, so
        /// exceptions propagate.
        /// </summary>
        public static void CopeBracingWithSearch(Document doc, FamilyInstance bracing, double copingDistance,
            double topPlateB, BracingInfo bracingSettings, TotalFrame frame, List<FamilyInstance> beamsToExclude, List<FamilyInstance> beamsToExclude2)
        {
            // Always true, and passed where the other methods pass useCut.
            var cutUncutBeams = true;
            // The steel flag comes from global state, not from a parameter.
            var isSteel = GLOBAL_STATE.IsSteelTool();
            // Both directions of solid and void cuts are removed before coping, so earlier cuts
            // involving the bracing do not remain.
            UnCutBrace(bracing);
            var bemsIntersectingEnds = NewCopingUtilities.GetBeamsIntersectingBemsEnds(doc, bracing, topPlateB);
            var boxBeams = ElementUtils.CollectorUtils.GetFamilyInstancesByBoundingBoxXYZ(bracing);
            boxBeams = FilterOutBeamsToExclude(boxBeams, beamsToExclude);
            // Only the second exclusion list is reduced to its members that are also end beams.
            // For example, if it holds A and B and only A touches the bracing's ends, only A
            // leaves boxBeams. Reassigning the parameter does not change the caller's list.
            beamsToExclude2 = bemsIntersectingEnds.FindAll(x => beamsToExclude2.Any(y => y.Id == x.Id));
            boxBeams = FilterOutBeamsToExclude(boxBeams, beamsToExclude2);

            // A beam counts as vertical when the frame has a vertical segment with its UniqueId.
            var vertical = boxBeams.FindAll(x => frame.FindVerticalSegmentByBeamUid(x.UniqueId) != null)
                ;
            // Noggings are every remaining box beam, including beams that are not in the frame.
            var noggings = boxBeams.FindAll(x => vertical.All(y => y.UniqueId != x.UniqueId));
            // With cut type None, that group is emptied and neither branch below copes it.
            if (bracingSettings.CutType == BridgingCutType.None)
                vertical.Clear();

            if (bracingSettings.CutTypeNogging == BridgingCutType.None)
                noggings.Clear();

            // The two cut types differ only in the sixth argument, false here and true in the else
            // branch.
            if (bracingSettings.CutType == BridgingCutType.BridgingElementCutsOtherElements)
            {
                ExternalCommandCopingAlong2.MakeCoping2EPP3(doc, bracing, vertical,
                                    isSteel,
                                    copingDistance, false, cutUncutBeams, false);

            }
            else if (bracingSettings.CutType == BridgingCutType.OtherElementsCutsBridgingElement)
            {
                ExternalCommandCopingAlong2.MakeCoping2EPP3(doc, bracing, vertical,
                                   isSteel,
                                    copingDistance, true, cutUncutBeams, false);
            }

            // Same choice as above, driven by CutTypeNogging for the nogging group.
            if (bracingSettings.CutTypeNogging == BridgingCutType.BridgingElementCutsOtherElements)
            {
                ExternalCommandCopingAlong2.MakeCoping2EPP3(doc, bracing, noggings,
                                    isSteel,
                                    copingDistance, false, cutUncutBeams, false);

            }
            else if (bracingSettings.CutTypeNogging == BridgingCutType.OtherElementsCutsBridgingElement)
            {
                ExternalCommandCopingAlong2.MakeCoping2EPP3(doc, bracing, noggings,
                                  isSteel,
                                    copingDistance, true, cutUncutBeams, false);

            }
            // Runs for every setting, with a list that holds only the bracing.
            CutOpeningNoggingCutter cut = new(frame, doc, new() { bracing });
            cut.Cut();

        }

        /// <summary>
        /// Makes four independent removal passes, each with a per-item try: solids cutting the
        /// bracing, voids cutting it, solids it cuts, and elements its void instances cut. A null
        /// bracing does nothing.
        /// </summary>
        public static void UnCutBrace(this FamilyInstance bracing)
        {
            try
            {
                if (bracing != null)
                {
                    // Here the bracing is the element being cut, so it is passed second.
                    ICollection<ElementId> beamCuts = SolidSolidCutUtils.GetCuttingSolids(bracing);
                    foreach (ElementId id in beamCuts)
                    {
                        try
                        {
                            SolidSolidCutUtils.RemoveCutBetweenSolids(
                            bracing.Document,
                            bracing,
                            ElementUtils.CollectorUtils.GetElement(bracing.Document, id));

                        }
                        catch
                        {

                        }
                    }
                    // The same variable is reused for the void instances that cut the bracing.
                    beamCuts = InstanceVoidCutUtils.GetCuttingVoidInstances(bracing);
                    foreach (var id in beamCuts)
                    {
                        try
                        {
                            InstanceVoidCutUtils.RemoveInstanceVoidCut(
                            bracing.Document,
                            bracing,
                            ElementUtils.CollectorUtils.GetElement(bracing.Document, id));

                        }
                        catch
                        {

                        }
                    }
                    // Reversed roles: the bracing is the cutter, so it is passed last.
                    ICollection<ElementId> ids = SolidSolidCutUtils.GetSolidsBeingCut(bracing);
                    foreach (ElementId id in ids)
                    {
                        try
                        {
                            SolidSolidCutUtils.RemoveCutBetweenSolids(
                            bracing.Document,
                            ElementUtils.CollectorUtils.GetElement(bracing.Document, id),
                            bracing);
                        }
                        catch
                        {

                        }
                    }
                    // Elements that the bracing cuts as a void instance.
                    ids = InstanceVoidCutUtils.GetElementsBeingCut(bracing);
                    foreach (var id in ids)
                    {
                        try
                        {
                            InstanceVoidCutUtils.RemoveInstanceVoidCut(
                            bracing.Document,
                            ElementUtils.CollectorUtils.GetElement(bracing.Document, id), bracing);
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
        }

        /// <summary>
        /// Copes each beam in beamsForCope against the same intersectingBeams list. The list is
        /// passed by ref, so if the coping call replaces it, later iterations use the replaced
        /// list.
        /// </summary>
        public static void CopeIntersectingBeams_OnlySpecifiedIntersecting(Document doc, List<FamilyInstance> beamsForCope,
            List<FamilyInstance> intersectingBeams,
            double copingDistance,
            bool cutBeams,
            bool isSteel)
        {

            foreach (var b in beamsForCope)
            {
                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, b,
                   isSteel,
                    copingDistance,
                    ref intersectingBeams,
                    cutBeams,
                    true,
                    false,
                    false);
            }

        }
    }
}
