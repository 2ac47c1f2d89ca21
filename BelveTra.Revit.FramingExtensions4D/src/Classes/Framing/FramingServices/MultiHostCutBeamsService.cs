/*
 * Applies and removes cuts between selected framing members and the framing, generic models,
 * walls, parts and wood structural connections around them in a Revit document. The command
 * methods (CutBeams, UnCutBeams, CutBeamEnds, UnCutBeamEnds) run a loop: they prompt for a
 * selection, gather each beam's neighbours with bounding-box queries built from the category
 * filters below, remove existing cuts, optionally cut again, and prompt anew until the selection
 * comes back empty. The static Progress window is shared state; its cancel flag is polled between
 * items and turns the result into Cancelled. Each cut ends in CutElementWithElement, which tries a
 * solid cut before a void cut. Most methods catch and discard every exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelveTra.ElementUtils.CutUtils;
using Ac.ProgressBar;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.ElementUtils;
using BelveTra.CollectionExtensions;
using BelveTra.Utilities;
using BelveTra.Revit.Extentions.InsertElements;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Cut;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices
{
    /// <summary>
    /// Stateless apart from the shared Progress window, GLOBAL_STATE and GlobalTransaction it reads
    /// or drives.
    /// </summary>
    public static class MultiHostCutBeamsService
    {
        /// <summary>
        /// Cuts the neighbours of one beam with that beam, removing its earlier cuts first so the
        /// result reflects the current geometry; every failure is discarded silently.
        /// </summary>
        public static void CutBeamWithAroundBeams(Element beam)
        {
            try
            {
                // Uncutting runs before the neighbour query, so elements that were cut earlier are
                // detached before the new set is found and cut again.
                UncutBeams(new List<Element>() { beam });
                List<Element> beamsInBBox = GetBeamsInBBox(beam);
                Cut(beam, beamsInBBox);
            }
            catch { }
        }

        public static bool Cut<T>(Element beam, IEnumerable<T> beamsInBBox) where T : Element
        {
            return Cut(beam, beamsInBBox, null, null, null);
        }
        
        /// <summary>
        /// Cuts every element in beamsInBBox with beam and returns whether a cut was made. The
        /// predicates are forwarded to the cut extensions or checked up front; null predicates
        /// impose no restriction.
        /// </summary>
        public static bool Cut<T>(Element beam, IEnumerable<T> beamsInBBox, Action<Element> onBeamInBBoxCut, Predicate<Element> allowBeamInBoxToCut, Predicate<Element> allowBeamToCut) where T : Element
        {
            bool atLeastOneCutted = false;
            try
            {
                // A rejected beam cuts nothing and yields false before any element is touched.
                if(allowBeamToCut != null && !allowBeamToCut(beam))
                {
                    return false;
                }
                
                beamsInBBox.ForEachExt(elementToCut =>
                {
                    // Both a solid cut and a void cut are attempted on each element, unlike
                    // CutElementWithElement, which tries the void cut only when the solid cut
                    // fails.
                    if (elementToCut.CutWithSolid(beam, allowBeamInBoxToCut))
                    {
                        // The document is regenerated after a successful solid cut, before the
                        // void cut is tried on the same element.
                        elementToCut.Document.RegenerateDocument();
                        atLeastOneCutted = true;
                    }
                    atLeastOneCutted |= elementToCut.CutWithVoid(beam, allowBeamInBoxToCut);
                    if (atLeastOneCutted)
                    {
                        onBeamInBBoxCut?.Invoke(elementToCut);
                    }
                });
            }
            catch { }
            return atLeastOneCutted;
        }
        
        /// <summary>
        /// Cuts each element in beamsInBBox with beam using only a void cut, with no regeneration
        /// between elements.
        /// </summary>
        public static bool CutOnlyWithVoid<T>(Element beam, IEnumerable<T> beamsInBBox) where T : Element
        {
            bool atLeastOneCutted = false;
            try
            {
                beamsInBBox.ForEachExt(elementToCut =>
                {
                    atLeastOneCutted = elementToCut.CutWithVoid(beam);
                });
            }
            catch { }
            return atLeastOneCutted;
        }

        /// <summary>
        /// Reverse of Cut: the single elementToCut is cut by each beam in the list in turn, a solid
        /// cut first and then a void cut.
        /// </summary>
        public static bool CutBeam<T>(Element elementToCut, IEnumerable<T> beamsInBBox) where T : Element
        {
            bool atLeastOneCutted = false;
            try
            {
                beamsInBBox.ForEachExt(beam =>
                {
                    if (elementToCut.CutWithSolid(beam))
                    {
                        elementToCut.Document.RegenerateDocument();
                        atLeastOneCutted = true;
                    }
                    atLeastOneCutted |= elementToCut.CutWithVoid(beam);
                });
            }
            catch { }
            return atLeastOneCutted;
        }

        /// <summary>
        /// Reverse of CutOnlyWithVoid: elementToCut receives a void cut from each beam in the list.
        /// </summary>
        public static bool CutBeamOnlyWithVoid<T>(Element elementToCut, IEnumerable<T> beamsInBBox) where T : Element
        {
            bool atLeastOneCutted = false;
            try
            {
                beamsInBBox.ForEachExt(beam =>
                {
                    atLeastOneCutted = elementToCut.CutWithVoid(beam);
                });
            }
            catch { }
            return atLeastOneCutted;
        }

        /// <summary>
        /// Interactive cut command. For each selection it uncuts the selected beams from everything
        /// in their bounding boxes, regenerates, then cuts each beam's geometrically intersecting
        /// neighbours with that beam. When withVoidOnly is true, void cuts only are used. The loop
        /// ends once GetBeams returns an empty list.
        /// </summary>
        public static Autodesk.Revit.UI.Result CutBeams(Autodesk.Revit.UI.UIDocument uiDoc, bool withVoidOnly = false)
        {
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;
            try
            {
                List<FamilyInstance> beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToCutWith"));
                while (beams.Count > 0)
                {
                    Progress.Show(Ac.Mui.Localization.GetString("messageCuttingFrame"), true);
                    Progress.ShowCancelButton();
                    Progress.SetStatus(Ac.Mui.Localization.GetString("messageCollectingData"));

                    var beamAndBeamsToCut = new List<Tuple<FamilyInstance, List<Element>>>();

                    if (beams.Any())
                    {
                        // Existing cuts are removed first, so cutting again does not stack on old
                        // joins; a cancel here ends the command at once.
                        result = UncutBeams(beams);
                        if (result == Autodesk.Revit.UI.Result.Cancelled)
                        {
                            return result;
                        }
                        uiDoc.Document.RegenerateDocument();
                    }
                    
                    foreach (FamilyInstance beam in beams)
                    {
                        List<Element> beamsInBBox = GetBeamsInBBox(beam);

                        List<Element> expectedWallsAndBeams = new List<Element>();
                        if (!beamsInBBox.IsNullOrEmptyIList())
                        {
                            beamsInBBox.ForEach(b => expectedWallsAndBeams.Add(b));
                        }

                        // Beams with no neighbours are left out of the work list, so they add no
                        // status step to the cut phase.
                        if (!expectedWallsAndBeams.IsNullOrEmptyIList())
                        {
                            beamAndBeamsToCut.Add(new Tuple<FamilyInstance, List<Element>>(beam, expectedWallsAndBeams));
                        }

                        // The cancel flag is polled after every beam, so a long collection phase
                        // can be stopped between beams.
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Autodesk.Revit.UI.Result.Cancelled;
                        }
                    }
                    
                    // inverse is false here, so the neighbours are the elements cut and the
                    // selected beam is the cutter.
                    result = Cut(beamAndBeamsToCut, withVoidOnly);
                    if (result != Autodesk.Revit.UI.Result.Cancelled)
                    {
                        if (Progress.IsShown)
                        {
                            Progress.Hide();
                        }
                        uiDoc.RefreshActiveView();
                        // Prompting again keeps the command running for another selection; an
                        // empty selection leaves the while loop.
                        beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToCutWith"));
                    }
                }
            }
            catch { }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
            return result;
        }

        /// <summary>
        /// Runs the cut phase over (beam, elements) pairs and returns Cancelled if the user stops
        /// it, otherwise Succeeded. For a pair (B, [W1, W2]), inverse false cuts W1 and W2 with B;
        /// inverse true cuts B with W1 and then with W2.
        /// </summary>
        public static Autodesk.Revit.UI.Result Cut<T>(List<Tuple<FamilyInstance, List<T>>> beamAndBeamsToCut, bool withVoidOnly, bool inverse = false) where T : Element
        {
            if (beamAndBeamsToCut.Count > 0)
            {
                int i = 0;
                for (int y = 0; y < beamAndBeamsToCut.Count; y++)
                {
                    // Status text gets the 1-based step, the total pair count, the element id and
                    // the mark of the y-th beam.
                    Progress.SetStatus(string.Format(Ac.Mui.Localization.GetString("messagCuttingMultipleElements"), ++i, beamAndBeamsToCut.Count, beamAndBeamsToCut[y].Item1.Id.IntegerValue, beamAndBeamsToCut[y].Item1.GetMark()));
                    foreach (Tuple<FamilyInstance, List<T>> singleBeamAndElementsInItsBbox in beamAndBeamsToCut)
                    {
                        if (!inverse)
                        {
                            CutBeamsWithEachOther(singleBeamAndElementsInItsBbox.Item1, singleBeamAndElementsInItsBbox.Item2, withVoidOnly);
                        }
                        else
                        {
                            // Each neighbour becomes the cutter in turn, wrapped in a one-item
                            // list, so the selected beam is the element that gets cut.
                            singleBeamAndElementsInItsBbox.Item2.ForEach(x => CutBeamsWithEachOther(x, new List<Element>() { singleBeamAndElementsInItsBbox.Item1 }, withVoidOnly));
                        }

                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Autodesk.Revit.UI.Result.Cancelled;
                        }
                    }
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        /// <summary>
        /// Returns the elements around selectedBeam that should be cut by it. The first query keeps
        /// framing, generic models (plus walls and parts in wall mode) whose geometry intersects
        /// the beam, together with any wood structural connection in the box.
        /// </summary>
        public static List<Element> GetBeamsInBBox<T>(T selectedBeam) where T : Element
        {
            List<Element> beamsInBBox = selectedBeam.GetByBoundingBoxXYZ(true, GetElementsAroundFilter(selectedBeam));
            // When no element's geometry meets the beam's, the members in its bounding box are
            // searched without that test, and those whose location curve meets the selected
            // beam's curve are kept (members that only touch it).
            if (!beamsInBBox.Any())
            {
                var selectedBeamLc = selectedBeam.GetLocationCurveCurve();
                // A beam without a location curve skips the fallback, so the first, empty result
                // is returned.
                if (selectedBeamLc != null)
                {
                    beamsInBBox = selectedBeam.GetByBoundingBoxXYZ(true, GetElementsAroundFilter());
                    beamsInBBox.RemoveAll(x => x.GetLocationCurveCurve().GetCurvesIntersectionPoint(selectedBeamLc) == null);
                }
            }
            return beamsInBBox;
        }
        /// <summary>
        /// Builds the category filter shared by the neighbour queries. Generic models and
        /// structural framing are always included.
        /// </summary>
        private static ElementMulticategoryFilter GetMulticategoryFilter()
        {
            List<BuiltInCategory> builtInCategories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_StructuralFraming,
            };
            // In wall mode, walls and their parts also become neighbours, so they can be cut and
            // uncut.
            if (GLOBAL_STATE.IsWall())
            {
                builtInCategories.Add(BuiltInCategory.OST_Parts);
                builtInCategories.Add(BuiltInCategory.OST_Walls);
            }
            ElementMulticategoryFilter filter = new ElementMulticategoryFilter(builtInCategories);
            return filter;
        }
        /// <summary>
        /// Matches either a listed category whose geometry intersects selectedBeam, or a wood
        /// structural connection anywhere in the queried box.
        /// </summary>
        private static ElementFilter GetElementsAroundFilter(Element selectedBeam)
        {
            ElementFilter structuralFramingFilter = new ElementIntersectsElementFilter(selectedBeam);
            var fa = new LogicalAndFilter(GetMulticategoryFilter(), structuralFramingFilter);
            // The connection branch has no intersection test, so wood connections are picked up by
            // bounding-box overlap alone.
            var ka = new LogicalAndFilter(new ElementCategoryFilter(BuiltInCategory.OST_StructConnections), new StructuralMaterialTypeFilter(StructuralMaterialType.Wood));
            ElementFilter filter = new LogicalOrFilter(fa, ka);
            return filter;
        }
        /// <summary>
        /// Same as the overload above but without the geometric intersection test, so any element
        /// of the listed categories in the box matches.
        /// </summary>
        private static ElementFilter GetElementsAroundFilter()
        {
            var ka = new LogicalAndFilter(new ElementCategoryFilter(BuiltInCategory.OST_StructConnections), new StructuralMaterialTypeFilter(StructuralMaterialType.Wood));
            ElementFilter filter = new LogicalOrFilter(GetMulticategoryFilter(), ka);
            return filter;
        }
        /// <summary>
        /// Returns the selected structural framing or generic model family instances, prompting
        /// with selectionMessage when needed.
        /// </summary>
        public static List<FamilyInstance> GetBeams(Autodesk.Revit.UI.UIDocument uiDoc, string selectionMessage)
        {
            Autodesk.Revit.DB.BuiltInCategory[] accpetedCategories = new Autodesk.Revit.DB.BuiltInCategory[]
            {
                Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming,
                Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel
            };

            BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter ecf = new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(accpetedCategories, true);

            List<FamilyInstance> selectedBeamBox = uiDoc.GetSelectedFamilyInsatncesOrPrompt(ecf, selectionMessage);
            // The selection is cleared after it is read, so the picked elements do not stay
            // selected in the document.
            uiDoc.ClearSelection();
            return selectedBeamBox;
        }
        /// <summary>
        /// Interactive uncut command: removes the cuts between each selected beam and everything in
        /// its bounding box, commits, refreshes the view and prompts again until the selection is
        /// empty. Any exception gives Failed.
        /// </summary>
        public static Autodesk.Revit.UI.Result UnCutBeams(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;
            try
            {
                List<FamilyInstance> beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToUnCutWith"));
                while (beams.Count > 0)
                {
                    Progress.Show(Ac.Mui.Localization.GetString("messageUnCuttingFrame"), true);
                    Progress.ShowCancelButton();
                    Progress.SetStatus(Ac.Mui.Localization.GetString("messageCollectingData"));
                    result = UncutBeams(beams);
                    // On cancel, the command ends without prompting for a new selection.
                    if (result == Autodesk.Revit.UI.Result.Cancelled)
                    {
                        return result;
                    }
                    // The shared transaction is committed once per selection round, after
                    // uncutting and before the view is refreshed.
                    GlobalTransaction.CommitTransactionWallPlus();
                    uiDoc.RegenerateWithRefreshActiveView();
                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                    }
                    beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToUnCutWith"));
                }
            }
            catch { result = Autodesk.Revit.UI.Result.Failed; }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
            return result;
        }
        /// <summary>
        /// Interactive command that cuts each selected beam at its ends. The beam's existing cuts
        /// with its end elements are removed, then the beam is cut by those elements (inverse
        /// mode), and the work is committed once per selection round.
        /// </summary>
        public static Autodesk.Revit.UI.Result CutBeamEnds(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;
            try
            {
                List<FamilyInstance> beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToCutWith"));
                while (beams.Count > 0)
                {
                    Progress.Show(Ac.Mui.Localization.GetString("messageCuttingFrame"), true);
                    Progress.ShowCancelButton();
                    Progress.SetStatus(Ac.Mui.Localization.GetString("messageCollectingData"));

                    var beamAndBeamsToCut = new List<Tuple<FamilyInstance, List<Element>>>();
                    foreach (FamilyInstance beam in beams)
                    {
                        List<Element> beamsInBBox = GetBeamsInBBox(beam);
                        // The pair is added even when no end elements are found; an empty list
                        // then produces no cuts.
                        List<Element> intersectingBeams = GetBemsIntersectingEnds(uiDoc, beam, beamsInBBox);
                        beamAndBeamsToCut.Add(new Tuple<FamilyInstance, List<Element>>(beam, intersectingBeams));
                    }
                    if (beamAndBeamsToCut.Any())
                    {
                        // Uncut runs over the same pairs that are cut afterwards, so only joins
                        // with the end elements are reset, not every neighbour.
                        result = Uncut(beamAndBeamsToCut);
                        if (result == Autodesk.Revit.UI.Result.Cancelled)
                        {
                            return result;
                        }
                        uiDoc.Document.RegenerateDocument();
                    }

                    // inverse is true, so the selected beam is the element cut and its end
                    // elements are the cutters.
                    result = Cut(beamAndBeamsToCut, false, true);
                    if (result == Autodesk.Revit.UI.Result.Cancelled)
                    {
                        return result;
                    }
                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                    }
                    GlobalTransaction.CommitTransactionWallPlus();
                    uiDoc.RegenerateWithRefreshActiveView();
                    beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToCutWith"));
                }
            }
            catch { result = Autodesk.Revit.UI.Result.Failed; }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the elements of interest (framing, generic models, walls and parts in wall mode,
        /// wood connections) in the beam's bounding box that either have a location curve through
        /// one of the beam's end points or are reported by CustomConnectionCutWithEndsCutter.
        /// </summary>
        public static List<Element> GetBemsIntersectingEnds<T>(Autodesk.Revit.UI.UIDocument uiDoc, Element selectedBeam, List<T> beamsInBBox) where T : Element
        {
            List<Element> selectedBeamIntersecting = selectedBeam.GetByBoundingBoxXYZ(true, GetElementsAroundFilter());
            var locationLine = selectedBeam.GetLocationCurveCurve();
            var start = locationLine.GetEndPoint(0);
            var end = locationLine.GetEndPoint(1);

            // The cutter receives the unfiltered candidate list and the values
            // FramingBeamUtils.GetB and GetH return for the selected beam, before the list is
            // narrowed below.
            var beamsIntersectingEnds = CustomConnectionCutWithEndsCutter.GetBeamsIntersectingBeamsEnds(uiDoc.Document, selectedBeam, selectedBeamIntersecting, FramingBeamUtils.GetB(selectedBeam), FramingBeamUtils.GetH(selectedBeam));
            // A candidate is kept when the beam's start or end point lies on the candidate's
            // location curve; for example, a joist whose axis passes through the beam's start
            // point stays, while one crossing only mid-span is dropped unless the cutter returned
            // it.
            selectedBeamIntersecting = selectedBeamIntersecting.Where(x => x.GetLocationCurveCurve().IsPointOnCurve(start) || x.GetLocationCurveCurve().IsPointOnCurve(end)).ToList();
            selectedBeamIntersecting.AddRange(beamsIntersectingEnds);
            // Elements found both by the end-point test and by the cutter appear twice until this
            // step keeps one per Id.
            selectedBeamIntersecting = selectedBeamIntersecting.DistinctByExt(x => x.Id).ToList();
            return selectedBeamIntersecting;
        }
        /// <summary>
        /// Interactive command that removes only the cuts between each selected beam and its end
        /// elements, found as in CutBeamEnds, then commits and prompts again.
        /// </summary>
        public static Autodesk.Revit.UI.Result UnCutBeamEnds(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Succeeded;
            try
            {
                List<FamilyInstance> beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToUnCutWith"));
                while (beams.Count > 0)
                {
                    Progress.Show(Ac.Mui.Localization.GetString("messageUnCuttingFrame"), true);
                    Progress.ShowCancelButton();
                    Progress.SetStatus(Ac.Mui.Localization.GetString("messageCollectingData"));
                    
                    var beamAndBeamsToCut = new List<Tuple<FamilyInstance, List<Element>>>();
                    foreach (FamilyInstance beam in beams)
                    {
                        List<Element> beamsInBBox = GetBeamsInBBox(beam);
                        List<Element> intersectingBeams =GetBemsIntersectingEnds(uiDoc, beam, beamsInBBox);
                        beamAndBeamsToCut.Add(new Tuple<FamilyInstance, List<Element>>(beam, intersectingBeams));
                    }
                    result = Uncut(beamAndBeamsToCut);
                    if (result == Autodesk.Revit.UI.Result.Cancelled)
                    {
                        return result;
                    }

                    if (Progress.IsShown)
                    {
                        Progress.Hide();
                    }

                    GlobalTransaction.CommitTransactionWallPlus();
                    uiDoc.RegenerateWithRefreshActiveView();
                    beams = GetBeams(uiDoc, Ac.Mui.Localization.GetString("messageSelectBeamToUnCutWith"));
                }
            }
            catch { result = Autodesk.Revit.UI.Result.Failed; }
            finally
            {
                if (Progress.IsShown)
                {
                    Progress.Hide();
                }
            }
            return result;
        }
        #region uncut
        /// <summary>
        /// Pairs each selected beam with every element of the listed categories in its bounding box
        /// and removes their mutual cuts. Beams with empty boxes are skipped, and a cancel during
        /// collection returns Cancelled before any uncut.
        /// </summary>
        private static Autodesk.Revit.UI.Result UncutBeams<T>(List<T> selectedBeams) where T : Element
        {
            try
            {
                List<Tuple<Element, List<Element>>> beamAndElementsInItsBbox = new List<Tuple<Element, List<Element>>>();
                ElementFilter filter = GetElementsAroundFilter();
                foreach (T beam in selectedBeams)
                {
                    List<Element> expectedWallsAndBeams = new List<Element>();
                    // The filter has no intersection test, so anything merely overlapping the box
                    // is uncut, a wider set than the one CutBeams cuts.
                    List<Element> expectedFoundationsAndConcreteColumns = beam.GetByBoundingBoxXYZ(true, filter);
                    if (!expectedFoundationsAndConcreteColumns.IsNullOrEmptyIList())
                    {
                        expectedFoundationsAndConcreteColumns.ForEach(b => expectedWallsAndBeams.Add(b));
                    }

                    if (!expectedWallsAndBeams.IsNullOrEmptyIList())
                    {
                        beamAndElementsInItsBbox.Add(new Tuple<Element, List<Element>>(beam, expectedWallsAndBeams));
                    }
                    if (Progress.IsShown && Progress.WasTerminatedByUser)
                    {
                        return Autodesk.Revit.UI.Result.Cancelled;
                    }
                }

                return Uncut<Element, Element>(beamAndElementsInItsBbox);
            }
            catch { }
            // Reached only after an exception, which is reported as Succeeded.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
        /// <summary>
        /// Uncut counterpart of the list-based Cut: reports progress per pair and removes the cuts
        /// between each pair's beam and its elements, returning Cancelled when the user stops it.
        /// </summary>
        public static Autodesk.Revit.UI.Result Uncut<T, Y>(List<Tuple<Y, List<T>>> beamAndElementsInItsBbox) where T : Element where Y : Element
        {
            if (beamAndElementsInItsBbox.Count > 0)
            {
                int i = 0;
                for (int y = 0; y < beamAndElementsInItsBbox.Count; y++)
                {
                    Progress.SetStatus(string.Format(Ac.Mui.Localization.GetString("messagUncuttingMultipleElements"), ++i, beamAndElementsInItsBbox.Count, beamAndElementsInItsBbox[y].Item1.Id.IntegerValue, beamAndElementsInItsBbox[y].Item1.GetMark()));
                    foreach (Tuple<Y, List<T>> singleBeamAndElementsInItsBbox in beamAndElementsInItsBbox)
                    {
                        // The removal runs between the beam and every element in its list, in the
                        // direction that UnCutBeamsWithEachOther handles.
                        singleBeamAndElementsInItsBbox.Item1.UnCutBeamsWithEachOther(singleBeamAndElementsInItsBbox.Item2);
                        if (Progress.IsShown && Progress.WasTerminatedByUser)
                        {
                            return Autodesk.Revit.UI.Result.Cancelled;
                        }
                    }
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        #endregion

        #region cut
        /// <summary>
        /// Cuts in both directions for each pair: beam by intersectingBeam, then intersectingBeam
        /// by beam.
        /// </summary>
        public static void CutBeamsWithEachOtherLog(FamilyInstance beam, List<FamilyInstance> intersectingBeams)
        {
            try
            {
                foreach (FamilyInstance intersectingBeam in intersectingBeams)
                {
                    CutElementWithElement(beam, intersectingBeam);
                    CutElementWithElement(intersectingBeam, beam);
                }
            }
            catch { }
        }
        /// <summary>
        /// Cuts each element in intersectingElements with beam, skipping host objects unless wall
        /// mode is on and doNotAllowHosts is false.
        /// </summary>
        public static void CutBeamsWithEachOther<T>(Element beam, List<T> intersectingElements, bool withVoidOnly = false, bool doNotAllowHosts = false) where T : Element
        {
            try
            {
                foreach (T intersectingElement in intersectingElements)
                {
                    var hasHost = intersectingElement is HostObject;
                    // Example: a wall is a HostObject, so it is cut only when
                    // GLOBAL_STATE.IsWall() is true and doNotAllowHosts is false; a framing family
                    // instance is not a HostObject and is always cut.
                    var allowHost = (!hasHost) || (hasHost && GLOBAL_STATE.IsWall() && !doNotAllowHosts);
                    if(allowHost)
                    {
                        CutElementWithElement(intersectingElement, beam, withVoidOnly);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Cuts elementToCut with elementToCutWith and then regenerates the document, so later
        /// queries see the new geometry.
        /// </summary>
        public static void CutElementWithElement(Element elementToCut, Element elementToCutWith, bool withVoidOnly = false)
        {
            try
            {
                if (withVoidOnly)
                {
                    elementToCut.CutWithVoid(elementToCutWith);
                }
                else
                {
                    // The void cut is the fallback, tried only when the solid cut reports no cut.
                    if (!elementToCut.CutWithSolid(elementToCutWith))
                    {
                        elementToCut.CutWithVoid(elementToCutWith);
                    }
                }
                // Regeneration follows either branch, but an exception in a cut skips it, since
                // both sit inside the same try.
                elementToCut.Document.RegenerateDocument();
            }
            catch { }
        }
        #endregion
    }
}
