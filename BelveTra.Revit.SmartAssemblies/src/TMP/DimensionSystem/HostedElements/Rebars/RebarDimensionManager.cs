/*
 * Places dimensions and length text notes on reinforcement bars in a Revit view. DimensionRebars
 * is the entry point: it builds a RebarPredimensionInfo for each visible Rebar, RebarInSystem and
 * container item, drops those the settings exclude, groups the rest by plane and orientation, and
 * passes each group to DimensionAllignedRebars. That method gathers and deduplicates geometry
 * references and creates one dimension through CreateDimensionNotSingle. Bars shown as a single
 * bar go through DimenionRebar, which chains dimensions along straight segments that meet at right
 * angles and places rotated length text notes otherwise. The frame lines, host face references and
 * dimension type given to the constructor are shared by every call, and kept dimensions are
 * recorded in the caller's width or height DimensionsPair.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.Extentions.Common.StorageClasses;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartAssemblies.DimensioningConfig;
using BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.HostedElements.Comparers;
using BelveTra.Revit.SmartAssemblies.TMP.Rebars;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.Utilities.EnumUtils;
using BelveTra.WorkshopDrawings;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using TextNote = BelveTra.WorkshopDrawings.TextNote;
using static BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies.Rebar.Helpper.RebarDimensionManager;

namespace BelveTra.Revit.SmartAssemblies.TMP.DimensionSystem.HostedElements.Rebars
{
    /// <summary>
    /// Holds the frame lines, host face references and settings for a dimensioning pass.
    /// DimensionRebars and its helpers read every field, and only CreatedTextNotes is added to
    /// after construction.
    /// </summary>
    public class RebarDimensionManager
    {
        /// <summary>
        /// Source of the text note type and of the distance factor used by the text note path; the
        /// dimension paths take their factors from allowSettings instead.
        /// </summary>
        private SmartAssembliesSettingsVM _settings;
        /// <summary>
        /// Frame lines the dimensions are placed on: top and bottom carry width dimensions, left
        /// and right carry height dimensions. A null frame line leaves a single-bar dimension on
        /// its own offset line, and grouped dimensions meant for that side are not created.
        /// </summary>
        private Line topLine = null;
        private Line bottomLine = null;
        private Line leftLine = null;
        private Line rightLine = null;
        /// <summary>
        /// Element planes each info uses to work out its position and its distances to the host's
        /// sides.
        /// </summary>
        private ElementPlanes planes = null;
        /// <summary>
        /// Switches and factors that decide which bar orientations get dimensions, on which side
        /// they go and how far they sit from the element.
        /// </summary>
        private AllowRebars allowSettings = null;
        /// <summary>
        /// Host face references appended to rebar dimensions: the left/right list to width
        /// measures, the top/bottom list to height measures.
        /// </summary>
        private List<FaceAndReference> priorityLeftRight = new List<FaceAndReference>();
        private List<FaceAndReference> priorityTopBottom = new List<FaceAndReference>();
        /// <summary>
        /// Dimension type for every created dimension; when null, NewDimension is called without a
        /// type and the document default applies.
        /// </summary>
        private DimensionType dimType = null;
        /// <summary>
        /// Public so that the text notes created by the text note path can be reached after the
        /// pass; this class only adds to it and never clears it.
        /// </summary>
        public List<Element> CreatedTextNotes = new List<Element>();

        /// <summary>
        /// Stores the arguments as given, with no copies and no null checks. The two priority lists
        /// are kept by reference, so later changes the caller makes to them show up in later
        /// dimensions.
        /// </summary>
        public RebarDimensionManager(Line topLine, Line bottomLine, Line leftLine, Line rightLine, ElementPlanes planes, AllowRebars allowSettings, List<FaceAndReference> priorityLeftRight, List<FaceAndReference> priorityTopBottom, DimensionType dt, SmartAssembliesSettingsVM settings)
        {
            _settings = settings;
            dimType = dt;
            this.topLine = topLine;
            this.bottomLine = bottomLine;
            this.leftLine = leftLine;
            this.rightLine = rightLine;
            this.planes = planes;
            this.allowSettings = allowSettings;
            this.priorityLeftRight = priorityLeftRight;
            this.priorityTopBottom = priorityTopBottom;
        }

        /// <summary>
        /// Dimensions the visible bars in view v and returns the created dimensions split into
        /// width (placed top or bottom) and height (placed left or right). Both pairs are created
        /// empty before any work. Any exception inside the main block is swallowed, so a failure
        /// partway through returns whatever was recorded up to that point.
        /// </summary>
        public void
          DimensionRebars(List<RebarContainer> rebarContainers, List<Rebar> rbs, List<RebarInSystem> rebarsInSystem, View v, out DimensionsPair width, out DimensionsPair height)
        {
            // These visibility filters run before the try block, so a null input list raises to
            // the caller instead of being swallowed. Elements whose category is hidden in the view
            // are dropped here.
            List<Rebar> rebars = rbs.FindAll(x => x != null && x.Category != null && x.Category.get_Visible(v)).ToList();
            List<RebarInSystem> rebarsIS = rebarsInSystem.FindAll(x => x != null && x.Category != null && x.Category.get_Visible(v)).ToList();
            List<RebarContainer> rContainers = rebarContainers.FindAll(x => x != null && x.Category != null && x.Category.get_Visible(v)).ToList();

            width = new DimensionsPair();
            height = new DimensionsPair();
            try
            {
                // Nothing is done without a view or without at least one visible bar of some kind.
                if (v != null &&
                    (
                      (rebars != null && rebars.Count > 0) ||
                      (rebarsIS != null && rebarsIS.Count > 0) ||
                      (rContainers != null && rContainers.Count > 0)
                    ))
                {
                    List<RebarPredimensionInfo> rebarsInfos = new List<RebarPredimensionInfo>();
                    // Regenerates the document so that the geometry and positions read by the info
                    // objects reflect any pending model changes.
                    DocumentRefreshUtils.RegenerateDocument(v.Document);
                    foreach (Rebar rebar in rebars)
                    {
                        // Each info works out its position relative to the element planes first
                        // and then its distances to the sides. The filters below read Position and
                        // the direction properties of each info.
                        RebarPredimensionInfo rInfo = new RebarPredimensionInfo(rebar, v);
                        rInfo.CalculateRebarPossition(planes);
                        rInfo.CalculateRebarDistancesToSides(planes);
                        rebarsInfos.Add(rInfo);
                    }

                    foreach (RebarInSystem rebar in rebarsIS)
                    {
                        RebarPredimensionInfo rInfo = new RebarPredimensionInfo(rebar, v);
                        rInfo.CalculateRebarPossition(planes);
                        rInfo.CalculateRebarDistancesToSides(planes);
                        rebarsInfos.Add(rInfo);
                    }

                    foreach (RebarContainer rebar in rContainers)
                    {
                        // A container contributes one info per item it holds, each built from both
                        // the container and the item.
                        foreach (RebarContainerItem rebarItem in rebar)
                        {
                            RebarPredimensionInfo rInfo = new RebarPredimensionInfo(rebar, rebarItem, v);
                            rInfo.CalculateRebarPossition(planes);
                            rInfo.CalculateRebarDistancesToSides(planes);
                            rebarsInfos.Add(rInfo);
                        }
                    }

                    // Bars whose category or type is switched off in the settings are dropped
                    // before any grouping, so no later pass sees them.
                    rebarsInfos.RemoveAll(x => !x.Allow(allowSettings.DimensionReinforcementCategoriesAndTypes));

                    // Keeps bars that can be dimensioned with several lines in the measured
                    // direction and that are not shown as one bar in the view. The flag selects
                    // width (true) or height (false).
                    Func<RebarPredimensionInfo, bool, bool> filter = (x, measureWidth) => x.CanMeasureWithMultiLines(measureWidth) && !x.IsRebarAsSingleInView;
                    List<List<RebarPredimensionInfo>> horizontalBySamePlane = new List<List<RebarPredimensionInfo>>();
                    List<List<RebarPredimensionInfo>> verticalBySamePlane = new List<List<RebarPredimensionInfo>>();

                    // Bars perpendicular to the view and lying in a horizontal or vertical plane;
                    // the bar-set passes further down dimension these lists.
                    var horizontalWithNumberSpacing = rebarsInfos.Where(x => filter(x, true) && x.IsPerpendicularToView() && x.RebarPlanePossition == RebarPlanePossitionFromViewPerspective.Horizontal).ToList();
                    var verticalWithNumberSpacing = rebarsInfos.Where(x => filter(x, false) && x.IsPerpendicularToView() && x.RebarPlanePossition == RebarPlanePossitionFromViewPerspective.Vertical).ToList();
                    List<RebarPredimensionInfo> toBottom = new List<RebarPredimensionInfo>();
                    List<RebarPredimensionInfo> toTop = new List<RebarPredimensionInfo>();
                    bool checkForSamePlane = true;
                    var parallelBarSetsInView = rebarsInfos.Where(x => x.IsParallelToView()).ToList();

                    bool barSetsGroupByAlligment = true;

                    // Grouped path. Each orientation enabled in the settings has its own block,
                    // and each block adds what it dimensions to horizontalBySamePlane or
                    // verticalBySamePlane so that the single-bar loop at the end can skip those
                    // bars.
                    if (barSetsGroupByAlligment)
                    {
                        if (allowSettings.ParallelToViewPlane.Horizontal)
                        {
                            // Horizontal bars parallel to the view are height measures, so the
                            // filter gets false. Their outlines are computed before the overlap
                            // pass below.
                            var horizontalP = rebarsInfos.Where(x => filter(x, false) && x.RebarDrivingCurveDirection == DirectionOfRebars.Horizontal).ToList();
                            horizontalP.ForEach(x => x.CalculateOutlines());
                            // After grouping by plane, each plane gets a left dimension, a right
                            // dimension or both, depending on the positioning rule.
                            var horizontalBySamePlane2 = GroupRebarsBySamePlane(v, horizontalP, true);
                            foreach (var l in horizontalBySamePlane2)
                            {
                                if (allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopAndBottom || allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopOnly)
                                {
                                    // Left side (TopAndBottom or TopOnly): only bars allowed for
                                    // index 0 take part. GetOverlapingByControllingLine2 sorts
                                    // them along view right and keeps those whose span along view
                                    // up is not already covered, and the survivors are dimensioned
                                    // on leftLine into height.
                                    var horizontalWithNumberSpacingT = GetOverlapingByControllingLine2(v, l.FindAll(x => x.Allow(allowSettings.CommonDimensioningInView, 0)), v.RightDirection, v.UpDirection);
                                    horizontalBySamePlane.Add(horizontalWithNumberSpacingT);
                                    DimensionAllignedRebars(v, leftLine, height, rebarsInfos, horizontalWithNumberSpacingT, TextNote.PositionType.Left, false, checkForSamePlane);
                                }

                                if (allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopAndBottom || allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.BottomOnly)
                                {
                                    // Right side mirrors the left one: index 1, sorted along the
                                    // negated right direction so the order runs the other way, and
                                    // dimensioned on rightLine.
                                    var horizontalWithNumberSpacingB = GetOverlapingByControllingLine2(v, l.FindAll(x => x.Allow(allowSettings.CommonDimensioningInView, 1)), v.RightDirection.Negate(), v.UpDirection);
                                    horizontalBySamePlane.Add(horizontalWithNumberSpacingB);
                                    DimensionAllignedRebars(v, rightLine, height, rebarsInfos, horizontalWithNumberSpacingB, TextNote.PositionType.Right, false, checkForSamePlane);
                                }
                            }
                        }
                        if (allowSettings.ParallelToViewPlane.Vertical)
                        {
                            // Vertical bars parallel to the view are width measures. They are
                            // sorted along view up and their spans are compared along view right.
                            // Here BottomOnly and TopAndBottom give the bottom dimension (index
                            // 0), while TopOnly and TopAndBottom give the top one (index 1).
                            var verticalP = rebarsInfos.Where(x => filter(x, true) && x.RebarDrivingCurveDirection == DirectionOfRebars.Vertical).ToList();
                            verticalP.ForEach(x => x.CalculateOutlines());
                            var verticalBySamePlane2 = GroupRebarsBySamePlane(v, verticalP, true);
                            foreach (var l in verticalBySamePlane2)
                            {
                                if (allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopAndBottom || allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.BottomOnly)
                                {
                                    var horizontalWithNumberSpacingT = GetOverlapingByControllingLine2(v, l.FindAll(x => x.Allow(allowSettings.CommonDimensioningInView, 0)), v.UpDirection, v.RightDirection);
                                    verticalBySamePlane.Add(horizontalWithNumberSpacingT);
                                    DimensionAllignedRebars(v, bottomLine, width, rebarsInfos, horizontalWithNumberSpacingT, TextNote.PositionType.Bottom, true, checkForSamePlane);
                                }

                                if (allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopAndBottom || allowSettings.CommonDimensioningInView.PositioningRule == RebarDimensionPositioningRules.TopOnly)
                                {
                                    var horizontalWithNumberSpacingT = GetOverlapingByControllingLine2(v, l.FindAll(x => x.Allow(allowSettings.CommonDimensioningInView, 1)), v.UpDirection.Negate(), v.RightDirection);
                                    verticalBySamePlane.Add(horizontalWithNumberSpacingT);
                                    DimensionAllignedRebars(v, topLine, width, rebarsInfos, horizontalWithNumberSpacingT, TextNote.PositionType.Top, true, checkForSamePlane);
                                }
                            }
                        }

                        if (allowSettings.PerpendicularToViewPlane.Vertical)
                        {
                            // Bars running toward the viewer are split by their Position flags:
                            // Bottom-flagged bars are dimensioned on bottomLine and Top-flagged
                            // bars on topLine. A bar flagged both appears in both dimensions.
                            var rbVertical = rebarsInfos.Where(x => filter(x, true) && x.Position.Has(TextNote.PositionType.Bottom) && x.RebarDrivingCurveDirection == DirectionOfRebars.FromViewer).ToList();
                            verticalBySamePlane.Add(rbVertical);
                            DimensionAllignedRebars(v, bottomLine, width, rebarsInfos, rbVertical, checkForSamePlane: true);
                            var rbVerticalT = new List<RebarPredimensionInfo>(rebarsInfos.Where(x => filter(x, true) && x.Position.Has(TextNote.PositionType.Top) && x.RebarDrivingCurveDirection == DirectionOfRebars.FromViewer));
                            verticalBySamePlane.Add(rbVerticalT);
                            DimensionAllignedRebars(v, topLine, width, rebarsInfos, rbVerticalT, checkForSamePlane: true);
                        }
                        if (allowSettings.PerpendicularToViewPlane.Horizontal)
                        {
                            // Same split for height: Left-flagged bars go on leftLine and
                            // Right-flagged bars on rightLine, all recorded into height.
                            var rbHorizontalLeftOrTop = rebarsInfos.Where(x => filter(x, false) && x.Position.Has(TextNote.PositionType.Left) && x.RebarDrivingCurveDirection == DirectionOfRebars.FromViewer).ToList();
                            horizontalBySamePlane.Add(rbHorizontalLeftOrTop);
                            DimensionAllignedRebars(v, leftLine, height, rebarsInfos, rbHorizontalLeftOrTop, measureWidth: false, checkForSamePlane: true);
                            var rbHorizontalRightOrBottom = rebarsInfos.Where(x => filter(x, false) && x.Position.Has(TextNote.PositionType.Right) && x.RebarDrivingCurveDirection == DirectionOfRebars.FromViewer).ToList();
                            horizontalBySamePlane.Add(rbHorizontalRightOrBottom);
                            DimensionAllignedRebars(v, rightLine, height, rebarsInfos, rbHorizontalRightOrBottom, measureWidth: false, checkForSamePlane: true);
                        }
                    }
                    else
                    {
                        // Alternative path that filters by the side overlap flags on OverlapInfo
                        // instead of grouping by plane and covered span.
                        if (allowSettings.ParallelToViewPlane.Vertical)
                        {
                            var rbVertical = rebarsInfos.Where(x => filter(x, true) && !x.OverlapInfo.IsOverlapedFromBottom && x.RebarDrivingCurveDirection == DirectionOfRebars.Vertical).ToList();
                            verticalBySamePlane.Add(rbVertical);
                            DimensionAllignedRebars(v, bottomLine, width, rebarsInfos, rbVertical, TextNote.PositionType.Bottom, true, checkForSamePlane);
                            var rbVerticalT = rebarsInfos.Where(x => filter(x, true) && !x.OverlapInfo.IsOverlapedFromTop && x.RebarDrivingCurveDirection == DirectionOfRebars.Vertical).ToList();
                            verticalBySamePlane.Add(rbVerticalT);
                            DimensionAllignedRebars(v, topLine, width, rebarsInfos, rbVerticalT, TextNote.PositionType.Top, true, checkForSamePlane);
                        }
                        if (allowSettings.ParallelToViewPlane.Horizontal)
                        {
                            var rbHorizontalLeft = rebarsInfos.Where(x => filter(x, false) && !x.OverlapInfo.IsOverlapedFromLeft && x.RebarDrivingCurveDirection == DirectionOfRebars.Horizontal).ToList();
                            horizontalBySamePlane.Add(rbHorizontalLeft);
                            DimensionAllignedRebars(v, leftLine, height, rebarsInfos, rbHorizontalLeft, TextNote.PositionType.Left, false, checkForSamePlane);
                            var rbHorizontalRight = rebarsInfos.Where(x => filter(x, false) && !x.OverlapInfo.IsOverlapedFromRight && x.RebarDrivingCurveDirection == DirectionOfRebars.Horizontal).ToList();
                            horizontalBySamePlane.Add(rbHorizontalRight);
                            DimensionAllignedRebars(v, rightLine, height, rebarsInfos, rbHorizontalRight, TextNote.PositionType.Right, false, checkForSamePlane);
                        }
                    }

                    bool hasBSVertical = false;
                    bool isBarSetNeedToPassSimple = false;
                    bool eventIfBarset = false;
                    // Bar-set passes with checkForSamePlane false: each list becomes one group,
                    // and CreateDimensionNotSingle files the result as a bar set. The vertical
                    // setting measures the horizontal sets into height on rightLine, and the
                    // horizontal setting measures the vertical sets into width on topLine.
                    if (allowSettings.ParallelBarSetsInView.Vertical)
                    {
                        DimensionAllignedRebars(v, rightLine, height, rebarsInfos, horizontalWithNumberSpacing, measureWidth: false, checkForSamePlane: eventIfBarset);
                        DimensionAllignedRebars(v, rightLine, height, rebarsInfos, toBottom, measureWidth: false, checkForSamePlane: eventIfBarset);
                    }
                    if (allowSettings.ParallelBarSetsInView.Horizontal)
                    {
                        DimensionAllignedRebars(v, topLine, width, rebarsInfos, verticalWithNumberSpacing, checkForSamePlane: eventIfBarset);
                        DimensionAllignedRebars(v, topLine, width, rebarsInfos, toTop, checkForSamePlane: eventIfBarset);
                    }
                    bool hasBSHorizontal = false;
                    // Bars shown as a single bar in the view are handled one by one after the
                    // grouped passes. The Id lookups below find those a grouped pass already
                    // covered.
                    var barSetsOrClustorsInView = rebarsInfos.FindAll(x => x.IsRebarAsSingleInView);
                    foreach (var rInfo in barSetsOrClustorsInView)
                    {
                        bool isInVerticalGroup = false;
                        bool isInHorizontalGroup = false;

                        if (verticalBySamePlane.Any(x => x.Any(y => y.RebarOrRebarInSystem.Id == rInfo.RebarOrRebarInSystem.Id)))
                        {
                            isInVerticalGroup = true;
                        }
                        if (horizontalBySamePlane.Any(x => x.Any(y => y.RebarOrRebarInSystem.Id == rInfo.RebarOrRebarInSystem.Id)))
                        {
                            isInHorizontalGroup = true;
                        }

                        // Height is measured (measureWidth false) only for bars that are in no
                        // horizontal group. height is passed as the target pair and width as the
                        // opposite pair, which receives any dimension whose line runs along view
                        // right.
                        if (!isInHorizontalGroup)
                        {
                            DimenionRebar(rInfo, priorityLeftRight, ref height, ref width, false);
                        }

                        // The width pass is gated on the bar not being shown as a single bar in
                        // the view and not belonging to any vertical group; it passes the pairs
                        // swapped.
                        if (!rInfo.IsRebarAsSingleInView)
                        {
                            if (!isInVerticalGroup)
                            {
                                DimenionRebar(rInfo, priorityLeftRight, ref width, ref height, true);
                            }
                        }
                    }

                    // Every list of both pairs is reversed before returning, so callers see the
                    // dimensions in reverse order of creation.
                    width.BottomOrRightDimensions.Reverse();
                    width.TopOrLeftDimensions.Reverse();
                    height.BottomOrRightDimensions.Reverse();
                    height.TopOrLeftDimensions.Reverse();
                }
            }
            catch { }
        }

        /// <summary>
        /// Picks, in sort order, the bars whose priority line widens the span already covered along
        /// controlDirection. The first bar sets the span. A later bar is kept when the direction
        /// from a current extreme to one of its projected ends matches controlDirection on that
        /// side, and that extreme then moves. Projection onto an unbound line through the origin
        /// means only positions along controlDirection count.
        /// </summary>
        private static List<RebarPredimensionInfo> GetOverlapingByControllingLine(View v, List<RebarPredimensionInfo> horizontalInSamePlane, XYZ sortDirection, XYZ controlDirection)
        {
            Line controlLine = LineUtils.NewLineUnbound(XYZ.Zero, controlDirection);
            XYZ leftMost = null;
            XYZ rightMost = null;
            List<RebarPredimensionInfo> overlaping = new List<RebarPredimensionInfo>();

            RebarPredimensionInfoByRepresentingLineDirectionComparer rpID = new RebarPredimensionInfoByRepresentingLineDirectionComparer(sortDirection, v.Document);
            XYZ_ByDirectionComparer pointComparer = new XYZ_ByDirectionComparer(controlDirection);
            // Sorts the caller's list in place.
            horizontalInSamePlane.Sort(rpID);

            foreach (var rInfo in horizontalInSamePlane)
            {
                bool noOverlapFound = false;
                {
                    if (leftMost == null)
                    {
                        leftMost = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 0));
                        rightMost = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 1));
                        // Swaps the first span's ends so that leftMost is the lower end along
                        // controlDirection.
                        if (pointComparer.Compare(leftMost, rightMost) == 1)
                        {
                            var temp = leftMost;
                            leftMost = rightMost;
                            rightMost = temp;
                        }
                        noOverlapFound = true;
                    }
                    else
                    {
                        XYZ lmp = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 0));
                        XYZ rmp = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 1));

                        {
                            if (VectorUtils.GetVector(rightMost, lmp).IsAlmostEqualTo(controlDirection))
                            {
                                rightMost = lmp;
                                noOverlapFound = true;
                            }
                            if (VectorUtils.GetVector(rightMost, rmp).IsAlmostEqualTo(controlDirection))
                            {
                                rightMost = rmp;
                                noOverlapFound = true;
                            }

                            if (VectorUtils.GetVector(lmp, leftMost).IsAlmostEqualTo(controlDirection))
                            {
                                leftMost = lmp;
                                noOverlapFound = true;
                            }
                            if (VectorUtils.GetVector(rmp, leftMost).IsAlmostEqualTo(controlDirection))
                            {
                                leftMost = rmp;
                                noOverlapFound = true;
                            }
                        }
                    }
                }

                if (noOverlapFound)
                {
                    overlaping.Add(rInfo);
                }
            }
            return overlaping;
        }

        /// <summary>
        /// Returns, in sort order, the bars whose priority line still covers some part of the
        /// control axis once the parts covered by earlier kept bars are cut away. Each candidate is
        /// projected onto an unbound line through the origin along controlDirection and checked
        /// against every kept segment, and whatever is left of it joins the kept segments. Any
        /// exception ends the scan and returns the bars found so far.
        /// </summary>
        private static List<RebarPredimensionInfo> GetOverlapingByControllingLine2(View v, List<RebarPredimensionInfo> horizontalInSamePlane, XYZ sortDirection, XYZ controlDirection)
        {
            List<RebarPredimensionInfo> overlapping = new List<RebarPredimensionInfo>();

            try
            {
                Line controlLine = LineUtils.NewLineUnbound(XYZ.Zero, controlDirection);
                XYZ leftMost = null;
                XYZ rightMost = null;

                RebarPredimensionInfoByRepresentingLineDirectionComparer rpID = new RebarPredimensionInfoByRepresentingLineDirectionComparer(sortDirection, v.Document);
                XYZ_ByDirectionComparer pointComparer = new XYZ_ByDirectionComparer(controlDirection);
                // Sorting in place decides which of two bars over the same span is kept: the one
                // that sorts earlier wins.
                horizontalInSamePlane.Sort(rpID);

                // Lengths are in Revit internal feet. 0.25 is the shortest leftover piece that
                // counts as uncovered for laid-out sets, and the end gap used in the Superset
                // case.
                double tolerance = 0.25;
                List<Line> mergedAndSplitedLines = new List<Line>();
                foreach (RebarPredimensionInfo rInfo in horizontalInSamePlane)
                {
                    bool noOverlapFound = false;

                    XYZ lmp = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 0));
                    XYZ rmp = ProjectionUtils.GetPointProjected(controlLine, CurveUtils.GetEndPoint(rInfo.OverlapInfo.LineRepresentingForPriority, 1));

                    Line lineRepresenting = null;
                    {
                        // Orders the projected ends so that the line runs along controlDirection.
                        // A null line, checked just below, skips the bar without keeping it.
                        if (pointComparer.Compare(lmp, rmp) == 1)
                        {
                            var temp = lmp;
                            lmp = rmp;
                            rmp = temp;
                        }
                        lineRepresenting = LineUtils.NewLineBound(lmp, rmp);
                    }

                    if (lineRepresenting == null)
                    {
                        continue;
                    }
                    // The first bar that has a line is always kept, and its line seeds the covered
                    // segments.
                    if (mergedAndSplitedLines.Count == 0)
                    {
                        mergedAndSplitedLines.Add(lineRepresenting);
                        noOverlapFound = true;
                    }
                    else
                    {
                        // Each kept segment may shorten or discard the candidate. Once the
                        // candidate is discarded (set to null), the break or the null check skips
                        // the remaining segments.
                        foreach (var l in mergedAndSplitedLines)
                        {
                            if (lineRepresenting == null)
                            {
                                continue;
                            }
                            SetComparisonResult sr = lineRepresenting.Intersect(l);

                            // Partial overlap: the kept segment's ends are projected onto the
                            // candidate, and the candidate is cut to the part outside the segment.
                            // If the first projected end falls on a candidate end, the candidate
                            // keeps the stretch from the second projected end to its own far end.
                            // Otherwise it keeps the side before or after the first projected end,
                            // chosen by comparing along controlDirection.
                            if (sr == SetComparisonResult.Overlap)
                            {
                                XYZ lmp2 = ProjectionUtils.GetPointProjected(lineRepresenting, CurveUtils.GetEndPoint(l, 0));
                                XYZ rmp2 = ProjectionUtils.GetPointProjected(lineRepresenting, CurveUtils.GetEndPoint(l, 1));
                                lmp = CurveUtils.GetEndPoint(lineRepresenting, 0);
                                rmp = CurveUtils.GetEndPoint(lineRepresenting, 1);
                                if (lmp2.IsAlmostEqualTo(lmp) || lmp2.IsAlmostEqualTo(rmp))
                                {
                                    lineRepresenting = LineUtils.NewLineBound(rmp2, rmp);
                                }
                                else
                                {
                                    if (pointComparer.Compare(lmp2, lmp) == 1)
                                    {
                                        lineRepresenting = LineUtils.NewLineBound(lmp, lmp2);
                                    }
                                    else
                                    {
                                        lineRepresenting = LineUtils.NewLineBound(lmp2, rmp);
                                    }
                                }
                            }
                            else if (sr == SetComparisonResult.Disjoint)
                            {
                                continue;
                            }
                            else if (sr == SetComparisonResult.Equal)
                            {
                                // Equal result. A kept segment with both ends on the candidate
                                // start discards the candidate. A candidate strictly inside the
                                // kept segment is discarded. A candidate strictly around it moves
                                // on to the next segment. Otherwise the shared part is cut off, as
                                // in the overlap case.
                                if (CurveUtils.GetEndPoint(l, 0).IsAlmostEqualTo(lmp) && CurveUtils.GetEndPoint(l, 1).IsAlmostEqualTo(lmp))
                                {
                                    lineRepresenting = null;
                                    break;
                                }
                                else
                                {
                                    lmp = CurveUtils.GetEndPoint(lineRepresenting, 0);
                                    rmp = CurveUtils.GetEndPoint(lineRepresenting, 1);
                                    if (pointComparer.Compare(lmp, CurveUtils.GetEndPoint(l, 0)) == 1 &&
                                        pointComparer.Compare(rmp, CurveUtils.GetEndPoint(l, 1)) == -1)
                                    {
                                        lineRepresenting = null;
                                        break;
                                    }
                                    else if (pointComparer.Compare(lmp, CurveUtils.GetEndPoint(l, 0)) == -1 &&
                                        pointComparer.Compare(rmp, CurveUtils.GetEndPoint(l, 1)) == 1)
                                    {
                                        continue;
                                    }

                                    XYZ p1 = ProjectionUtils.GetPointProjected(lineRepresenting, CurveUtils.GetEndPoint(l, 0));
                                    XYZ p2 = ProjectionUtils.GetPointProjected(lineRepresenting, CurveUtils.GetEndPoint(l, 1));
                                    //Split the overlaping part
                                    if (p1.IsAlmostEqualTo(lmp) || p1.IsAlmostEqualTo(rmp))
                                    {
                                        lineRepresenting = LineUtils.NewLineBound(p2, rmp);
                                    }
                                    else
                                    {
                                        if (pointComparer.Compare(p1, lmp) == 1)
                                        {
                                            lineRepresenting = LineUtils.NewLineBound(lmp, p1);
                                        }
                                        else
                                        {
                                            lineRepresenting = LineUtils.NewLineBound(p1, rmp);
                                        }
                                    }
                                }
                            }
                            else if (sr == SetComparisonResult.Superset)
                            {
                                // Superset result. When both ends of the kept segment lie more
                                // than 0.25 from the candidate's ends, the candidate is left as it
                                // is and checked against the next segment. If either end is within
                                // 0.25 (for example 0.1 apart), the candidate is discarded.
                                if (CurveUtils.GetEndPoint(l, 0).DistanceTo(lmp) > tolerance && CurveUtils.GetEndPoint(l, 1).DistanceTo(rmp) > tolerance)
                                {
                                    continue;
                                }
                                else
                                {
                                    lineRepresenting = null;
                                    break;
                                }
                            }
                            else if (sr == SetComparisonResult.Subset)
                            {
                                // Subset result discards the candidate outright.
                                lineRepresenting = null;
                                break;
                            }
                        }
                        //At the end after all merges and splits are done
                        if (lineRepresenting != null && ((lineRepresenting.Length >= tolerance && rInfo.Layout != RebarLayoutRule.None) || rInfo.Layout == RebarLayoutRule.None || DoubleUtilities.IsDoublesEqual(rInfo.GetDistributionPath().Length, 0)))
                        {
                            mergedAndSplitedLines.Add(lineRepresenting);
                            noOverlapFound = true;
                        }
                    }

                    if (noOverlapFound)
                    {
                        overlapping.Add(rInfo);
                    }
                }
            }
            catch { }
            return overlapping;
        }

        /// <summary>
        /// True when the outlines intersect within tolerance or either one contains the other, so
        /// touching, overlapping and nested boxes all count.
        /// </summary>
        public bool IsoutlinesIntersectingInAnyWay(Outline o1, Outline o2, double tolerance)
        {
            if (o1.Intersects(o2, tolerance) || o1.ContainsOtherOutline(o2, tolerance) || o2.ContainsOtherOutline(o1, tolerance))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the box swept by the bar's driving curve along the distribution path and stores
        /// it on the info's OverlapInfo, together with the priority line. Returns null, leaving
        /// OverlapInfo as it was, when there is no distribution path or any step throws.
        /// </summary>
        public static Outline GetRebarOutline(RebarPredimensionInfo rInfo)
        {
            Outline o = null;
            try
            {
                XYZ Start = CurveUtils.GetEndPoint(rInfo.RebarDrivingCurve, 0);
                XYZ End = CurveUtils.GetEndPoint(rInfo.RebarDrivingCurve, 1);
                XYZ Startr = null;
                XYZ Endr = null;
                // isStraight is true when the first bar's hide parameter is false, and isReversed
                // is true when the last bar's hide parameter is false.
                bool isStraight = rInfo.RebarOrRebarInSystem.GetParameterValueAsBooleanNotNullable(BuiltInParameter.REBAR_ARRAY_LINEAR_HIDE_FIRST) == false;
                bool isReversed = rInfo.RebarOrRebarInSystem.GetParameterValueAsBooleanNotNullable(BuiltInParameter.REBAR_ARRAY_LINEAR_HIDE_LAST) == false;

                Line distP = rInfo.GetDistributionPath();
                if (distP != null)
                {
                    // Startr and Endr are the curve ends moved the full path length. Example: with
                    // path length 2.0, MaxSpacing 0.5 and both end bars hidden, Start ends at 0.5
                    // and Startr at 1.5 along the path, so the box spans only the bars in between.
                    Startr = Start + distP.Direction * distP.Length;
                    Endr = End + distP.Direction * distP.Length;

                    if (!isStraight)
                    {
                        Start = Start + distP.Direction * rInfo.MaxSpacing;
                        End = End + distP.Direction * rInfo.MaxSpacing;
                    }

                    if (!isReversed)
                    {
                        Startr = Startr - distP.Direction * rInfo.MaxSpacing;
                        Endr = Endr - distP.Direction * rInfo.MaxSpacing;
                    }

                    // For a laid-out set with a non-zero path, the priority line runs along the
                    // distribution path between the first and last counted bars. Otherwise it is a
                    // short line along Normal, one bar diameter long.
                    if (rInfo.Layout != RebarLayoutRule.None && !DoubleUtilities.IsDoublesEqual(distP.Length, 0))
                    {
                        rInfo.OverlapInfo.LineRepresentingForPriority = LineUtils.NewLineBound(Start, Startr);
                    }
                    else
                    {
                        rInfo.OverlapInfo.LineRepresentingForPriority = LineUtils.NewLineBound(Start, Start + rInfo.Normal * rInfo.GetBarDiameter());
                    }

                    // Start and Endr are opposite corners; they pass by ref through FixBBoxMinMax
                    // before the Outline is formed from them.
                    BoundingBoxUtils.FixBBoxMinMax(ref Start, ref Endr);
                    o = new Outline(Start, Endr);
                    rInfo.OverlapInfo.OutlineBox = o;
                }
            }
            catch { }
            return o;
        }

        /// <summary>
        /// Creates one dimension per plane group of the given bars on the given frame line and
        /// records it in the pair passed as width; callers pass height for vertical measures. With
        /// checkForSamePlane false, all bars form one group and the dimension is filed as a bar
        /// set. A mainPosition other than None decides which list of the pair receives it.
        /// </summary>
        private void DimensionAllignedRebars(View v, Line line, DimensionsPair width, List<RebarPredimensionInfo> info, List<RebarPredimensionInfo> verticalWithNumberSpacing, TextNote.PositionType mainPosition = TextNote.PositionType.None, bool measureWidth = true, bool checkForSamePlane = true)
        {
            List<List<RebarPredimensionInfo>> bySamePlane = GroupRebarsBySamePlane(v, verticalWithNumberSpacing, checkForSamePlane);

            foreach (List<RebarPredimensionInfo> verticalSamePlane in bySamePlane)
            {
                List<LineAndReference> ra = new List<LineAndReference>();
                // Each bar contributes the references of its sorted geometry lines that lie in its
                // plane and run parallel to its driving curve, thinned by
                // StartTakingLinesFromIndex and TakeEveryOtherLine.
                verticalSamePlane.ForEach(x => ra.AddRange(GetReferenceArrayNotSingleLR(x, measureWidth)));

                if (ra.Count >= 1)
                {
                    // References at the same projected position along the measured view direction
                    // collapse to the first one, so two lines at one position give a single
                    // reference.
                    ReferenceArray range = GetNonDuplicate(ra, v, measureWidth);

                    // The group's first bar stands for the whole group: its view, document and
                    // Position drive the dimension, and the whole group is attached as its rebars.
                    // A single remaining reference only makes a dimension if host faces are added
                    // to it.
                    CreateDimensionNotSingle(verticalSamePlane[0], width, measureWidth, verticalSamePlane[0].RebarOrRebarInSystem.Document, range, line, verticalSamePlane, mainPosition, !checkForSamePlane);
                }
            }
        }

        /// <summary>
        /// Appends the host's priority face references to a rebar dimension when the info asks for
        /// them. Nothing is added to an empty array, so faces never make a dimension on their own.
        /// Width measures take the left/right faces and height measures take the top/bottom faces;
        /// null entries and faces without a reference are skipped.
        /// </summary>
        private void AddHostElementFaces(RebarPredimensionInfo rInfo, bool measureWidth, ReferenceArray rArray, bool isBarSet = false)
        {
            try
            {
                if (rInfo.IsHostElementFacesNeeded(allowSettings, isBarSet))
                {
                    if (measureWidth)
                    {
                        if (priorityLeftRight != null && rArray.Size > 0)
                        {
                            foreach (var f in priorityLeftRight)
                            {
                                if (f != null && f.Reference != null)
                                {
                                    rArray.Append(f.Reference);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (priorityTopBottom != null && rArray.Size > 0)
                        {
                            foreach (var f in priorityTopBottom)
                            {
                                if (f != null && f.Reference != null)
                                {
                                    rArray.Append(f.Reference);
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Partitions bars into groups that lie in one plane. Each pass takes the first remaining
        /// bar, collects every bar whose main plane contains that bar's plane origin, and removes
        /// the collected bars by element Id. The input list is copied and left unchanged. With
        /// checkForSamePlane false, the input list itself comes back as the only group.
        /// </summary>
        private static List<List<RebarPredimensionInfo>> GroupRebarsBySamePlane(View v, List<RebarPredimensionInfo> verticalWithNumberSpacingOrg, bool checkForSamePlane)
        {
            if (!checkForSamePlane)
            {
                return new List<List<RebarPredimensionInfo>>() { verticalWithNumberSpacingOrg };
            }
            List<List<RebarPredimensionInfo>> bySamePlane = new List<List<RebarPredimensionInfo>>();
            List<RebarPredimensionInfo> verticalWithNumberSpacing = new List<RebarPredimensionInfo>(verticalWithNumberSpacingOrg);

            while (verticalWithNumberSpacing.Count > 0)
            {
                var samePlane = verticalWithNumberSpacing.FindAll(x => PlaneUtils.PointLiesOnThePlane(x.RebarPlaneWhereMainDrivingCurvesLies.Normal, x.RebarPlaneWhereMainDrivingCurvesLies.Origin, verticalWithNumberSpacing[0].RebarPlaneWhereMainDrivingCurvesLies.Origin));
                bySamePlane.Add(samePlane);
                if (samePlane.Count == 0)
                {
                    bySamePlane.Add(new List<RebarPredimensionInfo>() { verticalWithNumberSpacing[0] });
                }

                // Removal matches by element Id rather than by info object.
                verticalWithNumberSpacing.RemoveAll(x => samePlane.Any(y => y.RebarOrRebarInSystem.Id == x.RebarOrRebarInSystem.Id));
            }

            return bySamePlane;
        }

        /// <summary>
        /// True when the distance from x's start point to the i-th bar's unbound driving curve is a
        /// whole multiple of the key spacing, within 0.001. Example: key 0.5 and distance 1.5 leave
        /// remainder 0, giving true; distance 1.2 leaves 0.2, giving false.
        /// </summary>
        private static bool IsAlligned(KeyValuePair<double, List<RebarPredimensionInfo>> kvp, int i, RebarPredimensionInfo x)
        {
            return DoubleUtilities.IsDoublesEqual(x.RebarStartP.DistanceTo(ProjectionUtils.GetPointProjected(kvp.Value[i].RebarDrivingCurveUnbound, x.RebarStartP)) % kvp.Key, 0, 0.001);
        }


        /// <summary>
        /// Projects the start of each line onto a line through the view origin, along right for
        /// width or up for height. Keeps the reference of the first line at each projected point,
        /// in input order. An error returns the references collected up to that point.
        /// </summary>
        private static ReferenceArray GetNonDuplicate(List<LineAndReference> ra, View v, bool measureWidth)
        {
            ReferenceArray raOut = new ReferenceArray();

            try
            {
                XYZ controlDirection = v.RightDirection;
                if (!measureWidth)
                {
                    controlDirection = v.UpDirection;
                }

                Line ControlLine = LineUtils.NewLineUnbound(v.Origin, controlDirection);

                List<XYZ> inttList = new List<XYZ>();
                foreach (var rInfo in ra)
                {
                    XYZ lmp = ProjectionUtils.GetPointProjected(ControlLine, CurveUtils.GetEndPoint(rInfo.L, 0));
                    if (!inttList.Any(x => x.IsAlmostEqualTo(lmp)))
                    {
                        inttList.Add(lmp);
                        raOut.Append(rInfo.R);
                    }
                }
            }
            catch { }
            return raOut;
        }

        /// <summary>
        /// Appends every reference of ra2 to ra in order, with no duplicate check; an exception
        /// stops the copy partway.
        /// </summary>
        public static void JoinRa(ReferenceArray ra, ReferenceArray ra2)
        {
            try
            {
                foreach (Reference rr in ra2)
                {
                    ra.Append(rr);
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the centre lines of whichever element the info wraps, checking Rebar first, then
        /// RebarInSystem, then the container item. Returns an empty list when none is set.
        /// </summary>
        public static List<Curve> GetRebarCenterLines(RebarPredimensionInfo rInfo)
        {
            if (rInfo.R != null)
            {
                return GetRebarCenterLines(rInfo.R);
            }
            if (rInfo.RIS != null)
            {
                return GetRebarCenterLines(rInfo.RIS);
            }
            if (rInfo.RbContainerItem != null)
            {
                return GetRebarCenterLines(rInfo.RbContainerItem);
            }
            return new List<Curve>();
        }

        /// <summary>
        /// Rebar centre lines come with the three boolean options false and only planar curves
        /// included.
        /// </summary>
        private static List<Curve> GetRebarCenterLines(Rebar r)
        {
            return RebarUtils.GetRebarCenterLines(r, false, false, false, MultiplanarOption.IncludeOnlyPlanarCurves);
        }

        /// <summary>
        /// Bars in systems and container items use the other overload, with the second and third
        /// flags set.
        /// </summary>
        private static List<Curve> GetRebarCenterLines(RebarInSystem ris)
        {
            return RebarUtils.GetRebarCenterLines(ris, false, true, true);
        }

        private static List<Curve> GetRebarCenterLines(RebarContainerItem rci)
        {
            return RebarUtils.GetRebarCenterLines(rci, false, true, true);
        }

        /// <summary>
        /// Dimensions one bar or bar set. Its straight centre lines are matched to view geometry
        /// lines that carry references; then, if the settings allow the bar, it is dimensioned
        /// either as one bar or as a grid of bars. Only Standard-style bars are handled unless the
        /// global stirrup switch is on, which admits every style. Any exception is swallowed.
        /// </summary>
        private void DimenionRebar(RebarPredimensionInfo rInfo, List<FaceAndReference> priority, ref DimensionsPair dp, ref DimensionsPair dpOposite, bool measureWidth)
        {
            try
            {
                bool isStirrup = rInfo.Shape.RebarStyle == RebarStyle.Standard;
                if (GLOBAL_DIMENSION_SETTINGS.REBARS_ENABLE_STIRRUPS)
                {
                    isStirrup = true;
                }

                if (rInfo.RebarOrRebarInSystem != null && isStirrup)
                {
                    Dimension dimS = null;
                    Document doc = rInfo.RebarOrRebarInSystem.Document;
                    List<Curve> rebarCenterLines = GetRebarCenterLines(rInfo);
                    rebarCenterLines = rebarCenterLines.FindAll(x => x is Line).ToList();
                    List<Line> geLinesAll = new List<Line>();
                    // Geometry is read with references computed, non-visible objects included and
                    // the info's view set, which gives lines whose references a dimension in that
                    // view can use.
                    Options optionSolid = rInfo.RebarOrRebarInSystem.Document.Application.Create.NewGeometryOptions();
                    optionSolid.ComputeReferences = true;
                    optionSolid.IncludeNonVisibleObjects = true;
                    optionSolid.View = rInfo.V;
                    using (GeometryElement geElemSolid = rInfo.RebarOrRebarInSystem.get_Geometry(optionSolid))
                    {
                        if (geElemSolid != null)
                        {
                            geLinesAll = geElemSolid.OfType<Line>().ToList();
                        }
                        List<Line> geLines = new List<Line>();
                        // geLines follows the order of the centre lines and keeps only those with
                        // an equal line in the view geometry; unmatched centre lines drop out.
                        foreach (var rCurve in rebarCenterLines)
                        {
                            Line ll = rCurve as Line;
                            Line l = geLinesAll.Find(x => LineUtils.AreLinesEqual(ll, x));
                            if (l != null)
                            {
                                geLines.Add(l);
                            }
                        }

                        // The cross vector of the first two matched lines, or the view direction
                        // when there are fewer than two, sets the side the dimension is offset to.
                        XYZ vectToCross = GetVecToCross(rInfo.V, geLines);
                        if (rInfo.Allow(allowSettings))
                        {
                            bool allRebarsAreInView = true;

                            // Bars shown as one bar take the single-bar path, as do height
                            // measures of bars that cannot be measured with several lines. All
                            // others take the grid path.
                            if (rInfo.IsRebarAsSingleInView || (allRebarsAreInView && !measureWidth && !rInfo.CanMeasureWithMultiLines(measureWidth)))
                            {
                                dimS = DimensionSingleRebar(rInfo, dp, dpOposite, measureWidth, doc, ref geLinesAll, ref geLines, vectToCross, new List<RebarPredimensionInfo>() { rInfo });
                            }
                            else
                            {
                                dimS = DimensionRebarGridBetweenRebars(rInfo, dp, measureWidth, doc, ref geLinesAll, ref geLines, vectToCross);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Makes a chained dimension per segment when consecutive matched lines are all
        /// perpendicular, and length text notes otherwise. The text note path always leaves the
        /// result null.
        /// </summary>
        private Dimension DimensionSingleRebar(RebarPredimensionInfo rInfo, DimensionsPair dp, DimensionsPair dpOposite, bool measureWidth, Document doc, ref List<Line> geLinesAll, ref List<Line> geLines, XYZ vectTocross, List<RebarPredimensionInfo> allRebarsInDimension)
        {
            try
            {
                if (IsAllLines90Degree(geLines))
                {
                    return DimensionSingleRebar90Degree(rInfo, dp, dpOposite, measureWidth, doc, ref geLinesAll, ref geLines, vectTocross, allRebarsInDimension);
                }
                else
                {
                    DimensionSingleRebarWithTextNotes(rInfo, dp, dpOposite, measureWidth, doc, vectTocross, allRebarsInDimension);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Checks consecutive pairs only. One line or an empty list counts as true, and an
        /// exception counts as false. An L or U shape passes; a bend of 135 degrees fails.
        /// </summary>
        private bool IsAllLines90Degree(List<Line> geLines)
        {
            try
            {
                if (geLines.Count == 1)
                {
                    return true;
                }
                for (int i = 1; i <= geLines.Count - 1; i++)
                {
                    if (!LineUtils.IsLinesPerpendicular(geLines[i - 1], geLines[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Creates one dimension per matched segment, measured between references on either side of
        /// it. The outer segments use the perpendicular geometry line nearest their free end, and
        /// inner segments use their neighbouring segments. A single segment snaps to the frame line
        /// on the bar's side and returns at once. With several segments, every dimension goes to
        /// dp.Others and null is returned.
        /// </summary>
        private Dimension DimensionSingleRebar90Degree(RebarPredimensionInfo rInfo, DimensionsPair dp, DimensionsPair dpOposite, bool measureWidth, Document doc, ref List<Line> geLinesAll, ref List<Line> geLines, XYZ vectTocross, List<RebarPredimensionInfo> allRebarsInDimension)
        {
            int count = geLines.Count;
            for (int i = 0; i < count; i++)
            {
                // Segment lines and all geometry lines are read again on every pass. The loop
                // count comes from the list passed in, while the index reads the fresh list.
                geLines = GetLinesWithRefereneceEqualToRebarCenterlines(rInfo, measureWidth, rInfo.Position);
                geLinesAll = GetAlllinesInGeometry(rInfo);
                Reference rRef1 = null;
                Reference rRef2 = null;
                Line wLine = null;
                Line wLine2 = null;
                // A single segment has no neighbours, so both references come from perpendicular
                // geometry lines near its two ends.
                if (i == 0 && i == geLines.Count - 1)
                {
                    rRef1 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 0, out wLine);
                    rRef2 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 1, out wLine2);
                }
                else if (i == 0)
                {
                    rRef1 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 0, out wLine);
                    rRef2 = geLines[i + 1].Reference;
                    wLine2 = geLines[i + 1];
                }
                else if (i == geLines.Count - 1)
                {
                    rRef1 = geLines[i - 1].Reference;
                    wLine = geLines[i - 1];
                    rRef2 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 1, out wLine2);
                }
                else
                {
                    rRef1 = geLines[i - 1].Reference;
                    rRef2 = geLines[i + 1].Reference;
                    wLine = geLines[i - 1];
                    wLine2 = geLines[i + 1];
                }
                if (rRef1 != null && rRef2 != null)
                {
                    // A dimension is made for this segment only when its two reference lines pass
                    // the collinearity check. The dimension line starts as a copy of the segment.
                    if (CurveUtils.IsCollinearCurves(wLine, wLine2))
                    {
                        Line wLine3 = LineUtils.NewLineBound(CurveUtils.GetEndPoint(geLines[i], 0), CurveUtils.GetEndPoint(geLines[i], 1));

                        // When the segment is not perpendicular to the first reference line, the
                        // dimension line is rebuilt from the segment's start. It runs from the
                        // projection of wLine2's start onto wLine toward that start, and is ten
                        // times that vector long.
                        if (!LineUtils.IsLinesPerpendicular(wLine3, wLine))
                        {
                            Line lineU = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(wLine, 0), VectorUtils.GetVectorOfCurve(wLine));
                            XYZ anotherEnd = CurveUtils.GetEndPoint(wLine2, 0);

                            XYZ referenceProjected = ProjectionUtils.GetPointProjected(lineU, anotherEnd);
                            int endPoint = 0;
                            wLine3 = LineUtils.NewLineBound(CurveUtils.GetEndPoint(wLine3, endPoint), CurveUtils.GetEndPoint(wLine3, endPoint) + VectorUtils.GetVector(referenceProjected, anotherEnd) * 10);

                            if (wLine3 != null)
                            {
                                XYZ crossedV = VectorUtils.GetVectorOfCurve(wLine3).CrossProduct(rInfo.V.ViewDirection);
                                // A line pushed 99999 sideways serves as a distant reference. If
                                // the segment's end lies nearer to it than the start, the
                                // dimension line is rebuilt from that end.
                                Line sllt = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(wLine3, 0) + crossedV * 99999, VectorUtils.GetVector(referenceProjected, anotherEnd));

                                XYZ s1 = CurveUtils.GetEndPoint(geLines[i], 0);
                                XYZ e1 = CurveUtils.GetEndPoint(geLines[i], 1);

                                XYZ s1P = ProjectionUtils.GetPointProjected(sllt, s1);
                                XYZ e1P = ProjectionUtils.GetPointProjected(sllt, e1);

                                if (e1.DistanceTo(e1P) < s1.DistanceTo(s1P))
                                {
                                    wLine3 = LineUtils.NewLineBound(CurveUtils.GetEndPoint(geLines[i], 1), CurveUtils.GetEndPoint(geLines[i], 1) + VectorUtils.GetVector(referenceProjected, anotherEnd) * 10);
                                }
                            }
                            else
                            {
                                // When the rebuilt line is null, the references are taken again
                                // from both ends of the segment. The segment is skipped unless
                                // they are collinear and perpendicular to it.
                                rRef1 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 0, out wLine);
                                rRef2 = Get90DegreeIntersectons(doc, geLinesAll, geLines[i], 1, out wLine2);
                                wLine3 = LineUtils.NewLineBound(CurveUtils.GetEndPoint(geLines[i], 0), CurveUtils.GetEndPoint(geLines[i], 1));

                                if (CurveUtils.IsCollinearCurves(wLine, wLine2) && LineUtils.IsLinesPerpendicular(wLine3, wLine))
                                {

                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }

                        ReferenceArray ra = new ReferenceArray();
                        ra.Append(rRef1);
                        ra.Append(rRef2);

                        XYZ vecOfCurve = VectorUtils.GetVectorOfCurve(wLine3);
                        XYZ crossVec = vecOfCurve.CrossProduct(vectTocross);
                        // The dimension line moves sideways by the snap distance from
                        // GetDimensionDistanceFromFrame times the single-bar distance factor. The
                        // side is given by the segment direction crossed with vectTocross.
                        XYZ offset = crossVec * GetDimensionDistanceFromFrame(doc, null, rInfo.V, wLine3, ra, allowSettings.SingleBarInView.DistanceFromElementFactor);
                        wLine3 = LineUtils.MoveLine(wLine3, offset);

                        bool isSingleRebarOrSingleBarset = geLines.Count == 1;
                        if (isSingleRebarOrSingleBarset)
                        {
                            // With the outside-faces option, a single segment also measures to the
                            // host faces, and its dimension line is replaced by the frame line on
                            // the bar's side: top or bottom for lines along view right, left or
                            // right for lines along view up. Without a matching frame line, the
                            // offset line stays.
                            if (allowSettings.SingleBarInView.PutDimensionOnStraigthBarOutsideHostFaces)
                            {
                                AddHostElementFaces(rInfo, VectorUtils.IsVectorsEqualAnySide(rInfo.V.RightDirection, wLine3.Direction), ra);

                                if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.RightDirection, wLine3.Direction))
                                {
                                    if (rInfo.Position.Has(TextNote.PositionType.Top) && topLine != null)
                                    {
                                        wLine3 = topLine;
                                    }
                                    else if (rInfo.Position.Has(TextNote.PositionType.Bottom) && bottomLine != null)
                                    {
                                        wLine3 = bottomLine;
                                    }
                                }
                                else if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.UpDirection, wLine3.Direction))
                                {
                                    if (rInfo.Position.Has(TextNote.PositionType.Left) && leftLine != null)
                                    {
                                        wLine3 = leftLine;
                                    }
                                    else if (rInfo.Position.Has(TextNote.PositionType.Right) && rightLine != null)
                                    {
                                        wLine3 = rightLine;
                                    }
                                }
                            }
                        }

                        if (wLine3 != null)
                        {
                            Dimension d = null;
                            if (dimType == null)
                            {
                                d = doc.Create.NewDimension(rInfo.V, wLine3, ra);
                            }
                            else
                            {
                                d = doc.Create.NewDimension(rInfo.V, wLine3, ra, dimType);
                            }

                            if (d != null)
                            {
                                // A dimension with no segments and a zero value measures nothing,
                                // so it is deleted.
                                if (d.NumberOfSegments == 0 && d.Value == 0)
                                {
                                    d.DeleteElement();
                                    d = null;
                                }
                                else
                                {
                                    if (isSingleRebarOrSingleBarset)
                                    {
                                        // A line along view right is a width measure, so it goes
                                        // to dpOposite: Top-flagged bars to its top list, all
                                        // others to its bottom list. A line along view up stays in
                                        // dp: Left-flagged bars to top-or-left, all others to
                                        // bottom-or-right. Any other direction goes to Others.
                                        var dpToAdd = dp;
                                        if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.RightDirection, wLine3.Direction))
                                        {
                                            dpToAdd = dpOposite;
                                            if (rInfo.Position.Has(TextNote.PositionType.Top))
                                            {
                                                dpToAdd.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Top));
                                            }
                                            else
                                            {
                                                dpToAdd.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Bottom));
                                            }
                                        }
                                        else if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.UpDirection, wLine3.Direction))
                                        {
                                            if (rInfo.Position.Has(TextNote.PositionType.Left))
                                            {
                                                dpToAdd.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Left));
                                            }
                                            else
                                            {
                                                dpToAdd.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Right));
                                            }
                                        }
                                        else
                                        {
                                            dpToAdd.Others.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, rInfo.Position));
                                        }
                                    }
                                    else
                                    {
                                        dp.Others.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, rInfo.Position));
                                    }
                                }

                                if (isSingleRebarOrSingleBarset)
                                {
                                    return d;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Labels each straight segment of a bent bar with a text note showing its length between
        /// neighbouring intersections. The note sits at the segment midpoint, is rotated with the
        /// segment and is moved off it. No dimension is created and null is returned; the notes are
        /// added to CreatedTextNotes.
        /// </summary>
        private Dimension DimensionSingleRebarWithTextNotes(RebarPredimensionInfo rInfo, DimensionsPair dp, DimensionsPair dpOposite, bool measureWidth, Document doc, XYZ vectTocross, List<RebarPredimensionInfo> allRebarsInDimension)
        {
            double distanceFactor = _settings.RebarSettings.SingleBarInView.DistanceFromElementFactor;
            TextNoteType dimensionTextNoteType = _settings.DimesnionPrioritys.DimensionTextNoteType.GetSavedType<TextNoteType>(rInfo.RebarOrRebarInSystem.Document);

            // When no dimension type is configured, a throwaway dimension between the two end
            // references of the first referenced geometry line is created to read the default
            // type, then deleted. A failure leaves dt null.
            DimensionType dt = null;
            if (dimType != null)
            {
                dt = dimType;
            }
            else
            {
                try
                {
                    var lines = GetAlllinesInGeometry(rInfo);
                    var lineM = lines.First(x => x.Reference != null);

                    ReferenceArray ra22 = new ReferenceArray();
                    ra22.Append(lineM.GetEndPointReference(0));
                    ra22.Append(lineM.GetEndPointReference(1));

                    Dimension dim = rInfo.V.Document.Create.NewDimension(rInfo.V, lineM, ra22);
                    if (dim != null)
                    {
                        dt = dim.DimensionType;
                    }
                    dim.DeleteElement();
                }
                catch
                { }
            }

            List<Curve> rebarCenterLines = GetRebarCenterLines(rInfo).FindAll(x => x is Line);
            // Each length runs to the corners where neighbouring segment lines meet, not just
            // along the drawn segment.
            var rLinesRes = GetLineLengthsIntersected(doc, rebarCenterLines);
            for (int i = 0; i < rLinesRes.Count; i++)
            {
                XYZ midP = CurveUtils.GetMiddlePointOfCurve(rLinesRes[i].Item1);
                XYZ vecOfCurve = VectorUtils.GetVectorOfCurve(rLinesRes[i].Item1);
                XYZ crossVec = vecOfCurve.CrossProduct(rInfo.V.ViewDirection);

                string toInsert = rLinesRes[i].Item2.ConvertLengthFromApiToVisibleStringValue(doc);
                // The note is rotated by the negated angle between view right and the segment, so
                // its text follows the segment.
                double angl = AngleUtils.GetRealAngle(rInfo.V.RightDirection, vecOfCurve);
                var textNote = TextNoteUtils.NewTextNote(rInfo.V.Document, rInfo.V, midP, TextAlignFlags.TEF_ALIGN_CENTER, toInsert, dimensionTextNoteType, -angl);

                double textWidthToFeetFactor = 1.0 / 864;
                if (textNote != null)
                {
                    if (dimensionTextNoteType != null)
                    {
                        textNote.ChangeTypeId(dimensionTextNoteType.Id);
                    }

                    // The document is regenerated before the font and height are read from the
                    // note.
                    DocumentRefreshUtils.RegenerateDocument(rInfo.RebarOrRebarInSystem.Document);
                    CreatedTextNotes.Add(textNote);

                    System.Drawing.Font font = TextNoteUtils.GetFont(textNote.TextNoteType);
                    var text = TextNoteUtils.GetTextWidth(font, textNote.Text);
                    // The measured text width is multiplied by textWidthToFeetFactor and, unless
                    // the 2016 insertion flag is set, by the view scale to give the note width.
                    // Example: a width of 432 gives 0.5, and at scale 50 the note becomes 25 wide.
                    double newWidth = text.Width * textWidthToFeetFactor;
                    if (!(BelveTra.ElementUtils.TextNoteUtils.InsertTextNotesBy2016Methods))
                    {
                        textNote.Width = newWidth * rInfo.V.Scale;
                    }

                    var newHeight = textNote.Height;
                    // The note moves against the sideways vector by distanceFactor times 0.6 of
                    // its scaled height. Example: height 0.01, scale 50 and factor 2 give an
                    // offset of 0.6.
                    XYZ offset = -crossVec * distanceFactor * (newHeight * rInfo.V.Scale * 0.6);

                    textNote.MoveElement(offset);
                }
            }

            return null;
        }

        /// <summary>
        /// Pairs each line with its length between the points where its unbound line meets the
        /// unbound lines of its neighbours. The first line measures from its start to the corner
        /// with the next line, the last from its end to the corner with the previous line, and
        /// inner lines between both corners. A missing intersection falls back to the line's own
        /// endpoint. Example: (0,0)-(0,10) and (1,11)-(10,11) meet at (0,11), giving 11 and 10.
        /// With a single line, looking up the next line throws and the catch returns an empty list.
        /// </summary>
        private List<Tuple<Line, double>> GetLineLengthsIntersected(Document doc, List<Curve> geLines)
        {
            List<Tuple<Line, double>> linesMapped = new List<Tuple<Line, double>>();
            try
            {
                for (int i = 0; i < geLines.Count; i++)
                {
                    XYZ p = null;
                    if (i == 0)
                    {
                        Line l1 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i + 1], 0), VectorUtils.GetVectorOfCurve(geLines[i + 1]));
                        Line l2 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i], 0), VectorUtils.GetVectorOfCurve(geLines[i]));
                        p = IntersectionUtils.GetCurvesIntersectionPoint(l2, l1);
                        if (p == null) { p = CurveUtils.GetEndPoint(geLines[i], 1); }
                        linesMapped.Add(new Tuple<Line, double>(geLines[i] as Line, (CurveUtils.GetEndPoint(geLines[i], 0).DistanceTo(p))));
                    }
                    else if (i != geLines.Count - 1)
                    {
                        Line l0 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i + 1], 0), VectorUtils.GetVectorOfCurve(geLines[i + 1]));
                        Line l1 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i], 0), VectorUtils.GetVectorOfCurve(geLines[i]));
                        Line l2 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i - 1], 0), VectorUtils.GetVectorOfCurve(geLines[i - 1]));
                        p = IntersectionUtils.GetCurvesIntersectionPoint(l1, l0);
                        XYZ p2 = IntersectionUtils.GetCurvesIntersectionPoint(l1, l2);

                        if (p == null) { p = CurveUtils.GetEndPoint(geLines[i], 1); }
                        if (p2 == null) { p2 = CurveUtils.GetEndPoint(geLines[i], 0); }

                        linesMapped.Add(new Tuple<Line, double>(geLines[i] as Line, p2.DistanceTo(p)));
                    }
                    else if (i == geLines.Count - 1 && i != 0)
                    {
                        Line l0 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i - 1], 0), VectorUtils.GetVectorOfCurve(geLines[i - 1]));
                        Line l1 = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLines[i], 0), VectorUtils.GetVectorOfCurve(geLines[i]));
                        p = IntersectionUtils.GetCurvesIntersectionPoint(l1, l0);
                        if (p == null) { p = CurveUtils.GetEndPoint(geLines[i], 0); }
                        linesMapped.Add(new Tuple<Line, double>(geLines[i] as Line, (CurveUtils.GetEndPoint(geLines[i], 1).DistanceTo(p))));
                    }
                }
            }
            catch { }
            return linesMapped;
        }

        /// <summary>
        /// Dimensions the bars of one set across each other using the references of its sorted
        /// geometry lines. The dimension line starts at the driving curve start, runs along the
        /// measured direction and is offset by the snap distance. A horizontal line is replaced by
        /// the top or bottom frame line and a vertical one by the left or right frame line. A line
        /// whose direction does not match the measure is dropped, and nothing is created.
        /// </summary>
        private Dimension DimensionRebarGridBetweenRebars(RebarPredimensionInfo rInfo, DimensionsPair dp, bool measureWidth, Document doc, ref List<Line> geLinesAll, ref List<Line> geLines, XYZ vectTocross)
        {
            try
            {
                if (!rInfo.CanMeasureWithMultiLines(measureWidth))
                {
                    return null;
                }
                var range = GetReferenceArrayNotSingle(rInfo, measureWidth);

                if (range.Size >= 1)
                {
                    XYZ controlDirection = null;
                    if (measureWidth)
                    {
                        controlDirection = rInfo.V.RightDirection;
                    }
                    else
                    {
                        controlDirection = rInfo.V.UpDirection;
                    }

                    Line outLine = LineUtils.NewLineBound(CurveUtils.GetEndPoint(rInfo.RebarDrivingCurve, 0), CurveUtils.GetEndPoint(rInfo.RebarDrivingCurve, 0) + controlDirection * 10);
                    XYZ offset = controlDirection.CrossProduct(vectTocross) * GetDimensionDistanceFromFrame(doc, null, rInfo.V, outLine, range, allowSettings.SingleBarInView.DistanceFromElementFactor);
                    outLine = LineUtils.MoveLine(outLine, offset);

                    if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.RightDirection, outLine.Direction))
                    {
                        if (rInfo.Position.Has(TextNote.PositionType.Top) && topLine != null)
                        {
                            outLine = topLine;
                        }
                        else if (rInfo.Position.Has(TextNote.PositionType.Bottom) && bottomLine != null)
                        {
                            outLine = bottomLine;
                        }
                        if (!measureWidth)
                        {
                            outLine = null;
                        }
                    }
                    else if (VectorUtils.IsVectorsEqualAnySide(rInfo.V.UpDirection, outLine.Direction))
                    {
                        if (rInfo.Position.Has(TextNote.PositionType.Left) && leftLine != null)
                        {
                            outLine = leftLine;
                        }
                        else if (rInfo.Position.Has(TextNote.PositionType.Right) && rightLine != null)
                        {
                            outLine = rightLine;
                        }
                        if (measureWidth)
                        {
                            outLine = null;
                        }
                    }

                    return CreateDimensionNotSingle(rInfo, dp, measureWidth, doc, range, outLine, new List<RebarPredimensionInfo>() { rInfo });
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Adds host faces, creates a dimension through the references on dimLine and files it in
        /// dp by side. Needs a line and at least two references; returns the dimension or null.
        /// Individual bars use mainPosition when it is given and the bar's Position otherwise; a
        /// bar flagged both Top and Bottom, or both Left and Right, goes to the bottom or right
        /// list. Bar sets go to the top list for width and the bottom list for height unless
        /// mainPosition says otherwise, and are tagged Top or Bottom.
        /// </summary>
        private Dimension CreateDimensionNotSingle(RebarPredimensionInfo rInfo, DimensionsPair dp, bool measureWidth, Document doc, ReferenceArray ra, Line dimLine, List<RebarPredimensionInfo> allRebarsInDimension, TextNote.PositionType mainPosition = TextNote.PositionType.None, bool isBarSet = false)
        {
            try
            {
                if (dimLine != null)
                {
                    AddHostElementFaces(rInfo, measureWidth, ra, isBarSet);

                    // One reference or none makes no dimension; host faces added just above count
                    // toward the two needed.
                    if (ra.Size > 1)
                    {
                        Dimension d = null;

                        if (dimType == null)
                        {
                            d = doc.Create.NewDimension(rInfo.V, dimLine, ra);
                        }
                        else
                        {
                            d = doc.Create.NewDimension(rInfo.V, dimLine, ra, dimType);
                        }
                        if (d != null)
                        {
                            if (!isBarSet)
                            {
                                if (measureWidth)
                                {
                                    if (mainPosition == TextNote.PositionType.None)
                                    {
                                        if (rInfo.Position.Has(TextNote.PositionType.Top) && rInfo.Position.Has(TextNote.PositionType.Bottom))
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Bottom));
                                        }
                                        else
                                        if (rInfo.Position.Has(TextNote.PositionType.Top))
                                        {
                                            dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Top));
                                        }
                                        else
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Bottom));
                                        }
                                    }
                                    else
                                    {
                                        if (mainPosition.Has(TextNote.PositionType.Top))
                                        {
                                            dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, mainPosition));
                                        }
                                        else
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, mainPosition));
                                        }
                                    }
                                }
                                else
                                {
                                    if (mainPosition == TextNote.PositionType.None)
                                    {
                                        if (rInfo.Position.Has(TextNote.PositionType.Left) && rInfo.Position.Has(TextNote.PositionType.Right))
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Right));
                                        }
                                        else if (rInfo.Position.Has(TextNote.PositionType.Left))
                                        {
                                            dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Left));
                                        }
                                        else
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Right));
                                        }
                                    }
                                    else
                                    {
                                        if (mainPosition.Has(TextNote.PositionType.Left))
                                        {
                                            dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Left));
                                        }
                                        else
                                        {
                                            dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Right));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (mainPosition == TextNote.PositionType.None)
                                {
                                    if (measureWidth)
                                    {
                                        dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Top));
                                    }
                                    else
                                    {
                                        dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Bottom));
                                    }
                                }
                                else
                                {
                                    if (mainPosition.Has(TextNote.PositionType.Top) || mainPosition.Has(TextNote.PositionType.Left))
                                    {
                                        dp.TopOrLeftDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Top));
                                    }
                                    else
                                    {
                                        dp.BottomOrRightDimensions.Add(new DimensionInfo(d, DimensioningType.Rebar, allRebarsInDimension, TextNote.PositionType.Bottom));
                                    }
                                }
                            }
                            return d;
                        }
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Takes references from the bar's sorted geometry lines: the line at
        /// StartTakingLinesFromIndex, every line whose index modulo TakeEveryOtherLine equals that
        /// start, or all lines when TakeEveryOtherLine is 1. Example: start 0 and step 2 over five
        /// lines take indices 0, 2 and 4. Lines without a reference are skipped.
        /// </summary>
        private static ReferenceArray GetReferenceArrayNotSingle(RebarPredimensionInfo rInfo, bool measureWidth)
        {
            ReferenceArray ranges = new ReferenceArray();
            try
            {
                List<Line> geLinesAll = GetHidenLinesAndSort(rInfo, measureWidth);
                for (int i = 0; i < geLinesAll.Count; i++)
                {
                    if (i == rInfo.StartTakingLinesFromIndex || (i % rInfo.TakeEveryOtherLine == rInfo.StartTakingLinesFromIndex || rInfo.TakeEveryOtherLine == 1))
                    {
                        if (geLinesAll[i].Reference != null)
                        {
                            ranges.Append(geLinesAll[i].Reference);
                        }
                    }
                }
            }
            catch { }
            return ranges;
        }

        /// <summary>
        /// Same selection as GetReferenceArrayNotSingle, but each reference stays paired with its
        /// line so that duplicates can later be found by position.
        /// </summary>
        private static List<LineAndReference> GetReferenceArrayNotSingleLR(RebarPredimensionInfo rInfo, bool measureWidth)
        {
            List<LineAndReference> lr = new List<LineAndReference>();
            try
            {
                List<Line> geLinesAll = GetHidenLinesAndSort(rInfo, measureWidth);
                for (int i = 0; i < geLinesAll.Count; i++)
                {
                    if (i == rInfo.StartTakingLinesFromIndex || (i % rInfo.TakeEveryOtherLine == rInfo.StartTakingLinesFromIndex || rInfo.TakeEveryOtherLine == 1))
                    {
                        if (geLinesAll[i].Reference != null)
                        {
                            lr.Add(new LineAndReference(geLinesAll[i], geLinesAll[i].Reference));
                        }
                    }
                }
            }
            catch { }
            return lr;
        }

        /// <summary>
        /// Returns the bar's geometry lines that run parallel to its driving curve and lie in its
        /// main plane within 0.001, with duplicates removed and with any line lying on a longer
        /// kept line dropped. The result is sorted along view right for width or view up for
        /// height; mode swaps the two directions.
        /// </summary>
        private static List<Line> GetHidenLinesAndSort(RebarPredimensionInfo rInfo, bool measureWidth, bool mode = false)
        {
            List<Line> geLinesAll = GetAlllinesInGeometry(rInfo);

            geLinesAll.RemoveAll(x => !VectorUtils.IsVectorsEqualAnySide(x.Direction, rInfo.RebarDrivingCurveVec));
            geLinesAll = geLinesAll.Distinct(new LineComparer()).ToList();

            geLinesAll.RemoveAll(x => !PlaneUtils.LineLiesOnThePlane(rInfo.RebarPlaneWhereMainDrivingCurvesLies, x, 0.001));

            {
                List<Line> sortedList = new List<Line>();
                // Lines are taken longest first, so of a short piece lying on a longer line, the
                // short piece is the one dropped.
                foreach (var item in geLinesAll.OrderByDescending(x => x.ApproximateLength))
                {
                    if (!sortedList.Any(x => CurveUtils.IsOnCurve(item, x, 0.001)))
                    {
                        sortedList.Add(item);
                    }
                }

                LineByDirectionComparer lcomparer = null;
                if (!mode)
                {
                    if (measureWidth)
                    {
                        lcomparer = new LineByDirectionComparer(rInfo.V.RightDirection, rInfo.V.Document);
                    }
                    else
                    {
                        lcomparer = new LineByDirectionComparer(rInfo.V.UpDirection, rInfo.V.Document);
                    }
                }
                else
                {
                    if (measureWidth)
                    {
                        lcomparer = new LineByDirectionComparer(rInfo.V.UpDirection, rInfo.V.Document);
                    }
                    else
                    {
                        lcomparer = new LineByDirectionComparer(rInfo.V.RightDirection, rInfo.V.Document);
                    }
                }

                sortedList.Sort(lcomparer);

                return sortedList;
            }
        }

        /// <summary>
        /// Returns the cross product of the first two line directions when there are at least two
        /// lines, and the view direction otherwise. For two perpendicular lines in the view plane,
        /// the result lies along the view direction, with its sign set by the turn from the first
        /// line to the second.
        /// </summary>
        private static XYZ GetVecToCross(View v, List<Line> geLines)
        {
            XYZ vectTocross = v.ViewDirection;
            try
            {
                if (geLines.Count > 1)
                {
                    return VectorUtils.GetVectorOfCurve(geLines[0]).CrossProduct(VectorUtils.GetVectorOfCurve(geLines[1]));
                }
            }
            catch { }
            return vectTocross;
        }

        /// <summary>
        /// Returns the offset for a dimension line: the type's snap distance times the view scale
        /// times factor. With no type given, a temporary dimension on dimLine is created to read
        /// the default type and is then deleted. Example: snap 0.01, scale 50 and factor 1.5 give
        /// 0.75. If no type is found or anything fails, factor itself is returned.
        /// </summary>
        public static double GetDimensionDistanceFromFrame(Document doc, DimensionType dtSimple, View view, Line dimLine, ReferenceArray ra, double factor)
        {
            try
            {
                if (dtSimple == null)
                {
                    Dimension d2 = null;
                    try
                    {
                        d2 = doc.Create.NewDimension(view, dimLine, ra);
                        if (d2 != null)
                        {
                            dtSimple = d2.DimensionType;
                        }
                    }
                    catch
                    { }
                    if (d2 != null)
                    {
                        d2.DeleteElement();
                    }
                }

                if (dtSimple != null)
                {
                    return (DimensionUtils.GetDimensionSnapDistance(dtSimple) * view.Scale) * factor;
                }
            }
            catch { }
            return factor;
        }

        /// <summary>
        /// Returns the bar's geometry lines that equal one of its straight centre lines, in
        /// centre-line order; geometry is read for the view when useView is set. An error returns
        /// what was matched up to that point.
        /// </summary>
        public static List<Line> GetLinesWithRefereneceEqualToRebarCenterlines(RebarPredimensionInfo rInfo, bool measureWidth, TextNote.PositionType position, bool useView = true)
        {
            List<Line> retLines = new List<Line>();
            try
            {
                List<Line> geLinesAll = GetAlllinesInGeometry(rInfo, useView);

                List<Curve> rebarCenterLines = GetRebarCenterLines(rInfo);
                rebarCenterLines = rebarCenterLines.FindAll(x => x is Line);

                foreach (var rCurve in rebarCenterLines)
                {
                    Line ll = rCurve as Line;
                    Line l = geLinesAll.Find(x => LineUtils.AreLinesEqual(ll, x));
                    if (l != null)
                    {
                        retLines.Add(l);
                    }
                }
            }
            catch { }

            return retLines;
        }

        /// <summary>
        /// Pairs each intersection point with the face it was found on, relying on the point and
        /// face lists being filled in step. Any exception yields null rather than an empty list.
        /// </summary>
        public static List<PointAndFace> GetIntersections(Curve curve, Element element, View v)
        {
            try
            {
                List<PointAndFace> pointsAndFaces = new List<PointAndFace>();
                List<Face> faces = new List<Face>();
                List<XYZ> points = GetIntersections(curve, element, ref faces, v);
                for (int i = 0; i < points.Count; i++)
                {
                    pointsAndFaces.Add(new PointAndFace(points[i], faces[i]));
                }
                return pointsAndFaces;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For each geometry line perpendicular to line, finds where its unbound line meets line's
        /// unbound line. Returns the reference of the one whose meeting point is nearest the chosen
        /// end (0 for start, 1 for end) and passes that line out. Returns null, with l null, when
        /// no line qualifies or on error.
        /// </summary>
        private static Reference Get90DegreeIntersectons(Document doc, List<Line> geLinesAll, Line line, int endPoint, out Line l)
        {
            Reference reference = null;
            l = null;
            try
            {
                List<Tuple<XYZ, Line>> intersections = new List<Tuple<XYZ, Line>>();
                foreach (Line geLine in geLinesAll)
                {
                    // The unbound copy is rebuilt for every candidate, though it depends only on
                    // line.
                    Line lineUnbound = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(line, 0), VectorUtils.GetVectorOfCurve(line));
                    if (LineUtils.IsLinesPerpendicular(line, geLine))
                    {
                        Line geLineUnbound = LineUtils.NewLineUnbound(CurveUtils.GetEndPoint(geLine, 0), VectorUtils.GetVectorOfCurve(geLine));
                        XYZ intersection = IntersectionUtils.GetIntersectPointFirst(lineUnbound, geLineUnbound);
                        if (intersection != null)
                        {
                            intersections.Add(new Tuple<XYZ, Line>(intersection, geLine));
                        }
                    }
                }

                if (intersections.Count > 0)
                {
                    XYZ p0 = CurveUtils.GetEndPoint(line, endPoint);
                    Tuple<XYZ, Line> closest = intersections.OrderBy(x => x.Item1.DistanceTo(p0)).First();
                    if (closest != null)
                    {
                        reference = closest.Item2.Reference;
                        l = closest.Item2;
                    }
                }
            }
            catch { }
            return reference;
        }

        /// <summary>
        /// Intersects the curve with every face of the element's solids in view v, including solids
        /// inside geometry instances, and returns the hit points. Faces are appended to oFaces in
        /// step with the points, so index i of both lists belongs together. A null oFaces gets a
        /// fresh list; an existing list is added to.
        /// </summary>
        public static List<XYZ> GetIntersections(Curve oCurve, Element oElement, ref List<Face> oFaces, View v)
        {
            List<XYZ> points = new List<XYZ>();
            if (oFaces == null)
            {
                oFaces = new List<Face>();
            }

            Options options = oElement.Document.Application.Create.NewGeometryOptions();
            options.ComputeReferences = true;
            options.View = v;

            GeometryElement geElem = oElement.get_Geometry(options);
            if (geElem != null)
            {
                List<Solid> solids = new List<Solid>();
                foreach (GeometryObject geomObj in geElem)
                {
                    if (geomObj is Solid solid)
                    {
                        solids.Add(solid);
                    }
                    if (geomObj is GeometryInstance instance)
                    {
                        GeometryElement instanceGeometry = instance.GetInstanceGeometry();
                        if (instanceGeometry != null)
                        {
                            foreach (GeometryObject instanceObj in instanceGeometry)
                            {
                                if (instanceObj is Solid instanceSolid)
                                {
                                    solids.Add(instanceSolid);
                                }
                            }
                        }
                    }
                }

                foreach (Solid solid in solids)
                {
                    if (solid.Faces == null)
                    {
                        continue;
                    }
                    foreach (Face face in solid.Faces)
                    {
                        IntersectionResultArray results = null;
                        // Only faces that report Overlap contribute points; each result with a
                        // point adds that point and its face.
                        if (face.Intersect(oCurve, out results) == SetComparisonResult.Overlap)
                        {
                            foreach (IntersectionResult result in results)
                            {
                                if (result.XYZPoint != null)
                                {
                                    points.Add(result.XYZPoint);
                                    oFaces.Add(face);
                                }
                            }
                        }
                    }
                }
            }
            return points;
        }
    }
}
