/*
 * Cuts a host face's profile first into main panels and then into side panels, and records the
 * result on the host split model. SplitByFaceProfile drives the run.
 * SplitByTopBottomProfileConnectionPoints gathers split points from bottom ridges, top ridges and
 * openings, and DivideProfileToMainPanels turns them into main panels through
 * DivideProfileToPanels, which cuts the profile with one plane per point.
 * SplitMainPanelToSidePanels then lays out spaced points with SplitBySegments, stretches each
 * point into a line across the profile with CalculateLayoutPointsIntersectionLines, divides the
 * panel the same way and cuts the pieces again with the host's inner support curves. The methods
 * are static and keep no state of their own; they hand work along by mutating arguments such as
 * LayoutSplitPoint.L and SplitPlane, the settings flags and the panels' properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.DataClasses;
using BelveTra.GeometryAnalyzer.HostModel;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.SplitExtentions.Enums;
using BelveTra.SplitExtentions.Models;
using BelveTra.SplitExtentions.Persistance;
using BelveTra.SplitExtentions.SplitBusinessLogic;
using BelveTra.Utilities;

namespace BelveTra.SplitExtentions.Utilities
{
    /// <summary>
    /// Holds no fields. Callers get results through return values, through ref and out parameters,
    /// and through changes made to the objects they pass in.
    /// </summary>
    public class HostFaceSplitUtils
    {
        /// <summary>
        /// Works in three steps for a face that has not been split yet. It builds main panels, then
        /// either splits each one into side panels or wraps each as a single side panel, and
        /// finally registers every main panel with HostInfoPersistance. A null splitSettings makes
        /// the whole call a no-op.
        /// </summary>
        public static void SplitByFaceProfile(HostSplitM hostSplitM, HostFaceM hostFace, HostLayoutSplitSettings splitSettings, 
            SplitType splitType, bool setRecreatePanels, LayoutSplitOptions splitOptions = null)
        {
            if (splitSettings != null)
            {
                // Proceeds only when no recorded host side carries this face's Guid, so a face
                // already stored is left alone. An empty HostSides list makes All return true, so
                // a fresh host always proceeds.
                if (hostSplitM.HostInfoPersistance.HostSides.All(x => x.Guid != hostFace.Guid))
                {
                    List<MainPanel> mainPanels = null;
                    switch (splitType)
                    {
                        // These three flags are switched off on the caller's own settings object,
                        // not on a copy. With all three off,
                        // SplitByTopBottomProfileConnectionPoints gathers no points and returns
                        // the whole profile as one main panel. The change also lasts beyond this
                        // call and ends up in the duplicate made below.
                        case SplitType.Panels:
                            splitSettings.MainSplit.SplitByBottomRidges = false;
                            splitSettings.MainSplit.SplitByTopRidges = false;
                            splitSettings.MainSplit.SplitByElementsConfig.SplitByOpenings = false;
                            mainPanels = HostFaceSplitUtils.SplitByTopBottomProfileConnectionPoints(
                                hostFace, splitSettings, hostFace.HostFaceProfileByVectors);
                            break;
                        // Regions and any unlisted value split with the flags exactly as the
                        // caller set them.
                        case SplitType.Regions:
                        default:
                            mainPanels = HostFaceSplitUtils.SplitByTopBottomProfileConnectionPoints(
                                hostFace, splitSettings, hostFace.HostFaceProfileByVectors);
                            break;
                    }

                    // A null or empty result skips every later step, including persistence, so
                    // nothing is recorded for the face.
                    if (!CollectionUtils.IsNullOrEmptyIList(mainPanels))
                    {
                        // не отдаем дальше по цепочке splitSettings, так как они могут меняться во времени. отдаем дубликат
                        HostLayoutSplitSettings settingsWithCalculatedDgls = splitSettings.Dupblicate();
                        // Every main panel gets the same duplicate instance.
                        // SplitMainPanelToSidePanels later swaps in a panel-specific copy before
                        // it writes computed spacing into it.
                        mainPanels.ForEach(x => x.AppliedSettings = settingsWithCalculatedDgls);

                        // Panels mode always goes on to split each main panel by segments, since
                        // its main split produced only the one whole-profile panel. The two zeros
                        // are the starting dgl and dgr values.
                        if (splitSettings.MainSplit.SplitBySegmentsAdditionally || splitType == SplitType.Panels)
                        {
                            foreach (MainPanel p in mainPanels)
                            {
                                SplitMainPanelToSidePanels(hostSplitM, hostFace, p,
                                    splitSettings.PanelSplit, splitOptions, 0, 0);
                            }
                        }
                        else if (!CollectionUtils.IsNullOrEmptyIList(mainPanels))
                        {
                            // проверяем, что мы не нарезали страницы. если мейн пэнел достаточно маленький, 
                            // создаем боковую панель и считаем его тоже сайд пэнелом
                            foreach (MainPanel mp in mainPanels)
                            {
                                // No segment split was asked for, so each main panel gets one side
                                // panel covering itself. A null result leaves that panel's
                                // SidePanels untouched.
                                SidePanel sPanel = SidePanel.CreateFromMainPanel(mp,
                                    hostFace.Openings, hostSplitM.DocH.Doc, hostFace.FaceI.R, true);
                                if (sPanel != null)
                                {
                                    mp.SidePanels = new List<SidePanel>() { sPanel };
                                }
                            }
                        }

                        // This flag is set only after all side panels exist, so it applies to the
                        // final state of each panel.
                        mainPanels.ForEach(mp => mp.RecreatePanels = setRecreatePanels);
                        mainPanels.ForEach(x =>
                        {
                            // The null-conditional call means nothing is stored when
                            // HostInfoPersistance is null. Each main panel is added on its own, in
                            // list order.
                            hostSplitM.HostInfoPersistance?.AddSidePanelForHostSide(hostFace, splitType, x, false);
                        });
                    }
                }
            }
        }


        #region profile split
        /// <summary>
        /// Gathers split points from up to three sources, in this order: bottom ridges, top ridges,
        /// then openings. All of them go into one list. A non-empty list divides the profile
        /// vertically into main panels. An empty list turns the whole profile into a single main
        /// panel, and null is returned if even that panel cannot be created.
        /// </summary>
        public static List<MainPanel> SplitByTopBottomProfileConnectionPoints(HostFaceM hostFace, HostLayoutSplitSettings splitSettings, ProfileByVectors profileCurveModel)
        {
            List<LayoutSplitPoint> lps = new List<LayoutSplitPoint>();

            if (splitSettings.MainSplit.SplitByBottomRidges)
            {
                // Points come from where the bottom curves meet one another. All four sides of the
                // profile are passed so the helper can place its split lines.
                List<LayoutSplitPoint> lpsB = LayoutSplitUtils.SplitByBottomSegmentConnectionPoints(
                            hostFace.ParentHostM.DocH.Doc, profileCurveModel.LeftToRightLine,
                            hostFace.FaceVectors, profileCurveModel.Profile.LeftSideCurves, profileCurveModel.Profile.RightSideCurves,
                            profileCurveModel.Profile.BottomCurves, profileCurveModel.Profile.TopCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(lpsB))
                {
                    // Left, right and top curves are gathered here, but not the bottom curves.
                    // These are the curves that CalculatSplitPoint tests against when a shifted
                    // bottom point is recomputed.
                    List<Curve> contourSplitCurves = new List<Curve>();
                    if (!CollectionUtils.IsNullOrEmptyIList(profileCurveModel.Profile.LeftSideCurves))
                    {
                        contourSplitCurves.AddRange(profileCurveModel.Profile.LeftSideCurves);
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(profileCurveModel.Profile.RightSideCurves))
                    {
                        contourSplitCurves.AddRange(profileCurveModel.Profile.RightSideCurves);
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(profileCurveModel.Profile.TopCurves))
                    {
                        contourSplitCurves.AddRange(profileCurveModel.Profile.TopCurves);
                    }

                    // Each bottom point can come back unchanged, replaced by one shifted point, or
                    // replaced by two. If an exception occurs, the original list comes back.
                    lpsB = ProceedBottomLayoutPointsForOffsets(splitSettings, profileCurveModel, lpsB, contourSplitCurves, hostFace.ParentHostM.DocH.Doc);

                    lps.AddRange(lpsB);
                }
            }
            // Top ridge points are added as computed, with no offset step like the one bottom
            // points get.
            if (splitSettings.MainSplit.SplitByTopRidges)
            {
                List<LayoutSplitPoint> lpsT = LayoutSplitUtils.SplitByTopSegmentConnectionPoints(
                    hostFace.ParentHostM.DocH.Doc, profileCurveModel.LeftToRightLine,
                    hostFace.FaceVectors, profileCurveModel.Profile.LeftSideCurves, profileCurveModel.Profile.RightSideCurves,
                    profileCurveModel.Profile.BottomCurves, profileCurveModel.Profile.TopCurves);

                if (!CollectionUtils.IsNullOrEmptyIList(lpsT))
                {
                    lps.AddRange(lpsT);
                }
            }
            // Openings count only when the flag is set and the face has openings.
            // GetProperOpenings then keeps only openings whose category qualifies and which are
            // wide enough.
            if (splitSettings.MainSplit.SplitByElementsConfig.SplitByOpenings && !CollectionUtils.IsNullOrEmptyIList(hostFace.Openings))
            {
                List<HostOpeningWithOffset> properOpenings = GetProperOpenings(hostFace, splitSettings.MainSplit.SplitByElementsConfig);
                if (!CollectionUtils.IsNullOrEmptyIList(properOpenings))
                {
                    // The hit line is taken from hostFace.HostFaceProfileByVectors, not from
                    // profileCurveModel. When the caller is SplitByFaceProfile, both are the same
                    // profile.
                    List<LayoutSplitPoint> lpsO = LayoutSplitUtils.SplitByOpenings(
                        hostFace.ParentHostM.DocH.Doc, hostFace.HostFaceProfileByVectors.LeftToRightLine,
                        hostFace.FaceVectors, properOpenings);
                   
                    if (!CollectionUtils.IsNullOrEmptyIList(lpsO))
                    {
                        // openings get points only on right and left side with vertical lines
                        // so add line to split by
                        foreach (LayoutSplitPoint lsp in lpsO)
                        {
                            // For each opening point, an unbounded line is cast along BottomToTop
                            // and intersected with the full contour loop. Example: on a plain
                            // rectangle 3 m high, a point at x = 2 hits the bottom at (2,0) and
                            // the top at (2,3), and L becomes that segment. If the distinct hits
                            // number more than two, L keeps whatever SplitByOpenings set.
                            if(lsp.P != null)
                            {
                                Line hitLine = LineUtils.NewLineUnbound(lsp.P, hostFace.FaceVectors.BottomToTop);
                                List<XYZ> iPts = IntersectionUtils.GetIntersectionsWithCurves(hostFace.HostFaceProfileByVectors.ContourLoop, hitLine, null);
                                if(!CollectionUtils.IsNullOrEmptyIList(iPts) && iPts.Count > 1)
                                {
                                    // Duplicates can appear when the cast line passes exactly
                                    // through a contour vertex that two adjacent curves both
                                    // report. Deduplicating first lets such a case still count as
                                    // two hits.
                                    iPts = PointUtils.GetDistinctPoints(iPts);
                                    if (iPts.Count == 2)
                                    {
                                        lsp.L = LineUtils.NewLine(iPts[0], iPts[1]);
                                    }
                                }
                            }
                        }

                        lps.AddRange(lpsO);
                    }
                }
            }
            // Any gathered point leads to a vertical division, whichever source the point came
            // from.
            if (!CollectionUtils.IsNullOrEmptyIList(lps))
            {
                return HostFaceSplitUtils.DivideProfileToMainPanels(hostFace, profileCurveModel, lps, SplitDirection.Vertical);
            }
            else
            {
                // With no split points, the face's whole profile becomes the only main panel.
                MainPanel mp = MainPanel.CreateFromProfile(hostFace.ParentHostM.DocH.Doc, hostFace.FaceI,
                    hostFace.ParentHostM.Guid, hostFace.Guid, 
                    hostFace.HostFaceProfileByVectors, true);
                if(mp != null)
                {
                    return new List<MainPanel>() { mp };
                }
                return null;
            }
        }
        /// <summary>
        /// Moves bottom ridge points sideways by the configured offsets. Only points touched by
        /// exactly two curves are moved. If exactly one of the two curves is parallel to PV.Right,
        /// the point moves once by SplitByBottomRidgesOffset. Otherwise it is replaced by two
        /// points, shifted left and right by SplitByTopRidgesOffset. Whenever a recomputation
        /// fails, the original point is kept, so the output is never shorter than the input.
        /// </summary>
        private static List<LayoutSplitPoint> ProceedBottomLayoutPointsForOffsets(HostLayoutSplitSettings splitSettings, ProfileByVectors profileCurveModel, List<LayoutSplitPoint> layoutPointsB, List<Curve> opositeCurvesForHitTest, Document doc)
        {
            try
            {
                List<LayoutSplitPoint> resLpB = new List<LayoutSplitPoint>();
                foreach (LayoutSplitPoint lp in layoutPointsB)
                {
                    // Points with any other number of touching curves go through unchanged.
                    if (!CollectionUtils.IsNullOrEmptyIList(lp.SplitPointIntersectingCurves) && lp.SplitPointIntersectingCurves.Count == 2)
                    {
                        // The two curves are ordered along PV.Right, and the parallel tests below
                        // rely on that order to know which curve is which.
                        List<Curve> sortedByLenghtCurves = CurveArrayUtils.OrderCurvesByDirection(lp.SplitPointIntersectingCurves, profileCurveModel.PV.Right);
                        // Because && binds tighter than ||, the test is true only when exactly one
                        // of the two curves is parallel to PV.Right. Two parallel curves, or two
                        // non-parallel ones, fall to the else branch.
                        if (
                            CurveUtils.AreParallel(sortedByLenghtCurves[0], profileCurveModel.PV.Right)
                            && !CurveUtils.AreParallel(sortedByLenghtCurves[1], profileCurveModel.PV.Right)
                            || CurveUtils.AreParallel(sortedByLenghtCurves[1], profileCurveModel.PV.Right)
                            && !CurveUtils.AreParallel(sortedByLenghtCurves[0], profileCurveModel.PV.Right))
                        {
                            // A missing MainSplit, or an offset equal to zero within
                            // DoubleUtilities tolerance, keeps the point as it was.
                            if (splitSettings != null && splitSettings.MainSplit != null
                                && !DoubleUtilities.IsDoublesEqual(splitSettings.MainSplit.SplitByBottomRidgesOffset, 0))
                            {
                                // The shift goes along PV.Left when the first curve is the
                                // parallel one and along PV.Right when the second one is.
                                XYZ direction = profileCurveModel.PV.Left;
                                if (CurveUtils.AreParallel(sortedByLenghtCurves[1], profileCurveModel.PV.Right))
                                {
                                    direction = direction.Negate();
                                }
                                // Example: if PV.Left is the unit vector (-1,0,0) and the offset
                                // is 0.5, a point at (10,0,0) moves to (9.5,0,0). A line along
                                // PV.Top is then cast from there to find where it meets the two
                                // curves.
                                XYZ p = lp.P + direction * splitSettings.MainSplit.SplitByBottomRidgesOffset;

                                Line l = LineUtils.NewLine(p, profileCurveModel.PV.Top, false);
                                XYZ newPoint = IntersectionUtils.FindIntersectionReal(l, sortedByLenghtCurves);

                                if (newPoint != null)
                                {
                                    LayoutSplitPoint lsp = LayoutSplitUtils.CalculatSplitPoint(
                                        newPoint, profileCurveModel.LeftToRightLine,
                                        profileCurveModel.PV.Top, opositeCurvesForHitTest, SplitBy.BottomIntersection);
                                    // The shifted point is used only when it also yields a split
                                    // line L. Otherwise the unshifted point stays.
                                    if (lsp != null && lsp.L != null)
                                    {
                                        resLpB.Add(lsp);
                                    }
                                    else
                                    {
                                        resLpB.Add(lp);
                                    }
                                }
                                else
                                {
                                    resLpB.Add(lp);
                                }
                            }
                            else
                            {
                                resLpB.Add(lp);
                            }
                        }
                        else
                        {
                            // Here both curves are parallel to PV.Right, or neither is. The point
                            // is split into two, one shifted each way by the same
                            // SplitByTopRidgesOffset distance.
                            if (splitSettings != null && splitSettings.MainSplit != null
                                && !DoubleUtilities.IsDoublesEqual(splitSettings.MainSplit.SplitByTopRidgesOffset, 0))
                            {
                                XYZ p1 = lp.P + profileCurveModel.PV.Left * splitSettings.MainSplit.SplitByTopRidgesOffset;
                                XYZ p2 = lp.P + profileCurveModel.PV.Right * splitSettings.MainSplit.SplitByTopRidgesOffset;

                                Line l1 = LineUtils.NewLine(p1, profileCurveModel.PV.Top, false);
                                Line l2 = LineUtils.NewLine(p2, profileCurveModel.PV.Top, false);

                                XYZ newPoint1 = IntersectionUtils.FindIntersectionReal(l1, sortedByLenghtCurves);
                                XYZ newPoint2 = IntersectionUtils.FindIntersectionReal(l2, sortedByLenghtCurves);

                                // Both shifted points must meet the curves and both must produce
                                // split points. If either one fails, the single original point is
                                // kept instead of a lone shifted one.
                                if (newPoint1 != null && newPoint2 != null)
                                {
                                    LayoutSplitPoint lsp1 = LayoutSplitUtils.CalculatSplitPoint(
                                        newPoint1, profileCurveModel.LeftToRightLine,
                                        profileCurveModel.PV.Top, opositeCurvesForHitTest, SplitBy.BottomIntersection);
                                    LayoutSplitPoint lsp2 = LayoutSplitUtils.CalculatSplitPoint(
                                        newPoint2, profileCurveModel.LeftToRightLine,
                                        profileCurveModel.PV.Top, opositeCurvesForHitTest, SplitBy.BottomIntersection);

                                    if (lsp1 != null && lsp2 != null)
                                    {
                                        resLpB.Add(lsp1);
                                        resLpB.Add(lsp2);
                                    }
                                    else
                                    {
                                        resLpB.Add(lp);
                                    }
                                }
                                else
                                {
                                    resLpB.Add(lp);
                                }
                            }
                            else
                            {
                                resLpB.Add(lp);
                            }
                        }
                    }
                    else
                    {
                        resLpB.Add(lp);
                    }
                }

                // Every path above adds at least one point per input point, so the list is empty
                // only when the input was empty.
                if (resLpB.Count > 0)
                {
                    return resLpB;
                }
            }
            catch
            {
            }
            // Returned after an exception or for an empty input, so callers get the list they
            // passed in.
            return layoutPointsB;
        }
        /// <summary>
        /// Returns null when the face has no openings or no settings are given. Otherwise it
        /// returns a list, possibly empty. An opening is kept when its category qualifies and its
        /// width, measured against the profile's LeftToRightLine, is at least that category's
        /// minimum. Example: with a minimum of 0.9, widths of 0.9 and 1.2 pass and 0.6 does not.
        /// Each kept opening carries its category's offset.
        /// </summary>
        public static List<HostOpeningWithOffset> GetProperOpenings(HostFaceM hostFace, 
            SplitByElementsSettings splitByElementsSettings)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(hostFace.Openings))
            {
                if (splitByElementsSettings != null)
                {
                    List<HostOpeningWithOffset> res = new List<HostOpeningWithOffset>();
                    foreach (HostOpening ho in hostFace.Openings)
                    {
                        if (splitByElementsSettings.IsOpeningPropperForCategory(ho.Category))
                        {
                            double width = ho.GetWidthByProfileInRegardToLine(
                                hostFace.HostFaceProfileByVectors.LeftToRightLine);
                            double minWidth = splitByElementsSettings.GetMinimalOpeningWidthForCategory(ho.Category);
                            if (DoubleUtilities.IsMoreOrEqual(width, minWidth))
                            {
                                res.Add(new HostOpeningWithOffset()
                                {
                                    Opening = ho,
                                    Offset = splitByElementsSettings.GetOpeningOffsetForCategory(ho.Category)
                                });
                            }
                        }
                    }
                    return res;
                }
            }
            return null;
        }

        #endregion  

        #region from panels to side panels
        /// <summary>
        /// Splits one main panel into side panels using the panel's own profile. It lays out spaced
        /// points, divides the profile, cuts the pieces again with
        /// hostSplitM.AdditionalInnerSplitCurves and builds side panels from them. On success it
        /// cleans layout curves, replaces the panel in hostSplitM and stores settings that hold the
        /// computed spacing. When no points or pieces come out, the whole panel becomes one side
        /// panel. Any exception ends the call quietly, and changes already made stay in place.
        /// </summary>
        public static void SplitMainPanelToSidePanels(HostSplitM hostSplitM, HostFaceM hostFace, 
            MainPanel mp, PanelLayoutSplitSettings panelSplitSettings,
            LayoutSplitOptions splitOptions = null, double dgl = 0, double dgr = 0)
        {
            try
            {
                if (mp != null)
                {
                    double calculatedDGL = 0;
                    double calculatedDGR = 0;
                    
                    // In MaximalSpacing mode, MaxStudSpacing is the starting value instead of
                    // StudSpacing.
                    double studSpacing = panelSplitSettings.StudSpacing;
                    if(panelSplitSettings.StudSpacingType == SpacingType.MaximalSpacing)
                    {
                        studSpacing = panelSplitSettings.MaxStudSpacing;
                    }
                    double leftRightSpacing = panelSplitSettings.Spacing;

                    // The layout may adjust studSpacing and leftRightSpacing and also reports
                    // calculated dgl and dgr values. These final values are what gets written into
                    // the panel's settings below.
                    List<LayoutSplitPoint> layoutPoints = SplitBySegments(hostFace, mp.PanelProfileCurvesModel,
                       panelSplitSettings.StudSpacingType, panelSplitSettings.SplitOrientation,
                       ref studSpacing, ref leftRightSpacing, out calculatedDGL, out calculatedDGR,
                       splitOptions, dgl, dgr);

                    if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                    {
                        List<ProfileByVectors> mainSplitPanels = DivideProfileToPanels(
                            hostFace, mp.PanelProfileCurvesModel, layoutPoints, panelSplitSettings.SplitOrientation);
                        // If points exist but dividing yields no profiles, the panel falls back to
                        // a single side panel. If pieces exist but no side panel is created from
                        // them, mp is left as it was.
                        if (!CollectionUtils.IsNullOrEmptyIList(mainSplitPanels))
                        {
                            List<SidePanel> sPanels = new List<SidePanel>();
                            // The inner support curves can cut each divided profile again, so
                            // there may be more side panels than layout points plus one.
                            List<ProfileByVectors> additionalSplitedProfiles = HostFaceSplitUtils.SplitPorfilesByInnerSupportCurves(
                                hostSplitM.AdditionalInnerSplitCurves, hostFace, mainSplitPanels);
                            foreach (ProfileByVectors profile in additionalSplitedProfiles)
                            {
                                SidePanel sPanel = SidePanel.CreateFromProfileAndMainPanel(hostFace.ParentHostM.DocH.Doc, 
                                    hostFace.FaceI, hostFace.ParentHostM.Guid, hostFace.Guid, mp, profile);
                                if (sPanel != null)
                                {
                                    sPanels.Add(sPanel);
                                }
                            }
                            if (!CollectionUtils.IsNullOrEmptyIList(sPanels))
                            {
                                // вытаскиваем линии, которые лежат на контуре главного пеналя с ГУИД этого же пеналя чтобы почистить их
                                List<string> cleanedUpGuids = new List<string>();
                                // Fills cleanedUpGuids. The host model then clears those layout
                                // curves from this panel's Guid before the panel is replaced.
                                mp.ReplaceLayoutCurvesBySidePanels(sPanels, ref cleanedUpGuids);
                                if (!CollectionUtils.IsNullOrEmptyIList(cleanedUpGuids))
                                {
                                    hostSplitM.CleanLayoutCurvesFromMainPanelGuid(cleanedUpGuids, mp.GUID);
                                }

                                hostSplitM.ReplaceMainPanel(mp.GUID, mp);

                                // Both settings levels are duplicated. In SplitByFaceProfile all
                                // main panels shared one settings instance, and writing the
                                // computed DGL1, DGR1 and spacing values into it directly would
                                // change every sibling panel. The step expects mp.AppliedSettings
                                // to be set already, as SplitByFaceProfile does.
                                PanelLayoutSplitSettings pSettings = panelSplitSettings.Dupblicate();
                                pSettings.DGL1 = calculatedDGL;
                                pSettings.DGR1 = calculatedDGR;
                                pSettings.Spacing = leftRightSpacing;
                                pSettings.StudSpacing = studSpacing;

                                HostLayoutSplitSettings hostSettings = mp.AppliedSettings.Dupblicate();
                                hostSettings.PanelSplit = pSettings;

                                mp.AppliedSettings = hostSettings;
                                mp.SidePanels = sPanels;
                            }
                        }
                        else
                        {
                            // Dividing gave no profiles, so the main panel is wrapped as its only
                            // side panel.
                            SidePanel sPanel = SidePanel.CreateFromMainPanel(mp,
                                hostFace.Openings, hostFace.ParentHostM.DocH.Doc, hostFace.FaceI.R, true);
                            if (sPanel != null)
                            {
                                mp.SidePanels = new List<SidePanel>() { sPanel };
                            }
                        }
                    }
                    // проверяем, что мы не нарезали панелинг. если стойка проходит как раз по дл, бокс мейнПэнела вылазит наружу за пределы sidePanel
                    else
                    {
                        SidePanel sPanel = SidePanel.CreateFromMainPanel(mp,
                                hostFace.Openings, hostFace.ParentHostM.DocH.Doc, hostFace.FaceI.R, true);
                        if (sPanel != null)
                        {
                            mp.SidePanels = new List<SidePanel>() { sPanel };
                        }
                    }
                }
            }
            catch
            {
            }
        }

        // первым в SidePanels лежат внешние панели. в Контурах лежат внутренние панели.
        public static List<SidePanel> SplitPanelToPanelsBySegments(HostFaceM hostFace, MainPanel mp, ProfileByVectors profileCurveModel, List<Curve> additionalInnerSplitCurves, 
            SpacingType studSpacingType, SplitDirection splitOrientation, ref double studSpacing, ref double leftRightSpacing, 
            out double calculatedDGL, out double calculatedDGR, LayoutSplitOptions splitOptions, double dgl = 0, double dgr = 0)
        {
            // Uses the same point layout as SplitMainPanelToSidePanels but only returns side
            // panels. It does not touch mp's settings or the host model. The adjusted spacing and
            // the calculated dgl and dgr values reach the caller through ref and out. It returns
            // null when no split lines come out.
            List<LayoutSplitPoint> layoutPoints = SplitBySegments(hostFace, profileCurveModel,
                studSpacingType, splitOrientation, ref studSpacing, ref leftRightSpacing, out calculatedDGL, out calculatedDGR,
                splitOptions, dgl, dgr);

            if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
            {
                return DivideProfileToSidePanels(
                    hostFace, mp, profileCurveModel, layoutPoints, additionalInnerSplitCurves, splitOrientation);
            }

            return null;
        }
        /// <summary>
        /// Lays out split points along one of the profile's lines and turns each one into a bounded
        /// split line. Vertical mode steps along LeftToRightLine, and Horizontal mode steps along
        /// BottomToTopLine. In Horizontal mode, spacing values are divided by the cosine of that
        /// line's slope before the layout and multiplied back afterwards. Example: a slope of 30°
        /// gives cos = 0.866, so a stud spacing of 600 becomes 692.8 along the line and returns as
        /// 600.
        /// </summary>
        public static List<LayoutSplitPoint> SplitBySegments(HostFaceM hostFace, ProfileByVectors profile,
            SpacingType studSpacingType, SplitDirection splitOrientation,
            ref double studSpacing, ref double leftRightSpacing, out double calculatedDGL, out double calculatedDGR, 
            LayoutSplitOptions splitOptions = null, double dgl = 0, double dgr = 0)
        {
            List<LayoutSplitPoint> layoutPoints = null;
            Line splitLine = splitOrientation == SplitDirection.Vertical ? profile.LeftToRightLine : profile.BottomToTopLine;

            if (splitOrientation == SplitDirection.Horizontal)
            {
                double curveRadians = AngleUtils.SlopeAngle(splitLine);

                // Zero values are left as they are; dividing them would not change them anyway.
                if(!DoubleUtilities.IsDoublesEqual(studSpacing, 0))
                {
                    studSpacing = studSpacing / Math.Cos(curveRadians);
                }
                if (!DoubleUtilities.IsDoublesEqual(leftRightSpacing, 0))
                {
                    leftRightSpacing = leftRightSpacing / Math.Cos(curveRadians);
                }
                if (!DoubleUtilities.IsDoublesEqual(dgl, 0))
                {
                    dgl /= Math.Cos(curveRadians);
                }
                if (!DoubleUtilities.IsDoublesEqual(dgr, 0))
                {
                    dgr /= Math.Cos(curveRadians);
                }
            }

            // Both directions run along the same axis as the split line. The layout helpers walk
            // both ways from their reference point.
            XYZ increaseDirection = splitOrientation == SplitDirection.Vertical ? hostFace.FaceVectors.LeftToRight : hostFace.FaceVectors.BottomToTop;
            XYZ decreaseDirection = splitOrientation == SplitDirection.Vertical ? hostFace.FaceVectors.LeftToRight.Negate() : hostFace.FaceVectors.BottomToTop.Negate();
            
            // Of the three strategies, only the last one receives studSpacingType, splitOptions
            // and the incoming dgl and dgr. The middle-based strategies ignore those values.
            if (studSpacingType == SpacingType.ArrayFromMiddle)
            {
                layoutPoints = LayoutSplitUtils.CalculateLayoutPointsByArrayFromMidleOfLayoutCurve(splitLine, ref studSpacing, 
                    ref leftRightSpacing, increaseDirection, decreaseDirection, out calculatedDGL, out calculatedDGR);
            }
            else if(studSpacingType == SpacingType.ByMiddleAndArray)
            {
                layoutPoints = LayoutSplitUtils.CalculateLayoutPointsByMidleAndArrayOfLayoutCurve(splitLine, ref studSpacing,
                    ref leftRightSpacing, increaseDirection, decreaseDirection, out calculatedDGL, out calculatedDGR);
            }
            else
            {
                layoutPoints = LayoutSplitUtils.CalculateLayoutPointsForLeftAndRightSidesOfLayoutCurve(splitLine, studSpacingType,
                    ref studSpacing, ref leftRightSpacing, increaseDirection, decreaseDirection, 
                    out calculatedDGL, out calculatedDGR, splitOptions, dgl, dgr);
            }

            if (splitOrientation == SplitDirection.Horizontal)
            {
                double curveRadians = AngleUtils.SlopeAngle(splitLine);
                // This undoes the stretch applied before the layout call, so the values returned
                // through ref and out are measured square to the split again. dgl and dgr are local
                // copies, so scaling them back has no effect outside this method.
                studSpacing = studSpacing * Math.Cos(curveRadians);
                leftRightSpacing = leftRightSpacing * Math.Cos(curveRadians);
                dgl *= Math.Cos(curveRadians);
                dgr *= Math.Cos(curveRadians);
                calculatedDGL *= Math.Cos(curveRadians);
                calculatedDGR *= Math.Cos(curveRadians);
            }

            // Points that cannot be turned into a line across the profile are dropped there. If
            // none survive, the result is null.
            return CalculateLayoutPointsIntersectionLines(hostFace, profile, layoutPoints, splitOrientation);
        }

        // первым в SidePanels лежат внешние панели. в Контурах лежат внутренние панели.
        public static List<SidePanel> SplitPanelByMiddle(HostFaceM hostFace, ProfileByVectors panelProfile, MainPanel mp,
            List<Curve> additionalInnerSplitCurves, SplitDirection splitOrientation)
        {
            // Makes one split at the midpoint of the split line: LeftToRightLine in Vertical mode,
            // BottomToTopLine in Horizontal mode. The null-conditional access together with the
            // check below returns null for a missing profile or line.
            Curve splitLine = (splitOrientation == SplitDirection.Vertical) ? panelProfile?.LeftToRightLine : panelProfile?.BottomToTopLine;
            if(panelProfile != null && splitLine != null)
            {
                XYZ point = CurveUtils.GetMiddlePointOfCurve(splitLine);
                LayoutSplitPoint lp = new LayoutSplitPoint(FrameSide.Center, point);

                List<LayoutSplitPoint> layoutPoints = CalculateLayoutPointsIntersectionLines(
                    hostFace, panelProfile, new List<LayoutSplitPoint>(1) { lp }, splitOrientation);

                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    return DivideProfileToSidePanels(
                    hostFace, mp, panelProfile, layoutPoints, additionalInnerSplitCurves, splitOrientation);
                }
            }
            return null;
        }

        // первым в SidePanels лежат внешние панели. в Контурах лежат внутренние панели.
        public static List<SidePanel> SplitPanelByPoint(HostFaceM hostFace, ProfileByVectors panelProfile, MainPanel mp,
            XYZ point, List<Curve> additionalInnerSplitCurves, SplitDirection splitOrientation = SplitDirection.Vertical)
        {
            // Same as SplitPanelByMiddle, except the single split goes through the caller's point,
            // used as given. A null panelProfile leaves splitLine null and returns null.
            Curve splitLine = (splitOrientation == SplitDirection.Vertical) ? panelProfile?.LeftToRightLine : panelProfile?.BottomToTopLine;
            if (splitLine != null)
            {
                LayoutSplitPoint lp = new LayoutSplitPoint(FrameSide.Center, point);

                List<LayoutSplitPoint> layoutPoints = CalculateLayoutPointsIntersectionLines(
                    hostFace, panelProfile, new List<LayoutSplitPoint>(1) { lp }, splitOrientation);

                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    return DivideProfileToSidePanels(
                    hostFace, mp, panelProfile, layoutPoints, additionalInnerSplitCurves, splitOrientation);
                }
            }
            return null;
        }

        /// <summary>
        /// Turns each layout point into a bounded line across the profile. An unbounded line is
        /// cast through P along BottomToTop for vertical splits, or along LeftToRight for
        /// horizontal ones. It is intersected with the contour curves that do not lie on it. Points
        /// that get fewer than two hits keep their previous L, are then rechecked, and are removed
        /// when L is null. The method returns null when nothing is left.
        /// </summary>
        public static List<LayoutSplitPoint> CalculateLayoutPointsIntersectionLines(HostFaceM hostFace, ProfileByVectors profile,
            List<LayoutSplitPoint> layoutPoints, SplitDirection splitOrientation)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
            {
                XYZ direction = splitOrientation == SplitDirection.Vertical ?
                    hostFace.FaceVectors.BottomToTop : hostFace.FaceVectors.LeftToRight;
                foreach (LayoutSplitPoint lp in layoutPoints)
                {
                    if (lp.P != null)
                    {
                        Line createLinesForPointsCurve = LineUtils.NewLineUnbound(lp.P, direction);
                        // Contour curves lying on the cast line (tolerance 0.001) are left out. A
                        // collinear edge shares a stretch with the line and does not cross it at a
                        // point.
                        List<XYZ> intersections = IntersectionUtils.GetIntersectionsWithCurves(
                            profile.ContourLoop.FindAll(x => !CurveUtils.IsOnCurve(x, createLinesForPointsCurve, 0.001)), createLinesForPointsCurve);
                        if (!CollectionUtils.IsNullOrEmptyIList(intersections) && intersections.Count > 1)
                        {
                            intersections = PointUtils.GetDistinctPoints(intersections);
                            if (intersections.Count == 2)
                            {
                                lp.L = LineUtils.NewLine(intersections[0], intersections[1]);
                            }
                            else
                            {
                                // With three or more distinct hits, the line spans from the first
                                // hit to the last along the direction. Example: hits at heights 0,
                                // 2 and 5 give L from 0 to 5, across any notch in between.
                                intersections = PointUtils.SortPointsInDirection(intersections, direction);
                                lp.L = LineUtils.NewLine(intersections[0], intersections.LastOrDefault());
                            }
                        }
                        
                    }
                }

                // The recheck may shorten L or drop points entirely. Its result replaces the list
                // only when it is non-empty. Otherwise the method returns null.
                List<LayoutSplitPoint> newLinesForPoints = RecheckSplitLinesForContourLinesLyingOn(hostFace, profile, layoutPoints);
                if (!CollectionUtils.IsNullOrEmptyIList(newLinesForPoints))
                {
                    layoutPoints = newLinesForPoints;
                    layoutPoints.RemoveAll(x => x.L == null);
                    if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                    {
                        return layoutPoints;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a new list that holds the same LayoutSplitPoint objects, some of them with a
        /// changed L. A point is kept as it was when no contour curve lies on its L, apart from a
        /// curve equal to L.
        /// </summary>
        private static List<LayoutSplitPoint> RecheckSplitLinesForContourLinesLyingOn(HostFaceM hostFace, 
            ProfileByVectors profile, List<LayoutSplitPoint> layoutPoints)
        {
            List<LayoutSplitPoint> recheckedSplitLines = new List<LayoutSplitPoint>();

            for (int i = 0; i < layoutPoints.Count; i++)
            {
                // Looks for contour edges that overlap the split line without being the split line
                // itself.
                List<Curve> curvesOnCurve = profile.ContourLoop.FindAll(x => 
                    !CurveUtils.IsCurvesEqualAnyDirection(x, layoutPoints[i].L) 
                    && CurveUtils.IsOnCurve(x, layoutPoints[i].L, 0.001));
                if (!CollectionUtils.IsNullOrEmptyIList(curvesOnCurve))
                {
                    // L is cut wherever the overlapping edges start and end, using Revit's
                    // ShortCurveTolerance. More than two pieces means several overlaps, and the
                    // point is dropped.
                    List<Curve> newCurves = CurveUtils.SplitCurveByLyingCurve(
                        layoutPoints[i].L, curvesOnCurve, true, hostFace.ParentHostM.DocH.UiApp.Application.ShortCurveTolerance);
                    if(!CollectionUtils.IsNullOrEmptyIList(newCurves) && newCurves.Count > 2)
                    {
                        continue;
                    }
                    // Pieces that coincide with a contour edge are removed. A single remaining
                    // piece becomes the new L. Example: L from (3,0) to (3,5) with a contour edge
                    // from (3,3) to (3,5) on it is cut into two pieces; the upper one matches the
                    // edge, and L becomes (3,0)–(3,3).
                    newCurves.RemoveAll(x => curvesOnCurve.Any(c => CurveUtils.IsCurvesEqualAnyDirection(c, x, 0.001)));
                    if(!CollectionUtils.IsNullOrEmptyIList(newCurves) && newCurves.Count == 1)
                    {
                        // The new L is pointed along BottomToTop whatever the split orientation.
                        // If anything other than exactly one piece is left, the point is not
                        // added.
                        Curve newCurve = CurveUtils.MakeCurveGoDirection(newCurves[0], hostFace.FaceVectors.BottomToTop);
                        layoutPoints[i].L = newCurve;
                        recheckedSplitLines.Add(layoutPoints[i]);
                    }
                }
                else
                {
                    recheckedSplitLines.Add(layoutPoints[i]);
                }
            }

            return recheckedSplitLines;
        }

        /// <summary>
        /// Wraps each divided profile in a MainPanel and skips profiles for which creation returns
        /// null. Every created panel receives the whole list of layout points through
        /// SetSplitByType. The result is never null. On an exception it holds whatever panels were
        /// built before it, possibly none.
        /// </summary>
        public static List<MainPanel> DivideProfileToMainPanels(HostFaceM hostFace, ProfileByVectors profile, List<LayoutSplitPoint> layoutPoints, SplitDirection splitOrientation)
        {
            List<MainPanel> resPanels = new List<MainPanel>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    List<ProfileByVectors> dividedPanels = DivideProfileToPanels(
                        hostFace, profile, layoutPoints, splitOrientation);

                    if (!CollectionUtils.IsNullOrEmptyIList(dividedPanels))
                    {
                        foreach (ProfileByVectors pV in dividedPanels)
                        {
                            MainPanel mainPanel = MainPanel.CreateFromProfile(hostFace.ParentHostM.DocH.Doc, 
                                hostFace.FaceI, hostFace.ParentHostM.Guid,
                                hostFace.Guid, pV, true);
                            if (mainPanel != null)
                            {
                                resPanels.Add(mainPanel);
                            }
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(resPanels))
                        {
                            resPanels.ForEach(x => x.SetSplitByType(layoutPoints));
                        }
                    }
                }
            }
            catch
            {
            }
            return resPanels;
        }

        /// <summary>
        /// Works like DivideProfileToMainPanels, but the divided profiles are first cut by the
        /// inner support curves. Each piece then becomes a SidePanel tied to mp. The result is
        /// never null. On an exception it holds the panels built so far.
        /// </summary>
        public static List<SidePanel> DivideProfileToSidePanels(HostFaceM hostFace, MainPanel mp, ProfileByVectors profile, List<LayoutSplitPoint> layoutPoints, List<Curve> additionalInnerSplitCurves, SplitDirection splitOrientation)
        {
            List<SidePanel> resPanels = new List<SidePanel>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    List<ProfileByVectors> dividedProfiles = DivideProfileToPanels(
                        hostFace, profile, layoutPoints, splitOrientation);
                    if (!CollectionUtils.IsNullOrEmptyIList(dividedProfiles))
                    {
                        List<ProfileByVectors> additionalSplitedProfiles = HostFaceSplitUtils.SplitPorfilesByInnerSupportCurves(
                            additionalInnerSplitCurves, hostFace, dividedProfiles);
                        
                        foreach (ProfileByVectors pV in additionalSplitedProfiles)
                        {
                            SidePanel nPanel = SidePanel.CreateFromProfileAndMainPanel(hostFace.ParentHostM.DocH.Doc, 
                                hostFace.FaceI, hostFace.ParentHostM.Guid, hostFace.Guid, mp, pV);
                            if (nPanel != null)
                            {
                                resPanels.Add(nPanel);
                            }
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(resPanels))
                        {
                            resPanels.ForEach(x => x.SetSplitByType(layoutPoints));
                        }
                    }
                    if (!CollectionUtils.IsNullOrEmptyIList(resPanels))
                    {
                        resPanels.ForEach(x => x.SetSplitByType(layoutPoints));
                    }
                }
            }
            catch
            {
            }
            return resPanels;
        }

        /// <summary>
        /// Removes duplicate points, sorts them, aligns each split line and builds a plane for each
        /// point. ProfileByVectorsSplitUtils then cuts the profile with all planes at once. Any
        /// exception leaves the result as it was at that moment, which is empty unless the final
        /// split already returned.
        /// </summary>
        public static List<ProfileByVectors> DivideProfileToPanels(HostFaceM hostFace, ProfileByVectors profile,
            List<LayoutSplitPoint> layoutPoints, SplitDirection splitOrientation)
        {
            List<ProfileByVectors> resPanels = new List<ProfileByVectors>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    // remove duplicates for start and finish splitline
                    layoutPoints = layoutPoints.Distinct(new LayoutSplitPointEqyalityComparer()).ToList();
                    // sorting linesP from start increase direction to final

                    XYZ increasekDirection = (splitOrientation == SplitDirection.Vertical) ? hostFace.FaceVectors.LeftToRight : hostFace.FaceVectors.BottomToTop;
                    XYZ decreaseDirection = (splitOrientation == SplitDirection.Vertical) ? hostFace.FaceVectors.BottomToTop : hostFace.FaceVectors.LeftToRight;

                    XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(increasekDirection);
                    // Points are sorted by their position along the increase direction. Example:
                    // with LeftToRight as (1,0,0), points at x = 7, 2 and 5 come out as 2, 5, 7.
                    layoutPoints = layoutPoints.OrderBy(x => x.P, comparer).ToList();

                    foreach (LayoutSplitPoint split in layoutPoints)
                    {
                        if (split == null || split.L == null)
                        {
                            continue;
                        }
                        // Each line is pointed along decreaseDirection, which is BottomToTop for
                        // vertical splits. Each plane passes through P and is built from the
                        // increase direction.
                        split.L = CurveUtils.MakeCurveGoDirection(split.L, decreaseDirection);
                        split.SplitPlane = split.P.NewPlane(increasekDirection);
                    }
                    
                    resPanels = ProfileByVectorsSplitUtils.SplitProfileByPlaneManyContours(profile,
                        layoutPoints.Select(x => x.SplitPlane).ToList(), hostFace.ParentHostM.DocH);
                }
            }
            catch
            {
            }
            return resPanels;
        }

        /// <summary>
        /// Divides the profile by tracing loops rather than cutting with planes. Contour curves are
        /// cut at the split lines' end points, and each split line replaces any contour curve equal
        /// to it. A loop is then walked from each line's finish end back to its start. After the
        /// last line, the curves not yet collected become one more panel. Only profiles with more
        /// than two contour curves are kept. Any exception returns the panels built so far.
        /// </summary>
        public static List<ProfileByVectors> DivideProfileToPanelsold(HostFaceM hostFace, ProfileByVectors profile,
            List<LayoutSplitPoint> layoutPoints, SplitDirection splitOrientation)
        {
            List<ProfileByVectors> resPanels = new List<ProfileByVectors>();
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(layoutPoints))
                {
                    // remove duplicates for start and finish splitline
                    layoutPoints = layoutPoints.Distinct(new LayoutSplitPointEqyalityComparer()).ToList();
                    // sorting linesP from start increase direction to final
                    
                    XYZ direction = (splitOrientation == SplitDirection.Vertical) ? hostFace.FaceVectors.LeftToRight : hostFace.FaceVectors.BottomToTop;
                    XYZ_ByDirectionComparer comparer = new XYZ_ByDirectionComparer(direction);
                    layoutPoints = layoutPoints.OrderBy(x => x.P, comparer).ToList();

                    List<XYZ> splitPoints = new List<XYZ>();

                    // preapare list of all points that we need to angle split
                    XYZ directionBack = ((splitOrientation == SplitDirection.Vertical) ? hostFace.FaceVectors.BottomToTop
                    : hostFace.FaceVectors.LeftToRight);
                    // End points of all split lines are gathered without duplicates. Equality is
                    // judged by PointUtils' double comparison.
                    foreach (LayoutSplitPoint splitLine in layoutPoints)
                    {
                        if (splitLine == null || splitLine.L == null)
                        {
                            continue;
                        }

                        splitLine.L = CurveUtils.MakeCurveGoDirection(splitLine.L, directionBack);

                        if (splitLine.L != null)
                        {
                            if (!splitPoints.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, splitLine.L.GetEndPoint(0))))
                            {
                                splitPoints.Add(splitLine.L.GetEndPoint(0));
                            }
                            if (!splitPoints.Any(x => PointUtils.IsTwoPointsEqualByDoubleComparison(x, splitLine.L.GetEndPoint(1))))
                            {
                                splitPoints.Add(splitLine.L.GetEndPoint(1));
                            }
                        }
                    }

                    // Works on a copy of the contour list, so profile.ContourLoop is not changed.
                    List<Curve> presplitedCurves = profile.ContourLoop.Select(x => x).ToList();
                    foreach (XYZ point in splitPoints)
                    {
                        // A contour curve is cut only where a point lies inside it (tolerance
                        // 0.0001), not at its end points. The cut pieces replace the curve in the
                        // working list.
                        List<Curve> splitableLinesOnPoint = presplitedCurves.FindAll(x =>
                            CurveUtils.IsOnCurveAndNotEndPoint(x, point, 0.0001));
                        if (!CollectionUtils.IsNullOrEmptyIList(splitableLinesOnPoint))
                        {
                            foreach (Curve splitableLine in splitableLinesOnPoint)
                            {
                                List<Curve> splited = CurveUtils.SplitCurve(splitableLine,
                                    point, hostFace.ParentHostM.DocH.UiApp.Application.ShortCurveTolerance);
                                if (!CollectionUtils.IsNullOrEmptyIList(splited))
                                {
                                    presplitedCurves.RemoveAll(x => CurveUtils.IsCurvesEqual(splitableLine, x));
                                    presplitedCurves.AddRange(splited);
                                }
                            }
                        }
                    }
                    // Contour curves that match a split line in either direction are removed, and
                    // the split lines themselves are added. This way each shared edge appears
                    // once.
                    presplitedCurves.RemoveAll(pc => layoutPoints.Any(lP => 
                    CurveUtils.IsCurvesEqualAnyDirection(lP.L, pc)));
                    presplitedCurves.AddRange(layoutPoints.Select(x => x.L).ToList());

                    List<Curve> collectedCurves = new List<Curve>();

                    for (int j = 0; j < layoutPoints.Count; j++)
                    {
                        LayoutSplitPoint lp = layoutPoints[j];
                        if (lp.L == null)
                        {
                            continue;
                        }
                        XYZ pStart = lp.L.GetEndPoint(0);
                        XYZ pFinish = lp.L.GetEndPoint(1);
                        XYZ dir = (pFinish - pStart).Normalize();

                        List<Curve> curves = new List<Curve>();
                        curves.Add(lp.L);
                        // The walk starts from the curves that touch the split line's finish end.
                        List<Curve> nextCurves = CurveUtils.GetConnectedCurveOnEndPoint(
                            presplitedCurves, lp.L, pFinish);

                        if (!CollectionUtils.IsNullOrEmptyIList(nextCurves))
                        {
                            double leftRadians = double.MaxValue;
                            Curve nextCurve = null;
                            foreach (Curve curve in nextCurves)
                            {
                                XYZ nextCurveVector = VectorUtils.GetVectorFromPoint(curve, pFinish);
                                double a = AngleUtils.GetAngleOnPlane(dir, 
                                    nextCurveVector, hostFace.FaceVectors.Normal);
                                // Only candidates whose angle a is at most π are considered, and
                                // the one with a closest to π wins. Example: angles of 0.5π and
                                // 0.9π give 0.5π and 0.1π, so the 0.9π curve is taken.
                                double aLeft = Math.PI - a;
                                if (DoubleUtilities.IsMoreOrEqual(aLeft, 0))
                                {
                                    if (aLeft < leftRadians)
                                    {
                                        leftRadians = aLeft;
                                        nextCurve = curve;
                                    }
                                }
                            }

                            ProfileByVectors pV = null;
                            if (nextCurve != null)
                            {
                                curves.Add(nextCurve);
                                // The walk continues from the far end of the chosen curve and
                                // stops when it comes back to pStart.
                                XYZ nextCurvePPoint = (nextCurve.GetEndPoint(0).IsAlmostEqualTo(pFinish)) ?
                                    nextCurve.GetEndPoint(1) : nextCurve.GetEndPoint(0);
                                CollectLinesInLoopByGoingToTheLeft(
                                    hostFace,
                                    presplitedCurves,
                                    nextCurve,
                                    nextCurvePPoint,
                                    curves,
                                    pStart);
                                collectedCurves.AddRange(curves);
                                // Collected curves are remembered across iterations so the last
                                // step can find the leftovers. A profile counts only when
                                // CreatePanelProfile closes it with more than two curves.
                                pV = CreatePanelProfile(hostFace, curves);
                                if(pV != null && pV.ContourLoop.Count > 2)
                                {
                                    resPanels.Add(pV);
                                }
                            }
                            if(j == layoutPoints.Count - 1) // if this is the end of line for first polyline
                            {
                                // may be some lines of contour close pentagone, so we need to check for these
                                // lines that lie on those splitable lines
                                List<Curve> lastPanelCurves = presplitedCurves.FindAll(x => !collectedCurves.Any(c => CurveUtils.IsCurvesEqual(x, c)));
                                if(!CollectionUtils.IsNullOrEmptyIList(lastPanelCurves) && lastPanelCurves.Count > 1)
                                {
                                    // append last line that lies on contour line. if manycontours, append close contour line
                                    lastPanelCurves.Add(layoutPoints.FindAll(p => lastPanelCurves.Any(c => 
                                    CurveUtils.IsPointOnCurve(c, p.L.GetEndPoint(0)) || CurveUtils.IsPointOnCurve(c, p.L.GetEndPoint(1)))).First().L);
                                    ProfileByVectors pVlast = CreatePanelProfile(hostFace, lastPanelCurves);
                                    if (pVlast != null && pVlast.ContourLoop.Count > 2)
                                    {
                                        resPanels.Add(pVlast);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return resPanels;
        }

        /// <summary>
        /// Walks a loop one curve at a time, recursing until the next point equals finishOnPoint.
        /// At analyzePoint it considers curves ending there, except the current curve and curves
        /// already in panelCurves. It picks the one with the largest AngleOnPlaneTo from the
        /// current curve's vector about the face normal; Revit gives that angle in the range 0 to
        /// 2π. Example: candidates at 1.2 and 4.0 radians give the 4.0 curve. With no candidate the
        /// walk stops, and the loop may be left open.
        /// </summary>
        public static void CollectLinesInLoopByGoingToTheLeft(HostFaceM hostFace, List<Curve> profileCurves, Curve currentCurve, XYZ analyzePoint,
            List<Curve> panelCurves, XYZ finishOnPoint)
        {
            List<Curve> curvesWithEndPoint = CurveUtils.GetCurvesWithEndPoint(profileCurves, analyzePoint);
            if (!CollectionUtils.IsNullOrEmptyIList(curvesWithEndPoint))
            {
                curvesWithEndPoint.RemoveAll(x => CurveUtils.IsCurvesEqual(x, currentCurve));
            }
            if (!CollectionUtils.IsNullOrEmptyIList(curvesWithEndPoint))
            {
                // Excluding curves already collected keeps the walk from going back over its own
                // path.
                curvesWithEndPoint.RemoveAll(x => panelCurves.Any(c => CurveUtils.IsCurvesEqual(c, x)));
            }
            
            if (!CollectionUtils.IsNullOrEmptyIList(curvesWithEndPoint))
            {
                // Both vectors point away from analyzePoint along their curves, so the angle
                // measures the turn between leaving along the current curve and leaving along the
                // candidate.
                XYZ currentCurveVector = VectorUtils.GetVectorFromPoint(currentCurve, analyzePoint);
                double rightRadians = double.MinValue;
                Curve rightCurve = null;
                foreach (Curve curve in curvesWithEndPoint)
                {
                    double a = currentCurveVector.AngleOnPlaneTo(
                        VectorUtils.GetVectorFromPoint(curve, analyzePoint), hostFace.FaceVectors.Normal);
                    if (a > rightRadians)
                    {
                        rightRadians = a;
                        rightCurve = curve;
                    }
                }
                if (rightCurve != null)
                {
                    panelCurves.Add(rightCurve);
                    XYZ nextAnalyzePoint = (rightCurve.GetEndPoint(0).IsAlmostEqualTo(analyzePoint)) ?
                        rightCurve.GetEndPoint(1) : rightCurve.GetEndPoint(0);
                    // Recursion depth equals the number of curves added. The walk ends as soon as
                    // the next point reaches the start within IsAlmostEqualTo tolerance.
                    if (!finishOnPoint.IsAlmostEqualTo(nextAnalyzePoint))
                    {
                        CollectLinesInLoopByGoingToTheLeft(
                            hostFace,
                            profileCurves,
                            rightCurve,
                            nextAnalyzePoint,
                            panelCurves,
                            finishOnPoint);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a profile from loose curves on the face's plane. The curves can optionally be
        /// merged first where they are connected and parallel. The result is returned only when its
        /// contour loop is closed, after MakeCurvesGoToRightAndTop has oriented its curves. It
        /// returns null for an open loop, a null analysis result or any exception.
        /// </summary>
        public static ProfileByVectors CreatePanelProfile(HostFaceM hostFace,
            List<Curve> layoutProfileCurves, bool joinCollinearCurves = false, Document doc = null)
        {
            try
            {
                if (joinCollinearCurves)
                {
                    layoutProfileCurves = CurveArrayUtils.ConnectecConnectedParallelCurves(layoutProfileCurves);
                }

                // The plane takes the face normal and hostFace.FaceI.C. Its normal also picks the
                // vector set passed to the analyzer.
                Plane plane = PlaneUtils.NewPlane(hostFace.FaceVectors.Normal, hostFace.FaceI.C);
                ProfileByVectors profileByVectors = ProfileByVectorsAnalyzer.GetProfileByVectors(
                    layoutProfileCurves, plane, hostFace.FaceVectors.GetPV(plane.Normal), joinCollinearCurves, doc);
                if (profileByVectors != null)
                {
                    if (CurveUtils.CheckIfLoopIsClosed(profileByVectors.ContourLoop))
                    {
                        ProfileByVectorsAnalyzer.MakeCurvesGoToRightAndTop(profileByVectors);
                        return profileByVectors;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Cuts each profile with the inner support curves that are not parallel to BottomToTop and
        /// lie on the face (tolerance 0.0001). When no curve qualifies, when the input curves are
        /// null or empty, or when any exception occurs, the original profiles list is returned as
        /// the same instance. Partial results are discarded in that case.
        /// </summary>
        public static List<ProfileByVectors> SplitPorfilesByInnerSupportCurves(List<Curve> additionalInnerSplitCurves,
            HostFaceM hostFace, List<ProfileByVectors> profiles)
        {
            try
            {
                if (!CollectionUtils.IsNullOrEmptyIList(additionalInnerSplitCurves))
                {
                    List<Curve> curves = additionalInnerSplitCurves.FindAll(c => 
                        !VectorUtils.AreParallel(VectorUtils.GetVectorOfCurve(c), hostFace.FaceVectors.BottomToTop)
                        && FaceUtils.IsOnFace(hostFace.FaceI.F, c, 0.0001));

                    if (!CollectionUtils.IsNullOrEmptyIList(curves))
                    {
                        List<ProfileByVectors> resProfiles = new List<ProfileByVectors>();
                        foreach (ProfileByVectors pV in profiles)
                        {
                            // Each profile may come back as several pieces. The order follows the
                            // input profiles, and within each profile the order is whatever
                            // SplitProfileByCurves returns.
                            resProfiles.AddRange(ProfileByVectorsAnalyzer.SplitProfileByCurves(pV, curves, hostFace.ParentHostM.DocH.Doc));
                        }

                        return resProfiles;
                    }
                }
            }
            catch
            {
            }
            return profiles;
        }


        #endregion

    }
}
