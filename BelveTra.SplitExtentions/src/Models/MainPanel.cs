/*
 * Extends Panel into a panel that owns a list of side panels and can rebuild its own outline from
 * theirs. CreateFromProfile turns each non-empty side of a ProfileByVectors into Region layout
 * curves tagged with the host GUID, face GUID, the new panel's GUID and the matching FrameSide.
 * The read-only aggregates gather layout curves and created element GUIDs from the side panels on
 * each access. ReplaceLayoutCurvesBySidePanels swaps each profile curve that side-panel Region
 * curves lie on for those curves and reports the replaced UIDs to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Utilities;
using BelveTra.Geometry;
using System.Xml.Serialization;
using BelveTra.ElementUtils;

namespace BelveTra.SplitExtentions.Models
{
    public class MainPanel : Panel
    {
        /// <summary>
        /// for internal purposes
        /// </summary>
        [XmlIgnore]
        public bool RecreatePanels { get; set; }

        /// <summary>
        /// Has no [XmlIgnore], so XmlSerializer writes it with the panel, while the ignored members
        /// are derived or rebuilt at runtime.
        /// </summary>
        public Persistance.HostLayoutSplitSettings AppliedSettings { get; set; }

        private List<SidePanel> _sidePanels = new List<SidePanel>();
        /// <summary>
        /// The setter can replace the list with null; AllPanelCurves and AllCreatedPanelsGuids both
        /// return an empty list in that case.
        /// </summary>
        public List<SidePanel> SidePanels { get => _sidePanels; set => _sidePanels = value; }
        [XmlIgnore]
        public List<LayoutCurve> AllPanelCurves
        {
            get
            {
                // A new list on every access: non-null side panels add their curves in order, and
                // a curve held by more than one side panel appears more than once.
                List<LayoutCurve> lcs = new List<LayoutCurve>();
                if (!CollectionUtils.IsNullOrEmptyIList(_sidePanels))
                {
                    foreach (var sidePanel in _sidePanels)
                    {
                        if (sidePanel != null)
                        {
                            lcs.AddRange(sidePanel.AllPanelLayoutCurves);
                        }
                    }
                }
                return lcs;
            }
        }

        /// <summary>
        /// Set by CreateFromProfile to the source profile whether or not it was converted; since
        /// XmlSerializer ignores it, it is null after a panel is read back from XML.
        /// </summary>
        [XmlIgnore]
        public ProfileByVectors PanelProfileCurvesModel { get; set; }
        [XmlIgnore]
        public List<string> AllCreatedPanelsGuids
        {
            get
            {
                List<string> guids = new List<string>();
                if (!CollectionUtils.IsNullOrEmptyIList(SidePanels))
                {
                    // Any exception, such as a null entry in SidePanels reaching the lambda, is
                    // swallowed before AddRange runs, so the result is then empty.
                    try
                    {
                        List<string> createdElementGuids = SidePanels
                                            .FindAll(x => !string.IsNullOrWhiteSpace(x.CreatedElementGUID))
                                            .Select(x => x.CreatedElementGUID)
                                            .ToList();
                        if (!CollectionUtils.IsNullOrEmptyIList(createdElementGuids))
                        {
                            guids.AddRange(createdElementGuids);
                        }
                    }
                    catch { }
                }
                return guids;
            }
        }

        public MainPanel()
        {
        }

        public bool ContainsAnyCreatedPanel(Document doc)
        {
            // True when at least one recorded GUID still resolves to an element in doc; Any stops
            // at the first match, and no recorded GUIDs gives false.
            return !CollectionUtils.IsNullOrEmptyIList(AllCreatedPanelsGuids) && AllCreatedPanelsGuids.Any(x => ElementUtils.CollectorUtils.GetElement(doc, x) != null);
        }

        /// <summary>
        /// panelProfile must be non-null: it is stored unconditionally and its sides are read when
        /// convertToLayoutCurves is true. With false, the layout profile is left as constructed and
        /// only PanelProfileCurvesModel carries the geometry.
        /// </summary>
        public static MainPanel CreateFromProfile(Document doc, FaceInfo faceInfo, string hostGuid, string faceGuid, ProfileByVectors panelProfile, bool convertToLayoutCurves = true)
        {
            MainPanel mp = new MainPanel();
            // mp.GUID already exists from the Panel constructor, so the converted curves below can
            // record it as their main panel.
            mp.HostGUID = hostGuid;
            mp.HostSideGUID = faceGuid;
            if(convertToLayoutCurves)
            {
                if (!CollectionUtils.IsNullOrEmptyIList(panelProfile.BottomSide))
                {
                    mp.LayoutProfile.BottomCurves.AddRange(LayoutCurve.ConverCurvesToLocationCurves(doc, faceInfo, panelProfile.BottomSide, LayoutCurveType.Region, hostGuid, faceGuid, mp.GUID, null, FrameSide.Bottom));
                }
                if(!CollectionUtils.IsNullOrEmptyIList(panelProfile.TopSide))
                {
                    mp.LayoutProfile.TopCurves.AddRange(LayoutCurve.ConverCurvesToLocationCurves(doc, faceInfo, panelProfile.TopSide, LayoutCurveType.Region, hostGuid, faceGuid, mp.GUID, null, FrameSide.Top));
                }
                if (!CollectionUtils.IsNullOrEmptyIList(panelProfile.LeftSide))
                {
                    mp.LayoutProfile.LeftSideCurves.AddRange(LayoutCurve.ConverCurvesToLocationCurves(doc, faceInfo, panelProfile.LeftSide, LayoutCurveType.Region, hostGuid, faceGuid, mp.GUID, null, FrameSide.Left));
                }
                if (!CollectionUtils.IsNullOrEmptyIList(panelProfile.RightSide))
                {
                    mp.LayoutProfile.RightSideCurves.AddRange(LayoutCurve.ConverCurvesToLocationCurves(doc, faceInfo, panelProfile.RightSide, LayoutCurveType.Region, hostGuid, faceGuid, mp.GUID, null, FrameSide.Right));
                }
            }
            
            mp.PanelProfileCurvesModel = panelProfile;
            return mp;
        }

        /// <summary>
        /// Replace Layout Curves for this Main Panel from Side Panels LCs
        /// </summary>
        /// <param name="sidePanels"></param>
        /// <param name="replaceCurves">For internal purposes receives the UIDs of the replaced curves</param>
        internal void ReplaceLayoutCurvesBySidePanels(List<SidePanel> sidePanels, ref List<string> replaceCurves)
        {
            // Candidates are every side panel's curves with only Region curves kept; sidePanels
            // and each of its entries must be non-null.
            List<LayoutCurve> layoutCurves = new List<LayoutCurve>();
            sidePanels.ForEach(sp=>layoutCurves.AddRange(sp.AllPanelLayoutCurves));
            layoutCurves.RemoveAll(lc => lc.CurveType != LayoutCurveType.Region);
            // One list shared by all four sides, so a UID replaced on more than one side is
            // reported once.
            List<string> replacedSidePanelLayoutCurves = new List<string>();

            // Each side is rewritten with its replacement list; an empty or null side is left as
            // it is.
            if (!CollectionUtils.IsNullOrEmptyIList(LayoutProfile.BottomCurves))
            {
                LayoutProfile.BottomCurves = ReplaceLayoutCurvesBySidePanels(LayoutProfile.BottomCurves, layoutCurves, ref replacedSidePanelLayoutCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LayoutProfile.TopCurves))
            {
                LayoutProfile.TopCurves = ReplaceLayoutCurvesBySidePanels(LayoutProfile.TopCurves, layoutCurves, ref replacedSidePanelLayoutCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LayoutProfile.LeftSideCurves))
            {
                LayoutProfile.LeftSideCurves = ReplaceLayoutCurvesBySidePanels(LayoutProfile.LeftSideCurves, layoutCurves, ref replacedSidePanelLayoutCurves);
            }
            if (!CollectionUtils.IsNullOrEmptyIList(LayoutProfile.RightSideCurves))
            {
                LayoutProfile.RightSideCurves = ReplaceLayoutCurvesBySidePanels(LayoutProfile.RightSideCurves, layoutCurves, ref replacedSidePanelLayoutCurves);
            }

            // Whatever the caller passed in is discarded; the ref argument receives only the UIDs
            // collected here.
            replaceCurves = replacedSidePanelLayoutCurves;
        }

        /// <summary>
        /// Builds the new list for one side: each curve is either kept or substituted, at its own
        /// position, by all candidates that IsOnCurve matches against it within 0.001, so the
        /// side's curve order is kept.
        /// </summary>
        private List<LayoutCurve> ReplaceLayoutCurvesBySidePanels(List<LayoutCurve> sideCurves, List<LayoutCurve> curves, ref List<string> replacedSidePanelLayoutCurves)
        {
            List<LayoutCurve> resultCurves = new List<LayoutCurve>();

            List<string> replacedSideLayoutCurves = new List<string>();

            List<string> mainPanelForDelete = new List<string>();

            foreach (var lc in sideCurves)
            {
                // Example: if two side-panel curves each match one bottom curve, that single entry
                // becomes two in the result, in the order FindAll returns them.
                List<LayoutCurve> pls = curves.FindAll(c => CurveUtils.IsOnCurve(c.ModelCurveCurve, lc.ModelCurveCurve, 0.001));
                if (!CollectionUtils.IsNullOrEmptyIList(pls))
                {
                    // All is true for an empty MainPanelGuids list too, so the model curve is
                    // deleted when no other main panel references it; otherwise only this panel's
                    // GUID is removed and the shared curve stays in the document.
                    if (lc.MainPanelGuids.All(x => x == GUID))
                    {
                        DocumentUtils.DeleteElement(lc.ModelCurve);
                        mainPanelForDelete.Add(lc.UID);
                    }
                    else
                    {
                        lc.MainPanelGuids.RemoveAll(x => x == this.GUID);
                    }

                    replacedSideLayoutCurves.Add(lc.UID);
                    resultCurves.AddRange(pls);
                }
                else
                {
                    resultCurves.Add(lc);
                }
            }

            // Filters by UID, so any result entry carrying a replaced curve's UID is dropped as
            // well.
            if(!CollectionUtils.IsNullOrEmptyIList(replacedSideLayoutCurves))
            {
                //Remove Curves snajed to Side Panels and replace it by Side Panel Curve
                resultCurves.RemoveAll(lc => replacedSideLayoutCurves.Any(x => x == lc.UID));
            }

            if (!CollectionUtils.IsNullOrEmptyIList(replacedSideLayoutCurves))
            {
                foreach (var uid in replacedSideLayoutCurves)
                {
                    // Merges into the caller's list while skipping UIDs already there, so it holds
                    // no duplicates across sides.
                    if (!replacedSidePanelLayoutCurves.Any(x => x == uid))
                    {
                        replacedSidePanelLayoutCurves.Add(uid);
                    }
                }
            }

            return resultCurves;
        }
    }
}
