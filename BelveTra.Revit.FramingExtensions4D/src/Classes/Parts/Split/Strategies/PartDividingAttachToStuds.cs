/*
 * Computes the splitting curves that divide a Revit part into sheathing sheets. Horizontal lines
 * come first: the sorted main ones also cut the part's height into bands, each held between two
 * bounding planes. Vertical lines are then generated band by band. Every vertical line goes
 * through AddVerticalDivisionLine, which cuts any line crossing a Header or Sill curve into
 * pieces, so the horizontal list must be complete before vertical splitting starts.
 * SplitVertically may flip the shared partJoinInfo to match the split direction and flips it back
 * before it returns. Results build up in instance lists and are returned together with the opening
 * profile curves given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.NRound;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.Opening;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings;
using GLOBAL_SETTINGS = BelveTra.Revit.FramingExtensions4D.GLOBAL_SETTINGS;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FrameEnds;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using SharedOpeningSegmentWithInBetweens = BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening.SharedOpeningSegmentWithInBetweens;
using TwoBoundingPlanes = BelveTra.WorkshopDrawings.Model.TwoBoundingPlanes;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    /// <summary>
    /// Strategy that places vertical joints from sheet widths, stud-based start and end offsets,
    /// opening sides and smart-walls settings, and keeps them clear of header and sill lines where
    /// those are known.
    /// </summary>
    public class PartDividingAttachToStuds : PartSplittingStrategyBase, IPartDividingStrategy
    {
        /// <summary>
        /// Stored from the constructor argument.
        /// </summary>
        protected readonly PartSplitter.SplitPriorityMode _splitPriority;

        /// <summary>
        /// Horizontal bands of the part, one pair of planes per gap between consecutive main
        /// horizontal split lines; rebuilt on each GenerateDivisionCurves call, and each entry
        /// drives one SplitVertically call.
        /// </summary>
        public List<TwoBoundingPlanes> BoundingPlanes;
        /// <summary>
        /// This is experimental. This switch off vertical splittings. It could produce odd results. So be careful.
        /// </summary>
        public bool SplitOutVerticalCurvesIntersectingHeaderSill = true;

        /// <summary>
        /// Every horizontal curve gathered for the part; AddVerticalDivisionLine reads the entries
        /// tagged "Header" or "Sill" from here, so they must be added before any vertical line is.
        /// </summary>
        readonly List<SplittingCurve> _horizontalDivisionCurves = new List<SplittingCurve>();
        /// <summary>
        /// Filled only through AddVerticalDivisionLine (whole curves or trimmed pieces); neither
        /// this list nor the horizontal one is cleared, so curves from earlier calls on the same
        /// instance remain.
        /// </summary>
        protected readonly List<SplittingCurve> _verticalDivisionCurves = new List<SplittingCurve>();
        /// <summary>
        /// The field initializer's list is replaced in the constructor; the curves are appended
        /// unchanged to the final result.
        /// </summary>
        readonly List<SplittingCurve> _openingProfileSplitCurves = new List<SplittingCurve>();
        /// <summary>
        /// When true, joined openings add Header and Sill curves, which are what lets
        /// AddVerticalDivisionLine trim vertical lines around those openings.
        /// </summary>
        public bool AddJoinedOpeningTopBottomLines = true;

        public PartDividingAttachToStuds(SplitLinesGenerator splitLinesGenerator, FramingHost frameHost,
            List<SplitByFrame> splitByFrames, PartOrSheathingConfiguration sheathingConfig,
            PartJoinInfo partJoinInfo, List<SplittingCurve> openingProfileSplitCurves,
            PartSplitter.SplitPriorityMode splitPriority)
            : base(splitLinesGenerator, splitByFrames, sheathingConfig, partJoinInfo,
                frameHost.Document, frameHost.Fv)
        {
            // Kept by reference, so the caller's list is the one returned at the end of
            // GenerateDivisionCurves.
            _openingProfileSplitCurves = openingProfileSplitCurves;
            _splitPriority = splitPriority;
        }

        /// <summary>
        /// Returns horizontal curves, then vertical curves, then opening profile curves in one
        /// list; the ordering of steps inside matters because vertical trimming depends on the
        /// horizontal list already being filled.
        /// </summary>
        public virtual List<SplittingCurve> GenerateDivisionCurves(Part part)
        {
            // Planes normal to the left-to-right direction through the part's start and end
            // points; they limit the horizontal split lines to the part's length.
            TwoBoundingPlanes boundingPlanesWidth = new TwoBoundingPlanes()
            {
                Plane1 = PlaneUtils.NewPlane(GetLeftToRightDirection(), partJoinInfo.PartStartPoint),
                Plane2 = PlaneUtils.NewPlane(GetLeftToRightDirection(), partJoinInfo.PartEndPoint),
                Plane1IsBottomOfOriginal = true,
                Plane2IsTopOfOriginal = true
            };
            // Opening-side lines are excluded here (false) so that only the main horizontal lines
            // define the height bands; the opening lines are added to the instance list separately
            // below.
            List<SplittingCurve> horizontalDivisionCurves = GenerateHorizontalSplitLines(part, boundingPlanesWidth, out var shortHorizontalDivisionCurves, false);
            // Sorting bottom-to-top gives GetBoundingPlanes consecutive lines, so each band lies
            // between neighbouring splits.
            horizontalDivisionCurves.Sort(new SplittingCurvesByDirectionComparer(FrameV.BottomToTop));

            // The lowest and highest points of the part along the frame's vertical direction
            // become the outer limits of the first and last band.
            part.GetMostDistantPointsOfElement(FrameV.BottomToTop, FrameV.Normal, FrameV.BottomToTop, out XYZ startPointV, out XYZ endPointV);

            // With n sorted horizontal curves between the two extreme points, this yields the
            // bands between consecutive cut positions, each a TwoBoundingPlanes used for one
            // vertical pass.
            BoundingPlanes = PartSplitCalculationUtils.GetBoundingPlanes(startPointV, endPointV, FrameV.BottomToTop, 
                horizontalDivisionCurves.Select(x => x.SplitCurve).ToList());
            
            //Removing too small BoundingPlanes so it will not split the part in 0 size sheets.
            BoundingPlanes.RemoveAll(x => x.GetDistanceBetweenPlanes() < _document.Application.ShortCurveTolerance || 
                                          x.GetDistanceBetweenPlanes().IsDoublesEqual(_document.Application.ShortCurveTolerance));

            // The short curves and the opening and joined-opening lines go only into the instance
            // list, not into the band calculation, yet they still cut the part and can trim
            // vertical lines.
            _horizontalDivisionCurves.AddRange(horizontalDivisionCurves);
            _horizontalDivisionCurves.AddRange(GenerateHorizontalOpeningSplitLines());
            _horizontalDivisionCurves.AddRange(shortHorizontalDivisionCurves);

            if(AddJoinedOpeningTopBottomLines)
            {
                // Added before the vertical loop so their Header and Sill tags are visible to
                // AddVerticalDivisionLine.
                _horizontalDivisionCurves.AddRange(CreateJoinedOpeningsHorizontalSplitLines());
            }
            
            // Each band is split vertically on its own, so vertical joints can differ between the
            // rows of sheets.
            foreach (TwoBoundingPlanes boundingPlanes in BoundingPlanes)
            {
                // The return value is ignored; SplitVertically writes into
                // _verticalDivisionCurves.
                SplitVertically(part, boundingPlanes);
            }
            // Runs after all bands are processed, so curves tagged this way (for example by the
            // smart-walls integration) reach the result under the same tag as the lines from
            // AddSplitsOnOpeningSide.
            _verticalDivisionCurves.Where(w => w.Tag == "SplitOnOpeningSideAddedFromSmartWalls").ToList().ForEach(s => s.Tag = "SplitOnOpeningSide");

            List<SplittingCurve> resultDivisionCurves = new List<SplittingCurve>();
            resultDivisionCurves.AddRange(_horizontalDivisionCurves);
            resultDivisionCurves.AddRange(_verticalDivisionCurves);
            resultDivisionCurves.AddRange(_openingProfileSplitCurves);

            return resultDivisionCurves;
        }

        /// <summary>
        /// Produces the main horizontal lines from sheet dimensions, layout offsets and special
        /// start and end settings; the final flag is true only when a second-row overlap distance
        /// is set and the layout runs parallel to studs or joists.
        /// </summary>
        protected virtual List<SplittingCurve> GenerateHorizontalSplitLines(Part part, TwoBoundingPlanes bpWidth,
            out List<SplittingCurve> shortHorizontalSplits, bool addHorizontalOpeningSplitLines = true)
        {
            // Assigned before anything else so the out parameter is always an empty list here,
            // even though callers such as GenerateDivisionCurves add it to their results.
            shortHorizontalSplits = new List<SplittingCurve>();
            List<SplittingCurve> divisionCurves = PartSplitCalculationUtils.GenereateHorizontalSplitLines(part, bpWidth, FrameV, sheetDimensions,
                sheathingLayout.SpecialStartEndSplitLines, sheathingLayout.SpecialStartEndSplitLinesEnd,
                sheathingLayout.DivisionOffset, _smartWallsIntegration, sheathingLayout.SecondRowOverlapDistance.IsMoreThenZero() && sheathingLayout.ParallelToStudJoist);

            if (addHorizontalOpeningSplitLines)
            {
                divisionCurves.AddRange(GenerateHorizontalOpeningSplitLines());
            }

            return divisionCurves;
        }

        /// <summary>
        /// Returns an empty list unless the layout asks for horizontal splits at opening sides;
        /// otherwise the factory picks the generator, and the additional opening offset is passed
        /// as null when none is set.
        /// </summary>
        protected List<SplittingCurve> GenerateHorizontalOpeningSplitLines()
        {
            if (sheathingLayout.HorizontalSplitOnOpeningSide)
            {
                ISplitHorizontalyOnOpeningTopBottom splitHorizontalyOnOpeningTopBottom =
                SplitHorizontalyOnOpeningTopBottomFactory.Create(sheathingLayout, _splitByFrames, _document, additionalOpeningOffset?.Offset);

                return splitHorizontalyOnOpeningTopBottom.Generate();
            }
            else return new List<SplittingCurve>();
        }

        /// <summary>
        /// Builds "Header" curves from the top lines and "Sill" curves from the bottom lines that
        /// span each joined opening of every splitting frame.
        /// </summary>
        protected List<SplittingCurve> CreateJoinedOpeningsHorizontalSplitLines()
        {
            List<SplittingCurve> result = new List<SplittingCurve>();

            // One try covers the whole loop: if any opening throws, the remaining frames are
            // skipped and the curves collected so far are returned.
            try
            {
                foreach (SplitByFrame splittingFrame in _splitByFrames)
                {
                    if (splittingFrame.Frame.HasFrameOpenings())
                    {
                        foreach (FrameOpening frameOpening in splittingFrame.Frame.FrameOpenings)
                        {
                            if (frameOpening.IsJoinedOpening())
                            {
                                // Sets the top point of each opening in the join, using the host's
                                // bottom-to-top vector; this changes the opening objects
                                // themselves before the updater reads them.
                                frameOpening.JoinedOpening.OpeningsInJoin.ForEach(x => x.OpeningInfo.SetTopPoint(splittingFrame.FrameHost.Fv.BottomToTop));

                                // The updater is built per joined opening with the frame's main
                                // layer width, and CalculateIntermediateData must run before
                                // GetCalculationModel returns usable data.
                                JoinedOpeningUpdater joinedOpeningUpdater = new JoinedOpeningUpdater(splittingFrame.FrameHost,
                                    splittingFrame.Frame, splittingFrame.FrameHost.Fv, splittingFrame.Frame.LayerInfo.MainLayer.Layer.Width);
                                joinedOpeningUpdater.CalculateIntermediateData(frameOpening.JoinedOpening, false);

                                JoinedOpeningCalculationModel calc = joinedOpeningUpdater.GetCalculationModel();

                                List<SharedOpeningSegmentWithInBetweens> frameVerticals = calc.GetBottomLinesSpanningOpenings(_document, false);
                                List<SharedOpeningSegmentWithInBetweens> frameHorizontalSplits = calc.GetTopLinesSpanningOpenings(_document,
                                    GLOBAL_SETTINGS.StandartHeaderStudType, false);

                                foreach (SharedOpeningSegmentWithInBetweens frameHorizontalSplit in frameHorizontalSplits)
                                {
                                    // The spanning line is extended at each end by the gap width
                                    // of its first and last in-between, so it reaches across the
                                    // gaps at both ends; an empty InBetweens list throws here and
                                    // ends the whole method through the outer catch.
                                    Line extendedLine = frameHorizontalSplit.GetOriginalLine(splittingFrame.FrameHost.Fv, frameOpening.JoinedOpening)
                                        .LengthenLine(frameHorizontalSplit.InBetweens.First().InBetween.GapWidth, 
                                        frameHorizontalSplit.InBetweens.Last().InBetween.GapWidth);
                                    result.Add(new SplittingCurve(extendedLine, "Header", false, false));
                                }

                                // These are the bottom lines of the joined opening; they become
                                // Sill curves, while the top lines above become Header curves.
                                foreach (SharedOpeningSegmentWithInBetweens frameVertical in frameVerticals)
                                {
                                    Line extendedLine = frameVertical.GetOriginalLine(splittingFrame.FrameHost.Fv, frameOpening.JoinedOpening)
                                        .LengthenLine(frameVertical.InBetweens.First().InBetween.GapWidth, 
                                        frameVertical.InBetweens.Last().InBetween.GapWidth);
                                    result.Add(new SplittingCurve(extendedLine, "Sill", false, false));
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Adds the vertical joints for one band and returns the shared vertical list. The split
        /// direction may be reversed, and then the join info is flipped at the start and flipped
        /// back at the end so the object returns to its left-to-right orientation.
        /// </summary>
        protected virtual List<SplittingCurve> SplitVertically(Part part, TwoBoundingPlanes bp)
        {
            bool isSplitAccordingTo90 = false;
            // The base class decides the initial direction and whether the part is split in the
            // mode that steps in from both ends (isSplitAccordingTo90).
            GetDirection(out isSplitAccordingTo90, out XYZ direction);
            XYZ leftToRightDirection = GetLeftToRightDirection();

            if (_splitByFrames != null && _splitByFrames.Any())
            {
                if (!isSplitAccordingTo90)
                {
                    // L-corner recalculation, read from the first splitting frame only, can
                    // override the base direction when the part is not already in the two-ended
                    // mode.
                    if (RecalculateLCorners.IsRecalculateLCornersEnabled(_splitByFrames.FirstOrDefault().Frame))
                    {
                        bool start = partJoinInfo.StartJoinInfo != null && 
                            (partJoinInfo.StartJoinInfo._wall0JoinType == WallJoinType.FLE ||
                                partJoinInfo.StartJoinInfo._wall0JoinType == WallJoinType.L);
                        bool end = partJoinInfo.EndJoinInfo != null && 
                            (partJoinInfo.EndJoinInfo._wall0JoinType == WallJoinType.FLE ||
                                partJoinInfo.EndJoinInfo._wall0JoinType == WallJoinType.L);
                        // Both ends joined as FLE or L switch to the two-ended mode, running left
                        // to right; only the end joined reverses the direction so splitting starts
                        // from that corner; only the start joined keeps the base direction.
                        if (start || end)
                        {
                            if (start && end)
                            {
                                isSplitAccordingTo90 = true;
                                direction = GetLeftToRightDirection();
                            }
                            else
                            {
                                if (end)
                                {
                                    direction = GetLeftToRightDirection().Negate();
                                }
                            }
                        }
                    }
                }
            }

            // Flipping the join info and reloading the start and end connection settings makes
            // "start" mean the end where splitting begins; the same flip is undone before
            // returning.
            if (!leftToRightDirection.IsVectorsEqual(direction))
            {
                partJoinInfo.Flip();
                InitPartStartEndJoinConnectionSettings();
            }
            // Evaluated after the possible flip, so both checks read the settings of the ends as
            // seen in the current direction.
            bool hasPreDefinedSplitPositionByStudNumberOrOffsetStart = HasPreDefinedSplitPositionByStudNumberOrOffsetStart(bp);
            bool hasPreDefinedSplitPositionByStudNumberOrOffsetEnd = HasPreDefinedSplitPositionByStudNumberOrOffsetEnd();

            // The part's extreme points along the split direction mark where sheets start and end
            // within this band.
            part.GetMostDistantPointsOfElement(direction, FrameV.Normal, FrameV.BottomToTop, out XYZ divideStartPoint, out XYZ divideEndPoint);


            #region Split required for smart walls?

            // Kept before the start and end points are moved by custom first and last sheet
            // offsets, because the smart-walls split below measures from the part's real start.
            XYZ divideStartPointOrigianl = divideStartPoint;
            XYZ divideEndPointOrigianl = divideEndPoint;
            #endregion

            #region Splitting by assigned part settings

            // Profile top edges parallel to the vertical direction are the steps in a stepped top;
            // a joint is placed at the first end point of each, reaching across the band.
            if (sheathingLayout.SplitBySteepedTopRidge)
            {
                ProfileCurveModel partProfileCurveModel = part.GetPartProfileCurveModel(FrameV);

                List<Curve> toSplit = partProfileCurveModel.TopCurves;
                List<Curve> forSplitting = toSplit.Where(x => x.AreParallel(FrameV.BottomToTop, 0.01))
                    .ToList();

                forSplitting.ForEach(x => AddVerticalDivisionLine(
                    new SplittingCurve(bp.GetLineBetweenBounds(x.GetEndPoint(0)), "SteepedTopRidge", false, false)));
            }

            // Same rule for the vertical steps of the bottom profile edges.
            if (sheathingLayout.SplitBySteepedBottomRidge)
            {
                ProfileCurveModel partProfileCurveModel = part.GetPartProfileCurveModel(FrameV);

                List<Curve> toSplit = partProfileCurveModel.BottomCurves;
                List<Curve> forSplitting = toSplit.Where(x => x.AreParallel(FrameV.BottomToTop, 0.01))
                    .ToList();

                forSplitting.ForEach(x => AddVerticalDivisionLine(
                    new SplittingCurve(bp.GetLineBetweenBounds(x.GetEndPoint(0)), "SteepedBottomRidge", false, false)));
            }

            // A joint right at the start of the part in this band.
            if (sheathingLayout.SpecialStartEndSplitLines)
            {
                AddVerticalDivisionLine(new SplittingCurve(bp.GetLineBetweenBounds(divideStartPoint)));
            }
            // The end joint is only created here and added near the end of the method, after all
            // other vertical lines.
            Line endMarkupSplitCurve = null;
            if (sheathingLayout.SpecialStartEndSplitLinesEnd)
            {
                endMarkupSplitCurve = bp.GetLineBetweenBounds(divideEndPoint);
            }

            // A delta of -1 means no custom first sheet; otherwise the start moves forward, for
            // example from x = 0 by 0.6 to x = 0.6 along direction (1,0,0), and the later steps
            // treat that point as the start.
            if (hasPreDefinedSplitPositionByStudNumberOrOffsetStart)
            {
                double firstSheetDelta = GetFirstSheetDelta(direction, divideStartPoint, frameVerticals);
                // Whether a joint is placed at the shifted start is decided later from this field.
                firstSheetIsCustomSize = !firstSheetDelta.IsDoublesEqual(-1);
                if (firstSheetIsCustomSize)
                {
                    divideStartPoint = divideStartPoint + direction * firstSheetDelta;
                }
            }

            // The end is pulled back by the delta and a joint placed there at once, so the
            // remaining steps work on the shortened span.
            if (hasPreDefinedSplitPositionByStudNumberOrOffsetEnd)
            {
                double lastSheetDelta = GetLastSheetDelta(direction, divideEndPoint);
                if (!lastSheetDelta.IsDoublesEqual(-1))
                {
                    Line endSplitCurve = bp.GetLineBetweenBounds(divideEndPoint + direction.Negate() * lastSheetDelta);
                    divideEndPoint = divideEndPoint + direction.Negate() * lastSheetDelta;
                    AddVerticalDivisionLine(new SplittingCurve(endSplitCurve));
                }
            }
            #endregion

            #region Splitting on openings:

            // Opening-side joints are limited to the span between the possibly shifted start and
            // end points.
            if (sheathingLayout.SplitVerticalyNearOpeningType.IsSplitRequired())
            {
                AddSplitsOnOpeningSide(bp, divideStartPoint, divideEndPoint, direction);
            }
            #endregion

            if (!isSplitAccordingTo90)
            {
                #region Split by smaller sheet size:

                // Steps sheet widths along the band from the start point.
                SplitOnOpeningSide(_verticalDivisionCurves, direction, divideStartPoint, divideEndPoint, bp);

                #endregion
            }
            else
            {
                //If LCorners:
                Curve bpCurveStart = bp.GetLineBetweenBounds(divideStartPoint);
                // Seed lines at both ends; each accepted step below moves its copy by one sheet
                // width toward the middle.
                Curve bpCurveEnd = bp.GetLineBetweenBounds(divideEndPoint);
                if (firstSheetIsCustomSize)
                {
                    AddVerticalDivisionLine(new SplittingCurve(bpCurveStart));
                }

                XYZ divideStartPointMod = divideStartPoint;
                XYZ divideEndPointMod = divideEndPoint;

                // The two-ended stepping only runs when the smart-walls integration generates
                // divisions from framing part dimensions; otherwise this mode adds at most the
                // custom first-sheet line.
                if (_smartWallsIntegration != null && _smartWallsIntegration.IsGenerateDivisionsByFramingPartDimensionsEnabled())
                {
                    int counter = 0;

                    while (true)
                    {
                        double firstSheetWidth;
                        if (counter == 0)
                        {
                            // Only the first step from the start uses the layout's maximum
                            // first-sheet width and the last flag set to true; later steps and
                            // every step from the end use 0 and false.
                            firstSheetWidth = GetFirstSheetWidth(sheetDimensions, divideStartPointMod, direction, frameVerticals, 
                                -1, false, false, sheathingLayout.FirstSheetMaxWidth, true);
                        }
                        else
                        {
                            firstSheetWidth = GetFirstSheetWidth(sheetDimensions, divideStartPointMod, direction, frameVerticals, 
                                -1, false, false, 0, false);
                        }
                        counter++;

                        // -1 or 0 from the width lookup falls back to the full sheet width.
                        if (firstSheetWidth.IsDoublesEqual(-1) || firstSheetWidth.IsDoublesEqual(0))
                        {
                            firstSheetWidth = sheetDimensions.Width;
                        }
                        XYZ divideStartPointModNext = divideStartPointMod + direction * firstSheetWidth;

                        // The check against sheet width falls back to distance > 0, so a step is
                        // accepted whenever the next point is still before the current end point
                        // along the direction.
                        double distanceStart = divideStartPointModNext.GetDistanceWithSign(divideEndPointMod, direction);
                        bool startValid = distanceStart > sheetDimensions.Width;
                        if (!startValid)
                        {
                            if (distanceStart > 0)
                            {
                                startValid = true;
                            }
                        }

                        if (startValid)
                        {
                            Transform translation = Transform.CreateTranslation(direction * firstSheetWidth);
                            bpCurveStart = bpCurveStart.CreateTransformed(translation);
                            AddVerticalDivisionLine(new SplittingCurve(bpCurveStart));
                            divideStartPointMod = divideStartPointModNext;
                        }

                        // The end side uses the same width lookup with the direction negated, so
                        // sheets are measured inward from the end point.
                        double lastSheetWidth = GetFirstSheetWidth(sheetDimensions, divideEndPointMod, direction.Negate(),
                            frameVerticals, -1, false, false, 0, false);
                        if (lastSheetWidth == -1 || lastSheetWidth.IsDoublesEqual(0))
                        {
                            lastSheetWidth = sheetDimensions.Width;
                        }
                        XYZ divideEndPointModNext = divideEndPointMod + direction.Negate() * lastSheetWidth;
                        // Measured against the start point as already advanced in this iteration.
                        // Example with a width of 4 on a span from 0 to 10: the first pass adds
                        // joints at 4 and 6; on the second pass the start would move to 8, past 6,
                        // and the end to 2, before 4, so both are rejected and the sheets are 4, 2
                        // and 4.
                        double distanceEnd = divideEndPointModNext.GetDistanceWithSign(divideStartPointMod, direction.Negate());
                        bool endValid = distanceEnd > sheetDimensions.Width;
                        if (!endValid)
                        {
                            if (distanceEnd > 0)
                            {
                                endValid = true;
                            }
                        }

                        if (endValid)
                        {
                            Transform translation = Transform.CreateTranslation(direction.Negate() * lastSheetWidth);
                            bpCurveEnd = bpCurveEnd.CreateTransformed(translation);
                            AddVerticalDivisionLine(new SplittingCurve(bpCurveEnd));
                            divideEndPointMod = divideEndPointModNext;
                        }

                        // Stops as soon as either side cannot advance, so the last sheet in the
                        // middle is whatever remains between the final start and end joints.
                        if (!startValid || !endValid)
                        {
                            break;
                        }
                    }
                }
            }

            if (_smartWallsIntegration != null)
            {
                // Smart-walls splits are measured from the unshifted start point and go through
                // the same Header and Sill trimming.
                var splitLines = _smartWallsIntegration.SplitBySmartWallsSettings(part, divideStartPointOrigianl, bp);
                splitLines.ForEach(AddVerticalDivisionLine);
            }

            if (endMarkupSplitCurve != null)
            {
                AddVerticalDivisionLine(new SplittingCurve(endMarkupSplitCurve));
            }

            // Restores the join info orientation changed at the top of the method, so the next
            // band starts from the same state.
            if (!leftToRightDirection.IsVectorsEqual(direction))
            {
                partJoinInfo.Flip();
                InitPartStartEndJoinConnectionSettings();
            }

            return _verticalDivisionCurves;
        }

        /// <summary>
        /// Always false for layouts perpendicular to studs or joists, whatever the end connection
        /// settings say.
        /// </summary>
        protected bool HasPreDefinedSplitPositionByStudNumberOrOffsetEnd()
        {
            return endConnectionSettings.HasPreDefinedSplitPositionByStudNumberOrOffset() && !sheathingLayout.PerpendicularToStudJoist;
        }

        /// <summary>
        /// &amp;&amp; binds before ||, so this is true when the start settings define a position,
        /// or when the layout is perpendicular and the band's index is odd; for index 1 that holds
        /// without any setting, for index 2 only the setting counts.
        /// </summary>
        protected bool HasPreDefinedSplitPositionByStudNumberOrOffsetStart(TwoBoundingPlanes bp)
        {
            //In case long wall splitting should not account for left or right plus or minus indexes
            return startConnectionSettings.HasPreDefinedSplitPositionByStudNumberOrOffset() || sheathingLayout.PerpendicularToStudJoist
                && bp.IndexOfThisElementInOriginal % 2 == 1; 
        }

        /// <summary>
        /// Adds a vertical curve unless it crosses Header or Sill curves, in which case only
        /// trimmed pieces are stored. With the switch off, every curve is stored whole.
        /// </summary>
        protected void AddVerticalDivisionLine(SplittingCurve splittingCurve)
        {
            try
            {
                bool ignoreCurve = false;

                if (SplitOutVerticalCurvesIntersectingHeaderSill)
                {
                    try
                    {
                        // Tags are compared exactly, so only curves tagged "Header" or "Sill",
                        // such as those from CreateJoinedOpeningsHorizontalSplitLines, can cause
                        // trimming.
                        List<SplittingCurve> headerSillList = _horizontalDivisionCurves.FindAll(x =>
                        x.Tag != null &&
                        (x.Tag == "Header" || x.Tag == "Sill"));

                        if (headerSillList.Any())
                        {
                            // Intersections are tested on a plane with the frame normal through
                            // the curve's start; the casts to Line give null for other curve
                            // types.
                            var plane = PlaneUtils.NewPlane(FrameV.Normal, splittingCurve.SplitCurve.GetEndPoint(0));

                            List<SplittingCurve> headerSillListIntersect = headerSillList.FindAll(x => IntersectionUtils.GetLinesIntersectionPointOnPlane(plane,
                                                                            x.SplitCurve as Line, splittingCurve.SplitCurve as Line) != null);

                            if (headerSillListIntersect.Any())
                            {
                                ignoreCurve = true;
                                XYZ start = splittingCurve.SplitCurve.GetEndPoint(0);
                                XYZ end = splittingCurve.SplitCurve.GetEndPoint(1);

                                // Crossing curves are ordered bottom to top by their midpoints, so
                                // list.First() is the lowest crossing and list.Last() the highest.
                                List<Tuple<XYZ, SplittingCurve>> list = headerSillListIntersect.Select(sc => 
                                    new Tuple<XYZ, SplittingCurve>(sc.SplitCurve.GetMiddlePointOfCurve(), sc)).ToList();

                                PointAndTComparer<SplittingCurve> pointsComparer = new PointAndTComparer<SplittingCurve>(FrameV.BottomToTop);
                                list.Sort(pointsComparer);

                                // The lower piece runs from the vertical curve's start to its
                                // projection on the lowest crossing line.
                                Line startCurve = LineUtils.NewLineBound(start,
                                    list.First().Item2.SplitCurve.GetPointProjected(start));

                                _verticalDivisionCurves.Add(new SplittingCurve(startCurve));

                                // The upper piece runs from the highest crossing line to the
                                // vertical curve's end.
                                Line endCurve = LineUtils.NewLineBound(
                                                list.Last().Item2.SplitCurve.GetPointProjected(end), end);

                                _verticalDivisionCurves.Add(new SplittingCurve(endCurve));

                                // Between neighbours, only a Header followed by a Sill above it
                                // gets a piece, so the piece spans the wall between stacked
                                // openings; a Sill followed by a Header means the opening lies
                                // between them, and no joint is placed there.
                                for (int i = 0; i < list.Count - 1; i++)
                                {
                                    Tuple<XYZ, SplittingCurve> s1 = list[i];
                                    Tuple<XYZ, SplittingCurve> s2 = list[i + 1];

                                    if (s1.Item2.Tag == "Header" && s2.Item2.Tag == "Sill")
                                    {
                                        // Both ends are projections of the curve's start point, so
                                        // the inner piece lines up with the original vertical
                                        // line.
                                        Line cl = LineUtils.NewLineBound(s1.Item2.SplitCurve.GetPointProjected(start),
                                            s2.Item2.SplitCurve.GetPointProjected(start));
                                        _verticalDivisionCurves.Add(new SplittingCurve(cl));
                                    }
                                }
                            }
                        }
                    }
                    catch { };
                }

                // If an exception occurs inside the trimming after ignoreCurve was set, the whole
                // curve is still skipped and any pieces already added stay.
                if (!ignoreCurve)
                {
                    _verticalDivisionCurves.Add(splittingCurve);
                }
            }
            catch { };
        }

        /// <summary>
        /// This creates vertical splitting lines so the sheets will be rather cropped min sheetWidth 
        /// which is not great for sheet deletion.
        /// </summary>
        private void SplitOnOpeningSide(List<SplittingCurve> divisionCurves, XYZ direction, XYZ divideStartPoint, XYZ divideEndPoint, TwoBoundingPlanes bp)
        {
            // Every step measures from divisionSplitOriginalStartPoint, which moves forward one
            // sheet at a time; the divisionCurves list is only read for existing joint positions.
            XYZ currentDivisionPosition = divideStartPoint;
            XYZ divisionSplitOriginalStartPoint = divideStartPoint;

            Curve curve = bp.GetLineBetweenBounds(divideStartPoint);

            // With a custom first sheet, a joint is placed at the shifted start point.
            if (firstSheetIsCustomSize)
            {
                AddVerticalDivisionLine(new SplittingCurve(curve));
            }

            if (_smartWallsIntegration != null && _smartWallsIntegration.IsGenerateDivisionsByFramingPartDimensionsEnabled())
            {
                int counter = 0;
                int insertionCounter = 0;

                // Points are projected once, on a plane through the initial start point.
                List<XYZ> divisionCurvePoints = GetDivisionCurvePointsOnSplitPlane(divisionCurves, direction, currentDivisionPosition);

                while (true)
                {
                    // Only X and Y are compared, so an existing joint at the current position is
                    // found whatever its height.
                    bool isDivisionPointsListContainsPoint = divisionCurvePoints.Any(x => x.X.IsDoublesEqual(currentDivisionPosition.X) && x.Y.IsDoublesEqual(currentDivisionPosition.Y));
                    if (isDivisionPointsListContainsPoint)
                    {
                        insertionCounter++;
                    }
                    double firstSheetWidth;
                    // The first step, and every second time the current position meets an existing
                    // joint, uses the layout's maximum first-sheet width, so sheet sizing restarts
                    // after those joints.
                    if (counter == 0 ||
                        (isDivisionPointsListContainsPoint && (insertionCounter % 2 == 0)))
                    {
                        firstSheetWidth = GetFirstSheetWidth(sheetDimensions, divisionSplitOriginalStartPoint, direction, 
                            frameVerticals, -1, false, false, sheathingLayout.FirstSheetMaxWidth, true);
                    }
                    else
                    {
                        firstSheetWidth = GetFirstSheetWidth(sheetDimensions, divisionSplitOriginalStartPoint, direction, frameVerticals, 
                            -1, false, false, 0, false);
                    }
                    counter++;

                    if (firstSheetWidth.IsDoublesEqual(-1) || firstSheetWidth.IsDoublesEqual(0))
                    {
                        firstSheetWidth = sheetDimensions.Width;
                    }
                    // The curve is moved cumulatively, so after n steps it lies at the sum of the
                    // n widths from the start.
                    Transform translation = Transform.CreateTranslation(direction * firstSheetWidth);
                    curve = curve.CreateTransformed(translation);

                    currentDivisionPosition = divisionSplitOriginalStartPoint + direction * firstSheetWidth;

                    // Continues while the new position is at the end point or still short of it
                    // along the direction; once it passes the end the loop stops without adding a
                    // line.
                    if (VectorUtils.GetVector(currentDivisionPosition, divideEndPoint).IsVectorsEqual(XYZ.Zero) ||
                        VectorUtils.GetVector(currentDivisionPosition, divideEndPoint).IsVectorPointingToSide(direction, 0))
                    {
                        double distance = divisionSplitOriginalStartPoint.GetDistanceWithSign(divideEndPoint, direction);
                        // A joint is added only when more than one sheet width remained before
                        // this step. Example with a width of 4: with 10 remaining, a joint goes 4
                        // further; with exactly 4 remaining, the step lands on the end and no
                        // joint is added there.
                        bool distanceBigger = distance < sheetDimensions.Width || distance.IsDoublesEqual(sheetDimensions.Width);
                        if (!distanceBigger)
                        {
                            AddVerticalDivisionLine(new SplittingCurve(curve));
                        }
                    }
                    else
                    {
                        break;
                    }
                    divisionSplitOriginalStartPoint = currentDivisionPosition;
                }
            }
        }

        /// <summary>
        /// Adds a joint at each opening-side frame segment ("--SIDE--") whose first end point lies
        /// between the band's start and end along the split direction.
        /// </summary>
        protected void AddSplitsOnOpeningSide(TwoBoundingPlanes bp, XYZ divideStartPoint, XYZ divideEndPoint, XYZ direction)
        {
            try
            {
                // Any exception ends the loop quietly, keeping the joints already added.
                foreach (LineBeamAndSegmentUID frameVertical in frameVerticals.FindAll(x => x.SegmentUID == "--SIDE--"))
                {
                    if (frameVertical.SegmentLine != null)
                    {
                        XYZ point = frameVertical.SegmentLine.GetEndPoint(0);
                        if (VectorUtils.GetVector(divideStartPoint, point).IsVectorPointingToSide(direction, 0) && 
                            VectorUtils.GetVector(divideEndPoint, point).IsVectorPointingToSide(direction.Negate(), 0))
                        {
                            if (bp.GetLineBetweenBounds(point) is Line line)
                            {
                                AddVerticalDivisionLine(new SplittingCurve(line, "SplitOnOpeningSide"));
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the start points of the division curves projected onto a plane through splitPlanePoint
        /// whose normal is the cross product of direction and the Z axis.
        /// </summary>
        private List<XYZ> GetDivisionCurvePointsOnSplitPlane(List<SplittingCurve> divisionCurves, XYZ direction,  XYZ splitPlanePoint)
        {
            // The plane holds the direction and the global Z axis, so projected points fall on the
            // split direction's line through splitPlanePoint at their own heights.
            Plane plane = PlaneUtils.NewPlane(direction.CrossProduct(XYZ.BasisZ), splitPlanePoint);
            List<XYZ> list = new List<XYZ>();

            foreach(SplittingCurve curve in divisionCurves)
            {
                XYZ point1 = curve.SplitCurve.GetEndPoint(0);
                XYZ projectionPoint = plane.PointProjectionOnPlane(point1);

                list.Add(projectionPoint);
            }

            return list;
        }
    }
}
