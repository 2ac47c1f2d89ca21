/*
 * Holds one side of a host: its main panels (each owning side panels), the split settings applied
 * to it, and its LRV/BTV vectors, with XML attributes for serialization. Read-only views flatten
 * the panel tree into fresh lists of side panels, layout curves and created element GUIDs. Most
 * edit methods send the same call to every main panel and then to every side panel. GetActualLRV
 * and GetActualBTV pick vectors by split orientation. GetAdjacentSidePanel orders side panels
 * along that direction to find neighbours, and IsFirst and IsLast reuse it.
 */
using BelveTra.Utilities;
using System;
using System.Collections.Generic;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.SplitExtentions.Enums;
using System.Xml.Serialization;
using BelveTra.SplitExtentions.Persistance;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry;

namespace BelveTra.SplitExtentions.Models
{
    public class HostSide
    {
        [XmlAttribute]
        public string Guid { get; set; }
        [XmlAttribute]
        public string HostGuid { get; set; }


        private LayerType _layer = LayerType.Kein;
        [XmlAttribute]
        public LayerType Layer
        {
            get
            {
                return _layer;
            }
            set
            {
                _layer = value;
            }
        }

        private HostLayoutSplitSettings _appliedSettings;

        /// <summary>
        /// None here means the split type is not decided yet; the SplitBy getter replaces it on
        /// first read.
        /// </summary>
        private SplitType _splitBy = SplitType.None;
        /// <summary>
        /// When the stored value is None, the getter derives it and stores it. Later reads return
        /// that stored value even if the settings or panels change. DefieSplitBy never returns
        /// None, so this runs at most once unless None is assigned again. XML serialization reads
        /// the getter, so serializing can trigger the derivation too.
        /// </summary>
        [XmlAttribute]
        public SplitType SplitBy
        {
            get
            {
                if (_splitBy == SplitType.None)
                    _splitBy = DefieSplitBy();
                return _splitBy;
            }
            set
            {
                _splitBy = value;
            }
        }

        /// <summary>
        /// Returns Regions when any of the four MainSplit flags is set, or when there is exactly
        /// one side panel; otherwise Panels. Example: all flags false with two side panels gives
        /// Panels, and with one side panel gives Regions. AppliedSettings and its MainSplit are
        /// dereferenced without checks, so both must be set.
        /// </summary>
        private SplitType DefieSplitBy()
        {
            var ret = SplitType.Panels;
            if ((AppliedSettings.MainSplit.SplitByBottomRidges ||
                     AppliedSettings.MainSplit.SplitByTopRidges ||
                     AppliedSettings.MainSplit.SplitByElementsConfig.SplitByOpenings ||
                     AppliedSettings.MainSplit.SplitBySegmentsAdditionally) ||
                     SidePanels.Count == 1)
                ret = SplitType.Regions;
            return ret;
        }

        /// <summary>
        /// Its LRV and BTV are read through GetActualLRV and GetActualBTV, which may swap them by
        /// orientation.
        /// </summary>
        public LayoutVectorsS HostSideVectors { get; set; }

        /// <summary>
        /// Starts empty and is the source of every flattened view. The RemoveAll calls and
        /// ReplaceMainPanel edit it in place.
        /// </summary>
        private List<MainPanel> _mainPanels = new List<MainPanel>();
        public List<MainPanel> MainPanels                                                 
        {
            get
            {
                return _mainPanels;
            }
            set
            {
                _mainPanels = value;
            }
        }

        /// <summary>
        /// Built anew on every read from each non-null main panel's SidePanels, in main panel
        /// order. Removing items from the returned list changes only that copy, but method calls on
        /// its items reach the panels held by the main panels.
        /// </summary>
        [XmlIgnore]
        public List<SidePanel> SidePanels
        {
            get
            {
                List<SidePanel> ret = new List<SidePanel>();
                foreach (MainPanel mp in MainPanels)
                {
                    if (mp != null)
                    {
                        if (!CollectionUtils.IsNullOrEmptyIList(mp.SidePanels))
                            ret.AddRange(mp.SidePanels);
                    }
                }
                return ret;
            }
        }

