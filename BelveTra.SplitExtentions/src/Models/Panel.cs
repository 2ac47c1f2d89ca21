/*
 * Holds a panel's identity GUIDs as XML attributes and a LayoutProfile of layout curves, each
 * carrying a UID, a document model curve and the GUIDs of the panels that use it. Most members
 * forward to the profile and do nothing when it is null. When the panel is restored from a cache
 * rather than recalculated, FillLayoutCurves must run so each curve's ModelCurve is looked up
 * again by UID. The remaining methods then delete unshared curves, tag curves by matching
 * geometry, and add external curves that connect at both ends.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;
using BelveTra.SplitExtentions.Enums;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelveTra.SplitExtentions.Models
{
    public class Panel
    {
        /// <summary>
        /// Given a fresh value by the constructor; XmlSerializer sets it afterwards from the stored
        /// attribute, so identity survives a save and reload.
        /// </summary>
        [XmlAttribute]
        public string GUID { get; set; } 
        [XmlAttribute]
        public string HostGUID { get; set; } 
        [XmlAttribute]
        public string HostSideGUID { get; set; } 
        [XmlAttribute]
        public LayerType Layer { get; set; }

        public LayoutVectorsS HostFaceVectors { get; set; }

        /// <summary>
        /// Starts as an empty profile; the setter accepts null, which the null-checked members
        /// handle, while the three pass-through getters below do not check.
        /// </summary>
        protected LayoutProfile _layoutProfile = new LayoutProfile();
        public LayoutProfile LayoutProfile { get => _layoutProfile; set => _layoutProfile = value; }
        [XmlIgnore]
        public List<Curve> LayoutProfileCurves
        {
            get
            {
                // Returns null, not an empty list, when the profile is missing or has no curves;
                // entries without curve geometry are skipped, so the list can also come back
                // empty.
                if (_layoutProfile != null && !CollectionUtils.IsNullOrEmptyIList(_layoutProfile.AllCurves))
                {
                    return _layoutProfile.AllCurves.Where(x => x != null && x.ModelCurveCurve != null).Select(x => x.ModelCurveCurve).ToList();
                }
                return null;
            }
        }
        [XmlIgnore]
        public List<Curve> LayoutContourCurves
        {
            get
            {
                if (_layoutProfile != null && !CollectionUtils.IsNullOrEmptyIList(_layoutProfile.ContourCurves))
                {
                    return _layoutProfile.ContourCurves.Where(x => x != null && x.ModelCurveCurve != null).Select(x => x.ModelCurveCurve).ToList();
                }
                return null;
            }
        }
        [XmlIgnore]
        public List<LayoutCurve> AllContourLayoutCurves
        {
            get
            {
                return _layoutProfile.ContourCurves;
            }
        }
        [XmlIgnore]
        public List<LayoutCurve> AllPanelLayoutCurves
        {
            get
            {
                // This is the list that SetSplitByType, AddExternalLayoutCurves and MainPanel's
                // side-panel searches go through.
                return _layoutProfile.AllCurves;
            }
        }

        [XmlIgnore]
        public List<LayoutCurve> AllInnerLoopCurves
        {
            get
            {
                return _layoutProfile.AllInnerLoopCurves;
            }
        }

        public Panel() 
        {
            GUID = Guid.NewGuid().ToString();
            Layer = LayerType.Undefined;
        }

        /// <summary>
        /// Fill Layout Curves fields by Model Curves from doc
        /// </summary>
        /// <param name="doc"></param>
        /// <remarks>Need to call when Main model is getting from cache or something except re-calcualting</remarks>
        public void FillLayoutCurves(Document doc)
        {
            if (LayoutProfile != null && !CollectionUtils.IsNullOrEmptyIList(LayoutProfile.AllCurves))
            {
                // Overwrites ModelCurve for every curve by UID lookup; each entry must be
                // non-null, as its UID is read unchecked.
                foreach (var lc in LayoutProfile.AllCurves)
                {
                    lc.ModelCurve = ElementUtils.CollectorUtils.GetElement(doc, lc.UID);
                }
            }
        }

        public void AddLayoutCurvesFromProfile(LayoutProfile profileToAdd)
        {
            _layoutProfile.AddLayoutCurvesFromProfile(profileToAdd);
        }

        /// <summary>
        /// Delete model curves that no need
        /// </summary>
        /// <remarks>Fully Internal usage</remarks>
        public List<string> DeleteProfileRedundantCurves()
        {
            // Collects and returns the UIDs of the curves whose model curves were deleted.
            List<string> deledCurvesGuids = new List<string>();

            //foreach curve of the profile
            foreach (var lc in LayoutProfile.AllCurves)
            {
                try
                {
                    if (lc != null && lc.ModelCurve != null)
                    {
                        //then if there is no other panels from any side on this curve
                        if (lc.SidePanelGuids.All(x => x == GUID))
                        {
                            DocumentUtils.DeleteElement(lc.ModelCurve);
                            deledCurvesGuids.Add(lc.UID);
                            // The curve's data leaves the profile by UID and its ModelCurve is
                            // cleared; an exception at any step is swallowed and the loop moves to
                            // the next curve.
                            RemoveCurvesInAllByUIDs(lc.UID);
                            lc.ModelCurve = null;
                        }            
                    }
                }
                catch
                {
                }
            }

            return deledCurvesGuids;
        }

        public void RemoveAllInvalidLAyoutCurves()
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.RemoveAllInvalidLayoutCurves();
            }
        }

        /// <summary>
        /// Set Split type for layout curves by new LayoutSplitPoint data
        /// </summary>
        /// <param name="layoutPoints"></param>
        public void SetSplitByType(List<LayoutSplitPoint> layoutPoints)
        {
            //First need to find all layoutcurves that we need to manage
            if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
            {
                foreach (var lp in layoutPoints)
                {
                    // Matches by geometry, not UID: the first profile curve equal to lp.L in
                    // either direction within 0.0001 gets the point's SplitBy. Example: an L
                    // running end to start along a profile curve still matches it; a point with no
                    // match is ignored.
                    LayoutCurve lc = AllPanelLayoutCurves.Find(x => CurveUtils.IsCurvesEqualAnyDirection(x.ModelCurveCurve, lp.L, 0.0001));
                    if (lc != null)
                    {
                        lc.SplitType = lp.SplitBy;
                    }
                }
            }
        }

        /// <summary>
        /// Remove curve's data from Location Curves
        /// </summary>
        /// <param name="uids"></param>
        public void RemoveCurvesInAllByUIDs(string uids)
        {
            RemoveCurvesInAllByUIDs(new List<string>() { uids });
        }
        /// <summary>
        /// Remove curve's data from Location Curves
        /// </summary>
        /// <param name="uids"></param>
        public void RemoveCurvesInAllByUIDs(List<string> uids)
        {
            try
            {
                // The pre-check skips the profile call when no curve carries any listed UID; any
                // exception, including one from a null uids list, is swallowed.
                if (_layoutProfile != null && _layoutProfile.AllCurves.Any(x => uids.Any(u => u == x.UID)))
                {
                    _layoutProfile.RemoveLayoutCurvesInAllByUIDs(uids);
                }
            }
            catch { }
        }

        internal void ReplaceLocationCurve(string uniqueId, LayoutCurve lC)
        {
            // The replace, add and clean members from here on forward to LayoutProfile; those that
            // test the backing field do nothing when it is null.
            this.LayoutProfile.ReplaceLocationCurve(uniqueId, lC);
        }

        public void ReplaceLayoutCurves(List<string> uidsForRemove, LayoutCurve newLayoutCurve)
        {
            this.LayoutProfile.ReplaceLayoutCurves(uidsForRemove, newLayoutCurve);
        }

        public void AddLocationCurve(LayoutCurve newLayoutCurve)
        {
            this.LayoutProfile.AddLocationCurve(newLayoutCurve);
        }

        public void ReplaceAllLayoutCurvesFromSidePanelGuid(string sidePanelGuid, string sidePanelGuidNew)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.ReplaceAllLayoutCurvesSidePanelGuid(sidePanelGuid, sidePanelGuidNew);
            }
        }

        public void ReplaceAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid, string mainPanelGuidNew)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.ReplaceAllLayoutCurvesMainPanelGuid(mainPanelGuid, mainPanelGuidNew);
            }
        }

        public void CleanAllLayoutCurvesFromSidePanelGuid(string sidePanelGuid)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.CleanAllLayoutCurvesFromSidePanelGuid(sidePanelGuid);
            }
        }

        public void CleanAllLayoutCurvesFromHostSideGuid(string hostSideGuid)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.CleanAllLayoutCurvesFromHostSideGuid(hostSideGuid);
            }
        }

        public void CleanAllLayoutCurvesFromMainPanelGuid(string mainPanelGuid)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.CleanAllLayoutCurvesFromMainPanelGuid(mainPanelGuid);
            }
        }

        public void CleanALayoutCurveFromMainPanelGuid(List<string> curvesGUIDS, string mainPanelGUID)
        {
            if (_layoutProfile != null)
            {
                _layoutProfile.CleanALayoutCurveFromMainPanelGuid(curvesGUIDS, mainPanelGUID);
            }
        }

        /// <summary>
        /// Adds an external curve only when no profile curve equals it in either direction within
        /// 0.0001 and CurveUtils.GetConnectedCurveOnEndPoint finds profile curves at both of its
        /// ends. Example: a curve whose start meets the outline but whose end is free is skipped.
        /// </summary>
        public void AddExternalLayoutCurves(List<LayoutCurve> externalCurves)
        {
            // The try covers the whole loop, so an exception stops it and keeps the curves added
            // before it.
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(externalCurves))
                {
                    // Taken once before the loop, so a curve added in this call is not a
                    // connection candidate for later external curves.
                    List<Curve> lcCurves = this.LayoutProfile.AllCurves.Where(x => x != null && x.ModelCurveCurve != null).Select(x => x.ModelCurveCurve).ToList();
                    foreach (var lc in externalCurves)
                    {
                        if (this.LayoutProfile.AllCurves.All(x => !CurveUtils.IsCurvesEqualAnyDirection(lc.ModelCurveCurve, x.ModelCurveCurve, 0.0001)))
                        {
                            // End indices 0 and 1 give the start and end points; each needs at
                            // least one connected curve.
                            List<Curve> connectedCurves0 = CurveUtils.GetConnectedCurveOnEndPoint(lcCurves, lc.ModelCurveCurve, CurveUtils.GetEndPoint(lc.ModelCurveCurve, 0));
                            List<Curve> connectedCurves1 = CurveUtils.GetConnectedCurveOnEndPoint(lcCurves, lc.ModelCurveCurve, CurveUtils.GetEndPoint(lc.ModelCurveCurve, 1));

                            if(connectedCurves0 != null && connectedCurves0.Count > 0 && connectedCurves1 != null && connectedCurves1.Count > 0)
                            {
                                AddLocationCurve(lc);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
