/*
 * Computes where sheathing or part sheets should first be split along a wall frame, measured from
 * either frame end. The constructor reads the layout, sheet size and end-connection settings from
 * the configuration, then builds one shared list of vertical lines: studs and beams from every
 * frame, plus "--SIDE--" lines beside openings. GetFirstSheetDelta and GetLastSheetDelta choose a
 * rule from those settings and hand the list to GetFirstSheetWidth or
 * GetFirstSheetWidthByStudNumber. Both helpers return a signed distance along the chosen
 * direction, or a negative value when no split is found. Derived strategies use the protected
 * state that the constructor leaves behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Utilities;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;
using BelveTra.Revit.FramingExtensions4D.Classes.Intersect;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Sheathing;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.SmartWalls;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.GetFrameElement.FetchSettings;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM;
using BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.VM.SheetingDimensions;
using Autodesk.Revit.DB;
using Model = BelveTra.Revit.FramingExtensions4D.Forms.PartConfiguration.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies
{
    public class PartSplittingStrategyBase
    {
        #region Variables
        /// <summary>
        /// Built last in the constructor from the configuration's split settings and the document,
        /// with two null arguments.
        /// </summary>
        protected SmartWallsIntegration _smartWallsIntegration;
        protected PartOrSheathingConfiguration sheathingConfig;
        protected PartJoinInfo partJoinInfo;
        protected Document _document;
        protected PartConnectionSettings startConnectionSettings;
        protected PartConnectionSettings endConnectionSettings;
        /// <summary>
        /// Layout for this part's join, read once in the constructor; almost every branch below
        /// reads its flags, so it must be set before anything else runs.
        /// </summary>
        protected Model.SheathingLayout sheathingLayout;
        /// <summary>
        /// The same additional opening offset is fetched again inside
        /// GenerateDataSplitOnOpeningSide rather than read from this field.
        /// </summary>
        protected Model.SheathingOpeningOffset additionalOpeningOffset;


        /// <summary>
        /// Wall direction vectors passed in by the caller; GetLeftToRightDirection and the
        /// constructor's bottom-to-top setting both read them.
        /// </summary>
        protected readonly FrameVectors FrameV;
        /// <summary>
        /// Every candidate split line from all frames, filled once in the constructor; opening side
        /// lines are tagged "--SIDE--" so they can be removed and added again.
        /// </summary>
        protected readonly List<LineBeamAndSegmentUID> frameVerticals;

        protected readonly List<SplitByFrame> _splitByFrames;
        protected readonly NRound.SplitLinesGenerator _splitLinesGenerator;

        /// <summary>
        /// Default size, kept only when the layout is neither parallel nor perpendicular to the
        /// studs; the constructor otherwise replaces it with a configured size.
        /// </summary>
        protected SheetDimensions sheetDimensions = new()
        {
            Width = 3.93700787,
            Length = 24d
        };

        protected bool firstSheetIsCustomSize = false;

        protected List<LineBeamAndSegmentUID> frameSidePredeterminedSplits = new();

        #endregion
        #region Constructors

        protected PartSplittingStrategyBase(NRound.SplitLinesGenerator splitLinesGenerator,
            List<SplitByFrame> splitByFrames,
            PartOrSheathingConfiguration sheathingConfig,
            PartJoinInfo partJoinInfo,
            Document doc,
            FrameVectors fv)
        {
            // The split frames, configuration and join info must be assigned before
            // InitPartStartEndJoinConnectionSettings and the layout lookups below, because those
            // calls read these fields.
            _splitByFrames = splitByFrames;
            this.sheathingConfig = sheathingConfig;

            this.partJoinInfo = partJoinInfo;

            _document = doc;
            _splitLinesGenerator = splitLinesGenerator;
            InitPartStartEndJoinConnectionSettings();
            sheathingLayout = sheathingConfig.GetSheathingLayout(partJoinInfo);
            additionalOpeningOffset = sheathingConfig.GetSheathingOpeningOffsetAdditional(partJoinInfo);

            // If both layout flags are set, the perpendicular block runs second, so the horizontal
            // sheet size wins.
            if (sheathingLayout.ParallelToStudJoist)
            {
                sheetDimensions = sheathingConfig.GetSheathingDimensions().Vertical;
                sheetDimensions.Flip(false);
            }

            if (sheathingLayout.PerpendicularToStudJoist)
            {
                sheetDimensions = sheathingConfig.GetSheathingDimensions().Horizontal;
                sheetDimensions.Flip(true);
            }

            // While the single-part split form is open, the placement direction last picked there
            // replaces the configured one; GetDirection later reads it.
            if (FramingExtensions4D.Forms.PartConfiguration.VM.SpliSinglePart.SplitSingleVM.IsFormShowing())
            {
                sheathingLayout.HorizontalSheatingPlacementDirection = FramingExtensions4D.Forms.PartConfiguration.VM.SpliSinglePart.SplitSingleVM.LastPickedHorizontalSheatingPlacementDirection;
            }

            var settings = new SheathigNearOpeningsSettings
            {
                IncludeElementMostInsideToOpening = false,
                IncludeElementsAfterMostInsideToOpening = sheathingLayout.IncludeInnerKing,
            };

            // FrameV must be assigned here, before the next line reads BottomToTop from it.
            FrameV = fv;

            settings.BottomToTopDirection = FrameV.BottomToTop;

            // Marks each opening's IsBottomValid before the vertical lines are gathered.
            SetIsBottomValid();

            // The list starts empty, then collects the verticals of every split frame, all fetched
            // with the same opening and beam-fetch settings.
            frameVerticals = new List<LineBeamAndSegmentUID>();

            var fetchBeamsSettings = GetFetchBeamsFromFrameSettings(FetchVerticalLinesAndBeamsSettings.GetDefaultSettings(), sheathingLayout);


            foreach (var sF in _splitByFrames)
            {
                frameVerticals.AddRange(TotalFrameUtils.GetVerticalLinesAndBeams(
                    sF.Frame, doc,
                    settings,
                    fetchBeamsSettings,
                    true));
            }


            // Runs after the stud lines are gathered, so the opening side lines are added to the
            // same list.
            GenerateDataSplitOnOpeningSide();

            _smartWallsIntegration = new SmartWallsIntegration(sheathingConfig.GetSplitSettings(), _document, null, null);

        }

        /// <summary>
        /// Edits the settings object it is given in place and returns that same object, so the
        /// caller's default settings instance is changed too.
        /// </summary>
        protected static FetchVerticalLinesAndBeamsSettings GetFetchBeamsFromFrameSettings(
        FetchVerticalLinesAndBeamsSettings fetchBeamsSettings,
            Model.SheathingLayout sheathingLayout)
        {

            // With this split type, cripples and trimmers above and below openings are left out,
            // so no split candidates come from inside the opening zone.
            if (sheathingLayout.VerticalSplitThroughOpeningType == Model.VerticalPartSplitThroughOpeningType.ThroughtoutExecptOpening)
            {
                fetchBeamsSettings.OpeningSettings.BottomCripple = false;
                fetchBeamsSettings.OpeningSettings.BottomTrimmer = false;
                fetchBeamsSettings.OpeningSettings.TopCripple = false;
                fetchBeamsSettings.OpeningSettings.TopTrimmer = false;
            }

            // Adds vertical noggings as candidates, reduced to their block centre axis.
            // GetFirstSheetWidth later returns early on groups tagged "DirectSplit" only when this
            // same flag is set.
            if (sheathingLayout.IncludeSecondaryStudSystemToPartSplitAsBlockCenter)
            {
                fetchBeamsSettings.CustomBlockSettings.VerticalNoggingGetBlockCenterAxis = true;
                fetchBeamsSettings.VerticalNoggings = true;
            }

            return fetchBeamsSettings;
        }



        #endregion
        #region Methods

        /// <summary>
        /// For each frame, builds a profile intersection provider on a plane through the host
        /// normal and the first profile curve's start point. It then tests each single opening's
        /// bottom with that provider.
        /// </summary>
        private void SetIsBottomValid()
        {
            // A single try wraps the whole loop, so an exception on one frame silently ends the
            // pass and leaves the later frames' openings untouched.
            try
            {
                foreach (var item in _splitByFrames)
                {
                    var p = FrameHostProfileReader.CalculateProfile(item.FrameHost, null);
                    var intersect = new ProfileIntersectionProvider(p,
                        new FrameDatumPlane(item.FrameHost,
                            PlaneUtils.NewPlane(item.FrameHost.Fv.Normal, CurveUtils.GetEndPoint(p[0], 0))));

                    foreach (var openingAll in item.Frame.FrameOpenings)
                    {
                        foreach (var opening in openingAll.GetSingleFrameOpenings(false))
                        {
                            opening.OpeningInfo.IsBottomValid = FrameOpeningUtils.IsFrameOpeningBottomValid(intersect, opening, item.Frame.CommonWallFrameInfo.FrameV);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds left and right split lines next to openings, but only when the layout asks for
        /// splits near openings. Any exception is swallowed, leaving the list as far as it got.
        /// </summary>
        void GenerateDataSplitOnOpeningSide()
        {
            try
            {


                if (sheathingLayout.SplitVerticalyNearOpeningType.IsSplitRequired())
                {
                    // Earlier side lines are removed first, so running this again does not add
                    // duplicate "--SIDE--" entries.
                    frameVerticals.RemoveAll(x => x.SegmentUID == "--SIDE--");
                    var additionalOffset = sheathingConfig.GetSheathingOpeningOffsetAdditional(partJoinInfo);
                    OpeningOffsets _openingOffsets = null;
                    if (additionalOffset != null)
                    {
                        _openingOffsets = additionalOffset.Offset;
                    }

                    foreach (var sF in _splitByFrames)
                    {
                        foreach (var opening in sF.Frame.FrameOpenings)
                        {
                            // Joined openings are broken into their single openings so each one
                            // gets its own pair of side lines; other openings are used as they
                            // are.
                            if (opening.IsJoinedOpening())
                            {
                                foreach (var s in opening.GetSingleFrameOpenings(false))
                                {
                                    AddOpeningSideLines(sF.Frame, s, true, true, _openingOffsets);
                                }
                            }
                            else
                            {
                                AddOpeningSideLines(sF.Frame, opening, true, true, _openingOffsets);
                            }


                        }


                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Openings narrower than MinimalWidthOfOpeningForSplit add nothing. For wider ones, builds
        /// one offset curve per side and may move it outward or snap it to the nearest stud. Each
        /// side that survives is stored as a "--SIDE--" line.
        /// </summary>
        void AddOpeningSideLines(TotalFrame splitByFrame,
            FrameOpening fOpening,
                bool addLeft = true,
                bool addRight = true,
                OpeningOffsets additionalOffsets = null)
        {

            if (fOpening.OpeningInfo.Width.IsMoreOrEqual(sheathingLayout.MinimalWidthOfOpeningForSplit))
            {

                var up = splitByFrame.CommonWallFrameInfo.FrameV.BottomToTop;
                // The opening's top point is set from the frame's up vector before the side curves
                // are asked for.
                fOpening.OpeningInfo.SetTopPoint(up);

                var leftCurve = fOpening.OpeningInfo.GetLeftCurveWithOpeningOffset(
                    splitByFrame.CommonWallFrameInfo.FrameV,
                    fOpening,
                    true,
                    true);

                var rightCurve = fOpening.OpeningInfo.GetRightCurveWithOpeningOffset(
                    splitByFrame.CommonWallFrameInfo.FrameV,
                    fOpening,
                    true,
                    true);

                if (additionalOffsets != null)
                {
                    leftCurve = leftCurve.MoveLine(splitByFrame.CommonWallFrameInfo.FrameV.LeftToRight.Negate() * additionalOffsets.LeftOffset);
                    rightCurve = rightCurve.MoveLine(splitByFrame.CommonWallFrameInfo.FrameV.LeftToRight * additionalOffsets.RightOffset);

                }

                // In this mode the offset curve only sets the search start; it is replaced by the
                // nearest element found outward from its first end point.
                if (sheathingLayout.SplitVerticalyNearOpeningType.IsNearestElementRequired())
                {

                    var _nearestStudFinder = OtherElements
                        .SplitPartsNearestStudByOpeningFactory
                        .Create(splitByFrame,
                        _document,
                       sheathingLayout.SplitVerticalyNearOpeningType);

                    var l = _nearestStudFinder.FindNearest(leftCurve.GetEndPoint(0),
                        splitByFrame.CommonWallFrameInfo.FrameV.LeftToRight.Negate());
                    // If no element is found on a side, that side adds no line, even when the
                    // caller asked for it.
                    if (l != null)
                        leftCurve = l;
                    else
                        addLeft = false;

                    var r = _nearestStudFinder.FindNearest(rightCurve.GetEndPoint(0),
                        splitByFrame.CommonWallFrameInfo.FrameV.LeftToRight);
                    if (r != null)
                        rightCurve = r;
                    else
                        addRight = false;
                }

                // Lengthens by the same amount at both ends, so the midpoint stays put;
                // GetFirstSheetWidth groups lines by that midpoint distance.
                leftCurve = leftCurve.LengthenLine(50, 50);
                rightCurve = rightCurve.LengthenLine(50, 50);

                // Side lines carry no beam and StudType.INVALID; the "--SIDE--" UID is the only
                // thing GetFirstSheetWidth uses to recognise them.
                if (addLeft)
                    frameVerticals.Add(new LineBeamAndSegmentUID(
                        leftCurve,
                        "--SIDE--",
                        null,
                        StudType.INVALID
                        ));


                if (addRight)
                    frameVerticals.Add(new LineBeamAndSegmentUID(
                        rightCurve,
                        "--SIDE--",
                        null,
                        StudType.INVALID
                        ));


            }
        }

        /// <summary>
        /// Reads the start and end connection settings from wall 0's join type at each end; the
        /// boolean tells the configuration which end it is.
        /// </summary>
        protected void InitPartStartEndJoinConnectionSettings()
        {
            startConnectionSettings = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.StartJoinInfo._wall0JoinType, true);
            endConnectionSettings = sheathingConfig.GetPartEndConnectionSettings(partJoinInfo, partJoinInfo.EndJoinInfo._wall0JoinType, false);
        }

        /// <summary>
        /// Defaults to left-to-right with fromBothSides false. FromEnd reverses the direction, Both
        /// keeps left-to-right and sets fromBothSides, and any other value keeps the default.
        /// </summary>
        protected void GetDirection(out bool fromBothSides, out XYZ direction)
        {

            fromBothSides = false;
            direction = GetLeftToRightDirection();

            switch (sheathingLayout.HorizontalSheatingPlacementDirection)
            {
                case Model.HorizontalSheathingDirection.FromStart:
                    direction = GetLeftToRightDirection();
                    break;
                case Model.HorizontalSheathingDirection.FromEnd:
                    direction = GetLeftToRightDirection().Negate();
                    break;
                case Model.HorizontalSheathingDirection.Both:
                    direction = GetLeftToRightDirection();
                    fromBothSides = true;
                    break;
            }

        }

        protected XYZ GetLeftToRightDirection()
        {
            return FrameV.LeftToRight;
        }

        /// <summary>
        /// Groups the verticals by the signed distance of their midpoints from startPoint along the
        /// direction; only exactly equal distances share a group. Then one of three modes runs.
        /// Nearest-stud mode returns the last in-range key when AllignWithStuds is set. Stud-number
        /// mode returns the Nth key. Closest mode returns the key nearest to the wanted sheet
        /// width. On failure the result is sizeToalign, which stays -1 when nothing was recorded.
        /// </summary>
        protected double GetFirstSheetWidth(SheetDimensions sheetDimensions, XYZ startPoint,
            XYZ frameStartToEndDirection,
            List<LineBeamAndSegmentUID> frameVerticals,

            int studNumber = -1,
            bool findClosestPlusMinus = false,
            bool cantSplitAtFirstElementInFrame = false,
            double firstSheetMaxWidth = 0,
            bool useFirstSheetMaxWidth = false)
        {
            var firstSheetDelta = sheetDimensions.Width;
            double sizeToalign = -1;

            // A positive maximum replaces the sheet width as the limit only when
            // useFirstSheetMaxWidth is also true.
            if (useFirstSheetMaxWidth && firstSheetMaxWidth > 0)
            {
                firstSheetDelta = firstSheetMaxWidth;
            }
            try
            {
                var verticalTemData = frameVerticals
                        .GroupBy(x => PointUtils.GetDistanceInVerctorWithSign(startPoint, CurveUtils.GetMiddlePointOfCurve(x.SegmentLine), frameStartToEndDirection))

                    .ToDictionary(x => x.Key, x => x.ToList());

                if (!findClosestPlusMinus)
                {

                    if (studNumber == -1)
                    {
                        var totalDistances = verticalTemData.OrderBy(x => x.Key).ToList();


                        //remove start beam
                        if (!cantSplitAtFirstElementInFrame && totalDistances.Count > 0)
                        {
                            // The closest element, usually the frame's end beam, is dropped unless
                            // splitting there is allowed.
                            totalDistances.RemoveAt(0);
                        }


                        foreach (var item in totalDistances)
                        {

                            // Keys from 0 up to and including the limit qualify. Example: limit 4
                            // and sorted keys 0, 1.3, 2.6, 3.9, 5.2; after 0 is dropped, 1.3, 2.6
                            // and 3.9 qualify. With AllignWithStuds set, 3.9 is returned.
                            if ((item.Key >= 0 && item.Key < firstSheetDelta)
                                 || item.Key.IsDoublesEqual(firstSheetDelta))
                            {

                                if (sheathingLayout.AllignWithStuds)
                                {
                                    sizeToalign = item.Key;
                                }

                                var retVal = item.Key;
                                if (SplitOnOpeningSideIsRequired())
                                {

                                    // A non-zero opening side line within range is returned at
                                    // once and beats any later stud. For example, if 2.6 holds a
                                    // "--SIDE--" line, 2.6 is returned.
                                    if (item.Value.Any(x => x.SegmentUID == "--SIDE--"))
                                    {
                                        if (!retVal.IsDoublesEqual(0))
                                            return retVal;

                                    }
                                }

                                if (item.Value.Any(x => x.Tag == "DirectSplit"))
                                {
                                    if (sheathingLayout.IncludeSecondaryStudSystemToPartSplitAsBlockCenter)
                                    {
                                        if (!retVal.IsDoublesEqual(0))
                                            return retVal;
                                    }
                                }

                            }
                        }
                    }
                    else
                    {
                        // In stud-number mode, studNumber is 1-based and is counted only over
                        // distinct non-negative distances, after the first element is dropped.
                        var keys = verticalTemData.Keys.ToList().OrderBy(x => x).ToList();


                        if (!cantSplitAtFirstElementInFrame && keys.Count > 0)
                        {
                            keys.RemoveAt(0);
                        }
                        keys.RemoveAll(x => x < 0);

                        // When the Nth key lies beyond the limit, nothing is returned here and the
                        // method falls through to sizeToalign, which is -1 in this mode. A
                        // studNumber of 0 throws on index -1, which is caught the same way.
                        if (keys.Count >= studNumber)
                        {
                            if ((keys[studNumber - 1] < firstSheetDelta) || keys[studNumber - 1].IsDoublesEqual(firstSheetDelta))
                                return keys[studNumber - 1];
                        }
                    }
                }
                else
                {
                    // Closest mode never runs with a limit of zero or less; it then returns
                    // sizeToalign, which is -1.
                    if (firstSheetDelta > 0)
                    {
                        var totalDistances = verticalTemData.OrderBy(x => x.Key).ToList();

                        //remove start beam
                        if (!cantSplitAtFirstElementInFrame && totalDistances.Count > 0)
                        {
                            totalDistances.RemoveAt(0);
                        }

                        var deltasClosest = new List<Tuple<double, double>>();
                        foreach (var item in totalDistances)
                        {
                            // The search range here is the sheet's Length, not the limit. Each
                            // candidate records how far it is from firstSheetDelta.
                            if ((item.Key >= 0 && item.Key < sheetDimensions.Length)
                                || item.Key.IsDoublesEqual(sheetDimensions.Length))
                            {
                                deltasClosest.Add(new Tuple<double, double>(
                                    Math.Abs(item.Key - firstSheetDelta),
                                    item.Key));

                                if (sheathingLayout.AllignWithStuds)
                                {
                                    sizeToalign = item.Key;
                                }

                                var retVal = item.Key;
                                if (SplitOnOpeningSideIsRequired())
                                {

                                    if (item.Value.Any(x => x.SegmentUID == "--SIDE--"))
                                    {

                                        if (!retVal.IsDoublesEqual(0))
                                            return retVal;

                                    }
                                }

                                if (item.Value.Any(x => x.Tag == "DirectSplit"))
                                {
                                    if (sheathingLayout.IncludeSecondaryStudSystemToPartSplitAsBlockCenter)
                                    {
                                        if (!retVal.IsDoublesEqual(0))
                                            return retVal;
                                    }
                                }
                            }
                        }

                        // Example: limit 2 and candidates 1.3, 2.6, 3.9 give gaps 0.7, 0.6 and
                        // 1.9, so 2.6 is returned. On a tie the smaller key wins, because OrderBy
                        // keeps the input order. With no candidates, First throws and the catch
                        // returns -1.
                        return deltasClosest.OrderBy(x => x.Item1).First().Item2;
                    }



                }

            }
            catch (Exception)
            {
                return sizeToalign;
            }


            return sizeToalign;
        }

        /// <summary>
        /// Unlike GetFirstSheetWidth, this works on individual lines rather than grouped distances,
        /// keeps the first element, and keeps negative distances. It returns the Nth line's
        /// distance if that distance is at most the sheet width, otherwise -1. A failure, such as
        /// studNumber 0, also gives -1.
        /// </summary>
        private double GetFirstSheetWidthByStudNumber(SheetDimensions sheetDimensions,
            XYZ startPoint,
            XYZ frameStartToEndDirection,
            List<LineBeamAndSegmentUID> frameVerticals,
            int studNumber)
        {
            var firstSheetDelta = -1d;

            try
            {
                var totalDistances = frameVerticals
                    .OrderBy(x => PointUtils.GetDistanceInVerctorWithSign(startPoint, CurveUtils.GetMiddlePointOfCurve(x.SegmentLine), frameStartToEndDirection))
                    .ToList();

                if (totalDistances.Count() > studNumber - 1)
                {
                    var d = PointUtils.GetDistanceInVerctorWithSign(startPoint,
                        CurveUtils.GetMiddlePointOfCurve(totalDistances[studNumber - 1].SegmentLine),
                        frameStartToEndDirection);

                    if (d < sheetDimensions.Width ||
                                    d.IsDoublesEqual(sheetDimensions.Width))
                        firstSheetDelta = d;
                }
            }
            catch { }
            return firstSheetDelta;
        }

        /// <summary>
        /// Returns the start-end split distance, or -1 when no rule applies. For parallel layouts,
        /// a fixed offset from the end wins, then the stud number, then the nearest-stud search.
        /// Perpendicular layouts compute a value only when AllignWithStuds is set.
        /// </summary>
        protected double GetFirstSheetDelta(XYZ direction, XYZ divideStartPoint, List<LineBeamAndSegmentUID> frameVerticals)
        {
            var firstSheetDelta = -1.0d;

            if (sheathingLayout.ParallelToStudJoist)
            {
                if (startConnectionSettings.HasPreDefinedSplitPositionWithOffsetFromEnd())
                {
                    return startConnectionSettings.SplitWithOffsetFromEnd;
                }
                else if (startConnectionSettings.HasPreDefinedSplitPositionByStudNumber())
                {
                    // For joins other than T, the stud number counts individual lines. A T join
                    // instead uses the grouped search, which drops the first element.
                    if (partJoinInfo.StartJoinInfo._wall0JoinType != FramingJoins.JoinTypes.WallJoinType.T)
                        firstSheetDelta = GetFirstSheetWidthByStudNumber(sheetDimensions, divideStartPoint,
                        direction, frameVerticals, startConnectionSettings.SplitAtStudPossition);
                    else
                    {
                        int splitAtStudPossition = -1;
                        if (startConnectionSettings.HasPreDefinedSplitPositionByStudNumber() && partJoinInfo.StartJoinInfo._wall0JoinType == FramingJoins.JoinTypes.WallJoinType.T)
                            splitAtStudPossition = startConnectionSettings.SplitAtStudPossition;
                        firstSheetDelta = GetFirstSheetWidth(sheetDimensions, divideStartPoint,
                        direction, frameVerticals, splitAtStudPossition);
                    }
                }
                else
                {
                    firstSheetDelta = GetFirstSheetWidth(sheetDimensions, divideStartPoint,
                    direction, frameVerticals
                    );
                }
            }
            else
            {
                if (sheathingLayout.AllignWithStuds)
                {
                    // The search sheet is built from the second-row overlap and the real sheet
                    // width, with Flip(true) applied; closest mode then looks for the stud nearest
                    // the overlap.
                    var customSheet = new SheetDimensions
                    {
                        Width = sheathingLayout.SecondRowOverlapDistance,
                        Length = sheetDimensions.Width
                    };
                    customSheet.Flip(true);

                    firstSheetDelta = GetFirstSheetWidth(customSheet, divideStartPoint,
                        direction, frameVerticals,
                        -1, true, false, 0, false);
                }
            }

            return firstSheetDelta;
        }

        /// <summary>
        /// Mirrors GetFirstSheetDelta from endPoint with the direction reversed. It always searches
        /// the field frameVerticals, not a list passed in. Its default is 0 rather than -1. In
        /// perpendicular layouts it runs the closest search even when AllignWithStuds is off.
        /// </summary>
        protected double GetLastSheetDelta(XYZ direction, XYZ endPoint)
        {
            double lastSheetDelta = 0.0d;
            if (sheathingLayout.ParallelToStudJoist)
            {
                if (endConnectionSettings.HasPreDefinedSplitPositionWithOffsetFromEnd())
                {
                    return endConnectionSettings.SplitWithOffsetFromEnd;
                }
                else if (endConnectionSettings.HasPreDefinedSplitPositionByStudNumber())
                {
                    if (partJoinInfo.EndJoinInfo._wall0JoinType != FramingJoins.JoinTypes.WallJoinType.T)
                        lastSheetDelta = GetFirstSheetWidthByStudNumber(sheetDimensions, endPoint,
                        direction.Negate(), frameVerticals, endConnectionSettings.SplitAtStudPossition);
                    else
                    {
                        int splitAtStudPossition = -1;
                        if (endConnectionSettings.HasPreDefinedSplitPositionByStudNumber() && partJoinInfo.EndJoinInfo._wall0JoinType == FramingJoins.JoinTypes.WallJoinType.T)
                            splitAtStudPossition = endConnectionSettings.SplitAtStudPossition;
                        lastSheetDelta = GetFirstSheetWidth(sheetDimensions, endPoint,
                        direction.Negate(), frameVerticals, splitAtStudPossition);
                    }
                }
                else
                {
                    lastSheetDelta = GetFirstSheetWidth(sheetDimensions, endPoint,
                    direction.Negate(), frameVerticals
                    );
                }
            }
            else
            {
                // Built like the start-end search sheet, but the first element is always dropped
                // here, because cantSplitAtFirstElementInFrame is left at false.
                var customSheet = new SheetDimensions
                {
                    Width = sheathingLayout.SecondRowOverlapDistance,
                    Length = sheetDimensions.Width
                };
                customSheet.Flip(true);

                lastSheetDelta = GetFirstSheetWidth(customSheet, endPoint,
                    direction.Negate(), frameVerticals,
                    -1, true);
            }

            return lastSheetDelta;
        }

        /// <summary>
        /// Delegates to the layout, which decides whether "--SIDE--" groups end the search early in
        /// GetFirstSheetWidth.
        /// </summary>
        private bool SplitOnOpeningSideIsRequired()
        {
            return sheathingLayout.SplitOnOpeningSideIsRequired();
        }
        #endregion

    }
}
