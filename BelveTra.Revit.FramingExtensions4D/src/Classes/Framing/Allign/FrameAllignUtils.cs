/*
 * Realigns a frame's studs to one picked stud, to a pair of studs, or to another frame by
 * rewriting the frame's first and last stud gaps (DGL1/DGR1), its spacing and its profile top
 * center point, and then handing the frame to FramingUpdater.UpdateFrame. AllignFrameByMainFrame
 * is a command-level entry that picks a stud and delegates to the updater, using the host's
 * Wood-configured frame as reference. UpdateStudAllignement projects the stud and the frame's side
 * lines onto a shared datum plane, turns those positions into start and end gaps through GetDLRs,
 * and picks which gap feeds Spacing from the stud spacing type that SetStudSpacingType may first
 * overwrite. The two IsAlign predicates read the frame's tool settings, and AllignWithMainFrame
 * uses one of them to align a frame against the host's main frame and, when that frame asks for
 * it, to its project base point grid. Several methods catch every exception and fall back to a
 * default result instead of throwing.
 */
using Ac.Gui.Forms;
using Ac.Mui;
using Ac.Revit;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Allign;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Selection;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.SplitExtentions;
using BelveTra.Utilities;
using BelveTra.Wpf.UI.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BelveTra.Geometry.Extensions;
using Utils = BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using DefaultConfig = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign
{
    /// <summary>
    /// Holds no state of its own; every value it reads or writes lives on the TotalFrame,
    /// WallFramingManager and FramingUpdater instances passed in.
    /// </summary>
    public static class FrameAllignUtils
    {
        public static Autodesk.Revit.UI.Result AllignFrameByMainFrame(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            // Cancelled is returned on every path except a completed update, including a Wood
            // frame, a missing reference frame or any exception.
            Autodesk.Revit.UI.Result result = Autodesk.Revit.UI.Result.Cancelled;
            try
            {
                WallAndFrames wallAndFr;

                // The picked element comes back as the return value, and the host with its frames
                // comes back through wallAndFr; both must be present for anything to happen.
                var studOrHead = StudSelectionManager.GetSingleStud(uiDoc, out wallAndFr, Classes.Utils.FramingLocalizationUtils.GetString("messageSelectStudAllign", ""));

                if (studOrHead != null && wallAndFr != null && wallAndFr.Frames != null && wallAndFr.Frames.Count > 0)
                {
                    // Only the first frame of the selection is aligned; any further frames in the
                    // list are left untouched.
                    TotalFrame frameToMod = wallAndFr.Frames[0];

                    // A frame whose configuration type is Wood cannot be aligned this way, because
                    // Wood frames are the ones used as reference below.
                    if (frameToMod.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.Wood)
                    {
                        MessageBoxUtilities.ShowMessage1(Localization.GetString("globalMessageSelectedFrameIsMainAllign"), MessageBoxIcon.Exclamation);
                        return result;
                    }

                    // Find yields the first Wood-configured frame of the host, or null when there
                    // is none, which leads to the message in the else branch.
                    TotalFrame compoundMainFrame = TotalFrameUtils.GetTotalFramesFromElement(wallAndFr.FrameHost).Find(x => x.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.Wood);

                    if (compoundMainFrame != null)
                    {
                        FramingUpdater frameUpdater = new FramingUpdater(wallAndFr.FrameHost, frameToMod);
                        frameUpdater._frameManager = new WallFramingManager(wallAndFr.FrameHost, frameToMod.LayerInfo.MainLayer, null, null);

                        var suc = frameUpdater.UpdateStudAllignement(uiDoc.Document, frameToMod, compoundMainFrame, wallAndFr.FrameHost);

                        // The update returns true only when the user cancelled it.
                        if (!suc)
                        {
                            // When the instance update reports true (cancelled), control falls
                            // through to the Cancelled result below.
                            return Autodesk.Revit.UI.Result.Succeeded;
                        }
                    }
                    else
                    {
                        MessageBoxUtilities.ShowMessage1(Utils.FramingLocalizationUtils.GetString("globalMessageSelectedFrameHostHasNoMainFrame", ""), MessageBoxIcon.Exclamation);
                    }
                }
            }
            catch
            { }

            // Any exception, including one raised during selection, is swallowed here and ends in
            // Cancelled.
            return result;
        }

        /// <summary>
        /// Returns false only when the frame's AutoAllignCripplesWithStuds setting is on and the
        /// caller asks to dis-align (allign is false), after telling the user why; every other
        /// case, including an exception while reading the setting, returns true.
        /// </summary>
        public static bool IsAllignByCripplesAllowed(bool allign, TotalFrame totalWallFrame)
        {
            try
            {
                if (totalWallFrame.CommonWallFrameInfo.ToolsSettings.AutoAllignCripplesWithStuds.Value)
                {
                    if (!allign)
                    {
                        MessageBoxUtilities.ShowMessage1(String.Format(Localization.GetString("globalMessageCantDissalignCripples"), Utils.FramingLocalizationUtils.GetString("globalCaptionAutoAllignCripplesWithStuds", "")), MessageBoxIcon.Exclamation);
                        return false;
                    }
                }
            }
            catch
            { }

            return true;
        }

        /// <summary>
        /// At most one of this predicate and the next can be true for a frame, since they differ
        /// only in the AlignWithMainFramePhysicalElements flag; a frame whose configuration type is
        /// a main frame gets false from both.
        /// </summary>
        public static bool IsAllignWithMainFrameNeeded(this TotalFrame frame)
        {
            bool retVal = !frame.GetConfigurationType().IsMainFrame() && (frame.CommonWallFrameInfo.ToolsSettings.AllignWithMainFrame && !frame.CommonWallFrameInfo.ToolsSettings.AlignWithMainFramePhysicalElements);
            return retVal;
        }

        public static bool IsAlignWithMainFramePhysicalElementsNeeded(this TotalFrame frame)
        {
            bool retVal = !frame.GetConfigurationType().IsMainFrame() && (frame.CommonWallFrameInfo.ToolsSettings.AllignWithMainFrame && frame.CommonWallFrameInfo.ToolsSettings.AlignWithMainFramePhysicalElements);
            return retVal;
        }

        /// <summary>
        /// Aligns frameManager.Frame to the host's main frame only when IsAllignWithMainFrameNeeded
        /// holds; any exception, for example a host without a main frame, leaves the manager as it
        /// was.
        /// </summary>
        public static void AllignWithMainFrame(WallFramingManager frameManager, FramingUpdater frameUpdater)
        {
            try
            {
                if (IsAllignWithMainFrameNeeded(frameManager.Frame))
                {
                    TotalFrame mainFrame = TotalFrameUtils.GetMainFrame(frameManager.FrameHost);
                    bool alignPhysicalElementProfilePoint;
                    XYZ alignPoint;
                    // The updater reports through the out values whether the alignment produced a
                    // profile point taken from physical elements, and which point that is.
                    frameUpdater.AlignByMainFrame(frameManager.FrameHost.Document, frameManager.Frame, mainFrame, frameManager.FrameHost, false, out alignPhysicalElementProfilePoint, out alignPoint);

                    if (alignPhysicalElementProfilePoint)
                    {
                        // The point is stored on the manager and locked so that later framing
                        // steps keep this center instead of computing their own.
                        frameManager.ProfileTopCenterPoint = alignPoint;
                        frameManager.ProfileTopCenterPointIsLocked = true;
                    }

                    // The grid setting read here is the main frame's, not the aligned frame's, so
                    // the project base point step follows the reference frame.
                    if (mainFrame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid)
                    {
                        FrameAllignByProjectBasePointUtils.UpdateStudAllignemenByProjectBasePoint(frameManager);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Rewrites frameToAllign's gaps and spacing so that its studs fall on the stud described
        /// by studProfileCurve (and on a second stud when studProfileCurve2 is given), then runs
        /// UpdateFrame when runUpdateOperation is true. Returns UpdateFrame's result, or false when
        /// the frame lacks a Left or Right side segment or when runUpdateOperation is false; in
        /// that last case the new values stay on frameToAllign without an update.
        /// </summary>
        public static bool UpdateStudAllignement(FramingUpdater updater, Document doc, TotalFrame frameToAllign, WallAndFrames allignWithFrame, string studUID, WallFramingManager wallFramingMngr, FrameDatumPlane commonPlane,
            Curve studProfileCurve, Curve studProfileCurve2 = null, DefaultConfig.Config.SpacingType explicitSpacingType = DefaultConfig.Config.SpacingType.Both,
            bool externalStudsAreFromOtherFramesInSameFrameHostAsSelectedframe = false, bool runUpdateOperation = true)
        {
            bool alignWithGridState = false;

            try
            {
                // The current AllignWithGrid value is saved and the flag cleared on the manager's
                // frame; the saved value is passed as UpdateFrame's last argument.
                alignWithGridState = wallFramingMngr.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid;
                wallFramingMngr.Frame.DefaultFrameInfo.DefaultVerticalStudsInfo.AllignWithGrid = false;

                if (studProfileCurve != null && studProfileCurve2 != null)
                {
                    //REIESTABLISH CURVE ORDER
                    CurveByDirectionComparer curveComparer = new CurveByDirectionComparer(frameToAllign.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), false);
                    // Sorting with a comparer built on the start-to-end direction makes the order
                    // of the two curves independent of the order the caller passed them in; later
                    // code takes curves[0] as the primary stud.
                    var curves = new List<Curve> { studProfileCurve, studProfileCurve2 };
                    curves.Sort(curveComparer);

                    studProfileCurve = curves[0];
                    studProfileCurve2 = curves[1];
                }
            }
            catch
            { }

            bool retVal = false;

            Frame.FrameSide startSide = Frame.FrameSide.Left;
            Frame.FrameSide endSide = Frame.FrameSide.Right;
            var segStart = frameToAllign.SideSegments.Find(x => x.Side == startSide);
            var segEnd = frameToAllign.SideSegments.Find(x => x.Side == endSide);

            // Both a Left and a Right side segment are needed to measure the frame; without them
            // nothing is changed and false is returned.
            if (segEnd != null && segStart != null)
            {
                // Runs before the Spacing choice below, because that choice reads the spacing type
                // this call may overwrite.
                SetStudSpacingType(studProfileCurve2, explicitSpacingType, frameToAllign);

                var crvSegStart = segStart.ProfileCurve.GetLine();
                var crvSegEnd = segEnd.ProfileCurve.GetLine();

                // The B value of the vertical stud symbol is the default stud width; half of it is
                // used at each side unless GetFrameWidth supplies per-side values.
                double halfProfileWidth = wallFramingMngr.FramingSymbols.VerticalStudSymbol.B;
                var halfBStart = halfProfileWidth / 2;
                var halfBEnd = halfProfileWidth / 2;
                var frameWidth = 0d;

                try
                {
                    frameWidth = Classes.DataClasses.TotalFrameUtils.GetFrameWidth(doc, frameToAllign.SideSegments, null, frameToAllign, out halfBStart, out halfBEnd);
                }
                catch
                { }

                if (frameWidth == 0)
                {
                    frameWidth = IntersectUtil.GetDistanceBetweenParallelLines(doc, crvSegStart, crvSegEnd) + halfProfileWidth;
                    halfBStart = halfProfileWidth / 2;
                    halfBEnd = halfProfileWidth / 2;
                }

                // All three points are projected onto the common plane and given Z 0, so the
                // distances in GetDLRs compare positions in the plane only.
                var profileTopCenterP = commonPlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(studProfileCurve, 0)).GetXYZWithZ(0);
                var startP = commonPlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(crvSegStart, 0)).GetXYZWithZ(0);
                var endP = commonPlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(crvSegEnd, 0)).GetXYZWithZ(0);

                var startOffset = frameToAllign.GetSideOffset(startSide);
                var endOffset = frameToAllign.GetSideOffset(endSide);

                bool isCloserToStart;
                double newStartDLR;
                double newEndDLR;
                GetDLRs(frameToAllign, halfBStart, halfBEnd, frameWidth, profileTopCenterP, startP, endP, startOffset, endOffset, out isCloserToStart, out newStartDLR, out newEndDLR);

                double externalStudNewStartDLR = 0d;
                XYZ externalStudProfileTopCenterP = null;

                // For the second stud only the end-side gap from GetDLRs is kept, in
                // externalStudNewStartDLR, and it is later written to the Right side.
                if (studProfileCurve2 != null)
                {
                    externalStudProfileTopCenterP = commonPlane.PointProjectionOnPlane(CurveUtils.GetEndPoint(studProfileCurve2, 0)).GetXYZWithZ(0);
                    bool isCloserToStartIsCloserToStart2;
                    double newStartDLR2;
                    GetDLRs(frameToAllign, halfBStart, halfBEnd, frameWidth, externalStudProfileTopCenterP, startP, endP, startOffset, endOffset, out isCloserToStartIsCloserToStart2, out newStartDLR2, out externalStudNewStartDLR);
                }

                // Spacing takes the gap that matches the spacing type: the start gap, the end gap,
                // or for Both and FreeBoth the larger of the two, so gaps of 0.3 and 0.5 give 0.5.
                if (frameToAllign.CommonWallFrameInfo.StudSpacingType.IsFromStart())
                {
                    frameToAllign.CommonWallFrameInfo.Spacing = newStartDLR;
                }
                else if (frameToAllign.CommonWallFrameInfo.StudSpacingType.IsFromEnd())
                {
                    frameToAllign.CommonWallFrameInfo.Spacing = newEndDLR;
                }
                else if (frameToAllign.CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.Both ||
                    frameToAllign.CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.FreeBoth)
                {
                    frameToAllign.CommonWallFrameInfo.Spacing = new double[] { newStartDLR, newEndDLR }.Max();
                }

                if (allignWithFrame != null)
                {
                    // Frames[0] is read without a check, so allignWithFrame must hold at least one
                    // frame; the special path needs both frames spacing from both ends and an
                    // equal SPLM.
                    if ((allignWithFrame.Frames[0].CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.Both ||
                        allignWithFrame.Frames[0].CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.FreeBoth) &&
                        (frameToAllign.CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.Both ||
                        frameToAllign.CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.FreeBoth) &&
                        DoubleUtilities.IsDoublesEqual(allignWithFrame.Frames[0].CommonWallFrameInfo.SPLM, frameToAllign.CommonWallFrameInfo.SPLM))
                    {
                        //CALCULATE NEW DGL1 DHR1 : 
                        //STEP 1: CALCULATE NEW WALL WIDTH
                        double totalWidthAllignWithFrame = IntersectUtil.GetDistanceBetweenParallelLines(doc, allignWithFrame.Frames[0].SideSegments[0].ProfileCurve.GetLine(), allignWithFrame.Frames[0].SideSegments[1].ProfileCurve.GetLine()) +
                            Classes.Framing.FrameEnds.FrameEndUtils.GetSideFamilySymbolOffset(Frame.FrameSide.Left, allignWithFrame.Frames[0], null, doc, 0) +
                            Classes.Framing.FrameEnds.FrameEndUtils.GetSideFamilySymbolOffset(Frame.FrameSide.Right, allignWithFrame.Frames[0], null, doc, 0);
                        //STEP 2: CALCULATE NEW DGR1
                        var newDGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(totalWidthAllignWithFrame - allignWithFrame.Frames[0].GetSideOffset(Frame.FrameSide.Left) - allignWithFrame.Frames[0].GetSideOffset(Frame.FrameSide.Right) - allignWithFrame.Frames[0].CommonWallFrameInfo.DGL1 - allignWithFrame.Frames[0].CommonWallFrameInfo.DGR1,
                            allignWithFrame.Frames[0].CommonWallFrameInfo.SPLM, true, frameToAllign.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing);
                        //STEP 3: CALCULATE NEW DGL1 WHEN DIRECTION OF FIRST STUD SELECTED (START SIDE OR END SIDE) TO BE THE SAME AS ALLIGN WIRTH FRAME
                        frameToAllign.CommonWallFrameInfo.StudSpacingType = DefaultConfig.Config.SpacingType.FreeBoth;
                        // The side nearer to the picked stud keeps the gap measured to that stud,
                        // and the opposite gap is derived from this frame's width minus offsets,
                        // the kept gap and newDGR1.
                        if (isCloserToStart)
                        {
                            frameToAllign.CommonWallFrameInfo.DGL1 = newStartDLR;
                            frameToAllign.CommonWallFrameInfo.DGR1 = CommonFrameInfo.RecalculateDglrFromSpacing(frameWidth - frameToAllign.GetSideOffset(Frame.FrameSide.Left) - frameToAllign.GetSideOffset(Frame.FrameSide.Right) - frameToAllign.CommonWallFrameInfo.DGL1 - newDGR1, frameToAllign.CommonWallFrameInfo.SPLM, true, frameToAllign.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing);
                        }
                        else
                        {
                            frameToAllign.CommonWallFrameInfo.DGR1 = newEndDLR;
                            frameToAllign.CommonWallFrameInfo.DGL1 = CommonFrameInfo.RecalculateDglrFromSpacing(frameWidth - frameToAllign.GetSideOffset(Frame.FrameSide.Left) - frameToAllign.GetSideOffset(Frame.FrameSide.Right) - frameToAllign.CommonWallFrameInfo.DGR1 - newDGR1, frameToAllign.CommonWallFrameInfo.SPLM, true, frameToAllign.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing);
                        }
                    }
                    else
                    {
                        // When the two frames do not share spacing type and SPLM, only the
                        // start-side gap is set from the picked stud.
                        frameToAllign.CommonWallFrameInfo.SetDGLR(startSide, newStartDLR);
                    }
                }
                else
                {
                    if (studProfileCurve2 != null)
                    {
                        frameToAllign.CommonWallFrameInfo.StudSpacingType = DefaultConfig.Config.SpacingType.FreeBoth;
                        // With two studs the type becomes FreeBoth and the Right gap comes from
                        // the second stud, so the spacing is anchored on both sides.
                        frameToAllign.CommonWallFrameInfo.SetDGLR(Frame.FrameSide.Right, externalStudNewStartDLR);
                    }

                    frameToAllign.CommonWallFrameInfo.SetDGLR(startSide, newStartDLR);

                    // The right-side gap is recalculated from the frame width only after the
                    // start-side gap has been written, since that recalculation uses the new
                    // value.
                    frameToAllign.RecalculateDGR1(frameWidth, wallFramingMngr.FrameHostProfile);

                    if (studProfileCurve2 == null)
                    {
                        // With a single stud, a stud found at a wall end under studUID gets that
                        // side's gap set to one full SPLM; this runs after RecalculateDGR1, so it
                        // is not overwritten by it.
                        VerticalFrameSegment studBeamIntersection = frameToAllign.SearchWallEndStudByBeamUid(studUID);

                        if (studBeamIntersection != null)
                        {
                            frameToAllign.CommonWallFrameInfo.SetDGLR(studBeamIntersection.Side, frameToAllign.CommonWallFrameInfo.SPLM);
                        }
                    }
                }

                if (studProfileCurve2 != null)
                {
                    // The new center is taken from the two studs unless they belong to other
                    // frames of the same host, which
                    // GLOBAL_SETTINGS.ALLOW_ALLIGN_TO_SET_NEW_CENTER can override.
                    if (!externalStudsAreFromOtherFramesInSameFrameHostAsSelectedframe || GLOBAL_SETTINGS.ALLOW_ALLIGN_TO_SET_NEW_CENTER)
                    {

                        wallFramingMngr.ProfileTopCenterPoint = profileTopCenterP.GetMiddlePoint(externalStudProfileTopCenterP);
                        // The distance is measured from the start point along the frame's
                        // left-to-right vector, less the start half-width: a midpoint 1.5 from
                        // startP with halfBStart of 0.05 gives 1.45.
                        frameToAllign.CommonWallFrameInfo.TopProfileCenterPointDistanceFromStart = startP.GetDistance(wallFramingMngr.ProfileTopCenterPoint, wallFramingMngr.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 0) - halfBStart;
                    }
                    else
                    {
                        if (frameToAllign.GetConfigurationType() != DefaultConfig.Config.ConfigurationType.Wood)
                        {
                            // Otherwise the center is copied from a freshly built manager for the
                            // host's first Wood frame; a Wood frame being aligned, or a host
                            // without one, keeps its current center.
                            var mainFrame = TotalFrameUtils.GetTotalFramesFromElement(wallFramingMngr.FrameHost).Find(x => x.GetConfigurationType() == DefaultConfig.Config.ConfigurationType.Wood);

                            if (mainFrame != null)
                            {
                                var mainFramingManager = new WallFramingManager(wallFramingMngr.FrameHost, mainFrame.LayerInfo.MainLayer, null, null);

                                wallFramingMngr.ProfileTopCenterPoint = commonPlane.PointProjectionOnPlane(mainFramingManager.ProfileTopCenterPoint);
                                frameToAllign.CommonWallFrameInfo.TopProfileCenterPointDistanceFromStart = startP.GetDistance(wallFramingMngr.ProfileTopCenterPoint, wallFramingMngr.Frame.CommonWallFrameInfo.FrameV.LeftToRight, 0) - halfBStart;
                            }
                        }
                    }
                }

                if (runUpdateOperation)
                {
                    // True is passed when a second stud was used, together with the center point
                    // and the grid flag saved at the start.
                    retVal = updater.UpdateFrame(frameToAllign, true, null, studProfileCurve2 != null, wallFramingMngr.ProfileTopCenterPoint, alignWithGridState);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Turns a stud position into new start and end gaps for frameToAlign: it projects the
        /// stud-to-side distances on the start-to-end direction, corrects them by side offsets,
        /// decides which side is nearer, and derives the end gap from the frame width left after
        /// the start gap. halfBEnd does not enter any result.
        /// </summary>
        public static void GetDLRs(TotalFrame frameToAlign, double halfBStart, double halfBEnd, double frameWidth, XYZ studStartPOnPlane, XYZ sideCurveStartPOnPlane, XYZ sideCurveEndPOnPlane, double startOffset, double endOffset, out bool isCloserToStart, out double newStartDLR, out double newEndDLR)
        {
            isCloserToStart = true;
            XYZ vectorFromStudOnWallSideToStudAllign = VectorUtils.GetVector(studStartPOnPlane, sideCurveStartPOnPlane);

            var vPToSectionStart = Math.Abs(vectorFromStudOnWallSideToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()));
            XYZ vectorFromStudOnWallSideEndToStudAllign = VectorUtils.GetVector(studStartPOnPlane, sideCurveEndPOnPlane);
            var vPToSectionEnd = Math.Abs(vectorFromStudOnWallSideEndToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()));
            // Each straight distance is scaled by the absolute dot product of its vector with the
            // start-to-end direction; points 2.0 apart with a dot of 0.8 give 1.6.
            var distanceStudToWallSideStart = studStartPOnPlane.DistanceTo(sideCurveStartPOnPlane) * vPToSectionStart;
            var distanceStudToWallSideend = studStartPOnPlane.DistanceTo(sideCurveEndPOnPlane) * vPToSectionEnd;

            // The sign of the dot product tells on which side of the start point the stud lies,
            // and so whether the side offset lengthens or shortens the distance.
            if (vectorFromStudOnWallSideToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()) > 0)
            {
                distanceStudToWallSideStart += startOffset;
            }
            else
            {
                distanceStudToWallSideStart -= startOffset;
            }

            if (vectorFromStudOnWallSideEndToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()) > 0)
            {
                distanceStudToWallSideend -= endOffset;
            }
            else
            {
                distanceStudToWallSideend += endOffset;
            }

            // On equal distances isCloserToStart keeps its initial true, so ties go to the start
            // side.
            if (distanceStudToWallSideStart > distanceStudToWallSideend)
            {
                isCloserToStart = false;
            }

            // The start half-width is removed or added with the same sign rule, so the gap is
            // measured to the stud face rather than its center.
            if (vectorFromStudOnWallSideToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()) > 0)
            {
                distanceStudToWallSideStart -= halfBStart;
            }
            else
            {
                distanceStudToWallSideStart += halfBStart;
            }

            var allowFirstLastSpacingBiggerThenStudSpacing = frameToAlign.CommonWallFrameInfo.ToolsSettings.AllowFirstLastSpacingBiggerThenStudSpacing;
            newStartDLR = CommonFrameInfo.RecalculateDglrFromSpacing(distanceStudToWallSideStart, frameToAlign.CommonWallFrameInfo.SPLM, true, allowFirstLastSpacingBiggerThenStudSpacing);

            if (vectorFromStudOnWallSideToStudAllign.DotProduct(frameToAlign.CommonWallFrameInfo.StartToEndDirection.GetXYZ()) > 0)
            {
                // For a stud on this side the gap is replaced by the remainder to the next full
                // spacing: SPLM 0.6 and 0.2 give 0.4, and an exact multiple such as 0 gives a full
                // 0.6 instead of zero.
                newStartDLR = frameToAlign.CommonWallFrameInfo.SPLM - newStartDLR % frameToAlign.CommonWallFrameInfo.SPLM;
                // The end gap is whatever the frame width leaves after both side offsets and the
                // final start gap, passed through RecalculateDglrFromSpacing with the same SPLM
                // and settings.
                newEndDLR = CommonFrameInfo.RecalculateDglrFromSpacing(frameWidth - frameToAlign.GetSideOffset(Frame.FrameSide.Left) - frameToAlign.GetSideOffset(Frame.FrameSide.Right) - newStartDLR, frameToAlign.CommonWallFrameInfo.SPLM, true, allowFirstLastSpacingBiggerThenStudSpacing);
            }
            else
            {
                newEndDLR = CommonFrameInfo.RecalculateDglrFromSpacing(frameWidth - frameToAlign.GetSideOffset(Frame.FrameSide.Left) - frameToAlign.GetSideOffset(Frame.FrameSide.Right) - newStartDLR, frameToAlign.CommonWallFrameInfo.SPLM, true, allowFirstLastSpacingBiggerThenStudSpacing);
            }
        }

        /// <summary>
        /// Both serves as "no explicit choice": any other explicit type is copied to the frame,
        /// while with Both and no second stud a FreeBoth frame falls back to Start; every other
        /// case leaves the type unchanged.
        /// </summary>
        private static void SetStudSpacingType(Curve studProfileCurve2, DefaultConfig.Config.SpacingType explicitSpacingType, TotalFrame frameToAllign)
        {
            if (!(explicitSpacingType == DefaultConfig.Config.SpacingType.Both))
            {
                frameToAllign.CommonWallFrameInfo.StudSpacingType = explicitSpacingType;
            }
            else if (studProfileCurve2 == null)
            {
                // FreeBoth needs two anchoring studs, so with a single stud the frame is set to
                // space from the start instead.
                if (frameToAllign.CommonWallFrameInfo.StudSpacingType == DefaultConfig.Config.SpacingType.FreeBoth)
                {
                    frameToAllign.CommonWallFrameInfo.StudSpacingType = DefaultConfig.Config.SpacingType.Start;
                }
            }
        }
    }
}
