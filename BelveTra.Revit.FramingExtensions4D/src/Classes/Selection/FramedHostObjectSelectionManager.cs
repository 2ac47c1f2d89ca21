/*
 * Turns the current Revit selection, or a fresh pick when the selection yields nothing usable,
 * into framed hosts with their frames (WallAndFrames), openings, host objects or assemblies.
 * GetHostsAndFramesFromStudOrHost is the main path: it reads preselected host objects, studs,
 * openings and parts, groups frames into one entry per direct frame host, and prompts once only
 * when nothing was found. The other methods follow a smaller "selection first, else prompt"
 * pattern built from SelectionUtils and filter objects, and most of them swallow exceptions and
 * return an empty list or null. Host-object filters are built from the category list in
 * GLOBAL_STATE. The static flag AllowPartAssembliesForAllLayerTypes is the only shared state;
 * GetSelectedOrPromptForFamedParts reads it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.PartUtilities;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.GenericModelStackAssembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.MultiHostAssembly.Persistance;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate.Parts;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters.Assembly;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ac.Mui;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public static class FramedHostObjectSelectionManager
    {
        /// <summary>
        /// Public static and mutable, so setting it affects every later call in the process. When
        /// true, GetSelectedOrPromptForFamedParts accepts parts of any layer type through
        /// NonFramedPartSelectionFilter instead of main-layer parts only.
        /// </summary>
        public static bool AllowPartAssembliesForAllLayerTypes = false;

        /// <summary>
        /// Convenience overload that drops the invalid-stud list, sorts the result by level and id,
        /// and clears the Revit selection even when the result is empty. skipFramedWallChecking and
        /// useFrameHostOnlyIfAvailable are passed by name because the out overload declares them in
        /// the opposite order; passing them by position would swap their meaning.
        /// </summary>
        public static List<WallAndFrames> GetHostsAndFramesFromStudOrHost(Document doc, UIDocument uiDoc, string selectionMessage = "", bool takeAllFrames = false, bool skipFramedWallChecking = false, bool useFrameHostOnlyIfAvailable = false, bool allowToSelectNotFramedHostObjectParts = false, bool returnOnlyFromSelected = false)
        {
            List<StudInfo> invalidStuds = new List<StudInfo>();

            var res = GetHostsAndFramesFromStudOrHost(doc, uiDoc, out invalidStuds, selectionMessage, takeAllFrames, skipFramedWallChecking: skipFramedWallChecking, useFrameHostOnlyIfAvailable: useFrameHostOnlyIfAvailable, allowToSelectNotFramedHostObjectParts: allowToSelectNotFramedHostObjectParts, returnOnlyFromSelected: returnOnlyFromSelected);
            // Only this overload sorts; the out overload returns entries in the order they were
            // built.
            res = SortUtilities.SortByLevelAndId(res);

            SelectionUtils.ClearSelection(uiDoc);

            return res;
        }

        /// <summary>
        /// Builds one WallAndFrames per direct frame host from the selected studs, openings, parts
        /// and host objects, and fills invalidStuds with studs whose host or frame could not be
        /// resolved. Entries are matched by FrameHost.DirectFrameHost.Id, so several selected
        /// elements of the same host merge into one entry.
        /// </summary>
        public static List<WallAndFrames> GetHostsAndFramesFromStudOrHost(Document doc, UIDocument uiDoc, out List<StudInfo> invalidStuds, string selectionMessage = "", bool takeAllFrames = false, bool useFrameHostOnlyIfAvailable = false, bool skipFramedWallChecking = false, bool allowToSelectNotFramedHostObjectParts = false, bool returnOnlyFromSelected = false)
        {
            invalidStuds = new List<StudInfo>();

            if (string.IsNullOrWhiteSpace(selectionMessage))
            {
                selectionMessage = FramingLocalizationUtils.GetString("messageSelectWallStudOpening");
            }

            List<WallAndFrames> res = new List<WallAndFrames>();

            // These filters serve twice: for classifying the preselection, and in the fallback
            // they are OR'd into one pick filter and then tested one at a time to decide which
            // branch handles the picked element.
            ISelectionFilter filterStud = new FrameHostStudSelectionFilter();
            ISelectionFilter filterOpening = new OpeningSelectionFilter();
            ISelectionFilter filterPart = new FramedPartSelectionFilter();
            ISelectionFilter filterInHostObjectPart = new PartInHostObjectFilter();
            ISelectionFilter filterHost = new FramedHostObjectSelectionFilter(skipFramedWallChecking);
            try
            {
                // Preselected elements of the tool's categories that are host objects; this call
                // never prompts.
                List<HostObject> selectedHostObjects = GetHostObjectsFromSelection(uiDoc);

                List<HostObject> hostObjectsToProcess = new List<HostObject>();
                FramingHost framingHost = null;
                if (selectedHostObjects != null && selectedHostObjects.Count > 0)
                {
                    foreach (HostObject wall in selectedHostObjects)
                    {
                        if (wall != null)
                        {
                            // With skipFramedWallChecking every selected host object is queued.
                            // Otherwise a host is queued only when it carries frame info whose
                            // recorded frame host id equals its own UniqueId; a host whose frame
                            // info names a different element is dropped.
                            if (skipFramedWallChecking)
                            {
                                hostObjectsToProcess.Add(wall);
                            }
                            else
                            {
                                string frameHost = "";
                                if (TotalFrameUtils.HasFrameInfo(wall, out frameHost))
                                {
                                    if (wall.UniqueId == frameHost)
                                    {
                                        if (!hostObjectsToProcess.Any(x => x != null && x.Id == wall.Id))
                                        {
                                            hostObjectsToProcess.Add(wall);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Studs, openings and parts in the selection are read unless
                // useFrameHostOnlyIfAvailable is set and at least one host object qualified.
                // Example: a selected wall plus a stud of another wall with the flag set gives
                // only the wall's entry, and the stud is neither used nor reported.
                bool processPartOnly = true;
                if (useFrameHostOnlyIfAvailable)
                {
                    if (hostObjectsToProcess.Count > 0)
                    {
                        processPartOnly = false;
                    }
                }
                if (processPartOnly)
                {
                    var studsFromSelection = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, filterStud);
                    var openingsFromSelection = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, filterOpening);
                    List<Part> partsFromSelection = new List<Part>();
                    List<Part> mainPartsInHostObjectFromSelection = new List<Part>();
                    // With allowToSelectNotFramedHostObjectParts, parts that belong to a host
                    // object but are not framed are appended to the framed parts and go through
                    // the same loop.
                    partsFromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, filterPart).Cast<Part>().ToList();
                    if (allowToSelectNotFramedHostObjectParts)
                    {
                        mainPartsInHostObjectFromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, filterInHostObjectPart).Cast<Part>().ToList();
                        partsFromSelection.AddRange(mainPartsInHostObjectFromSelection);
                    }
                    if (studsFromSelection != null && studsFromSelection.Count > 0)
                    {
                        foreach (FamilyInstance stud in studsFromSelection)
                        {
                            {
                                // A stud already covered by an existing entry is skipped. On an
                                // empty result list All returns true, so the first stud is always
                                // processed.
                                if (res.All(x => x?.ContainsElement(stud?.UniqueId) == false))
                                {
                                    // Stays true when the stud yields nothing: it has no framed
                                    // host, or in per-frame mode it has no frame, or in take-all
                                    // mode its host has no frames. In any of these cases the stud
                                    // is reported as invalid.
                                    var all = true;
                                    framingHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(stud);
                                    if (framingHost != null)
                                    {
                                        if (!takeAllFrames)
                                        {
                                            // Per-frame mode adds only the frame this stud belongs
                                            // to. Example: studs from frames A and B of wall W
                                            // produce one entry for W, and AddFrame is called on
                                            // it with A and then B.
                                            var studFrame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(stud);
                                            if (studFrame != null)
                                            {
                                                if (!res.Any(x => x != null && x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id))
                                                {
                                                    res.Add(new WallAndFrames(framingHost));
                                                }
                                                res.First(x => x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id).AddFrame(studFrame);
                                                all = false;
                                            }
                                        }
                                        else
                                        {
                                            // Take-all mode replaces the entry's frame list with
                                            // every frame of the host, so further studs of the
                                            // same host only rewrite the same list.
                                            var elem = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                                            if (elem.Any())
                                            {
                                                var wall1 = res.FirstOrDefault(x => x != null && x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id);
                                                if (wall1 == null)
                                                {
                                                    wall1 = new WallAndFrames(framingHost);
                                                    res.Add(wall1);
                                                }
                                                wall1.Frames = elem;
                                                all = false;
                                            }
                                        }
                                    }
                                    if (all)
                                    {
                                        invalidStuds.Add(StudInfo.GetStudInfoFromElement(stud));
                                    }
                                }
                            }
                        }
                    }
                    // Only openings hosted by a Wall with frame info count; the wall is queued
                    // with the selected host objects and so gets all its frames. Openings on other
                    // host types are ignored and not reported.
                    if (openingsFromSelection != null && openingsFromSelection.Count > 0)
                    {
                        foreach (FamilyInstance opening in openingsFromSelection)
                        {
                            if (opening?.Host is Wall)
                            {
                                Wall wall = opening.Host as Wall;
                                if (TotalFrameUtils.HasFrameInfo(new FramingHost(wall)))
                                {
                                    if (!hostObjectsToProcess.Any(x => x != null && x.Id == wall.Id))
                                    {
                                        hostObjectsToProcess.Add(wall);
                                    }
                                }
                            }
                        }
                    }

                    if (partsFromSelection != null && partsFromSelection.Count > 0)
                    {
                        foreach (Part part in partsFromSelection)
                        {
                            // In take-all mode the part is resolved to its parent element, and the
                            // parent's entry gets all of its frames, overwriting any frames
                            // collected earlier for it.
                            if (takeAllFrames)
                            {
                                Element partParent = PartUtilities.GetPartParent(part);
                                framingHost = new FramingHost(partParent);
                                if (framingHost != null)
                                {
                                    if (!res.Any(x => x != null && x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id))
                                    {
                                        res.Add(new WallAndFrames(framingHost));
                                    }
                                    res.First(x => x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id).Frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                                }
                            }
                            else
                            {
                                // Otherwise the part itself is the framing host. Its entry is
                                // added only when no entry with the same direct frame host id
                                // exists, so an earlier entry for that host is kept unchanged.
                                framingHost = new FramingHost(part);
                                if (framingHost != null)
                                {
                                    WallAndFrames wallFrame = new WallAndFrames(framingHost);
                                    wallFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                                    wallFrame.IsAllFramesFromHost = true;
                                    if (!res.Any(x => x != null && x.FrameHost.DirectFrameHost.Id == framingHost.DirectFrameHost.Id))
                                    {
                                        res.Add(wallFrame);
                                    }
                                }
                            }
                        }
                    }
                }

                // Queued hosts always end up with all their frames: an entry already built for the
                // same host (for example from one stud's frame) is overwritten and flagged, and
                // otherwise a new entry is added.
                foreach (HostObject wall in hostObjectsToProcess)
                {
                    var wallRes = res.Where(x => x.FrameHost.DirectFrameHost.Id == wall.Id).FirstOrDefault();
                    if (wallRes != null)
                    {
                        wallRes.Frames = TotalFrameUtils.GetTotalFramesFromElement(wall);
                        wallRes.IsAllFramesFromHost = true;
                        continue;
                    }
                    else
                    {
                        var hostAndFrames = new WallAndFrames(wall);
                        hostAndFrames.Frames = TotalFrameUtils.GetTotalFramesFromElement(wall);
                        hostAndFrames.IsAllFramesFromHost = true;
                        res.Add(hostAndFrames);
                    }
                }

                // The fallback prompt runs only when nothing was found and no stud was rejected,
                // so a selection that held only invalid studs returns an empty list without
                // prompting. returnOnlyFromSelected turns the prompt off entirely.
                if (!returnOnlyFromSelected && res.Count == 0 && invalidStuds.Count == 0)
                {
                    var x = new LogicalOrSelectionFilter(new[] { filterStud, filterOpening, filterHost, filterPart });
                    if (allowToSelectNotFramedHostObjectParts)
                    {
                        // The non-framed in-host part filter joins the pick filter only when such
                        // parts are allowed.
                        x = new LogicalOrSelectionFilter(new[] { filterStud, filterOpening, filterHost, filterPart, filterInHostObjectPart });
                    }
                    var selectedElement = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, x, selectionMessage);

                    // The filters are tested in a fixed order (host, stud, opening, framed part,
                    // in-host part), and the first filter that accepts the element decides the
                    // branch.
                    if (filterHost.AllowElement(selectedElement))
                    {
                        framingHost = new FramingHost(selectedElement);
                    }
                    else if (filterStud.AllowElement(selectedElement))
                    {
                        framingHost = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(selectedElement);
                        if (framingHost != null)
                        {
                            WallAndFrames wallFrame = new WallAndFrames(framingHost);

                            // A stud picked in per-frame mode yields only its own frame. In
                            // take-all mode a host without frames is neither added nor reported as
                            // invalid.
                            if (!takeAllFrames)
                            {
                                TotalFrame studFrame = ExtractFrameRelatedDataFromElement.GetFrameFromStud(selectedElement);
                                if (studFrame != null)
                                {
                                    wallFrame.AddFrame(studFrame);
                                    res.Add(wallFrame);
                                }
                                else
                                {
                                    // if studFrame == null then stud not from this wall
                                    invalidStuds.Add(StudInfo.GetStudInfoFromElement(selectedElement));
                                }
                            }
                            else
                            {
                                var elem = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                                if (elem.Any())
                                {
                                    wallFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                                    res.Add(wallFrame);
                                }
                            }
                        }
                        else
                        {
                            invalidStuds.Add(StudInfo.GetStudInfoFromElement(selectedElement));
                        }

                        // The stud branch adds its own result or reports the stud. Clearing
                        // framingHost keeps the shared block below from adding the same host a second
                        // time with all its frames.
                        framingHost = null;
                    }
                    else if (filterOpening.AllowElement(selectedElement))
                    {
                        // The opening is resolved to its framed host through
                        // WallStudSelectionManager. A result that is not a HostObject leaves
                        // framingHost null, so nothing is added.
                        Element framedHostObjectFromStud = WallStudSelectionManager.GetFramedHostObjectFromOpening(doc, selectedElement);
                        if (framedHostObjectFromStud is HostObject)
                        {
                            framingHost = new FramingHost(framedHostObjectFromStud as HostObject);
                        }
                    }
                    else if (filterPart.AllowElement(selectedElement))
                    {
                        framingHost = new FramingHost(selectedElement);
                    }
                    else if (filterInHostObjectPart.AllowElement(selectedElement))
                    {
                        // A non-framed part inside a host object stands for its parent element,
                        // which becomes the framing host.
                        framingHost = new FramingHost(PartUtilities.GetPartParent(selectedElement as Part));
                    }

                    // Shared by the host, opening and part branches: the resolved host is added
                    // with all its frames.
                    if (framingHost != null)
                    {
                        WallAndFrames wallFrame = new WallAndFrames(framingHost);
                        wallFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(framingHost);
                        wallFrame.IsAllFramesFromHost = true;
                        res.Add(wallFrame);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // Runs even after an exception, on whatever entries were built before the exception
            // occurred. After the part workaround every entry is flagged as holding all frames of
            // its host.
            if (takeAllFrames)
            {
                // workaround for parts
                res = ExtractFrameRelatedDataFromElement.TakeAllFramesPartWorkaround(res);

                res.ForEach(x => x.IsAllFramesFromHost = true);
            }

            return res;
        }

        /// <summary>
        /// Returns the single selected opening and sets openingUid and frame (the host with
        /// frames), or returns null when zero or several elements are selected.
        /// allowOpeningStudSelection limits the pick to studs in openings, and
        /// allowOpeningSelection replaces that with an OR of opening and stud filters. When both
        /// flags are false, a null filter is passed.
        /// </summary>
        public static Element GetSingleOpeningAndFrame(UIDocument uiDoc, out string openingUid, out WallAndFrames frame, bool allowOpeningSelection = false, bool allowOpeningStudSelection = true, bool allowJoinedOpeningSelection = false)
        {
            openingUid = null;
            frame = null;

            Element opening = null;
            try
            {
                OpeningSelectionFilter openingSelectionFilter = new OpeningSelectionFilter();
                bool isDontAllowNotJoinedOpenings = !allowJoinedOpeningSelection;
                // The opening filter's DontAllowJoinedOpeninings property is set to the negation
                // of allowJoinedOpeningSelection.
                openingSelectionFilter.DontAllowJoinedOpeninings = isDontAllowNotJoinedOpenings;
                ISelectionFilter studSelectionFilter = new StudInOpeningSelectionFilter();

                ISelectionFilter combinedSelectionFilterForUserSelection = null;
                if (allowOpeningStudSelection)
                {
                    combinedSelectionFilterForUserSelection = studSelectionFilter;
                }
                if (allowOpeningSelection)
                {
                    combinedSelectionFilterForUserSelection = new LogicalOrSelectionFilter(new List<ISelectionFilter>() { openingSelectionFilter, studSelectionFilter });
                }

                var selectedElements = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, combinedSelectionFilterForUserSelection, Ac.Mui.Localization.GetString("messageSelectOpening"));
                // Exactly one element is needed. Several elements show a message and end in null,
                // and none ends in null without a message.
                if (selectedElements.Count == 1)
                {
                    Element firstElement = selectedElements[0];
                    // The stud test comes first, so an element that passes both filters is handled
                    // as a stud. Its opening and its frame with host are both derived from the
                    // stud.
                    if (studSelectionFilter.AllowElement(firstElement))
                    {
                        opening = ExtractFrameRelatedDataFromElement.GetFramedOpeningFromStud(uiDoc.Document, firstElement);
                        frame = ExtractFrameRelatedDataFromElement.GetFrameAndHostFromStud(firstElement);

                        
                        if (opening == null)
                        {
                            // if opening not found then try to use opening uid
                            // otherwise if opening found then openingUid will be set in the end of this function
                            openingUid = StudInfo.GetStudInfoFromElement(firstElement).OpeningUID;
                        }
                    }
                    else if (openingSelectionFilter.AllowElement(firstElement))
                    {
                        // A directly selected opening gets a frame only when its host is a
                        // HostObject with at least one frame, and the frame then holds all of that
                        // host's frames. The inner catch keeps the opening even when reading the
                        // frames fails.
                        try
                        {
                            opening = firstElement;

                            HostObject openingHost = HostUtils.GetHost(opening) as HostObject;
                            if (openingHost != null)
                            {
                                List<TotalFrame> hostFrames = TotalFrameUtils.GetTotalFramesFromElement(openingHost);
                                if (hostFrames != null && hostFrames.Count > 0)
                                {
                                    frame = new WallAndFrames(openingHost);
                                    frame.Frames = hostFrames;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                    // When an opening was found, its UniqueId replaces any uid read from the stud
                    // info.
                    if (opening != null)
                    {
                        openingUid = opening.UniqueId;
                    }

                    return opening;
                }
                else if (selectedElements.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageSelectSingleOpening"), System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns the selected trimmer itself, not the opening. The joined opening and the frame
        /// are read back through GetFromCache on the same filter instance that did the selection,
        /// so that instance must be the one queried. Zero or several selected elements give null
        /// and leave both outs null.
        /// </summary>
        public static Element GetSingleJoinedOpeningFromTrimmerAndFrame(UIDocument uiDoc, out FrameOpening joinedOpening, out WallAndFrames frame)
        {
            joinedOpening = null;
            frame = null;

            try
            {
                var joinedOpeningSelectionFilter = new TrimmerInJoinedOpeningSelectionFilter();

                var selectedElements = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, joinedOpeningSelectionFilter, Ac.Mui.Localization.GetString("messageSelectOpening"));
                if (selectedElements.Count == 1)
                {
                    var trimmer = selectedElements[0];
                    
                    frame = joinedOpeningSelectionFilter.GetFromCache(trimmer, out joinedOpening);

                    return trimmer;
                }
                else if (selectedElements.Count > 1)
                {
                    MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageSelectSingleOpening"), System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Each selected stud in an opening contributes one (opening, frame) pair when both
        /// resolve; other studs are dropped silently. Pairs are not merged, so two studs of the
        /// same opening give two pairs.
        /// </summary>
        public static List<Tuple<Element, WallAndFrames>> GetMultipleOpeningsAndFrames(UIDocument uiDoc)
        {
            List<Tuple<Element, WallAndFrames>> res = new List<Tuple<Element, WallAndFrames>>();

            try
            {
                ISelectionFilter studSelectionFilter = new StudInOpeningSelectionFilter();
                ISelectionFilter combinedSelectionFilterForUserSelection = studSelectionFilter;

                var selectedElements = SelectionUtils.GetSelectedElementsOrPrompt(uiDoc, combinedSelectionFilterForUserSelection, Ac.Mui.Localization.GetString("messageSelectOpening"));
                if (selectedElements.Any())
                {
                    foreach (Element element in selectedElements)
                    {
                        Element opening = ExtractFrameRelatedDataFromElement.GetFramedOpeningFromStud(uiDoc.Document, element);
                        WallAndFrames frame = ExtractFrameRelatedDataFromElement.GetFrameAndHostFromStud(element);

                        if (opening != null && frame != null)
                        {
                            res.Add(new Tuple<Element, WallAndFrames>(opening, frame));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return res;
        }



        /// <summary>
        /// The preselection is used only when exactly one element passes the category filter; with
        /// none or several, the user is prompted for one. The as-cast turns an element of a
        /// matching category that is not a HostObject into null, and res itself is never assigned,
        /// so every other path returns null.
        /// </summary>
        public static HostObject PrompToSelectHostObject(UIDocument uiDoc)
        {
            HostObject res = null;
            try
            {
                var selectionFilter = GetHostObjectSelectionFilter();
                var fromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, selectionFilter);
                if (fromSelection.Count == 1)
                {
                    return fromSelection.First() as HostObject;
                }

                var prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, selectionFilter,
                     FramingLocalizationUtils.GetString("globalMessageSelectFrameHost")) as HostObject;
                if (prompted != null)
                {
                    return prompted;
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// additionalFilter is AND'ed into the category filter and applied again to the selection
        /// result. All preselected matches are returned; otherwise one prompt yields at most one
        /// host. Cast throws when a matching element is not a HostObject, and the catch then
        /// returns an empty list.
        /// </summary>
        public static List<HostObject> PrompToSelectHostObjects(UIDocument uiDoc, ISelectionFilter additionalFilter = null, string message = null)
        {
            List<HostObject> resList = new List<HostObject>();
            if (message == null)
            {
                message = FramingLocalizationUtils.GetString("globalMessageSelectFrameHost");
            }
            try
            {
                var selectionFilter = GetHostObjectSelectionFilter();
                if (additionalFilter != null)
                {
                    selectionFilter = new LogicalAndSelectionFilter(new ISelectionFilter[] { selectionFilter, additionalFilter });
                }
                var fromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, selectionFilter);
                if (additionalFilter != null)
                {
                    fromSelection = fromSelection.Where(x => additionalFilter.AllowElement(x)).ToList();
                }
                if (fromSelection.Any())
                {
                    return fromSelection.Cast<HostObject>().ToList();
                }

                var prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, selectionFilter
                     ,
                     message) as HostObject;
                if (prompted != null)
                {
                    resList.Add(prompted);
                }
            }
            catch (Exception ex)
            {
            }
            return resList;
        }

        /// <summary>
        /// Runs the same steps as PrompToSelectHostObjects; when nothing is preselected, the
        /// fallback prompt still picks a single element.
        /// </summary>
        public static List<HostObject> PrompToSelectHostMultipleObjects(UIDocument uiDoc, ISelectionFilter additionalFilter = null, string message = null)
        {
            List<HostObject> resList = new List<HostObject>();
            if (message == null)
            {
                message = FramingLocalizationUtils.GetString("globalMessageSelectFrameHost");
            }
            try
            {
                var selectionFilter = GetHostObjectSelectionFilter();
                if (additionalFilter != null)
                {
                    selectionFilter = new LogicalAndSelectionFilter(new ISelectionFilter[] { selectionFilter, additionalFilter });
                }
                var fromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, selectionFilter);
                if (additionalFilter != null)
                {
                    fromSelection = fromSelection.Where(x => additionalFilter.AllowElement(x)).ToList();
                }
                if (fromSelection.Any())
                {
                    return fromSelection.Cast<HostObject>().ToList();
                }

                var prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, selectionFilter
                     ,
                     message) as HostObject;
                if (prompted != null)
                {
                    resList.Add(prompted);
                }
            }
            catch (Exception ex)
            {
            }
            return resList;
        }

        /// <summary>
        /// Matches by category only, using the list GLOBAL_STATE returns for includeParts, so
        /// elements it accepts are not guaranteed to be HostObjects; callers use as or Cast for
        /// that reason.
        /// </summary>
        public static ISelectionFilter GetHostObjectSelectionFilter(bool includeParts = false)
        {
            return new BelveTra.ElementUtils.SelectionFilter.ElementCategoryFilter(GLOBAL_STATE.GetBuiltinCategoriesOfTool(includeParts).ToArray());
        }

        /// <summary>
        /// Get <see cref="HostObject"/> s from selection according to <see cref="GLOBAL_STATE.GetBuiltinCategoriesOfTool"/>.
        /// </summary>
        /// <param name="uiDoc"></param>
        /// <param name="additionalFilter">Additional filter might be applied to selected elements.</param>
        /// <returns></returns>
        public static List<HostObject> GetHostObjectsFromSelection(UIDocument uiDoc, ISelectionFilter additionalFilter = null)
        {
            // This method never prompts. If Cast hits an element that is not a HostObject, the
            // catch returns the empty list.
            var resList = new List<HostObject>();
            try
            {
                var selectionFilter = GetHostObjectSelectionFilter();
                if (additionalFilter != null)
                {
                    selectionFilter = new LogicalAndSelectionFilter(new ISelectionFilter[] { selectionFilter, additionalFilter });
                }

                var fromSelection = SelectionUtils.GetElementsFromSelection(uiDoc, selectionFilter);
                if (fromSelection.Any())
                {
                    return fromSelection.Cast<HostObject>().ToList();
                }
            }
            catch (Exception ex)
            {

            }
            return resList;
        }

        public static List<MultiHostAssemblyInstanceInfo> GetAssembliesFromHosts(Document doc, UIDocument uiDoc, FrameAssemblyType frameAssemblyType, string message = null, GenericStackAssembly genericStackAssemblyHelper = null)
        {
            List<MultiHostAssemblyInstanceInfo> assemblyInstanceInfos = new List<MultiHostAssemblyInstanceInfo>();

            if (message == null)
            {
                message = Ac.Mui.Localization.GetString("globalMessageSelectFrameAssembly");
            }

            // Assemblies come from the selection, or from one prompt, through the framing-assembly
            // filter OR'd with the helper's filter when a helper is given.
            var assemblies = GetSelectedAssembliesOrPrompt(uiDoc, message, additionalOrFilter: genericStackAssemblyHelper?.GetFilter());

            foreach (AssemblyInstance ass in assemblies)
            {
                // Each assembly is first offered to the stack helper. If there is no helper, or it
                // returns null, the assembly is read as a framing assembly of frameAssemblyType.
                // This method has no try, so exceptions from GetFromAssembly reach the caller.
                var framingAssemblyInfo = genericStackAssemblyHelper?.MakeFramingAssemblyFromGenericAssembly(ass);
                if (framingAssemblyInfo != null)
                {
                    assemblyInstanceInfos.Add(framingAssemblyInfo);
                }
                else
                {
                    assemblyInstanceInfos.Add(MultiHostAssemblyInstanceInfo.GetFromAssembly(ass, frameAssemblyType));
                }
            }

            return assemblyInstanceInfos;
        }

        /// <summary>
        /// Always prompts and ignores the current selection. The picked element is checked again
        /// with the same filter, which excludes excludeIds, before it is cast to HostObject and
        /// expanded with WallAndFrames.Get.
        /// </summary>
        public static WallAndFrames PromptToSelectFramedHostByHostObjectOnly(UIDocument uiDoc, string selectionMessage = "", IEnumerable<ElementId> excludeIds = null)
        {
            try
            {
                HostObject hostObj = null;

                if (string.IsNullOrWhiteSpace(selectionMessage))
                {
                    selectionMessage = FramingLocalizationUtils.GetString("globalMessageSelectFrameHost");
                }

                ISelectionFilter hostSelectionFilter = new FramedHostObjectSelectionFilter(false, excludeIds, true);

                var selectedElement = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, hostSelectionFilter, selectionMessage);
                if (hostSelectionFilter.AllowElement(selectedElement))
                {
                    hostObj = selectedElement as HostObject;
                }

                if (hostObj != null)
                {
                    return WallAndFrames.Get(hostObj);
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Always prompts, and accepts a framed host object, a stud of a framed host or a framed
        /// part, all honouring excludeIds. A stud is resolved to its framed host, and a part is
        /// used as its own framing host.
        /// </summary>
        public static WallAndFrames PromptToSelectFramedHost(UIDocument uiDoc, string selectionMessage = "", IEnumerable<ElementId> excludeIds = null)
        {
            try
            {
                FramingHost hostObj = null;

                if (string.IsNullOrWhiteSpace(selectionMessage))
                {
                    selectionMessage = FramingLocalizationUtils.GetString("globalMessageSelectFrameHost");
                }

                ISelectionFilter hostObjectSelectionFilter = new FramedHostObjectSelectionFilter(false, excludeIds, true);
                ISelectionFilter hostStudSelectionFilter = new FrameHostStudSelectionFilter(excludeIDs: excludeIds);
                ISelectionFilter partFilter = new FramedPartSelectionFilter(excludeIDs: excludeIds);
                var combinedFilter = new LogicalOrSelectionFilter(new List<ISelectionFilter> { hostStudSelectionFilter, hostObjectSelectionFilter, partFilter });

                var selectedElement = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, combinedFilter, selectionMessage);
                if (hostObjectSelectionFilter.AllowElement(selectedElement))
                {
                    hostObj = new FramingHost(selectedElement);
                }
                else if (hostStudSelectionFilter.AllowElement(selectedElement))
                {
                    hostObj = ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(selectedElement);
                }
                else if (partFilter.AllowElement(selectedElement))
                {
                    hostObj = new FramingHost(selectedElement);
                }

                if (hostObj != null)
                {
                    return WallAndFrames.Get(hostObj);
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public static List<FramingHost> GetSelectedFrameHostToFrameOrPrompt(UIDocument uiDoc)
        {
            // Preselection by category includes parts and is not limited to HostObjects. With no
            // preselection, one prompt is made with the parts-inclusive filter. Every element
            // found is wrapped in a FramingHost, and this method has no try.
            List<Element> selectedElements = SelectionUtils.GetElementsFromSelection(uiDoc,
                GLOBAL_STATE.GetBuiltinCategoriesOfToolInt(true));

            if (selectedElements.Count == 0)
            {
                Element prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, GetHostObjectSelectionFilter(true),
                    FramingLocalizationUtils.GetString("globalMessageSelectFrameHost"));
                if (prompted != null)
                {
                    selectedElements.Add(prompted);
                }
            }

            return selectedElements.Select(x => new FramingHost(x)).ToList();
        }

        /// <summary>
        /// Selected framing assemblies, or those accepted by additionalOrFilter, are returned. When
        /// nothing matches, one prompt is made if promt is true; otherwise the list stays empty. A
        /// failing Cast is caught and leaves res empty.
        /// </summary>
        public static List<AssemblyInstance> GetSelectedAssembliesOrPrompt(UIDocument uiDoc, string message = null, bool promt = true, ISelectionFilter additionalOrFilter = null)
        {
            List<AssemblyInstance> res = new List<AssemblyInstance>();

            try
            {
                ISelectionFilter selectionFilter = new FramingAssemblySelectionFilter(false);
                ISelectionFilter finalSelectionFilter = selectionFilter;

                if (additionalOrFilter != null)
                {
                    finalSelectionFilter = new LogicalOrSelectionFilter(new List<ISelectionFilter>() { selectionFilter, additionalOrFilter });
                }

                var selectedElements = SelectionUtils.GetElementsFromSelection(uiDoc, finalSelectionFilter);
                if (selectedElements != null && selectedElements.Count > 0)
                {
                    res = selectedElements.Cast<AssemblyInstance>().ToList();
                }
                else
                {
                    if (promt)
                    {
                        Element prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, finalSelectionFilter,
                           message);
                        if (prompted != null)
                        {
                            res.Add(prompted as AssemblyInstance);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        public static List<FramingHost> GetSelectedOrPromtWithMultiSelect(UIDocument uiDoc, string message, ISelectionFilter filter)
        {
            // The preselection is checked against the tool categories AND filter, but the prompts
            // below use filter alone.
            var selectedHosts = GetHostObjectsFromSelection(uiDoc, filter);

            if (selectedHosts.Count == 0)
            {
                HostObject prompted = null;
                // Prompts repeatedly so the user can pick hosts one at a time. The loop ends at
                // the first pick that is null or not a HostObject, and earlier picks are kept.
                do
                {
                    prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter,
                       message) as HostObject;
                    if (prompted != null)
                    {
                        selectedHosts.Add(prompted);
                    }
                } while (prompted != null);
            }

            return selectedHosts.Select(x => new FramingHost(x)).ToList();
        }

        public static List<WallAndFrames> GetSelectedOrPromptForFamedParts(UIDocument uiDoc, string selectionMessage)
        {
            List<WallAndFrames> res = new List<WallAndFrames>();
            try
            {
                // The static flag chooses between main-layer non-framed parts and non-framed parts
                // of any layer.
                ISelectionFilter filter = new NonFramedMainLayerPartSelectionFilter();
                if (AllowPartAssembliesForAllLayerTypes)
                {
                    filter = new NonFramedPartSelectionFilter();
                }
                var selection = SelectionUtils.GetElementsFromSelection(uiDoc, filter);


                var partsPrompted = selection.Cast<Part>().ToList();
                // Prompts for one part only when the selection held none. Each part, selected or
                // prompted, becomes its own framing host.
                if (!partsPrompted.Any())
                {
                    Part partTmp = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter, selectionMessage) as Part;
                    if (partTmp != null)
                    {
                        partsPrompted.Add(partTmp);
                    }
                }

                foreach (Part part in partsPrompted)
                {
                    res.Add(WallAndFrames.Get(new FramingHost(part)));
                }
            }
            catch (Exception ex)
            {
            }
            return res;
        }

        /// <summary>
        /// Converts framed-part assemblies into assembly infos, each holding the host built from
        /// the assembly's main part. Assemblies without a main part are skipped.
        /// </summary>
        public static List<MultiHostAssemblyInstanceInfo> GetAssembliesFromHostsFramedPart(UIDocument uiDoc)
        {
            List<MultiHostAssemblyInstanceInfo> assemblyInstanceInfos = new List<MultiHostAssemblyInstanceInfo>();

            string selectionMessage = FramingLocalizationUtils.GetString("messageSelectWallStudOpening");


            List<FramingHost> hostObjects = new List<FramingHost>();
            try
            {
                ISelectionFilter filterFramedPartAssembly = new FramedPartAssemblySelectionFilter();

                var selectedAssemblies = SelectionUtils.GetElementsFromSelection(uiDoc, filterFramedPartAssembly).Cast<AssemblyInstance>().ToList();

                foreach (AssemblyInstance ass in selectedAssemblies)
                {
                    Part part = AssemblyPartsByConfigUtilities.GetMainPartFromAssemblie(ass);
                    if (part != null)
                    {
                        assemblyInstanceInfos.Add(new MultiHostAssemblyInstanceInfo(ass, new List<WallAndFrames>() { WallAndFrames.Get(new FramingHost(part)) }));
                    }
                }


                // hostObjects only decides whether to prompt. If the selected assemblies yield no
                // frame hosts, one prompt runs even when infos were already added, and the
                // prompted assembly is appended to them.
                hostObjects.AddRange(ExtractFrameRelatedDataFromElement.GetFrameHostsFromAssemblies(selectedAssemblies, uiDoc.Document, FrameAssemblyType.FramedPart));

                if (hostObjects.Count == 0)
                {
                    AssemblyInstance prompted = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, filterFramedPartAssembly,
                       selectionMessage) as AssemblyInstance;
                    if (prompted != null)
                    {
                        Part part = AssemblyPartsByConfigUtilities.GetMainPartFromAssemblie(prompted);
                        if (part != null)
                        {
                            assemblyInstanceInfos.Add(new MultiHostAssemblyInstanceInfo(prompted, new List<WallAndFrames>() { WallAndFrames.Get(new FramingHost(part)) }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            return assemblyInstanceInfos;
        }
    }
}
