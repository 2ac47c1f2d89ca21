/*
 * Turns selected studs, or a given set of framed hosts, into a Revit selection of framing beams.
 * It resolves each stud to its TotalFrame and framing host, then collects beams either from those
 * frames or from every framed host in the project. The public methods build an element list and
 * end by handing it to SelectionUtils. The private helpers supply frames grouped by host, distinct
 * stud roles (StudType), layer-type-to-role maps, distinct levels and level-filtered host
 * collections. No state is kept between calls, and exceptions are caught and discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection.FrameHost;
using BelveTra.Revit.FramingExtensions4D.Classes.Assembly.CreateUpdate;
using BelveTra.Revit.FramingExtensions4D.Classes.Settings;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.ElementUtils;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Selection
{
    /// <summary>
    /// All members are static and receive the Document or UIDocument explicitly.
    /// </summary>
    public static class SelectInProject
    {
        /// <summary>
        /// Selects the provided studs.
        /// </summary>
        /// <param name="studs"></param>
        public static void Select(UIDocument uiDoc, List<FamilyInstance> studs)
        {
            try
            {
                // Stud roles are pooled across all frames found here, so a role found in one frame
                // also picks beams of that role in every other frame. Example: stud A is role X in
                // frame 1 and stud B is role Y in frame 2, so both frames contribute their X and Y
                // beams.
                List<TotalFrame> frames = GetFramesFromStuds(uiDoc.Document, studs);
                List<StudType> studTypes = GetStudTypes(uiDoc.Document, studs, frames);               
                List<FamilyInstance> beams = new List<FamilyInstance>();
                List<FamilyInstance> selectedBeams = new List<FamilyInstance>();

                foreach (TotalFrame tf in frames)
                {
                    if (tf != null)
                    {
                        // beams is reassigned on every pass, so only the AddRange below carries
                        // results from one frame to the next.
                        beams = tf.GetBeams(uiDoc.Document, studTypes, null);
                        selectedBeams.AddRange(beams);
                    }
                }

                // If no stud resolved to a frame, this call receives an empty list.
                SelectionUtils.SelectElementsInDocument(uiDoc, selectedBeams);
            }
            catch (Exception ex)
            {                
            }
        }

        public static void SelectSameElementTypeElements(UIDocument uiDoc, FamilyInstance stud)
        {
            try
            {
                // Only the first frame resolved for this one stud is used; a stud with no frame
                // leaves frame null and nothing is selected.
                TotalFrame frame = GetFramesFromStuds(uiDoc.Document, new List<FamilyInstance>() { stud })?.FirstOrDefault();

                if (frame != null)
                {
                    // A beam is kept when its FamilySymbol Id equals the stud's, so the selection
                    // covers elements of the same family type inside that single frame, not across
                    // the project.
                    SelectionUtils.SelectElementsInDocument(uiDoc, frame.GetAllFrameBeams(uiDoc.Document, true, false).Where(x => x.Symbol.Id == stud.Symbol.Id).ToList());
                }
            }
            catch (Exception ex)
            {               
            }
        }

        /// <summary>
        /// Selects the provided studs.
        /// </summary>
        /// <param name="studs"></param>
        public static void Select2(UIDocument uiDoc, List<FamilyInstance> studs, bool byLevels = false)
        {
            try
            {
                // Unlike Select, this scans every framed host in the project. A beam is picked
                // when its frame's layer type is among the studs' layer types and its role is one
                // recorded for that layer type.
                List<Level> levels = new List<Level>();

                if (byLevels)
                {
                    // Levels are gathered only when the level filter at the end will be applied.
                    levels = GetLevels(studs);
                }

                List<FrameLayerType> flts = new List<FrameLayerType>();
                // Studs whose frame does not resolve to exactly one valid layer type add nothing
                // to this map.
                Dictionary<FrameLayerType, List<StudType>> fltDict = GetFramesFromStuds(uiDoc.Document, studs, out flts);                
                // Every host in the valid categories that carries frames is included, whether or
                // not any stud came from it.
                List<WallAndFrames> allProjectWa = GetAllProjectFramesWa(uiDoc.Document, ValidFrameHostTypes.GetValidFrameHostTypes());               
                List<FamilyInstance> beams = new List<FamilyInstance>();
                List<FamilyInstance> selectedBeams = new List<FamilyInstance>();

                foreach (WallAndFrames wf in allProjectWa)
                {
                    Dictionary<FrameLayerType, List<TotalFrame>> dictTFs = wf.GetLayerTypeToFramesBinding(true);

                    if (dictTFs != null)
                    {
                        foreach (KeyValuePair<FrameLayerType, List<TotalFrame>> kvp in dictTFs)
                        {
                            // Layer types that none of the studs belong to are skipped entirely.
                            if (fltDict.ContainsKey(kvp.Key))
                            {
                                if (kvp.Value != null && kvp.Value.Count > 0)
                                {
                                    foreach (TotalFrame tf in kvp.Value)
                                    {
                                        // Roles are looked up per layer type, so a role chosen on
                                        // one layer type does not pull beams from a different
                                        // layer type.
                                        beams = tf.GetBeams(uiDoc.Document, fltDict[kvp.Key], null);

                                        if (beams != null && beams.Count > 0)
                                        {
                                            selectedBeams.AddRange(beams);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (byLevels)
                {
                    // A beam is kept only if its level Id matches one of the studs' levels, and
                    // beams without a level are dropped. Example: studs on levels A and C keep
                    // beams on A and C and discard those on B. If no stud had a level, the list
                    // becomes empty.
                    selectedBeams = selectedBeams.FindAll(x => levels.Any(y => x.GetLevel(false) != null && y.Id == x.GetLevel(false).Id)).ToList();
                }               

                SelectionUtils.SelectElementsInDocument(uiDoc, selectedBeams);
            }
            catch (Exception ex)
            {
            }
        }

        public static void SelectFrameHostInSameLevelAsStuds(UIDocument uiDoc, FamilyInstance stud)
        {
            try
            {
                // The stud only fixes the level; a stud without a level leads to no selection.
                Level level = stud.GetLevel(false);

                if (level != null)
                {
                    List<HostObject> frameHosts = GetFramedHostsInLevel(uiDoc, level);
                    SelectionUtils.SelectElementsInDocument<HostObject>(uiDoc, frameHosts, false);
                }
            }
            catch (Exception ex)
            {                
            }
        }

        /// <summary>
        /// The collector applies the cheap category, instance and level filters first, so the
        /// framed-host filter's AllowElement runs only on the elements that pass them.
        /// </summary>
        private static List<HostObject> GetFramedHostsInLevel(Autodesk.Revit.UI.UIDocument uiDoc, Level level)
        {
            List<HostObject> framedHosts = new List<HostObject>();
            FramedHostObejctSelectionFilter sf = new FramedHostObejctSelectionFilter(false);
            // CheckParts is set before the filter is used in the loop below.
            sf.CheckParts = true;
            ElementMulticategoryFilter f1 = new ElementMulticategoryFilter(ValidFrameHostTypes.GetValidFrameHostTypes().GetBuiltInCategoriesFromHostObjectType());
            // Restricts the collector to elements whose associated level is the given one.
            ElementLevelFilter f2 = new ElementLevelFilter(level.Id);
            FilteredElementCollector fec = new FilteredElementCollector(uiDoc.Document);
            FilteredElementCollector data = fec.WherePasses(f1).WhereElementIsNotElementType().WherePasses(f2);

            foreach (Element e in data)
            {
                if (sf.AllowElement(e))
                {
                    // The as cast yields null for any element that is not a HostObject.
                    framedHosts.Add(e as HostObject);
                }
            }

            return framedHosts;
        }

        public static void SelectSameFramesByLevel(UIDocument uiDoc, FamilyInstance stud, WallAndFrames frame)
        {
            try
            {
                // Compares frames by configuration type on the stud's level only. The stud serves
                // solely to fix that level.
                Level level = stud.GetLevel(false);

                if (level != null)
                {
                    Ac.ProgressBar.Progress.Show(Ac.Mui.Localization.GetString("messageCollectingData"), true);
                    Ac.ProgressBar.Progress.ShowCancelButton();
                    // frame.Frames must hold at least one frame, and only the first one's
                    // configuration type is compared. An empty list throws here, and the exception
                    // is caught below while finally still hides the bar.
                    Config.ConfigurationType frameType = frame.Frames[0].GetConfigurationType();
                    List<HostObject> sameLevelHosts = GetFramedHostsInLevel(uiDoc, level);
                    List<Element> sameFrameElements = new List<Element>();

                    foreach (HostObject ho in sameLevelHosts)
                    {
                        List<TotalFrame> frames = ho.GetAllTotalFramesFromElement();

                        // check if if progress bar was shown and user canceled the search urgently
                        if (Ac.ProgressBar.Progress.IsShown &&
                            Ac.ProgressBar.Progress.WasTerminatedByUser)
                        {
                            // Cancelling returns before anything is selected, and the finally
                            // block still closes the progress bar.
                            return;
                        }

                        IEnumerable<TotalFrame> matchingFrames = frames.Where(y => y.GetConfigurationType() == frameType);

                        foreach (TotalFrame tf in matchingFrames)
                        {
                            // Only the first beam of each matching frame is added, so the
                            // selection marks one representative per frame rather than all of its
                            // beams.
                            FamilyInstance beam = tf.GetAllFrameBeams(uiDoc.Document, true, false).FirstOrDefault();

                            if (beam != null)
                            {
                                sameFrameElements.Add(beam);
                            }
                        }
                    }

                    SelectionUtils.SelectElementsInDocument<Element>(uiDoc, sameFrameElements, false);
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // This runs on success, cancel and exception alike, so the bar is not left open.
                if (Ac.ProgressBar.Progress.IsShown)
                {
                    Ac.ProgressBar.Progress.Hide(true);
                }
            }
        }

        public static void Select3(UIDocument uiDoc, List<WallAndFrames> frames)
        {
            try
            {
                // Null or empty input returns without touching the current selection.
                if (frames != null && frames.Count > 0)
                {
                    List<FamilyInstance> selectedBeams = new List<FamilyInstance>();

                    foreach (WallAndFrames wf in frames)
                    {
                        Dictionary<FrameLayerType, List<TotalFrame>> dictTFs = wf.GetLayerTypeToFramesBinding(true);

                        if (dictTFs != null)
                        {
                            foreach (FrameLayerType flt in dictTFs.Keys)
                            {
                                foreach (TotalFrame frame in dictTFs[flt])
                                {
                                    if (frame != null)
                                    {
                                        // Unlike Select and Select2, no role filter applies here:
                                        // every beam of every frame in the bindings is collected.
                                        List<FamilyInstance> beamsByFrame = frame.GetAllFrameBeams(uiDoc.Document, true, false);
                                       
                                        if (beamsByFrame != null && beamsByFrame.Count > 0)
                                        {
                                            selectedBeams.AddRange(beamsByFrame);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Clearing first makes the collected beams the whole selection, whatever
                    // SelectElementsInDocument does with elements already selected.
                    SelectionUtils.ClearSelection(uiDoc);
                    SelectionUtils.SelectElementsInDocument(uiDoc, selectedBeams);
                }
            }
            catch (Exception ex)
            {                
            }
        }

        /// <summary>
        /// Returns the distinct levels of the studs in order of first appearance. Null studs and
        /// studs without a level are skipped, and empty input gives an empty list.
        /// </summary>
        private static List<Level> GetLevels(List<FamilyInstance> studs)
        {
            List<Level> ret = new List<Level>();
            
            try
            {                
                foreach (FamilyInstance stud in studs)
                {
                    if (stud != null)
                    {
                        Level l = stud.GetLevel(false);

                        if (l != null)
                        {
                            // Levels are compared by Id rather than by reference, so two Level
                            // objects for the same level count once.
                            if (!ret.Any(x => x.Id == l.Id)) // ako nema lajna u retur listi
                            {
                                ret.Add(l);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return ret;
        }

        /// <summary>
        /// Each host instance in the given categories that carries at least one frame is wrapped in
        /// a WallAndFrames whose Frames are those frames. Hosts with no frames are omitted.
        /// </summary>
        private static List<WallAndFrames> GetAllProjectFramesWa(Document doc, List<Type> frameHostTypes)
        {
            List<WallAndFrames> ret = new List<WallAndFrames>();
           
            try
            {
                ElementMulticategoryFilter f1 = new ElementMulticategoryFilter(frameHostTypes.GetBuiltInCategoriesFromHostObjectType());
                FilteredElementCollector fel = new FilteredElementCollector(doc);
                List<Element> allFrameHosts = fel.WherePasses(f1).WhereElementIsNotElementType().ToList();

                foreach (Element e in allFrameHosts)
                {
                    // The category filter can return elements that are not HostObjects; those are
                    // skipped.
                    if (e is HostObject)
                    {
                        List<TotalFrame> framesByElement = (e as HostObject).GetTotalFramesFromElement();

                        if (framesByElement != null && framesByElement.Count > 0)
                        {
                            WallAndFrames waWAllTFs = new WallAndFrames(e as HostObject);
                            waWAllTFs.Frames = framesByElement;
                            ret.Add(waWAllTFs);
                        }
                    }
                }               
            }
            catch (Exception ex)
            {
            }

            return ret;
        }

        /// <summary>
        /// Each stud is resolved to its host and frame, and its role is found by UniqueId. The
        /// frame is then wrapped alone in a temporary WallAndFrames to learn its layer type.
        /// Example: studs of roles X and Y on layer type L1 plus one of role X on L2 give {L1: [X,
        /// Y], L2: [X]}.
        /// </summary>
        private static Dictionary<FrameLayerType, List<StudType>> GetFramesFromStuds(Document doc, List<FamilyInstance> studs, out List<FrameLayerType> flts)
        {
            Dictionary<FrameLayerType, List<StudType>> ret = new Dictionary<FrameLayerType, List<StudType>>();
            flts = new List<FrameLayerType>();

            try
            {
                bool fixedWallHost = false;
                List<WallAndFrames> frameHosts = new List<WallAndFrames>();

                foreach (FamilyInstance stud in studs)
                {
                    StudInfo si = StudInfo.GetStudInfoFromElement(stud);

                    if (si != null)
                    {
                        FramingHost frameHost = si.GetFrameHost(doc);
                        TotalFrame frame = stud.GetFrameFromStud(null);

                        if (frameHost != null && frame != null)
                        {
                            StudType studType = StudType.INVALID;
                            // The role comes back through the out parameter; INVALID means the
                            // stud's UniqueId was not found in its own frame.
                            frame.FindAnySegmentByBeamUid(stud.UniqueId, out studType);

                            if (studType != StudType.INVALID)
                            {
                                WallAndFrames wf = new WallAndFrames(frameHost);
                                wf.Frames.Add(frame);
                                // The wrapper holds only this stud's frame, so the binding
                                // describes that frame alone.
                                Dictionary<FrameLayerType, List<TotalFrame>> dictTFs = wf.GetLayerTypeToFramesBinding(false);

                                // Only a binding with exactly one layer type is used, so a frame
                                // mapping to zero or several layer types records nothing.
                                if (dictTFs != null && dictTFs.Values.Count == 1)
                                {
                                    FrameLayerType type = dictTFs.Keys.First();

                                    if (type != FrameLayerType.INVALID)
                                    {
                                        if (!ret.ContainsKey(type))
                                        {
                                            ret.Add(type, new List<StudType>() { studType });
                                        }
                                        else
                                        {                                            
                                            // Each role is listed once per layer type.
                                            if (!ret[type].Any(x => x == studType)) // ako not ne postoji svrstaj ga
                                            {                                               
                                                ret[type].Add(studType);
                                            }
                                        }
                                    }
                                }
                            }

                            if (!frameHosts.Any(x => x != null && x.FrameHost.DirectFrameHost.Id == frameHost.DirectFrameHost.Id))
                            {
                                frameHosts.Add(new WallAndFrames(frameHost));
                            }

                            if (!fixedWallHost)
                            {
                                frameHosts.First(x => x.FrameHost.DirectFrameHost.Id == frameHost.DirectFrameHost.Id).AddFrame(frame);
                            }
                            else
                            {                                
                                frameHosts.First(x => x.FrameHost.DirectFrameHost.Id == frameHost.DirectFrameHost.Id).Frames = frameHost.GetTotalFramesFromElement();
                            }
                        }
                    }
                }               
            }
            catch (Exception ex)
            {

            }           

            return ret;
        }

        /// <summary>
        /// Returns the distinct roles of the studs, looking each stud up in the given frames in
        /// list order. Studs found in no frame contribute nothing.
        /// </summary>
        private static List<StudType> GetStudTypes(Autodesk.Revit.DB.Document doc, List<FamilyInstance> studs, List<TotalFrame> frames)
        {
            List<StudType> studTypes = new List<StudType>();

            try
            {
                foreach (FamilyInstance fi in studs)
                {
                    // Reset for each stud, so a role from the previous stud cannot carry over.
                    StudType stype = StudType.INVALID;

                    foreach (TotalFrame tfs in frames)
                    {
                        tfs.FindAnySegmentByBeamUid(fi.UniqueId, out stype);

                        if (stype != StudType.INVALID)
                        {
                            // Stop at the first frame that reports a role; continuing would let a
                            // later frame's call overwrite it through the same out variable.
                            break;
                        }
                    }

                    if (stype != StudType.INVALID)
                    {
                        // Roles are kept in order of first appearance, each listed once.
                        if (!studTypes.Any(x => x == stype)) // ako not ne postoji svrstaj ga
                        {
                            studTypes.Add(stype);
                        }
                    }
                }        
            }
            catch (Exception ex)
            {

            }

            return studTypes;
        }

        /// <summary>
        /// Metoda koja prolazi kroz pojedniacne family instance studova, izvlaci RTE i adekvatne framove te kao povratnu vrijednost vraca kolekciju frameova za te studove
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="studs"></param>
        /// <returns></returns>
        private static List<TotalFrame> GetFramesFromStuds(Document doc, List<FamilyInstance> studs)
        {
            // Frames are gathered per direct framing host, in the order hosts are first met, and
            // then flattened into one list.
            List<TotalFrame> ret = new List<TotalFrame>();
           
            try
            {
                List<Type> frameHostTypes = ValidFrameHostTypes.GetValidFrameHostTypes();                
                bool fixedWallHost = false; // isto za cijeli wall - samo uzmi sve framove, neovisno checkirali stud ili ne
                List<WallAndFrames> frameHosts = new List<WallAndFrames>();

                foreach (FamilyInstance stud in studs)
                {
                    StudInfo si = StudInfo.GetStudInfoFromElement(stud);

                    if (si != null)
                    {
                        FramingHost frameHost = si.GetFrameHost(doc);
                        TotalFrame frame = stud.GetFrameFromStud(null);

                        // The host's runtime type must equal one of the valid types exactly, since
                        // a GetType() comparison does not match subclasses.
                        if (frameHost != null && frame != null && frameHostTypes.Any(x => frameHost.DirectFrameHost.GetType() == x))
                        {                           
                            // One WallAndFrames is created per direct host Id, so studs sharing a
                            // host add their frames to the same entry.
                            if (!frameHosts.Any(x => x != null && x.FrameHost.DirectFrameHost.Id == frameHost.DirectFrameHost.Id))
                            {
                                frameHosts.Add(new WallAndFrames(frameHost));
                            }

                            if (!fixedWallHost)
                            {
                                // The stud's own frame is added to the entry for its host.
                                frameHosts.First(x => x.FrameHost.DirectFrameHost.Id == frameHost.DirectFrameHost.Id).AddFrame(frame);
                            }
                            else
                            {
                                frameHosts.First(x => x.FrameHost.ParentHost.Id == frameHost.DirectFrameHost.Id).Frames = frameHost.GetTotalFramesFromElement();
                            }
                        }
                    }
                }

                foreach (WallAndFrames wf in frameHosts)
                {
                    // Hosts that ended with no frames are skipped during flattening.
                    if (wf != null && wf.Frames != null && wf.Frames.Count > 0)
                    {
                        ret.AddRange(wf.Frames);
                    }
                }
            }
            catch (Exception ex)
            {

            }           

            return ret;
        }
    }
}