        public HostLayoutSplitSettings AppliedSettings
        {
            get
            {
                return _appliedSettings;
            }
            set
            {
                _appliedSettings = value;
            }
        }

        /// <summary>
        /// Uses the main panel's own PanelSplit orientation when that panel has AppliedSettings,
        /// otherwise the host side's. Horizontal returns BTV and any other orientation returns LRV,
        /// so with a horizontal split the two host vectors trade roles. Any exception, such as from
        /// a missing setting, falls back to LRV.
        /// </summary>
        public Autodesk.Revit.DB.XYZ GetActualLRV(MainPanel maiPanel)
        {
            try
            {
              
                if (maiPanel?.AppliedSettings is not null)
                {
                    return maiPanel.AppliedSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? HostSideVectors.BTV.GetXYZ() : HostSideVectors.LRV.GetXYZ();
                }
                    return AppliedSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? HostSideVectors.BTV.GetXYZ() : HostSideVectors.LRV.GetXYZ();
            }
            catch (Exception)
            {
                
            }
            return HostSideVectors.LRV.GetXYZ();
        }

        /// <summary>
        /// Mirror of GetActualLRV with the same settings lookup: Horizontal gives LRV and other
        /// orientations give BTV, so the pair yields the two host vectors in one order or the
        /// other.
        /// </summary>
        public Autodesk.Revit.DB.XYZ GetActualBTV(MainPanel maiPanel)
        {
            try
            {
               
                if (maiPanel?.AppliedSettings is not null)
                {
                    return maiPanel.AppliedSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? HostSideVectors.LRV.GetXYZ() : HostSideVectors.BTV.GetXYZ();
                }
                    return AppliedSettings.PanelSplit.SplitOrientation == SplitDirection.Horizontal ? HostSideVectors.LRV.GetXYZ() : HostSideVectors.BTV.GetXYZ();
            }
            catch (Exception)
            {
                
            }
            // Also reached only after a swallowed exception, and it returns BTV.
            return HostSideVectors.BTV.GetXYZ();
        }

        /// <summary>
        /// Concatenates the AllPanelCurves of each non-null main panel into a new list. The list is
        /// empty when there are no main panels.
        /// </summary>
        [XmlIgnore]
        public List<LayoutCurve> AllPanelCurves
        {
            get
            {
                List<LayoutCurve> ret = new List<LayoutCurve>();
                if (!CollectionUtils.IsNullOrEmptyIList(_mainPanels))
                {
                    foreach (MainPanel mp in _mainPanels)
                    {
                        if (mp != null)
                        {
                            ret.AddRange(mp.AllPanelCurves);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Collects the CreatedElementGUID of each side panel whose value is not null or
        /// whitespace, keeping order and duplicates. An exception during the query is swallowed,
        /// and the list is returned empty.
        /// </summary>
        [XmlIgnore]
        public List<string> AllCreatedPanelsGuids
        {
            get
            {
                List<string> ret = new List<string>();
                if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
                {
                    try
                    {
                        var createdElementGuids = SidePanels.FindAll(x => !string.IsNullOrWhiteSpace(x.CreatedElementGUID)).Select(x => x.CreatedElementGUID).ToList();
                        if (!CollectionUtils.IsNullOrEmptyIList(createdElementGuids))
                            ret.AddRange(createdElementGuids);
                    }
                    catch
                    {
                        
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns true as soon as one stored GUID resolves to an element in doc. Returns false
        /// without querying the document when no GUIDs are stored.
        /// </summary>
        public bool ContainsAnyCreatedPanel(Autodesk.Revit.DB.Document doc)
        {
            var ids = AllCreatedPanelsGuids;
            return ids is not null&& !CollectionUtils.IsNullOrEmptyIList(ids) &&
                ids.Any(x=> CollectorUtils.GetElement(doc, x) is not null);
        }

        /// <summary>
        /// Cleans each main panel's LayoutProfile first, then each non-null side panel. Without
        /// main panels there are no side panels either, so nothing runs.
        /// </summary>
        public void RemoveAllInvalidLayoutCurves()
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.ForEach(mp => mp.LayoutProfile.RemoveAllInvalidLayoutCurves());
                if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
                    foreach (SidePanel sp in SidePanels)
                        if (sp != null)
                            sp.RemoveAllInvalidLAyoutCurves();
            }
        }

        /// <summary>
        /// Pattern shared by the edit methods below. Null entries are first dropped from the stored
        /// MainPanels list so the ForEach calls do not meet null. The call then goes to every main
        /// panel and afterwards to every side panel. The side-panel RemoveAll works on the
        /// flattened copy, so it only filters that pass.
        /// </summary>
        public void ReplaceLocationCurve(string uniqueId, LayoutCurve lC)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.ReplaceLocationCurve(uniqueId, lC));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.ReplaceLocationCurve(uniqueId, lC));
            }
        }

        /// <summary>
        /// Same two-stage pass, handing the old and new side panel GUIDs to each panel.
        /// </summary>
        public void ReplaceAllLayoutCurvesFromSideGuid(string sidePanelGuid, string sidePanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.ReplaceAllLayoutCurvesFromSidePanelGuid(sidePanelGuid, sidePanelGuidNew));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.ReplaceAllLayoutCurvesFromSidePanelGuid(sidePanelGuid, sidePanelGuidNew));
            }
        }

