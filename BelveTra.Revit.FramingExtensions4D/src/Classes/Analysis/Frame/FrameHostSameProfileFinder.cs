/*
 * Finds framed hosts whose profile matches a chosen host, then selects them or returns them.
 * FindWithSameProfile prompts for one host and hands it to GetSimmilarHosts, which runs
 * GetIdenticalHosts. GetIdenticalHosts builds the candidate list through GetSameCategoryElements,
 * which applies the category, model-group and same-type rules. It then compares each candidate's
 * profile data with the input under the given options and writes a shared sort mark on every
 * match. SViewsFindWithSameProfile takes a separate path: it matches precomputed number lists per
 * element id instead of comparing profiles. Global settings about model groups decide which
 * elements become candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame.ProfileComparison;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Frame.Layers;
using BelveTra.Utilities;
using Ac.ProgressBar;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Analysis.Frame
{
    public class FrameHostSameProfileFinder
    {
        public FrameHostSameProfileFinder()
        {
        }

        /// <summary>
        /// Returns Succeeded whether or not a host was picked; when the prompt yields null, nothing
        /// is selected.
        /// </summary>
        public static Autodesk.Revit.UI.Result FindWithSameProfile(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            HostObject inputhost = FramedHostObjectSelectionManager.PrompToSelectHostObject(uiDoc);
            if (inputhost != null)
            {
                List<Element> sls = GetSimmilarHosts(uiDoc, new FramingHost(inputhost), FrameHostComaringOptions.GetFindIdenticalOptions());
                BelveTra.ElementUtils.SelectionUtils.SelectElements(uiDoc, sls, true);
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Returns the element for the given id plus every other element whose number list in
        /// hostsGeometry matches it entry by entry, in the dictionary's enumeration order. For
        /// example, with A:[1,2], B:[1,2], C:[1] and id A, the result is A and B, because C fails
        /// the length check.
        /// </summary>
        public static List<Element> SViewsFindWithSameProfile(UIDocument uiDoc, ElementId elIdForSimilars, List<Element> mySameCategoryElements, Dictionary<ElementId, List<double>> hostsGeometry)
        {
            GLOBAL_STATE.FRAME_HOST_TYPE = FrameHostType.Invalid;
            List<Element> lst_FH = new List<Element>();
            ICollection<ElementId> cs = new List<ElementId>();
            if (elIdForSimilars != null)
            {
                cs.Add(elIdForSimilars);
            }
            // A null id is never added to the list and is not looked up; when the id is null
            // or missing from the map the result is empty.
            if (elIdForSimilars != null && hostsGeometry.ContainsKey(elIdForSimilars))
            {
                List<double> _elLines = hostsGeometry[elIdForSimilars];
                foreach (KeyValuePair<ElementId, List<double>> item in hostsGeometry)
                {
                    if (elIdForSimilars != item.Key)
                    {
                        Boolean isEqLines = CheckIfElementsAreEqual(_elLines, item.Value);
                        if (isEqLines)
                        {
                            lst_FH.Add(uiDoc.Document.GetElement(item.Key));
                        }
                    }
                    else
                    {
                        // The chosen id itself is added without any comparison.
                        lst_FH.Add(uiDoc.Document.GetElement(item.Key));
                    }
                }
            }
            return lst_FH;
        }

        /// <summary>
        /// Lists of different lengths never match; otherwise each pair at the same index must pass
        /// IsDoublesEqual, so two empty lists count as equal.
        /// </summary>
        private static Boolean CheckIfElementsAreEqual(List<Double> eLines, List<Double> e2ndLines)
        {
            if (eLines.Count != e2ndLines.Count)
                return false;

            for (int i = 0; i < e2ndLines.Count; i++)
            {
                if (!eLines[i].IsDoublesEqual(e2ndLines[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps each match to its parent host or main element, so callers get those elements rather
        /// than the direct frame hosts held in the comparison data.
        /// </summary>
        public static List<Element> GetSimmilarHosts(UIDocument uiDoc, FramingHost host, FrameHostComaringOptions options, List<Element> mySameCategoryElements = null)
        {
            List<ProfileComparerData> fh = GetIdenticalHosts(uiDoc, host, options, mySameCategoryElements);
            return fh.Select(x => x.Host.GetParentHostOrMainElement()).Cast<Element>().ToList();
        }

        /// <summary>
        /// Compares every candidate with the input host and returns the matches, showing a progress
        /// bar during the loop. A supplied mySameCategoryElements list replaces the category
        /// lookup. An exception inside the loop or while marking discards all matches; one thrown
        /// while building the input data is swallowed, and the result is also an empty list.
        /// </summary>
        public static List<ProfileComparerData> GetIdenticalHosts(UIDocument uiDoc, FramingHost host, FrameHostComaringOptions options, List<Element> mySameCategoryElements = null)
        {
            List<ProfileComparerData> fh = new List<ProfileComparerData>();
            try
            {
                ProfileComparerData inputHostData = new ProfileComparerData(host);
                Ac.ProgressBar.Progress.Show("Comparing..", true);
                try
                {
                    int progCoutner = 1;

                    List<Element> elementsToCompare = mySameCategoryElements ?? GetSameCategoryElements(uiDoc, inputHostData);

                    foreach (var el in elementsToCompare)
                    {
                        Ac.ProgressBar.Progress.SetStatus($"{progCoutner++} / {elementsToCompare.Count}");
                        var elpdc = new ProfileComparerData(new FramingHost(el));
                        if (ProfileComparer.IsProfilesEqual(inputHostData, elpdc, options))
                        {
                            fh.Add(elpdc);
                        }
                    }
                    // The reference host is the match with the lowest middle-point Z, with Z taken
                    // as 0 when there is no location; ties go to the smaller integer id. Hosts at
                    // Z 3.0 and 0.0 pick the 0.0 one, and two at equal Z with ids 120 and 85 pick
                    // 85.
                    var minLevelHost = fh.OrderBy(x => x.Host.GetParentHostOrMainElement().GelLocationMiddlePoint()?.Z ?? 0).ThenBy(x => x.Host.GetParentHostOrMainElement().Id.IntegerValue).FirstOrDefault();
                    var minIdElementMark = minLevelHost.Host.DirectFrameHost.GetMark();
                    // Every match, the reference included, gets the reference host's mark written
                    // to its FMid SortMark parameter, so this comparison also changes the model.
                    fh.ForEach(x => x.Host.DirectFrameHost.SetParameterValue("FMid SortMark", minIdElementMark));
                }
                catch
                {
                    fh = new List<ProfileComparerData>();
                }
                finally
                {
                    // Hide runs in finally, so the bar closes after both a normal run and a caught
                    // exception.
                    if (Ac.ProgressBar.Progress.IsShown)
                    {
                        Ac.ProgressBar.Progress.Hide(true);
                    }
                }
            }
            catch
            {
            }
            return fh;
        }

        /// <summary>
        /// Narrows the candidates to elements whose type id equals that of the input's parent host,
        /// or of its direct frame host when there is no parent.
        /// </summary>
        public static List<Element> GetSameCategoryElements(UIDocument uiDoc, ProfileComparerData inputHostData)
        {
            List<Element> fh = new List<Element>();
            try
            {
                fh = GetSameCategoryElementss(uiDoc, inputHostData);
                ElementId ehtypeId = (inputHostData.Host.ParentHost ?? inputHostData.Host.DirectFrameHost).GetTypeId();
                fh.RemoveAll(x => x.GetTypeId() != ehtypeId);
            }
            catch
            {
            }
            return fh;
        }

        /// <summary>
        /// Chooses candidates by the group settings. The condition reduces to: the input is in a
        /// group and at least one of AllHostAreUniqueInGroup,
        /// ModelGroupInstanceAffectFrameHostIdentity or ModelGroupTypeAffectFrameHostIdentity is
        /// set. The flags are then tried in that order, and the first one that is set decides.
        /// </summary>
        private static List<Element> GetSameCategoryElementss(UIDocument uiDoc, ProfileComparerData inputHostData)
        {
            // Starts with only the input element, which stays the result only when
            // AllHostAreUniqueInGroup applies.
            List<Element> fh = new List<Element> { inputHostData.Host.ParentHost ?? inputHostData.Host.DirectFrameHost };
            try
            {
                if (inputHostData.IsInGroup() && (!(!GLOBAL_SETTINGS.AllHostAreUniqueInGroup && !GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity) || GLOBAL_SETTINGS.ModelGroupTypeAffectFrameHostIdentity))
                {
                    if (GLOBAL_SETTINGS.AllHostAreUniqueInGroup)
                    {
                        return fh;
                    }

                    if (GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity)
                    {
                        var group = CollectorUtils.GetElement(inputHostData.Host.Document, inputHostData.Host.ParentHost.GroupId) as Group;
                        // Candidates are the members of this one group instance that share the
                        // parent host's category.
                        fh = group.GetGroupElements().Where(x => x.Category != null && x.Category.Id == inputHostData.Host.ParentHost.Category.Id).ToList();
                        return fh;
                    }

                    if (GLOBAL_SETTINGS.ModelGroupTypeAffectFrameHostIdentity)
                    {
                        var group = CollectorUtils.GetElement(inputHostData.Host.Document, inputHostData.Host.ParentHost.GroupId) as Group;
                        // Candidates come from every instance of the group's type, so matching
                        // hosts in copies of the group are included.
                        fh = group.GroupType.Groups.GetGroupsElements().Where(x => x.Category != null && x.Category.Id == inputHostData.Host.ParentHost.Category.Id).ToList();
                        return fh;
                    }
                }
                else
                {
                    // Outside a group, or with all three flags off, every element of the host's
                    // category in the document is a candidate. When any flag is set, grouped
                    // elements are then dropped, so grouped hosts enter only through the group
                    // branch.
                    fh = CollectorUtils.GetElementsOfCategory(uiDoc.Document, (inputHostData.Host.ParentHost ?? inputHostData.Host.DirectFrameHost).Category, null).ToList();
                    if (!(!GLOBAL_SETTINGS.AllHostAreUniqueInGroup && !GLOBAL_SETTINGS.ModelGroupInstanceAffectFrameHostIdentity) || GLOBAL_SETTINGS.ModelGroupTypeAffectFrameHostIdentity)
                    {
                        fh.RemoveAll(x => x.GroupId != ElementId.InvalidElementId);
                    }
                }
            }
            catch
            {
            }
            return fh;
        }
    }
}
