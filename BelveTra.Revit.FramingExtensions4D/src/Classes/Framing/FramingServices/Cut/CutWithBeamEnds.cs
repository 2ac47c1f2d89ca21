/*
 * Lets the user repeatedly pick beams and recut the elements meeting each beam's ends, until a
 * pick comes back empty. The constructor wires three providers around MultiHostCutBeamsService:
 * one for the selection, one for a beam's end-intersecting elements, and one that removes existing
 * cuts. CutBeamEnds drives them in a loop. Each pass gathers data, uncuts, regenerates, cuts,
 * commits and refreshes the view. The shared Progress window is shown each pass and hidden in the
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Common.ValueProviders.Implementations;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingDimensioning.Common.Providers;
using BelveTra.Revit.Extentions.InsertElements;
using Ac.Mui;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.Cut
{
    public class CutWithBeamEnds
    {
        /// <summary>
        /// Called once before the loop and again after each committed pass, so the user's next
        /// selection decides whether the loop runs again.
        /// </summary>
        private readonly IProvider<IEnumerable<FamilyInstance>> _beamsToCutProvider;
        private readonly UIDocument _uiDoc;
        /// <summary>
        /// Narrows candidates in two steps: first elements in the beam's bounding box, then only
        /// those among them that intersect the beam's ends.
        /// </summary>
        private readonly IValueProvider<FamilyInstance, List<Element>> _intersectingElementsAtEndProvider;
        /// <summary>
        /// Removes existing cuts for a list of beam and element pairs; a Cancelled result from it
        /// ends the whole command.
        /// </summary>
        private readonly IValueProvider<List<Tuple<FamilyInstance, List<Element>>>, Result> _uncut;

        public CutWithBeamEnds(UIDocument uiDoc)
        {
            _uiDoc = uiDoc;
            _beamsToCutProvider = new FuncProvider<IEnumerable<FamilyInstance>>(
                () =>BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.MultiHostCutBeamsService.GetBeams(uiDoc, Localization.GetString("messageSelectBeamToCutWith"))
                );
            _intersectingElementsAtEndProvider = new FucValueProvider<FamilyInstance, List<Element>>(
                el=>
                {
                    var knownIntersectedElements =
                        MultiHostCutBeamsService.GetBeamsInBBox<FamilyInstance>(el);
                    var endIntersectingElements =
                        MultiHostCutBeamsService.GetBemsIntersectingEnds<Element>(uiDoc, el, knownIntersectedElements);
                    return endIntersectingElements;
                });
            _uncut = new FucValueProvider<List<Tuple<FamilyInstance, List<Element>>>, Result>(
                MultiHostCutBeamsService.Uncut<Element, FamilyInstance>);
        }


        /// <summary>
        /// Returns Succeeded if the first pick is empty and Cancelled as soon as uncut or cut is
        /// cancelled. Otherwise it returns the result of the last cut pass.
        /// </summary>
        public Result CutBeamEnds()
        {
            var result = Result.Succeeded;
            try
            {
                var beamsToCut = _beamsToCutProvider.Provide();
                while (beamsToCut.Any())
                {
                    Progress.Show(Localization.GetString("messageUnCuttingFrame"), true);
                    Progress.ShowCancelButton();
                    Progress.SetStatus(Localization.GetString("messageCollectingData"));
                    var dataTuples = new List<Tuple<FamilyInstance, List<Element>>>();
                    // Each selected beam gets one tuple, even when its list of end-intersecting
                    // elements is empty.
                    foreach (var beam in beamsToCut)
                    {
                        var endIntersectingElements =
                            _intersectingElementsAtEndProvider.Provide(beam);
                        dataTuples.Add(new Tuple<FamilyInstance, List<Element>>(beam, endIntersectingElements));
                    }

                    if (dataTuples.Any())
                    {
                        // Old cuts are removed and the document is regenerated before cutting, so
                        // the new cuts work on updated geometry.
                        result = _uncut.Provide(dataTuples);
                        // Returning here skips the commit for this pass; the finally block still
                        // hides the progress window.
                        if (result == Result.Cancelled) return result;
                        DocumentRefreshUtils.RegenerateDocument(_uiDoc.Document);
                    }
                    
                    result = MultiHostCutBeamsService.Cut<Element>(dataTuples, false, false);
                    if (result == Result.Cancelled) return result;
                    if (Progress.IsShown) Progress.Hide(true);
                    // Runs before the view refresh and the next selection prompt, so each pass is
                    // finished before the user picks again.
                    GlobalTransaction.CommitTransactionWallPlus();
                    DocumentRefreshUtils.RefreshActiveView(_uiDoc);
                    beamsToCut = _beamsToCutProvider.Provide();
                }

            }
            catch (Exception e)
            {
                result = Result.Failed;
            }
            finally
            {
                // Runs on every exit, including early Cancelled returns and caught exceptions.
                if (Progress.IsShown) Progress.Hide(true);
            }

            // If an exception was caught, this is Result.Failed.
            return result;
        }
    }
}