        /// <summary>
        /// Same two-stage pass, handing the old and new main panel GUIDs to each panel.
        /// </summary>
        public void ReplaceAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.ReplaceAllLayoutCurvesFromMainPanelGuid(mainPanelGuid, mainPanelGuidNew));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.ReplaceAllLayoutCurvesFromMainPanelGuid(mainPanelGuid, mainPanelGuidNew));
            }
        }

        /// <summary>
        /// Removes the curve with curveUid from every main panel and then every side panel.
        /// </summary>
        public void RemoveLayoutCurveFromAllPanels(string curveUid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.RemoveCurvesInAllByUIDs(curveUid));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.RemoveCurvesInAllByUIDs(curveUid));
            }
        }

        /// <summary>
        /// Same two-stage pass, clearing curves tied to sidePanelGuid.
        /// </summary>
        public void CleanAllLayoutCurvesFromSideGuid(string sidePanelGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.CleanAllLayoutCurvesFromSidePanelGuid(sidePanelGuid));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.CleanAllLayoutCurvesFromSidePanelGuid(sidePanelGuid));
            }
        }

        /// <summary>
        /// Same two-stage pass, clearing curves tied to mainPanelGuid.
        /// </summary>
        public void CleanAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.CleanAllLayoutCurvesFromMainPanelGuid(mainPanelGuid));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.CleanAllLayoutCurvesFromMainPanelGuid(mainPanelGuid));
            }
        }

        /// <summary>
        /// Same two-stage pass, clearing curves tied to hostSideGuid.
        /// </summary>
        public void CleanAllLayoutCurvesFromHostSideGuid(string hostSideGuid)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.CleanAllLayoutCurvesFromHostSideGuid(hostSideGuid));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.CleanAllLayoutCurvesFromHostSideGuid(hostSideGuid));
            }
        }

        /// <summary>
        /// Same two-stage pass, passing the curve GUID list and the main panel GUID together.
        /// </summary>
        public void CleanALayoutCurveFromMainPanelGuid(List<string> curvesGUIDS, string mainPanelGUID)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                MainPanels.RemoveAll(x => x == null);
                MainPanels.ForEach(x => x.CleanALayoutCurveFromMainPanelGuid(curvesGUIDS, mainPanelGUID));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.CleanALayoutCurveFromMainPanelGuid(curvesGUIDS, mainPanelGUID));
            }
        }

        /// <summary>
        /// Wraps the single uid in a one-item list and uses the list overload.
        /// </summary>
        public void RemoveCurvesInAllByUIDs(string uid)
        {
            RemoveCurvesInAllByUIDs(new List<string>() { uid });
        }

        /// <summary>
        /// Passes the whole list to every main panel, then to every side panel. Null entries are
        /// not removed first here.
        /// </summary>
        public void RemoveCurvesInAllByUIDs(List<string> uids)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                foreach (MainPanel mp in MainPanels)
                {
                    mp.RemoveCurvesInAllByUIDs(uids);
                }
            }
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                foreach (SidePanel sp in SidePanels)
                {
                    sp.RemoveCurvesInAllByUIDs(uids);
                }
            }
        }

        /// <summary>
        /// Removes every main panel whose GUID equals uniqueId and appends mp only if at least one
        /// was removed. The replacement therefore moves to the end: [A, B, C] with B replaced
        /// becomes [A, C, B']. When nothing matches, mp is not added.
        /// </summary>
        public void ReplaceMainPanel(string uniqueId, MainPanel mp)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                if (MainPanels.RemoveAll(x => x.GUID == uniqueId) > 0)
                    MainPanels.Add(mp);
            }
        }

        /// <summary>
        /// Works on each main panel's own SidePanels list, not the flattened copy, so the removals
        /// persist. sp is appended to the end of every main panel list that held a matching GUID.
        /// </summary>
        public void ReplaceSidePanel(string uniqueId, SidePanel sp)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(MainPanels))
            {
                foreach (MainPanel mp in MainPanels)
                {
                    if (mp.SidePanels.RemoveAll(x => x.GUID == uniqueId) > 0)
                        mp.SidePanels.Add(sp);
                }
            }
        }

        /// <summary>
        /// Forwards the GUID change to side panels only; main panels are not called.
        /// </summary>
        internal void ReplaceMainPanelGuidInPanels(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
            {
                SidePanels.RemoveAll(x => x == null);
                SidePanels.ForEach(x => x.ReplaceMainPanelGuidInPanels(mainPanelGuid, mainPanelGuidNew));
            }
        }

        /// <summary>
        /// Orders all side panels of the host side, not only those of mainPanel; mainPanel only
        /// chooses the direction through GetActualLRV. Each panel is keyed by its first left-side
        /// curve as a line, with a non-line curve replaced by a bound line through its end points.
        /// Returns the next panel when rightHand is true and the previous one otherwise. Returns
        /// null at either end, for an unknown guid, or after any exception. Example: for the order
        /// [P1, P2, P3], P2 gives P3 to the right and P1 to the left.
        /// </summary>
        public SidePanel GetAdjacentSidePanel(MainPanel mainPanel, string guid, bool rightHand)
        {
            // Thrown before the try, so it is the only error that reaches callers.
            if (string.IsNullOrEmpty(guid))
                throw new ArgumentNullException("guid");
            try
            {
                var comparer = new LineByDirectionComparer(GetActualLRV(mainPanel), null);
                // OrderBy is stable, so panels the comparer ranks as equal keep their flattened
                // order.
                var sortedSidePanels = SidePanels.OrderBy(sp => (Autodesk.Revit.DB.Line)sp.LayoutProfile.LeftSideCurves.Select(c=>
                {
                    if (c.ModelCurveCurve is Autodesk.Revit.DB.Line ln)
                        return ln as Curve;
                    return LineUtils.NewLineBound(CurveUtils.GetEndPoint(c.ModelCurveCurve, 0), CurveUtils.GetEndPoint(c.ModelCurveCurve, 1));
                }
                ).FirstOrDefault(), comparer).ToList();
                var sidePanel = sortedSidePanels.Find(sp => sp.GUID == guid);
                if (sidePanel != null)
                {
                    var index = sortedSidePanels.IndexOf(sidePanel);
                    if (rightHand && index != sortedSidePanels.Count - 1)
                        return sortedSidePanels[index + 1];
                    else if (!rightHand && index != 0)
                        return sortedSidePanels[index - 1];
                }
            }
            catch 
            {

            }
            return null;
        }

        /// <summary>
        /// True when no panel lies to the left. GetAdjacentSidePanel also returns null for an
        /// unknown guid or a failed sort, so those cases report true as well, while an empty guid
        /// throws.
        /// </summary>
        public bool IsFirst(MainPanel mainPanel, string guid)
        {
            var sp = GetAdjacentSidePanel(mainPanel, guid, false);
            return sp == null;
        }

        /// <summary>
        /// Same as IsFirst, looking to the right: P3 in [P1, P2, P3] is last.
        /// </summary>
        public bool IsLast(MainPanel mainPanel, string guid)
        {
            var sp = GetAdjacentSidePanel(mainPanel, guid, true);
            return sp == null;
        }
    }
}
