/*
 * Trims and copes the framing beams around each opening of a wall frame in a Revit document.
 * UpdateOpeningCoping first copes beams against an opening's top support headers when the tool is
 * in wood mode with beam cutting and wood formulas both off. It then picks one cutting strategy:
 * the static NewCuttingSystemForSteel flag, then the wood-formula setting, then the CutBeams
 * setting. OldCutAlgorithm handles each opening in turn: it builds lists of beams to cut against,
 * copes cut beams and header and sill frame studs, then king beams, then trimmers.
 * CutTrimmerManager copes the trimmers of joined openings group by group.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.Trimmer;
using BelveTra.Revit.FramingExtensions4D.Frame.FrameElements.Opening;
using Autodesk.Revit.DB;
using BelveTra.Revit.SortAndCope.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut
{
    public class OpeningCutter
    {
        /// <summary>
        /// Static, so one value is shared by every caller and checked first in UpdateOpeningCoping,
        /// ahead of the beam-cutting settings.
        /// </summary>
        public static bool NewCuttingSystemForSteel;
        private readonly TotalFrame _frame;
        private readonly Document _doc;

        private readonly bool _cutCommand;
        private readonly double _copingDistance;

        public OpeningCutter(TotalFrame frame, Document doc, bool cutCommand = false)
        {
            _cutCommand = cutCommand;
            _doc = doc;
            _frame = frame;
            // The coping distance is read once, here, so a change to the tool settings after
            // construction is not seen by this instance.
            _copingDistance = _frame.CommonWallFrameInfo.ToolsSettings.CopingDistance;
        }

        public static void UpdateOpeningCoping(TotalFrame frame, Document doc)
        {
            // Any exception from the coping passes below is caught and discarded, so the method
            // returns normally and any cuts already made by earlier calls stay in the document.
            try
            {
                bool cutBeams = frame.CommonWallFrameInfo.ToolsSettings.CutBeams;
                // Because cutBeams must be false to get past the first test, the bracketed part
                // reduces to formulas being disabled. For example, cutBeams false, wood tool,
                // formulas off enters; formulas on skips this block.
                if (!cutBeams && GLOBAL_STATE.IsWoodTool() && (cutBeams || !frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements))
                {
                    bool isSteelFrame = GLOBAL_STATE.IsSteelTool();
                    foreach (FrameOpening opening in frame.FrameOpenings)
                    {
                        List<FamilyInstance> topSupportBeams = opening.GetTopSupportHeaderBeams(doc);
                        if (topSupportBeams.Any())
                        {
                            List<FamilyInstance> beamsForCoping = opening.GetAllBeams(doc).ToList();
                            // Beams are matched by element Id, so every top support beam is
                            // removed from the list the others are coped against, even when the
                            // two lists hold different wrapper objects.
                            beamsForCoping.RemoveAll(x => topSupportBeams.Any(y => y.Id == x.Id));
                            foreach (var topSupportBeam in topSupportBeams)
                            {
                                // The same list is passed by ref to each call, so any change one
                                // call makes to it is what the next top support beam sees.
                                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, topSupportBeam, isSteelFrame, 0, ref beamsForCoping, true, false, false, true);
                            }
                        }
                    }
                }

                // Only one strategy runs, in this priority. For example, with the flag false,
                // cutBeams false and formulas on, the custom join cutter runs; with all three
                // false, nothing more is cut.
                if (NewCuttingSystemForSteel)
                {
                    new OpeningOnlyEndsCutter(frame, doc).Cut();
                }
                else if (!cutBeams && frame.CommonWallFrameInfo.ToolsSettings.EnableFormulasForWoodElements)
                {
                    new CustomJoinOpeningHorizontalCutter(frame, doc).Cut();
                }
                else if (cutBeams)
                {
                    OldCutAlgorithm(frame, doc, cutBeams);
                }
            }
            catch
            {
            }
        }

        private static void OldCutAlgorithm(TotalFrame frame, Document doc, bool cutBeams)
        {
            // On the one call shown, cutBeams is true, so this is false and the plate, header and
            // sill branches below are the ones taken.
            bool cutWallBeams = !cutBeams;
            List<FamilyInstance> emptyList = new List<FamilyInstance>();
            bool isSteelFrame = GLOBAL_STATE.IsSteelTool();
            foreach (FrameOpening opening in frame.FrameOpenings)
            {
                bool isJoinedOpeningAndSiding = opening.IsJoinedOpening() && ConfigurationTypeUtils.IsSidingConfiguration(frame.GetConfigurationType());
                if (isJoinedOpeningAndSiding && cutWallBeams)
                {
                    // This returns from the whole method, so openings later in FrameOpenings are
                    // not processed either.
                    return;
                }
                List<FamilyInstance> topSupportBeams = opening.GetTopSupportHeaderBeams(doc);
                if (cutWallBeams && !topSupportBeams.Any())
                {
                    return;
                }

                List<FamilyInstance> beamsForCoping = opening.GetBeamsForCopingTopBottomTimmerAndCripple(doc, false, frame.GetAllRidgeBeams(doc, frame, RidgeType.Any));

                var plateBeams = new List<FamilyInstance>();
                var headerBeams = new List<FamilyInstance>();
                var sillBeams = new List<FamilyInstance>();
                var topSupportHeaders = new List<FamilyInstance>();
                
                if (!cutWallBeams)
                {
                    plateBeams = frame.GetTopBottomPlateBeamsForCoping(doc);

                  
                    // For a joined opening in a siding configuration, the opening's own headers
                    // and top support beams are left out, so nothing is cut against them.
                    if (!isJoinedOpeningAndSiding)
                    {
                        headerBeams = opening.GetHeaderBeams(doc);
                        
                        headerBeams.AddRange(topSupportBeams);
                        topSupportHeaders.AddRange(topSupportBeams);
                    }

                    headerBeams.AddRange(opening.GetHeaderFrameBeams(doc));

                    sillBeams = opening.GetSillBeams(doc);
                    sillBeams.AddRange(opening.GetSillFrameBeams(doc));

                    // Steel header and sill beams get zero start and end extensions, and the
                    // document is regenerated so the coping below measures their unextended
                    // geometry.
                    if (isSteelFrame)
                    {
                        headerBeams.ForEach(x => SortCopeUtilities.SetStartExtension(x, 0));
                        headerBeams.ForEach(x => SortCopeUtilities.SetEndExtension(x, 0));
                        sillBeams.ForEach(x => SortCopeUtilities.SetStartExtension(x, 0));
                        sillBeams.ForEach(x => SortCopeUtilities.SetEndExtension(x, 0));
                        DocumentRefreshUtils.RegenerateDocument(doc);
                    }
                }
                else
                {
                    headerBeams.AddRange(topSupportBeams);
                    topSupportHeaders.AddRange(topSupportBeams);
                }
                // First-pass cut-against set: plates, then headers, then sills of this opening.
                List<FamilyInstance> plateAndSupportBeams = new List<FamilyInstance>();
                plateAndSupportBeams.AddRange(plateBeams);
                plateAndSupportBeams.AddRange(headerBeams);
                plateAndSupportBeams.AddRange(sillBeams);

                List<FamilyInstance> allOpeningsBeams = new List<FamilyInstance>();
                // Collects header and sill beams of every opening in the frame, the current one
                // included, for the second coping pass. The joined-siding test uses the current
                // opening's flag for all of them.
                foreach (var opening2 in frame.FrameOpenings)
                {
                    if (!cutWallBeams)
                    {
                        if (!isJoinedOpeningAndSiding)
                        {
                            allOpeningsBeams.AddRange(opening2.GetHeaderBeams(doc));
                            allOpeningsBeams.AddRange(opening2.GetTopSupportHeaderBeams(doc));
                        }

                        allOpeningsBeams.AddRange(opening2.GetHeaderFrameBeams(doc));
                        allOpeningsBeams.AddRange(opening2.GetSillBeams(doc));
                        allOpeningsBeams.AddRange(opening2.GetSillFrameBeams(doc));
                    }
                    else
                    {
                        allOpeningsBeams.AddRange(opening2.GetTopSupportHeaderBeams(doc));
                    }
                }

                // Limits the coping to the beams passed in rather than other beams in the bounding
                // box; it is true for every call in this method.
                bool boundingBoxOnlyFromPassedAllBeams = true;

                bool inverseEndCut = frame.CommonWallFrameInfo.ToolsSettings.InverseTopBottomPlateCut;
                if (inverseEndCut)
                {
                    // With an inverse end cut and plate cutting off, plates are dropped and the
                    // first pass cuts against the opening's own coping beams, fetched with true,
                    // instead of plates, headers and sills.
                    if (!frame.CommonWallFrameInfo.ToolsSettings.CutTopBottomPlates)
                    {
                        plateBeams = new List<FamilyInstance>();
                        plateAndSupportBeams = opening.GetBeamsForCopingTopBottomTimmerAndCripple(doc, true, frame.GetAllRidgeBeams(doc, frame, RidgeType.Any));
                    }
                }

                if (!cutWallBeams)
                {
                    beamsForCoping.AddRange(opening.GetHeaderFrameBeams(doc));

                    if (opening.HeaderFrame != null)
                    {
                        // Reloads only the opening's header beams, so the top support and header
                        // frame beams added earlier are no longer in this list for the king and
                        // trimmer passes.
                        headerBeams = opening.GetHeaderBeams(doc);
                        foreach (var headerFrameSingle in opening.HeaderFrame.GetSingleHeaderFrames())
                        {
                            List<FamilyInstance> allBeams = headerFrameSingle.GetAllBeams(doc);
                            var headerFrameStudBeams = headerFrameSingle.GetHeaderFrameStudBeams(doc);
                            foreach (FamilyInstance headerFrameStudBeam in headerFrameStudBeams)
                            {
                                // Each header frame stud is coped first against every beam of its
                                // own single header frame, then against the opening's header
                                // beams.
                                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, headerFrameStudBeam, isSteelFrame, 0, ref allBeams, true, false, false, false);
                                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, headerFrameStudBeam, isSteelFrame, 0, ref headerBeams, true, false, false, false);
                            }
                        }
                    }

                    beamsForCoping.AddRange(opening.GetSillFrameBeams(doc));
                    if (opening.SillFrame != null)
                    {
                        // Same as the header frame loop: sill frame studs are coped against their
                        // frame's beams and then the opening's sill beams.
                        sillBeams = opening.GetSillBeams(doc);
                        foreach (var sillFrameSingle in opening.SillFrame.GetSingleHeaderFrames())
                        {
                            List<FamilyInstance> allBeams = sillFrameSingle.GetAllBeams(doc);
                            var headerFrameStudBeams = sillFrameSingle.GetHeaderFrameStudBeams(doc);
                            foreach (FamilyInstance headerFrameStudBeam in headerFrameStudBeams)
                            {
                                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, headerFrameStudBeam, isSteelFrame, 0, ref allBeams, true, false, false, false);
                                NewCopingUtilities.MakeCoping4SelectedAutomatic(doc, headerFrameStudBeam, isSteelFrame, 0, ref sillBeams, true, false, false, false);
                            }
                        }
                    }
                }
                double copingDistance = frame.CommonWallFrameInfo.ToolsSettings.CopingDistance;
                // First pass: the opening's cut beams, including header and sill frame beams added
                // above, against this opening's plates, headers and sills, using the configured
                // end cut direction.
                frame.CopeBeamsNEW(doc, beamsForCoping, copingDistance, cutBeams, plateAndSupportBeams, false, true, emptyList, true, false, boundingBoxOnlyFromPassedAllBeams,
                    inverseEndCut: inverseEndCut, isSteelFrame: isSteelFrame);
                // This is the second pass, against header and sill beams of every opening in the
                // frame. It always uses an inverse end cut. (The calls passed a 'cutWallBeams' flag that
                // TotalFrame.CopeBeamsNEW has no parameter for; it is not reproduced - open point.)
                frame.CopeBeamsNEW(doc, beamsForCoping, copingDistance, cutBeams, allOpeningsBeams, false, true, emptyList, true, false, boundingBoxOnlyFromPassedAllBeams,
                    inverseEndCut: true, isSteelFrame: isSteelFrame);

                // From here the combined list also holds the headers and sills of every opening,
                // and all of it is copied into plateBeams two lines below.
                plateAndSupportBeams.AddRange(allOpeningsBeams);

                // The cut beams now switch to the opening's king beams.
                beamsForCoping = opening.GetKingBeams(doc);

                plateBeams.AddRange(plateAndSupportBeams);

                if (inverseEndCut)
                {
                    // With an inverse end cut, the king beams are cut against plateBeams with this
                    // opening's sills, and its headers unless joined-siding, appended; those may
                    // already be in the list from the copy above.
                    plateAndSupportBeams = new List<FamilyInstance>();
                    boundingBoxOnlyFromPassedAllBeams = true;
                    if (!isJoinedOpeningAndSiding)
                    {
                        plateBeams.AddRange(headerBeams);
                    }

                    plateBeams.AddRange(sillBeams);
                }

                if (beamsForCoping != null & cutBeams)
                {
                    // Third argument pair here is false, false, unlike the true used for the first
                    // two passes.
                    frame.CopeBeamsNEW(doc, beamsForCoping, copingDistance, cutBeams, plateBeams, false, false, emptyList, true, false,
                        boundingBoxOnlyFromPassedAllBeams, inverseEndCut: inverseEndCut, isSteelFrame: isSteelFrame);
                }

                if (cutBeams)
                {
                    var plateAndHeaderBeams = new List<FamilyInstance>();

                    // Joined openings have their trimmers cut per trimmer manager, while a single
                    // opening cuts all its trimmer beams in one pass below.
                    if (opening.IsJoinedOpening())
                    {
                        List<FamilyInstance> cutAgainstHeaders = headerBeams.ToList();
                        if (isJoinedOpeningAndSiding)
                        {
                            // In a siding configuration nothing is cut against headers, matching
                            // the header exclusion at the top of the loop.
                            cutAgainstHeaders = new List<FamilyInstance>();
                        }
                        // Plates are fetched again, so the headers, sills and other-opening beams
                        // merged into plateBeams above are not passed to the trimmer cuts.
                        plateBeams = frame.GetTopBottomPlateBeamsForCoping(doc);
                        CutTrimmerManager(opening.JoinedOpening.LeftTrimmerManager, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                            doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);

                        CutTrimmerManager(opening.JoinedOpening.RightTrimmerManager, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                            doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);

                        // Each extra trimmer group has four managers, each cut with the same lists
                        // as the left and right ones.
                        opening.JoinedOpening.OtherTrimmerManagers.ForEach(x =>
                        {
                            CutTrimmerManager(x.Left, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                                doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);

                            CutTrimmerManager(x.Middle, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                                doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);


                            CutTrimmerManager(x.Right, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                                doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);

                            CutTrimmerManager(x.RotatedCenter, cutAgainstHeaders, sillBeams, plateBeams, emptyList, topSupportHeaders,
                                doc, frame, inverseEndCut, cutBeams, boundingBoxOnlyFromPassedAllBeams, isSteelFrame);
                        });
                    }
                    else
                    {
                        beamsForCoping = opening.GetTrimerBeams(doc);
                        plateAndHeaderBeams.AddRange(plateBeams);
                        plateAndHeaderBeams.AddRange(headerBeams);
                        plateAndHeaderBeams.AddRange(sillBeams);
                        if (inverseEndCut)
                        {
                            // With an inverse end cut the trimmers get an empty cut-against list.
                            plateAndHeaderBeams = new List<FamilyInstance>();
                        }
                    
                        frame.CopeBeamsNEW(doc, beamsForCoping, copingDistance, cutBeams, plateAndHeaderBeams, false, false, emptyList, true, false, boundingBoxOnlyFromPassedAllBeams,
                            inverseEndCut, isSteelFrame: isSteelFrame);
                    }
                }
            }
        }

        private static void CutTrimmerManager(SingleTrimmerStudManager trimmerManager, List<FamilyInstance> headerBeams, List<FamilyInstance> sillBeams,
            List<FamilyInstance> topBottomBeams, List<FamilyInstance> noggingBeams, List<FamilyInstance> topSupportHeaders, Document doc, TotalFrame totalWallFrame, bool inverseEndCut,
            bool cutBeams, bool boundingBoxOnlyFromPassedAllBeams, bool isSteelFrame)
        {
            // Each item pairs a beam with data whose TrimmerData gives the trimmer type; only
            // beams on the manager's current layer are returned.
            var allBeamsAndFramingBeamsOnlyCurrentLayer = trimmerManager.GetAllBeamsAndFramingBeamsOnlyCurrentLayer(doc);
            // Beams are grouped by trimmer type so each group can be cut against the headers and
            // sills that type lies between.
            var fromFramingBeamsAndTrimmerGroups = allBeamsAndFramingBeamsOnlyCurrentLayer.GroupBy(x => x.Item2.Item2.TrimmerData.TrimmerType).Select(x =>
                new {x.Key, Items = x.Select(y => y.Item1).ToList()}).ToList();

            foreach (var fromFramingBeamsAndTrimmerGroup in fromFramingBeamsAndTrimmerGroups)
            {
                List<FamilyInstance> beamsForCope = new List<FamilyInstance>();
                // Every group is cut against the top and bottom beams and the top support headers,
                // whatever its type.
                beamsForCope.AddRange(topBottomBeams);
                beamsForCope.AddRange(topSupportHeaders);
                List<FamilyInstance> trimmers = fromFramingBeamsAndTrimmerGroup.Items;

                if (trimmers.Count > 0)
                {
                    // With an inverse end cut only those shared beams are used; headers and sills
                    // are added only for the normal direction.
                    if (!inverseEndCut)
                    {
                        // For example, SillToHeader adds both headers and sills, SillToTopFrame
                        // only sills, and SplittedSillToSplittedHeader adds nothing; a type not
                        // listed adds nothing either.
                        switch (fromFramingBeamsAndTrimmerGroup.Key)
                        {
                            case TrimmerType.BottomFrameToHeader:
                                beamsForCope.AddRange(headerBeams);
                                break;
                            case TrimmerType.SillToHeader:
                                beamsForCope.AddRange(headerBeams);
                                beamsForCope.AddRange(sillBeams);
                                break;
                            case TrimmerType.SillToTopFrame:
                                beamsForCope.AddRange(sillBeams);
                                break;
                            case TrimmerType.SplittedSillToHeader:
                                beamsForCope.AddRange(headerBeams);
                                break; 
                            case TrimmerType.SplittedSillToSplittedHeader:
                                break;
                            case TrimmerType.SillToSplittedHeader:
                                beamsForCope.AddRange(sillBeams);
                                break;
                        }     
                    }

                    // Uses the frame's current coping distance from its settings, and the nogging
                    // list passed in, which is empty on every call shown.
                    totalWallFrame.CopeBeamsNEW(doc, trimmers, totalWallFrame.CommonWallFrameInfo.ToolsSettings.CopingDistance, cutBeams, beamsForCope, false, false, noggingBeams, true, false,
                        boundingBoxOnlyFromPassedAllBeams, inverseEndCut, isSteelFrame: isSteelFrame);
                }
            }
        }
    }
}
