/*
 * Static helpers that turn the user's current selection into framed hosts paired with their frames
 * (WallAndFrames), or into studs grouped by frame, and prompt for a single pick in the model when
 * the selection yields nothing usable. Studs are resolved to their host through StudInfo and
 * ExtractFrameRelatedDataFromElement, and openings through their host object. Walls are taken
 * directly when they carry frame info that names themselves. Preselected elements are read first,
 * the model prompt runs only as a fallback, and some options clear the selection beforehand. Most
 * methods swallow every exception and return null or whatever they had collected so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.SelectionFilter;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.Filters;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using ElementId = Autodesk.Revit.DB.ElementId;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    public static class WallStudSelectionManager
    {
        /// <summary>
        /// Delegates to OpeningUtilities.GetHostObjectFromOpening, which works from the element
        /// alone.
        /// </summary>
        public static HostObject GetFramedHostObjectFromOpening(Document doc, Element element)
        {
            return BelveTra.Revit.FramingExtensions4D.Classes.Utils.OpeningUtilities.GetHostObjectFromOpening(element);
        }

        /// <summary>
        /// Walks from the stud to its StudInfo, then to its FramingHost, then to ParentHost, and
        /// returns that parent only when it is a Wall. A null stud or document, a stud without
        /// StudInfo, or a non-wall host all give null. A null frame host throws at the type test,
        /// and the exception is caught, so it also gives null.
        /// </summary>
        public static Wall GetFramedWallFromStud(Document doc, Element stud)
        {
            Wall framedWall = null;

            try
            {
                if (stud != null && doc != null)
                {
                    BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.StudInfo studInfo = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.StudInfo.GetStudInfoFromElement(stud);

                    if (studInfo != null)
                    {
                        BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost framingHost = studInfo.GetFrameHost(doc);

                        if (framingHost.ParentHost is Wall)
                        {
                            framedWall = framingHost.ParentHost as Wall;
                        }
                    }
                }
            }
            catch { }

            return framedWall;
        }
        #region Single Frame Selection From Stud

        /// <summary>
        /// Gets one frame from either a stud or a framed part. A single matching element in the
        /// current selection is used directly; otherwise the user is prompted. Returns null when
        /// nothing usable is found or anything throws.
        /// </summary>
        public static WallAndFrames GetSingleFrameFromStud(UIDocument uiDoc, bool checkFrameForCurrentTool = false,
            bool selectElementForFuture = false)
        {
            try
            {
                // The two filters are combined with a logical OR, so the selection and the prompt
                // accept either a stud or a framed part. The stud filter alone later decides which
                // branch builds the result.
                ISelectionFilter studFilter = new StudSelectionFilter();
                var frameFilter = new FramedPartSelectionFilter();

                // This swap also changes which picked elements are treated as studs further down.
                if (checkFrameForCurrentTool)
                {
                    studFilter = new FrameHostStudSelectionFilter();
                }

                var logFilter = new LogicalOrSelectionFilter(new ISelectionFilter[]
                    {studFilter, frameFilter});

                var elements = SelectionUtils.GetElementsFromSelection(uiDoc, logFilter);

                Element element;

                // Exactly one preselected match is taken as is. Zero or several matches both fall
                // through to the prompt, so a multi-element selection is ignored rather than
                // reported.
                if (elements.Count == 1)
                {
                    element = elements[0];
                }
                else
                {
                    element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, logFilter,
                        FramingLocalizationUtils.GetString("messagSelectFrameElement"), out _);

                    // The picked element is written back to the selection only after a prompt, so
                    // a later call finds it as the single preselected element.
                    if (selectElementForFuture)
                    {
                        uiDoc.Selection.SetElementIds(new[] {element.Id});
                    }
                }

                if (element != null)
                {
                    // An element the stud filter accepts is resolved through its stud data, with
                    // false as the last argument. Anything else passed the OR filter as a framed
                    // part, so it is wrapped as a FramingHost and handed to WallAndFrames.Get.
                    if (studFilter.AllowElement(element))
                    {
                        return BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement
                            .GetFrameAndHostFromStud(element, null, false);
                    }
                    else
                    {
                        return WallAndFrames.Get(new BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices.FramingHost(element));
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Convenience overload that drops the picked point. Unlike the main overload, it defaults
        /// includePreSelectedElements to false, so by default the current selection is cleared and
        /// the user is prompted.
        /// </summary>
        public static WallAndFrames GetSingleFrameFromStud(UIDocument uiDoc, out FamilyInstance stud, string promptCaption,
            ISelectionFilter studFilter, bool includePreSelectedElements = false, bool allowOnlyToolsCategories = false, bool getAllFramesOfStudHost = false)
        {
            return GetSingleFrameFromStud(uiDoc, out stud, out _, includePreSelectedElements, promptCaption, studFilter, allowOnlyToolsCategories, getAllFramesOfStudHost);
        }
        
        /// <summary>
        /// Resolves a stud to its framed host and frame, first from the current selection and
        /// otherwise by prompting. It outputs the stud and the picked point, which stays null when
        /// the stud came from the selection. Returns null when no usable stud is found or anything
        /// throws.
        /// </summary>
        public static WallAndFrames GetSingleFrameFromStud(UIDocument uiDoc, out FamilyInstance stud, out XYZ pickedPoint, bool includePreSelectedElements = true, string promptCaption = "",
            ISelectionFilter studFilter = null, bool allowOnlyToolsCategories = false, bool getAllFramesOfStudHost = false)
        {
            stud = null;
            pickedPoint = null;

            WallAndFrames wallAndFrames = null;

            try
            {
                // A null filter falls back to StudSelectionFilter, which then both reads the
                // selection and restricts the prompt.
                if (studFilter == null)
                {
                    studFilter = new StudSelectionFilter();
                }

                List<FamilyInstance> studInstances = new List<FamilyInstance>();

                // When preselection is not allowed, the selection is cleared and the stud list
                // stays empty, so the prompt below is always reached.
                if (!includePreSelectedElements)
                {
                    SelectionUtils.ClearSelection(uiDoc);
                }
                else
                {
                    studInstances = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, studFilter);
                }

                // Several preselected studs only trigger an information message. Because the count
                // is not one, no result is built from them, and the prompt follows.
                if (studInstances.Count > 1)
                {
                    BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageSelectSingleElement"),
                        System.Windows.Forms.MessageBoxIcon.Information);
                }

                if (studInstances.Count == 0)
                {
                    if (!includePreSelectedElements)
                    {
                        studInstances.Clear();
                        SelectionUtils.ClearSelection(uiDoc);
                    }

                    if (studInstances.Count > 1)
                    {
                        BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(Ac.Mui.Localization.GetString("messageSelectSingleElement"),
                            System.Windows.Forms.MessageBoxIcon.Information);
                    }
                }

                // Exactly one preselected stud is resolved directly, and the
                // getAllFramesOfStudHost flag is passed through to GetFrameAndHostFromStud.
                if (studInstances.Count == 1)
                {
                    stud = studInstances[0];
                    wallAndFrames = BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement.GetFrameAndHostFromStud(stud, null, getAllFramesOfStudHost);

                    // With allowOnlyToolsCategories, a host rejected by
                    // GLOBAL_STATE.IsValidFrameHostPredicate silently discards the preselected
                    // result, which sends control to the prompt instead of returning.
                    if (wallAndFrames != null & allowOnlyToolsCategories)
                    {
                        if (!GLOBAL_STATE.IsValidFrameHostPredicate().Invoke(wallAndFrames.FrameHost.ParentHost))
                        {
                            wallAndFrames = null;
                        }
                    }
                }

                // Reached when the selection gave nothing usable. An empty or whitespace caption
                // is replaced by the localized default before prompting.
                if (wallAndFrames == null)
                {
                    if (string.IsNullOrWhiteSpace(promptCaption))
                    {
                        promptCaption = FramingLocalizationUtils.GetString("messageSelectWallStudOpening");
                    }

                    Element element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, studFilter,
                        promptCaption, out pickedPoint);

                    // The prompt already uses studFilter, and this test repeats it on the returned
                    // element. An element it rejects leaves the result null.
                    if (studFilter.AllowElement(element))
                    {
                        FramingHost framingHost = BelveTra.Revit.FramingExtensions4D.Classes.Selection
                            .ExtractFrameRelatedDataFromElement.GetFramedHostObjectFromStud(element);

                        // Unlike the preselection path, an invalid host here shows a warning and
                        // returns null at once with stud cleared, so the user is not prompted
                        // again.
                        if (framingHost != null && allowOnlyToolsCategories)
                        {
                            if (!GLOBAL_STATE.IsValidFrameHostPredicate().Invoke(framingHost.ParentHost))
                            {
                                BelveTra.Revit.Extentions.Utilities.MessageBoxUtilities.ShowMessage1(
                                    FramingLocalizationUtils.GetString("messageWrongFramingHost") +
                                    "." + Environment.NewLine +
                                    FramingLocalizationUtils.GetString("messageSelectWallStudOpening"),
                                    System.Windows.Forms.MessageBoxIcon.Warning);

                                stud = null;
                                return null;
                            }
                        }

                        TotalFrame totalFrame = null;

                        // A filter that implements ICachedFramesGet supplies the frame itself
                        // through GetFrame. On this path getAllFramesOfStudHost is not consulted.
                        if (studFilter is ICachedFramesGet cachedStudFilter)
                        {
                            totalFrame = cachedStudFilter.GetFrame(element);
                        }
                        else
                        {
                            // Without a caching filter, and with getAllFramesOfStudHost set, the
                            // WallAndFrames from GetFrameAndHostFromStud is returned directly
                            // instead of being assembled from framingHost below.
                            if (getAllFramesOfStudHost)
                            {
                                stud = element as FamilyInstance;

                                return ExtractFrameRelatedDataFromElement.GetFrameAndHostFromStud(element, null, getAllFramesOfStudHost);
                            }

                            totalFrame = BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement.GetFrameFromStud(element);
                        }

                        // The result is built only when both the host and the frame were found.
                        // Otherwise it stays null, and stud keeps its initial null.
                        if (framingHost != null && totalFrame != null)
                        {
                            wallAndFrames = new WallAndFrames(framingHost);
                            wallAndFrames.AddFrame(totalFrame);
                            stud = element as FamilyInstance;
                        }
                    }
                }
            }
            catch
            {
            }

            return wallAndFrames;
        }

        #endregion


        /// <summary>
        /// Groups studs by frame under one host: each tuple pairs the studs found on a frame with
        /// that TotalFrame.
        /// </summary>
        public class FrameHostAndStudsWithFrame
        {
            public FramingHost FrameHost;
            public List<Tuple<List<FamilyInstance>, TotalFrame>> StudsInFrames = new List<Tuple<List<FamilyInstance>, TotalFrame>>();
        }
        
        /// <summary>
        /// Получение структуры из хоста стены и выделенных семейств из выбора.
        /// </summary>
        /// <param name="studFilter">Опциональный фильтр для отбора семейств. По умолчанию null - тогда это будет семейство со структурной рамой.</param>
        /// <param name="promptCaption">Строка отображающаяся при выборе в случае, если из выбора не получилось выделить хост из семейства.</param>
        /// <param name="belongsToFramePredicate">Предикат для проверки, находится ли семейство на рассматриваемой структурной раме стены. Если null, то проверка идет по UniqueID из семейства, которое является UniqueID из балки фрейма стены.</param>
        public static List<FrameHostAndStudsWithFrame> GetSelectedStudsWithFramePairs(UIDocument uiDoc,
            ISelectionFilter studFilter = null,
            string promptCaption = "",
            Func<TotalFrame, Element, bool> belongsToFramePredicate = null, 
            bool allowArcFrameHosts = false, bool allowPreselectedElements = true)
        {
            // Groups collected so far. This is what an exception leaves behind, while an arc host
            // rejection replaces it with an empty list.
            List<FrameHostAndStudsWithFrame> totalFrames = new List<FrameHostAndStudsWithFrame>();
            
            try
            {
                // Clearing the selection forces the prompt below, since no preselected studs can
                // then be found.
                if (!allowPreselectedElements)
                {
                    SelectionUtils.ClearSelection(uiDoc);
                }
                
                if (studFilter == null)
                {
                    studFilter = new StudSelectionFilter();
                }
                
                var studInstances = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, studFilter);

                // The prompt is used only when the selection held no matching instance, and it
                // adds at most one stud.
                if (!studInstances.Any())
                {
                    var element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, studFilter,
                        promptCaption);
                    
                    if(element != null)
                        studInstances.Add(element as FamilyInstance);
                }
                
                if(studInstances.Any())
                {
                    if (belongsToFramePredicate == null)
                    {
                        // Set once here so that the grouping lookups and GetFrameAndHostFromStud
                        // all use the same membership test.
                        belongsToFramePredicate = (frame, element) => frame.FindAnySegmentByBeamUid(element.UniqueId, out _) != null;
                    }
                    
                    foreach (var stud in studInstances)
                    {
                        // Each stud first looks for a group that already holds a frame it belongs
                        // to, so studs on the same frame share one tuple and that frame is
                        // resolved only once. For example, three studs on one frame end up as one
                        // group whose tuple lists all three.
                        int frameHostIndex = totalFrames.FindIndex(x => x.StudsInFrames.Any(y => belongsToFramePredicate(y.Item2, stud)));

                        
                        if (frameHostIndex != -1)
                        {
                            // Searched again inside the matched group. It cannot be -1, because
                            // the outer search matched the same predicate in that group.
                            int frameIndex = totalFrames[frameHostIndex].StudsInFrames.FindIndex(y => belongsToFramePredicate(y.Item2, stud));
                            
                            totalFrames[frameHostIndex].StudsInFrames[frameIndex].Item1.Add(stud);
                        }
                        else
                        {
                            // A stud with no matching group is resolved from scratch. A stud whose
                            // frame and host cannot be resolved is skipped without being reported.
                            var frameAndHost = BelveTra.Revit.FramingExtensions4D.Classes.Selection
                                .ExtractFrameRelatedDataFromElement
                                .GetFrameAndHostFromStud(stud, belongsToFramePredicate);
                            
                            if (frameAndHost != null)
                            {
                                // An arc host with allowArcFrameHosts off aborts the whole call
                                // with an empty list, discarding groups already collected for
                                // earlier studs.
                                if (!allowArcFrameHosts && frameAndHost.IsArc())
                                {
                                    return new List<FrameHostAndStudsWithFrame>();
                                }
                                
                                // Each new group starts with one tuple holding the first frame
                                // returned. A second frame on the same host that no existing tuple
                                // matches therefore produces a separate group rather than a second
                                // tuple.
                                totalFrames.Add(new FrameHostAndStudsWithFrame()
                                {
                                    FrameHost = frameAndHost.FrameHost,
                                    StudsInFrames = new List<Tuple<List<FamilyInstance>, TotalFrame>>() { new Tuple<List<FamilyInstance>, TotalFrame>(new List<FamilyInstance>() { stud }, frameAndHost.Frames.FirstOrDefault()) }
                                });
                            }
                        }
                    }
                }
            }
            catch { }

            return totalFrames;
        }
        
        #region Walls and frames selection
        /// <summary>
        /// Overload that discards the invalid stud list. Its last two flags are declared in the
        /// opposite order, and they are passed in the order the main overload expects.
        /// </summary>
        public static List<WallAndFrames> GetWallsAndFramesFromStudOrWall(Document doc, UIDocument uiDoc,
            string selectionMessage = "", bool takeAllFrames = false, bool skipFramedWallChecking = false, bool useFrameHostOnlyIfAvailable = false)
        {
            List<DataClasses.StudInfo> invalidStuds = new List<DataClasses.StudInfo>();
            return GetWallsAndFramesFromStudOrWall(doc, uiDoc, out invalidStuds, selectionMessage, takeAllFrames,
                useFrameHostOnlyIfAvailable, skipFramedWallChecking);
        }

        /// <summary>
        /// Collects framed hosts with their frames from selected walls, studs and openings. Studs
        /// whose wall or frame cannot be resolved are returned through invalidStuds.
        /// </summary>
        public static List<WallAndFrames> GetWallsAndFramesFromStudOrWall(Document doc, UIDocument uiDoc, out List<DataClasses.StudInfo> invalidStuds,
            string selectionMessage = "", bool takeAllFrames = false, bool useFrameHostOnlyIfAvailable = false, bool skipFramedWallChecking = false)
        {
            invalidStuds = new List<DataClasses.StudInfo>();

            if (string.IsNullOrWhiteSpace(selectionMessage))
            {
                selectionMessage = FramingLocalizationUtils.GetString("messageSelectWallStudOpening");
            }

            List<WallAndFrames> wallsAndFrames = new List<WallAndFrames>();

            try
            {
                // These three filters drive both the reading of the selection and the fallback
                // prompt.
                ISelectionFilter studFilter = new FrameHostStudSelectionFilter();
                ISelectionFilter openingFilter = new OpeningSelectionFilter();
                FramedHostObejctSelectionFilter wallFilter = new FramedHostObejctSelectionFilter(skipFramedWallChecking);

                var tmpWalls = WallSelectionManager.GetWallsFromSelection(uiDoc);

                List<HostObject> selectedWalls = new List<HostObject>();

                HostObject tmpWall = null;
                // Preselected walls are kept as they are when skipFramedWallChecking is set.
                // Otherwise only walls with frame info are kept, once each by element id.
                if (tmpWalls != null && tmpWalls.Count > 0)
                {
                    foreach (var wall in tmpWalls)
                    {
                        if (wall != null)
                        {
                            if (skipFramedWallChecking)
                            {
                                selectedWalls.Add(wall);
                            }
                            else
                            {
                                string wallId = string.Empty;

                                if (TotalFrameUtils.HasFrameInfo(wall, out wallId))
                                {
                                    // The id read from the frame info must equal the wall's own
                                    // UniqueId; a wall whose stored id differs is ignored.
                                    if (wall.UniqueId == wallId)
                                    {
                                        if (!selectedWalls.Any(x => x != null && ((Element) x).Id == wall.Id))
                                        {
                                            selectedWalls.Add(wall);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                bool shouldUseHostObjects = true;

                // With useFrameHostOnlyIfAvailable, any accepted preselected wall causes the
                // selected studs and openings to be ignored entirely.
                if (useFrameHostOnlyIfAvailable)
                {
                    if (selectedWalls.Count > 0)
                    {
                        shouldUseHostObjects = false;
                    }
                }

                if (shouldUseHostObjects)
                {
                    var studs = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, studFilter);
                    var openings = SelectionUtils.GetFamilyInstancesFromSelection(uiDoc, openingFilter);

                    if (studs != null && studs.Count > 0)
                    {
                        foreach (var stud in studs)
                        {
                            // Each stud is resolved to its wall and its own frame. If either
                            // fails, the stud becomes an invalid stud, which later also suppresses
                            // the fallback prompt.
                            tmpWall = GetFramedWallFromStud(doc, stud);

                            TotalFrame frame =
                                BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement
                                    .GetFrameFromStud(stud);

                            if (tmpWall != null && frame != null)
                            {
                                // There is one entry per wall id: the first stud on a wall creates
                                // it, and later studs add their frame to it. With takeAllFrames,
                                // the entry's frames are instead replaced by every frame of the
                                // wall, once for each stud.
                                if (!wallsAndFrames.Any(x =>
                                        x != null && ((Element) x.FrameHost.ParentHost).Id == tmpWall.Id))
                                {
                                    wallsAndFrames.Add(new WallAndFrames(tmpWall));
                                }

                                if (!takeAllFrames)
                                {
                                    wallsAndFrames
                                        .First(x => ((Element) x.FrameHost.ParentHost).Id == tmpWall.Id)
                                        .AddFrame(frame);
                                }
                                else
                                {
                                    wallsAndFrames
                                        .First(x => ((Element) x.FrameHost.ParentHost).Id == tmpWall.Id).Frames =
                                        TotalFrameUtils.GetTotalFramesFromElement(tmpWall);
                                }
                            }
                            else
                            {
                                invalidStuds.Add(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.StudInfo.GetStudInfoFromElement(stud));
                            }
                        }
                    }

                    // Openings contribute only their host wall, and only when that wall has frame
                    // info. The wall joins the selected walls, so it is processed with them below
                    // rather than as a stud entry.
                    if (openings != null && openings.Count > 0)
                    {
                        foreach (var opening in openings)
                        {
                            if (opening != null)
                            {
                                if (opening.Host != null && opening.Host is Wall)
                                {
                                    tmpWall = opening.Host as Wall;

                                    if (TotalFrameUtils.HasFrameInfo(tmpWall))
                                    {
                                        if (
                                            !selectedWalls.Any(x =>
                                                x != null && ((Element) x).Id == tmpWall.Id))
                                        {
                                            selectedWalls.Add(tmpWall);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Every collected wall gets all its frames. An entry already made from studs has
                // its stud-specific frames overwritten, so a wall selected together with its studs
                // ends up with all of its frames.
                foreach (var wall in selectedWalls)
                {
                    WallAndFrames existingFrame = wallsAndFrames.FirstOrDefault(x =>
                        ((Element) x.FrameHost.ParentHost).Id == wall.Id);

                    if (existingFrame != null)
                    {
                        existingFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(wall);
                    }
                    else
                    {
                        WallAndFrames newWallAndFrame = new WallAndFrames(wall);
                        newWallAndFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(wall);

                        wallsAndFrames.Add(newWallAndFrame);
                    }
                }

                // The prompt runs only when nothing was collected and no stud was rejected, so
                // callers can report invalid studs instead of asking the user to pick.
                if (wallsAndFrames.Count == 0 && invalidStuds.Count == 0)
                {
                    LogicalOrSelectionFilter fl = new LogicalOrSelectionFilter(new[] {studFilter, openingFilter, wallFilter});

                    var element = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, fl, selectionMessage);

                    // The picked element is tested as a wall first, then as a stud, then as an
                    // opening; the first filter that accepts it decides the branch.
                    if (wallFilter.AllowElement(element))
                    {
                        tmpWall = element as Wall;
                    }
                    else
                    {
                        if (studFilter.AllowElement(element))
                        {
                            tmpWall = GetFramedWallFromStud(doc, element);
                            TotalFrame frame = BelveTra.Revit.FramingExtensions4D.Classes.Selection.ExtractFrameRelatedDataFromElement.GetFrameFromStud(element);
                            
                            if (tmpWall != null && frame != null)
                            {
                                var newWallAndFrame = new WallAndFrames(tmpWall);
                                
                                // A picked stud contributes only its own frame unless
                                // takeAllFrames asks for every frame of the wall.
                                if (!takeAllFrames)
                                {
                                    newWallAndFrame.AddFrame(frame);
                                }
                                else
                                {
                                    newWallAndFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(tmpWall);
                                }
                                
                                wallsAndFrames.Add(newWallAndFrame);
                            }
                            else
                            {
                                invalidStuds.Add(BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.StudInfo.GetStudInfoFromElement(element));
                            }
                            
                            // Reset so that the shared block below does not add a second entry,
                            // with all frames, for the stud's wall.
                            tmpWall = null;
                        }
                        else if (openingFilter.AllowElement(element))
                        {
                            // A picked opening is replaced by its host object, which then gets all
                            // its frames in the block below.
                            tmpWall = GetFramedHostObjectFromOpening(doc, element);
                        }
                    }

                    // Only walls and opening hosts reach this point with a value, and they get
                    // every frame of the host.
                    if (tmpWall != null)
                    {
                        WallAndFrames newWallAndFrame = new WallAndFrames(tmpWall);
                        newWallAndFrame.Frames = TotalFrameUtils.GetTotalFramesFromElement(tmpWall);

                        wallsAndFrames.Add(newWallAndFrame);
                    }
                }
            }
            catch { }

            return wallsAndFrames;
        }
        #endregion

        /// <summary>
        /// Prompts for one stud with StudSelectionFilter. The as-cast gives null for a pick that is
        /// not a FamilyInstance, and any exception also gives null.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, string message)
        {
            try
            {
                ISelectionFilter studFilter = new StudSelectionFilter();

                var fi = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, studFilter, message)
                    as FamilyInstance;

                return fi;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Drops the picked point and keeps the default of clearing the selection before picking.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, string message, ISelectionFilter additionalFilter)
        {
            return GetSingleStud(uiDoc, out _, message, additionalFilter);
        }

        /// <summary>
        /// The pick must pass both StudSelectionFilter and the extra filter. clearBeforeSelection
        /// is handed on to the prompt, and pickedPoint stays null if the prompt throws.
        /// </summary>
        public static FamilyInstance GetSingleStud(UIDocument uiDoc, out XYZ pickedPoint, string message, 
            ISelectionFilter aditionalFilter, bool clearBeforeSelection = true)
        {
            pickedPoint = null;

            try
            {
                ISelectionFilter studFilter = new StudSelectionFilter();

                LogicalAndSelectionFilter logf =
                    new LogicalAndSelectionFilter(new List<ISelectionFilter>() {studFilter, aditionalFilter});



                var fi = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, logf, message,
                        out pickedPoint, clearBeforeSelection)
                    as FamilyInstance;

                return fi;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Works like GetSingleStud but adds no stud filter: the caller's filter alone decides what
        /// can be picked, and only FamilyInstance picks are returned.
        /// </summary>
        public static FamilyInstance GetSingleStudOrInstance(UIDocument uiDoc, out XYZ pickedPoint, string message, ISelectionFilter filter)
        {
            pickedPoint = null;

            try
            {
                var fi = SelectionUtils.PromptUserToSelectInModel(uiDoc, ObjectType.Element, filter, message,
                        out pickedPoint)
                    as FamilyInstance;

                return fi;
            }
            catch
            {
            }

            return null;
        }
    }
}
