/*
 * Computes nogging positions for one framing host and returns them as lists of
 * HorizontalFrameSegment. It either steps two user arrays of rows from the bottom, top or middle
 * of the frame, or places free noggings across given stud lines or along a single curve. The
 * constructor stores the host and settings. InitData must run before any CalculateNeededNoggings
 * overload, because it builds what they all read: the blocking profile (_calculated), the row and
 * curve directions, the lowest and highest points, the two reference planes, and the nogging
 * height, minimum spacing and minimum length. When the two arrays start from opposite sides, their
 * limits are computed together so each array stops where the other one's rows begin. Every row
 * goes through BlockingUpdater.TryAddNogging, which appends segments to a shared result list;
 * exceptions are swallowed and the segments gathered so far are returned.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.Extentions.Calculate.Intersections;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Vertical;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.Config;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Openings.Extend;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.CreateUpdate.Common;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.ViewModel;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Services.Search;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.UnitUtilities;
using BelveTra.Utilities;
using BelveTra.WorkshopDrawings;
using BelveTra.WorkshopDrawings.Model;
using BelveTra.CollectionExtensions;
using BelveTra.Revit.FramingExtensions4D.FramingJoins;
using BelveTra.Revit.FramingExtensions4D.FramingJoins.JoinTypes;
using BelveTra.Revit.Extentions.Serialization;
using BelveTra.Revit.FramingExtensions4D.Frame;
using BelveTra.Revit.WPFStyles.ObservableCollections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BelveTra.Geometry.Extensions;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging
{
    /// <summary>
    /// Nogging creation manager.
    /// </summary>
    public class TwoArrayNoggingsManager
    {
        /// <summary>
        /// Offset of the array being placed, as computed by GetOffset. The array overload of
        /// CalculateNeededNoggings sets it and AddSequentaly reads it. The siding and container
        /// paths shift it by half the nogging height and restore it afterwards.
        /// </summary>
        protected double _currentArrayOffset;
        /// <summary>
        /// Host whose document is passed to every geometry, symbol and plate-height query, and
        /// whose parent host decides the structural filter in EvaluateFilters.
        /// </summary>
        protected readonly FramingHost _frameHost;
        protected readonly NoggingInfo _noggingInfo;
        protected readonly TotalFrame Frame;
        private HostObjectProfileInLayer _frameHostProfile;
        /// <summary>
        /// Opening boxes passed to TryAddNogging in the array, split-stud and single-curve paths;
        /// the VerticalFreeNoggingCalculator path passes empty lists in their place.
        /// </summary>
        public List<OrientedXYZBox> _openingBoxes;
        public List<OrientedXYZBox> _openingBoxesRealHeight;
        /// <summary>
        /// Frame manager supplying the datum plane used to offset points, push curves onto the
        /// layer and read the bottom-to-top direction, plus the frame's end segments and
        /// containers.
        /// </summary>
        protected WallFramingManager _frameManager;
        protected FramingUpdater _framingUpdater;
        /// <summary>
        /// Direction along which each nogging curve runs: the datum plane's bottom-to-top direction
        /// for vertical noggings, and the wall's start-to-end direction otherwise.
        /// </summary>
        protected XYZ _neededCurveDirection;
        private readonly NoggingBridgingMode _noggingBridgingMode;
        private FrameAsCurveModel _blockingProffile;
        /// <summary>
        /// Blocking outline the noggings are fitted into. Its lowest and highest points bound the
        /// arrays, and it is used for intersection checks. The split-stud overload can replace it
        /// through a ref argument, and two overloads shorten its curves in place.
        /// </summary>
        protected CalculatedOuterProfile _calculated;
        /// <summary>
        /// Second outline built with Short bridging, only when CrossTopBottomToStud is off; in
        /// every other case it stays null and null is what TryAddNogging receives.
        /// </summary>
        private CalculatedOuterProfile _calculatedForCrossTopBottomToStudCheck;
        /// <summary>
        /// Nogging size along the frame's bottom-to-top direction. It supplies the half-height
        /// shifts in the siding paths and the clearances between the two arrays.
        /// </summary>
        private double _noggingHeight;
        private double _minSpacing;
        private double _minLengthOfNogging;
        /// <summary>
        /// Direction in which successive rows of an array are stepped: start-to-end along the wall
        /// for vertical noggings, bottom-to-top otherwise.
        /// </summary>
        public XYZ _arrayBottomToTopDirection;
        protected XYZ _frameBottomToTopDirection;
        /// <summary>
        /// Extreme points of the blocking outline along the array direction, or the left and right
        /// frame sides for single vertical noggings outside siding; they become the start and max
        /// points of the array limits.
        /// </summary>
        protected XYZ _lowestP;
        protected XYZ _highestP;
        /// <summary>
        /// Two planes through _highestP onto which points are projected when deciding whether a row
        /// is still before the max point and when measuring containers.
        /// </summary>
        protected Plane _tspPlane;
        protected Plane _tspPlane2;

        /// <summary>
        /// Set only when both arrays run towards each other from opposite sides; while both are
        /// non-null, GetArrayLimits returns them instead of recomputing.
        /// </summary>
        private ArrayNoggingsLimits _array1Limits;
        private ArrayNoggingsLimits _array2Limits;
        /// <summary>
        /// Selects how two opposed arrays share the frame; with this value,
        /// CalculateArrayLimitsIfSetFromBothSides caps each array row by row at the other array's
        /// rows.
        /// </summary>
        private readonly ArrayNoggingsLimitType _limitationType = ArrayNoggingsLimitType.OneFromArray1OneFromArray2;
        private readonly ConfigurationType _ct;
        /// <summary>
        /// Set by EvaluateFilters when the host's structural state does not match the filter. While
        /// true, InitData computes nothing and the array overload of CalculateNeededNoggings
        /// returns an empty list.
        /// </summary>
        protected bool _skipAllNoggings;
        private readonly FramePolygon _framePolygon;
        protected double _frameHostSlope;
        /// <summary>
        /// Nogging manager whose settings and block definition supply the nogging height, "Min
        /// Spacing", extra offsets and the data used by FirstNoggingSpacingAsStud.
        /// </summary>
        private NoggingsManager _nm;

        /// <summary>
        /// Frame profile used for blocking.
        /// </summary>
        public FrameAsCurveModel BlockingProffile
        {
            get { return _blockingProffile; }
            set { _blockingProffile = value; }
        }

        /// <summary>
        /// Creates new  Nogging creation manager.
        /// </summary>
        /// <param name="nm"></param>
        /// <param name="frameHost">Frame host (wall).</param>
        /// <param name="framePolygon">Polygon used to fit nogginga onto the frame.</param>
        /// <param name="frame">Frame</param>
        /// <param name="ct">Wall frame constructoin type.</param>
        public TwoArrayNoggingsManager(NoggingsManager nm, FramingHost frameHost, FramePolygon framePolygon, TotalFrame frame, ConfigurationType ct)
        {
            _nm = nm;
            _frameHost = frameHost;
            Frame = frame;
            _noggingInfo = nm?.Settings.Settings;
            _ct = ct;
            // Reads nm.Settings without a null check, so nm must not be null when this object is
            // constructed.
            _noggingBridgingMode = nm.Settings.Settings.GetNoggingBridgingMode();
            _framePolygon = framePolygon;
        }

        /// <summary>
        /// Inits data before calculating noggins.
        /// </summary>
        /// <param name="frameHostProfile">2D Profile of the host element (wall).</param>
        /// <param name="openingBoxes">List of opening boxes.</param>
        /// <param name="openingBoxesRealHeight">List of real height opening boxes.</param>
        /// <param name="wallFramingMngr">Wall frame manager.</param>
        /// <param name="framingUpdater">Framing updater.</param>
        /// <param name="additionalHorizontalElementFilter">Filter for horizontal additional frame elements.</param>
        /// <param name="transformAdditionalSplitCrossedStudsCurve">Transform function for split curves.</param>
        /// <param name="isSecondaryStudSystem">Flag indicating if its secondary stud system.</param>
        /// <param name="filterNoggingManagers">Filter nogging managers.</param>
        /// <param name="isSplitStuds">Flag indicating if its Split Studs.</param>
        public void InitData(HostObjectProfileInLayer frameHostProfile, List<OrientedXYZBox> openingBoxes, List<OrientedXYZBox> openingBoxesRealHeight, WallFramingManager wallFramingMngr, FramingUpdater framingUpdater, Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter = null, Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null, Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve = null, bool isSecondaryStudSystem = false, bool isSplitStuds = false)
        {
            // Stores the inputs that CalulateIntermediateValues reads (profile plane, frame
            // manager, updater). All CalculateNeededNoggings overloads depend on the values
            // computed here.
            _frameHostProfile = frameHostProfile;
            _openingBoxes = openingBoxes;
            _openingBoxesRealHeight = openingBoxesRealHeight;
            _frameManager = wallFramingMngr;
            _framingUpdater = framingUpdater;
            // Host slope cached for AddSequentaly, which divides spacing by its cosine when the
            // noggings are not rotated by slope.
            _frameHostSlope = Frame.CommonWallFrameInfo.FrameHostSlope;
            CalulateIntermediateValues(additionalHorizontalElementFilter, filterNoggingManagers, transformAdditionalSplitCrossedStudsCurve, isSecondaryStudSystem, isSplitStuds);
        }


        /// <summary>
        /// Calculates "intermediate" values, values that are needed really only during calculating and updating, but not later on.
        /// </summary>
        /// <remarks>Needed for all type of offseting because it is calculation relativ to reference plane and not the wall direction.</remarks>
        /// <param name="additionalHorizontalElementFilter">Filter for horizontal additional frame elements.</param>
        /// <param name="transformAdditionalSplitCrossedStudsCurve">Transform function for split curves.</param>
        /// <param name="isSecondaryStudSystem">Flag indicating if its secondary stud system.</param>
        /// <param name="filterNoggingManagers">Filter nogging managers.</param>
        /// <param name="isSplitStuds">Flag indicating if its Split Studs.</param>
        private void CalulateIntermediateValues(Predicate<AdditionalElementCreateData> additionalHorizontalElementFilter = null, Func<List<NoggingsManager>, List<NoggingsManager>> filterNoggingManagers = null, Func<Curve, AdditionalElementCreateData, Curve> transformAdditionalSplitCrossedStudsCurve = null, bool isSecondaryStudSystem = false, bool isSplitStuds = false)
        {
            // The filter is evaluated first, so a host that fails it leaves every other
            // intermediate field unset; nothing below runs.
            EvaluateFilters();
            if (!_skipAllNoggings)
            {
                // Outline used for all fitting. Its bridging mode comes from GetUseLongNoggings,
                // so it is forced to Short whenever bays take over long noggings. The three
                // optional delegates from InitData are passed on unchanged.
                _blockingProffile = new FrameAsCurveModel(_noggingInfo, _frameHost.Document, Frame, _frameHostProfile.ProfilePlane, _frameManager, _framingUpdater, GetUseLongNoggings(), true, false, false, false, true, ExtendOpeningUtils.IsSupportStudFromOpeningHorizontalExtension, additionalHorizontalElementFilter, filterNoggingManagers, transformAdditionalSplitCrossedStudsCurve);
                // A wall end segment counts as the last bay only when short bays are used, bay
                // settings are active and the bay position places noggings inside the join at that
                // end.
                var oneBayIsLast = new Predicate<EndFrameSegment>((sideSegment) => _noggingInfo.IsShortBays() && _noggingInfo.BaySettingsAreActive() && BayCountUtils.IsWallEndSetAsPlaceNoggingsInsideJoin(sideSegment, _noggingInfo.BayPossition));
                // _calculated has to exist before the next call, which takes the lowest and
                // highest points from it.
                _calculated = _blockingProffile.GetCalculated(isSplitStuds, false, isSecondaryStudSystem, oneBayIsLast);
                CalculateDirectionAndLocationIntermediateValues();

                // When noggings may not cross top and bottom plates into studs, a Short-bridging
                // outline is kept as the reference for that check.
                if (!_noggingInfo.CrossTopBottomToStud)
                {
                    FrameAsCurveModel tempBlockingProfile = new FrameAsCurveModel(_noggingInfo, _frameHost.Document, Frame, _frameHostProfile.ProfilePlane, _frameManager, _framingUpdater, NoggingBridgingMode.Short);
                    _calculatedForCrossTopBottomToStudCheck = tempBlockingProfile.GetCalculated();
                }

                // The nogging height is the custom join's dimension along the frame bottom-to-top
                // direction, measured for the current layer width.
                CustomJoinDimensionAnalyzer c = new CustomJoinDimensionAnalyzer(_nm?.Settings?.Block?.Block, Frame.GetCurrentLayerWidth(), _frameHost.Document, null);
                _noggingHeight = c.GetCustomDimension(Frame.CommonWallFrameInfo.FrameV.BottomToTop, Frame.CommonWallFrameInfo.FrameV.Normal, false);

                // Minimum spacing comes from the "Min Spacing" parameter of the block's first
                // symbol at this layer width. In siding, a zero value turns on addLast in
                // CalculateNeededNoggings.
                _minSpacing = (_nm?.Settings?.Block?.Block?.Definition?.GetFirstSymbol(_frameHost.Document, Frame.GetCurrentLayerWidth())).GetParameterValueAsDoubleNotNullable("Min Spacing");
                // Rows shorter than this are governed by the tool's minimal-distance-with-delete
                // setting; vertical noggings use the VerticalNoggingStud value instead.
                _minLengthOfNogging = Frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(Mark.StudType.NoggingStud);
                if (_noggingInfo.StudsType.IsVerticalNogging())
                {
                    _minLengthOfNogging = Frame.CommonWallFrameInfo.ToolsSettings.GetMinimalDistanceWithDeleteSetting(Mark.StudType.VerticalNoggingStud);
                }

                // Runs last because it needs the directions, _lowestP, _highestP and
                // _noggingHeight computed above.
                CalculateArrayLimitsIfSetFromBothSides();
            }
        }

        /// <summary>
        /// Returns Short when LongBayCountManager reports that bays are used for long noggings;
        /// otherwise returns the bridging mode read from the settings in the constructor.
        /// </summary>
        private NoggingBridgingMode GetUseLongNoggings()
        {
            if (LongBayCountManager.UseBaysForLongNoggings(_noggingInfo))
            {
                return NoggingBridgingMode.Short;
            }
            return _noggingBridgingMode;
        }

        protected void CalculateArrayLimitsIfSetFromBothSides()
        {
            // Joint limits are computed only when both arrays have a direction, the directions
            // differ and each array has at least one row; otherwise the _array1Limits and
            // _array2Limits fields keep their prior values.
            if (_noggingInfo.Array1.ArrayDirection != 0 && _noggingInfo.Array2.ArrayDirection != 0)
            {
                if (_noggingInfo.Array1.ArrayDirection != _noggingInfo.Array2.ArrayDirection)
                {
                    if (_noggingInfo.Array1.Number > 0 && _noggingInfo.Array2.Number > 0)
                    {
                        _array1Limits = GetArrayLimits(_noggingInfo.Array1);
                        _array2Limits = GetArrayLimits(_noggingInfo.Array2);

                        if (_limitationType == ArrayNoggingsLimitType.MiddleOfFrame)
                        {
                            // Both arrays get the same max point: the midpoint between _lowestP
                            // and _highestP after projecting _highestP onto the line through
                            // _lowestP along the array direction, so each array fills half of the
                            // frame.
                            Line l = LineUtils.NewLineUnbound(_lowestP, _arrayBottomToTopDirection);
                            XYZ m = PointUtils.GetMiddlePoint(_lowestP, ProjectionUtils.GetPointProjected(l, _highestP));
                            _array1Limits.MaxPoint = m;
                            _array2Limits.MaxPoint = m;
                        }
                        else if (_limitationType == ArrayNoggingsLimitType.OneFromArray1OneFromArray2)
                        {
                            // Array1 and its limits go into the first (bottom) parameters of
                            // CalculateLimitsFromBothSides. If Array1's direction counts as from
                            // the top, Array2 goes there instead. The limit objects passed are the
                            // stored fields, so their MaxPoint values change in place.
                            ArrayNoggings topArray = _noggingInfo.Array1;
                            ArrayNoggings bottomArray = _noggingInfo.Array2;
                            ArrayNoggingsLimits topArrayLimits = _array1Limits;
                            ArrayNoggingsLimits bottomArrayLimits = _array2Limits;
                            if (_noggingInfo.Array1.ArrayDirection.IsFromTop())
                            {
                                topArrayLimits = _array2Limits;
                                bottomArrayLimits = _array1Limits;
                                topArray = _noggingInfo.Array2;
                                bottomArray = _noggingInfo.Array1;
                            }
                            CalculateLimitsFromBothSides(topArray, bottomArray, topArrayLimits, bottomArrayLimits);

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculates "intermediate" values used for direction and location.
        /// </summary>
        protected void CalculateDirectionAndLocationIntermediateValues()
        {
            // The frame's own bottom-to-top direction is kept apart from the array direction
            // because vertical noggings step along the wall instead.
            _frameBottomToTopDirection = _frameManager.DatumPlane.BottomToTop;
            if (_noggingInfo.StudsType.IsVerticalNogging())
            {
                _neededCurveDirection = _frameManager.DatumPlane.BottomToTop;
                _arrayBottomToTopDirection = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
            }
            else
            {
                _neededCurveDirection = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                _arrayBottomToTopDirection = _frameManager.DatumPlane.BottomToTop;
            }


            // Extremes of the blocking outline measured along the array direction: bottom and top
            // for horizontal noggings, wall start and end for vertical ones.
            _lowestP = _calculated.GetLowestPoint(_frameHost.Document, _arrayBottomToTopDirection);
            _highestP = _calculated.GetHighestPoint(_frameHost.Document, _arrayBottomToTopDirection);

            // The condition holds for roofs with horizontal noggings and slope-rotated top data
            // when at least one array's offset calculation type is vertical or horizontal. In that
            // case the top point becomes the highest end point of the unoffset top curves along
            // the frame bottom-to-top direction. An empty list gives null.
            if(GLOBAL_STATE.IsRoof() && _noggingInfo.StudsType.IsHorizontalNogging() && _frameManager.ModifiedByRotateBySlopeButNotByOffsets != null && (!(!_noggingInfo.Array1.OffsetCalculationType.IsVertical() && !_noggingInfo.Array2.OffsetCalculationType.IsVertical()) || (_noggingInfo.Array1.OffsetCalculationType.IsHorizontal() || _noggingInfo.Array2.OffsetCalculationType.IsHorizontal())))
            {
                List<XYZ> allTopPoints = _frameManager.ModifiedByRotateBySlopeButNotByOffsets.TopCurves.SelectMany(x => x.GetEndPoints()).ToList();
                allTopPoints.Sort(new XYZ_ByDirectionComparer(_frameBottomToTopDirection));
                _highestP = allTopPoints.LastOrDefault();
            }
            // For single vertical noggings outside siding, the array spans from the frame's left
            // side to its right side at the zero position instead of the outline's extremes.
            if(_noggingInfo.StudsType.IsVerticalNoggingSingle() && !_ct.IsSidingConfiguration())
            {
                XYZ l = TotalFrameUtils.GetFrameSideCoordinateAtZeroPossition(_frameManager, FrameSide.Left);
                XYZ r = TotalFrameUtils.GetFrameSideCoordinateAtZeroPossition(_frameManager, FrameSide.Right);

                _lowestP = l;
                _highestP = r;
            }
            // Both planes pass through _highestP: one is built from the curve direction alone, the
            // other from the wall direction and the bottom-to-top direction.
            _tspPlane = PlaneUtils.NewPlane(_neededCurveDirection, _highestP);
            _tspPlane2 = PlaneUtils.NewPlane(Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(), _frameManager.DatumPlane.BottomToTop, _highestP);

            // Adjusts _lowestP and _highestP by ref against the two planes; every later array
            // limit uses the adjusted points.
            DistanceToPlaneUtils.FixLowestHighest(_arrayBottomToTopDirection, ref _lowestP, ref _highestP, _tspPlane, _tspPlane2);
        }

        /// <summary>
        /// Evalluates end filters.
        /// </summary>
        private void EvaluateFilters()
        {
            // With the Always filter the flag is left at its default false, so noggings are
            // calculated for every host.
            if (_noggingInfo.StructuralFilter != FrameHostStructuralFilter.Always)
            {
                // Structural filter: noggings are skipped when the filter asks for Structural and
                // the host is not structural, or asks for NonStructutral and the host is.
                bool structural = _frameHost.ParentHost.IsStructural();

                // If the filter is on Structural and the host is not structural, or the filter is on NonStructural and the host is structural, the noggings do not match the filter and are skipped.
                _skipAllNoggings = (_noggingInfo.StructuralFilter == FrameHostStructuralFilter.Structural && !structural) || (_noggingInfo.StructuralFilter == FrameHostStructuralFilter.NonStructutral & structural);

            }
        }

        /// <summary>
        /// Calculates Array Limits From Both Sides
        /// </summary>
        /// <param name="bottomArray"></param>
        /// <param name="topArray"></param>
        /// <param name="bottomArrayLimits"></param>
        /// <param name="topArrayLimits"></param>
        private void CalculateLimitsFromBothSides(ArrayNoggings bottomArray, ArrayNoggings topArray, ArrayNoggingsLimits bottomArrayLimits, ArrayNoggingsLimits topArrayLimits)
        {
            // GetOffset can rewrite each array's MeasureOffsetsTo when the array attaches to a
            // plate side, so these calls change the arrays too.
            double bottomOffset = GetOffset(bottomArray);
            double topOffset = GetOffset(topArray);

            // First row position of each array: its start point moved by its own offset along its
            // own direction.
            XYZ bottomPointWithOffset = bottomArrayLimits.StartPoint + bottomArrayLimits.ArrayDirection * bottomOffset;
            XYZ topPointWithOffset = topArrayLimits.StartPoint + topArrayLimits.ArrayDirection * topOffset;

            // Each array's max point is pulled back to the other array's first row when that row
            // lies ahead in the array's direction. Example along the height: bottom array from 0
            // upwards with offset 0.3 and top array from 3 downwards with offset 0.3. The top
            // array's max becomes 0.3, and then the bottom array's max becomes 2.7.
            bool arrayIsInPositivDirection = VectorUtils.IsVectorsEqual(VectorUtils.GetVector(bottomPointWithOffset, bottomArrayLimits.MaxPoint), bottomArrayLimits.ArrayDirection);
            if (arrayIsInPositivDirection)
            {
                topArrayLimits.MaxPoint = bottomPointWithOffset;
            }
            bool arrayIsInNegativeDirection = VectorUtils.IsVectorsEqual(VectorUtils.GetVector(topPointWithOffset, topArrayLimits.MaxPoint), topArrayLimits.ArrayDirection);
            if (arrayIsInNegativeDirection)
            {
                bottomArrayLimits.MaxPoint = topPointWithOffset;
            }

            // Rows 2 to the larger Number are walked in step; an array stops advancing once i
            // passes its own Number, while the other array keeps capping against the last value.
            int max = Math.Max(bottomArray.Number, topArray.Number);
            double noggingHeightDivedByTwo = _noggingHeight / 2;
            double noggingHeightDivedByTwoPlusOne = _noggingHeight / 2;
            for (int i = 2; i <= max; i++)
            {
                if (i <= bottomArray.Number)
                {
                    bottomPointWithOffset = bottomPointWithOffset + bottomArrayLimits.ArrayDirection * bottomArray.Spacing;
                    // The row plus half the nogging height must still be before, or exactly on,
                    // the current max (the OrZero check accepts coincidence). If so, the other
                    // array's max moves to that edge. Continuing the example with spacing 0.6 and
                    // height 0.1: row 2 of the bottom array at 0.9 sets the top max to 0.95.
                    arrayIsInPositivDirection = VectorUtils.IsVectorsEqualOrZero(VectorUtils.GetVector(bottomPointWithOffset + bottomArrayLimits.ArrayDirection * noggingHeightDivedByTwoPlusOne, bottomArrayLimits.MaxPoint), bottomArrayLimits.ArrayDirection);
                    if (arrayIsInPositivDirection)
                    {
                        topArrayLimits.MaxPoint = bottomPointWithOffset + bottomArrayLimits.ArrayDirection * noggingHeightDivedByTwo;
                    }
                }
                // Keeps the bottom max from lying behind the top max along the bottom array's
                // direction; if it does, the bottom max is moved up to the top max.
                if (VectorUtils.IsPointGreatherThenInVector(topArrayLimits.MaxPoint, bottomArrayLimits.MaxPoint, bottomArrayLimits.ArrayDirection))
                {
                    bottomArrayLimits.MaxPoint = topArrayLimits.MaxPoint;
                }

                if (i <= topArray.Number)
                {
                    // Mirror step for the top array. In the example its row 2 at 2.1 gives an edge
                    // at 2.05, which lies ahead of the top max 0.95, so the bottom max becomes
                    // 2.05.
                    topPointWithOffset = topPointWithOffset + topArrayLimits.ArrayDirection * topArray.Spacing;
                    arrayIsInNegativeDirection = VectorUtils.IsVectorsEqualOrZero(VectorUtils.GetVector(topPointWithOffset + topArrayLimits.ArrayDirection * noggingHeightDivedByTwoPlusOne, topArrayLimits.MaxPoint), topArrayLimits.ArrayDirection);
                    if (arrayIsInNegativeDirection)
                    {
                        bottomArrayLimits.MaxPoint = topPointWithOffset + topArrayLimits.ArrayDirection * noggingHeightDivedByTwo;
                    }
                }
            }
        }


        /// <summary>
        /// Calculates user needed noggings arrays.
        /// </summary>
        /// <param name="currentArray">Array that is calculates.</param>
        /// <param name="arrayNumber">Index of arraz.</param>
        public virtual List<HorizontalFrameSegment> CalculateNeededNoggings(ArrayNoggings currentArray, int arrayNumber = -1)
        {
            // A host rejected by the structural filter yields no noggings, and no intermediate
            // values were computed for it.
            if (_skipAllNoggings)
            {
                return new List<HorizontalFrameSegment>();
            }
            // Limits come from the joint calculation when one exists. _currentArrayOffset is set
            // here because the limits overload called next only reads it.
            ArrayNoggingsLimits arrayLimits = GetArrayLimits(currentArray);
            _currentArrayOffset = GetOffset(currentArray);
            return CalculateNeededNoggings(currentArray, arrayLimits, arrayNumber);
        }

        /// <summary>
        /// Returns the stored joint limits when both exist and the array equals Array1 or Array2;
        /// any other array, or no joint limits, falls through to GetArrayLimit.
        /// </summary>
        private ArrayNoggingsLimits GetArrayLimits(ArrayNoggings currentArray)
        {
            // If we have array limitation calculated from both arrays, we want to keep them..
            if (_array1Limits != null && _array2Limits != null)
            {
                if (currentArray.Equals(_noggingInfo.Array1))
                {
                    return _array1Limits;
                }
                else if (currentArray.Equals(_noggingInfo.Array2))
                {
                    return _array2Limits;
                }
            }

            // Otherwise, we want to calculate the limits.
            return GetArrayLimit(currentArray);
        }

        /// <summary>
        /// Gets Array Limit
        /// </summary>
        /// <param name="currentArray"></param>
        protected virtual ArrayNoggingsLimits GetArrayLimit(ArrayNoggings currentArray)
        {
            // Maps the array direction to limits built as start point, max point, array direction,
            // left-to-right direction and from-start flag. The left-to-right direction is always
            // _arrayBottomToTopDirection. A direction value not listed in the switch returns null.
            ArrayNoggingsLimits arrayLimits = null;
            bool isFromBottomBttomLineCenter = currentArray.ArrayDirection.IsFromBottomWithCenter();
            switch (currentArray.ArrayDirection)
            {
                case ArrayFromTopBottom.None:
                {
                    // None gets all-zero vectors; CalculateNeededNoggings returns early for None
                    // before these limits are used.
                    arrayLimits = new ArrayNoggingsLimits(XYZ.Zero, XYZ.Zero, XYZ.Zero, XYZ.Zero, isFromBottomBttomLineCenter);
                    break;
                }
                case ArrayFromTopBottom.FromBottom:
                case ArrayFromTopBottom.FromHigherElementInPairFromBottom:
                {
                    arrayLimits = new ArrayNoggingsLimits(_lowestP, _highestP, _arrayBottomToTopDirection, _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }

                case ArrayFromTopBottom.FromMiddle:
                {
                    // FromMiddle starts at the midpoint of _lowestP and _highestP and runs up to
                    // _highestP, covering only the upper half.
                    arrayLimits = new ArrayNoggingsLimits(PointUtils.GetMiddlePoint(_lowestP, _highestP), _highestP, _arrayBottomToTopDirection, _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }
                case ArrayFromTopBottom.FromTop:
                case ArrayFromTopBottom.FromHigherElementInPairFromTop:
                {
                    // FromTop starts at _highestP and steps with the negated direction down to
                    // _lowestP.
                    arrayLimits = new ArrayNoggingsLimits(_highestP, _lowestP, _arrayBottomToTopDirection.Negate(), _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }
            }

            return arrayLimits;
        }

        /// <summary>
        /// Same mapping as GetArrayLimit, but the range is moved inward by the total bottom and top
        /// plate heights. Example along the height: lowest 0, highest 3, plates 0.1 and 0.2 give a
        /// bottom-up range from 0.1 to 2.8, and FromMiddle starts at 1.45.
        /// </summary>
        private ArrayNoggingsLimits GetArrayLimitIncludeTopBottomPlateB(ArrayNoggings currentArray)
        {
            ArrayNoggingsLimits arrayLimits = null;

            double plateTHBottom = PlateFrameExtensionUtils.GetBottomPlateTotalHeight(Frame, _frameManager.FrameHost.Document);
            double plateTHTop = PlateFrameExtensionUtils.GetTopPlateTotalHeight(Frame, _frameManager.FrameHost.Document);

            bool isFromBottomBttomLineCenter = currentArray.ArrayDirection.IsFromBottomWithCenter();
            switch (currentArray.ArrayDirection)
            {
                case ArrayFromTopBottom.None:
                {
                    arrayLimits = new ArrayNoggingsLimits(XYZ.Zero, XYZ.Zero, XYZ.Zero, XYZ.Zero, isFromBottomBttomLineCenter);
                    break;
                }
                case ArrayFromTopBottom.FromBottom:
                case ArrayFromTopBottom.FromHigherElementInPairFromBottom:
                {
                    arrayLimits = new ArrayNoggingsLimits(_lowestP + _arrayBottomToTopDirection * plateTHBottom, _highestP + _arrayBottomToTopDirection.Negate() * plateTHTop, _arrayBottomToTopDirection, _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }
                case ArrayFromTopBottom.FromMiddle:
                {
                    arrayLimits = new ArrayNoggingsLimits(PointUtils.GetMiddlePoint(_lowestP + _arrayBottomToTopDirection * plateTHBottom, _highestP + _arrayBottomToTopDirection.Negate() * plateTHTop), _highestP + _arrayBottomToTopDirection.Negate() * plateTHTop, _arrayBottomToTopDirection, _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }
                case ArrayFromTopBottom.FromTop:
                case ArrayFromTopBottom.FromHigherElementInPairFromTop:
                {
                    arrayLimits = new ArrayNoggingsLimits(_highestP + _arrayBottomToTopDirection.Negate() * plateTHTop, _lowestP + _arrayBottomToTopDirection * plateTHBottom, _arrayBottomToTopDirection.Negate(), _arrayBottomToTopDirection, isFromBottomBttomLineCenter);
                    break;
                }
            }

            return arrayLimits;
        }

        /// <summary>
        /// Calculates noggings of an array within the given limits.
        /// </summary>
        /// <param name="currentArray">Array that is calculated.</param>
        /// <param name="arrayLimits">Limits of the array.</param>
        /// <param name="arrayNumber">Index of array.</param>
        public List<HorizontalFrameSegment> CalculateNeededNoggings(ArrayNoggings currentArray, ArrayNoggingsLimits arrayLimits, int arrayNumber = -1)
        {
            List<HorizontalFrameSegment> result = new List<HorizontalFrameSegment>();
            try
            {
                // An array with no direction produces no noggings.
                if (currentArray.ArrayDirection == ArrayFromTopBottom.None)
                {
                    return result;
                }

                // Single vertical noggings with a join-type filter only run from a wall end whose
                // join type matches that filter.
                if (_noggingInfo.StudsType.IsVerticalNoggingSingle() && _noggingInfo.FrameHostJoinTypeFilter != WallJoinType.ALL)
                {
                    bool passesFilter = IsArrayPassingWallEndsConnectionFilter(currentArray);
                    // In siding, when both arrays pass or both fail, one array is chosen. Array1
                    // wins if it runs from the bottom. Otherwise, if the other array runs from the
                    // bottom, that one wins. Example: both pass, Array1 FromTop, Array2
                    // FromBottom, so Array1 is dropped and Array2 is kept.
                    if (_ct.IsSidingConfiguration() && arrayNumber != -1)
                    {
                        ArrayNoggings otherArray = _noggingInfo.GetOtherArray(arrayNumber);
                        bool otherPassesFilter = IsArrayPassingWallEndsConnectionFilter(otherArray);
                        bool bothPass = passesFilter & otherPassesFilter;
                        bool nonePass = !passesFilter && !otherPassesFilter;
                        if (bothPass | nonePass)
                        {
                            if (arrayNumber == 1)
                            {
                                if (currentArray.ArrayDirection.IsFromBottom())
                                {
                                    passesFilter = true;
                                }
                                else if (otherArray.ArrayDirection.IsFromBottom())
                                {
                                    passesFilter = false;
                                }
                            }
                            else
                            {
                                if (otherArray.ArrayDirection.IsFromBottom())
                                {
                                    passesFilter = false;
                                }
                                else if (currentArray.ArrayDirection.IsFromBottom())
                                {
                                    passesFilter = true;
                                }
                            }
                        }
                    }
                    if (!passesFilter)
                    {
                        return result;
                    }
                }

                // Vertical noggings in siding with a placement limit set are placed per container
                // by AddByContainers; all other cases go through AddSequentaly.
                bool addByContainers = _noggingInfo.StudsType.IsVerticalNogging() && _ct.IsSidingConfiguration() && _noggingInfo.Limits.PlacementLimits != 0;
                bool isSiding = _ct.IsSidingConfiguration();
                bool addLast = false;
                if (isSiding)
                {
                    // In siding, a zero minimum spacing sets addLast, which lets AddSequentaly fit
                    // a shortened or extra last row at the max point.
                    addLast = _minSpacing.IsDoublesEqual(0);
                }

                if (!addByContainers)
                {
                    // The siding path overwrites the array's Offset, Spacing and Number and the
                    // offset field. These copies are written back after placement so the user's
                    // array settings remain as they were.
                    double originalOffset = currentArray.Offset;
                    double originalArrayOffset = _currentArrayOffset;
                    double originalSpacing = currentArray.Spacing;
                    int originalNumber = currentArray.Number;
                    if (isSiding)
                    {
                        // Both values become the computed offset plus half the nogging height.
                        // Example: computed offset 0.5 and height 0.1 give 0.55. The array's
                        // Offset therefore takes the computed value, not its own raw offset.
                        currentArray.Offset = originalArrayOffset + _noggingHeight / 2;
                        _currentArrayOffset += _noggingHeight / 2;
                        if (_noggingInfo.StudsType.IsVerticalNogging())
                        {
                            // Vertical siding noggings use the single vertical container of the
                            // frame. If none is found, the result stays empty.
                            ContainerOfNoggingsCalculator containerCalculator = new ContainerOfNoggingsCalculator(_frameManager, _frameHost.Document, _frameHostProfile);
                            ContainerOfNoggings container = containerCalculator.CalculateSingleVerticalContainerFromFrame();
                            if (container != null)
                            {
                                ArrayNoggingsLimits containerLimits = GetContainerArrayLimits(container, arrayLimits);
                                double spacing = currentArray.Spacing;
                                // Number and Spacing are recalculated so the rows fit the
                                // container limits while respecting the minimum spacing; the
                                // adjusted spacing comes back by ref.
                                currentArray.Number = ContainerOfNoggings.CalculateNumberOfElements(currentArray, containerLimits, ref spacing, _minSpacing);
                                currentArray.Spacing = spacing;
                                result = AddSequentaly(currentArray, containerLimits, addLast);
                            }
                        }
                        else
                        {
                            // Horizontal siding replaces the given limits with the plate-inset
                            // limits, so rows stay between the bottom and top plates.
                            arrayLimits = GetArrayLimitIncludeTopBottomPlateB(currentArray);
                            double spacing = currentArray.Spacing;
                            currentArray.Number = ContainerOfNoggings.CalculateNumberOfElements(currentArray, arrayLimits, ref spacing, _minSpacing);
                            currentArray.Spacing = spacing;
                            result = AddSequentaly(currentArray, arrayLimits, addLast);
                        }
                    }
                    else
                    {
                        result = AddSequentaly(currentArray, arrayLimits, addLast);
                    }

                    if (isSiding)
                    {
                        currentArray.Number = originalNumber;
                        currentArray.Spacing = originalSpacing;
                        currentArray.Offset = originalOffset;
                        _currentArrayOffset = originalArrayOffset;
                    }
                }
                else
                {
                    // Container path; it resets the offsets per container itself.
                    result = AddByContainers(currentArray, arrayLimits, _minSpacing);
                }
            }
            catch
            {
            }
            // An exception anywhere above is swallowed, and the segments collected up to that
            // point are returned.
            return result;
        }

        /// <summary>
        /// Checks whether the wall end the array starts from has the join type required by the filter.
        /// </summary>
        /// <param name="currentArray"></param>
        private bool IsArrayPassingWallEndsConnectionFilter(ArrayNoggings currentArray)
        {
            // An array running from the bottom is checked against the left end segment's join
            // type, and one running from the top against the right end. A direction that is
            // neither passes.
            bool passes = true;
            if (currentArray.ArrayDirection.IsFromBottom())
            {
                if (_frameManager.Frame.GetLeftEndFrameSegment().JoinType != _noggingInfo.FrameHostJoinTypeFilter)
                {
                    passes = false;
                }
            }
            if (currentArray.ArrayDirection.IsFromTop())
            {
                if (_frameManager.Frame.GetRightEndFrameSegment().JoinType != _noggingInfo.FrameHostJoinTypeFilter)
                {
                    passes = false;
                }
            }
            return passes;
        }

        /// <summary>
        /// Adds noggings into each vertical container of the frame.
        /// </summary>
        /// <param name="currentArray"></param>
        /// <param name="arrayLimits"></param>
        /// <param name="minSpacing"></param>
        private List<HorizontalFrameSegment> AddByContainers(ArrayNoggings currentArray, ArrayNoggingsLimits arrayLimits, double minSpacing)
        {
            // Places one sequence of rows per vertical container and concatenates them. Numbers
            // continue across containers: if the first container yields 3 noggings, lastNumber
            // becomes 3 and the next container's 2 noggings are renumbered 4 and 5.
            List<HorizontalFrameSegment> result = new List<HorizontalFrameSegment>();
            try
            {
                ContainerOfNoggingsCalculator containerCalculator = new ContainerOfNoggingsCalculator(_frameManager, _frameHost.Document, _frameHostProfile);
                List<ContainerOfNoggings> containers = containerCalculator.CalculateVerticalContainers();
                bool addLast = false;
                double originalArrayOffset = _currentArrayOffset;
                double originalOffset = currentArray.Offset;
                double originalSpacing = currentArray.Spacing;
                int originalNumber = currentArray.Number;
                int lastNumber = 1;
                foreach (ContainerOfNoggings container in containers)
                {
                    // Each container starts from the original offset plus half the nogging height;
                    // the shift is not accumulated between containers.
                    currentArray.Offset = originalOffset + _noggingHeight / 2;
                    _currentArrayOffset = currentArray.Offset;
                    ArrayNoggingsLimits containerLimits = GetContainerArrayLimits(container, arrayLimits);
                    double spacing = currentArray.Spacing;
                    // Number and Spacing are refitted to each container's own length before its
                    // rows are added, and they are restored after the loop.
                    currentArray.Number = ContainerOfNoggings.CalculateNumberOfElements(currentArray, containerLimits, ref spacing, minSpacing);
                    currentArray.Spacing = spacing;
                    List<HorizontalFrameSegment> containerNoggings = AddSequentaly(currentArray, containerLimits, addLast);
                    if (lastNumber != 1)
                    {
                        containerNoggings.ForEach(x => x.Number = ++lastNumber);
                    }
                    else
                    {
                        lastNumber = containerNoggings.Count;
                    }
                    result.AddRange(containerNoggings);
                }
                currentArray.Number = originalNumber;
                currentArray.Spacing = originalSpacing;
                currentArray.Offset = originalOffset;
                _currentArrayOffset = originalArrayOffset;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Gets array limits restricted to the container.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="arrayLimits"></param>
        private ArrayNoggingsLimits GetContainerArrayLimits(ContainerOfNoggings container, ArrayNoggingsLimits arrayLimits)
        {
            // The container's extent along the array direction is taken as new start and max
            // points; direction and flags are copied from the given limits.
            container.GetMinMaxOfContainer(arrayLimits.ArrayDirection, _tspPlane, _tspPlane2, out XYZ min, out XYZ max);
            return new ArrayNoggingsLimits(min, max, arrayLimits.ArrayDirection, arrayLimits.NoggingLeftToRightDirection, arrayLimits.LimitIsFromStartToEnd);
        }

        /// <summary>
        /// Adds the rows of noggings one after another along the array direction.
        /// </summary>
        /// <param name="currentArray"></param>
        /// <param name="arrayLimits"></param>
        /// <param name="addLast"></param>
        private List<HorizontalFrameSegment> AddSequentaly(ArrayNoggings currentArray, ArrayNoggingsLimits arrayLimits, bool addLast)
        {
            List<HorizontalFrameSegment> result = new List<HorizontalFrameSegment>();
            try
            {
                // Horizontal siding, or siding noggings without CutLastRow, always keep full rows:
                // addLast is turned off so no shortened last row is produced.
                bool keepFullLastRow = (_ct.IsHorizontalSidingConfiguration() || _ct.IsSidingNoggings(_noggingInfo.StudsType)) && !_noggingInfo.CutLastRow;
                if (keepFullLastRow)
                {
                    addLast = false;
                }

                double offset = _currentArrayOffset;
                double spacing = currentArray.Spacing;
                double originalSpacing = currentArray.Spacing;
                FirstNoggingSpacingAsStud firstSpacingAsStud = new FirstNoggingSpacingAsStud(_nm, _frameManager.Frame, _frameManager.FrameHost.Document, currentArray, spacing);
                // The first row position comes either from aligning rows to the project base point
                // at the current spacing, or from FirstNoggingSpacingAsStud, which can recompute
                // the offset when the first row is spaced like studs.
                if (_noggingInfo.AlignWithProjectBasePoint)
                {
                    offset = new AllignNoggingsByBasePoint(_frameHost).RecalculateOffset(offset, arrayLimits.StartPoint, arrayLimits.ArrayDirection, spacing);
                }
                else
                {
                    offset = firstSpacingAsStud.RecalculateOffset(_currentArrayOffset);
                }

                XYZ point = arrayLimits.StartPoint + arrayLimits.ArrayDirection * offset;
                // Without slope rotation, spacing measured along the slope is stretched. Offset
                // types counted as vertical use the array's own recalculation; others divide by
                // the cosine of the host slope. Example: spacing 0.6 at a 60° slope becomes 1.2.
                // The result becomes the standard spacing for later rows.
                if (!_noggingInfo.RotateBySlope)
                {
                    if (currentArray.OffsetCalculationType.IsVertical())
                    {
                        spacing = currentArray.RecalculateOffsetByCalculationType(spacing, _frameHostSlope);
                    }
                    else
                    {
                        spacing /= _frameHostSlope.SafeCos();
                    }
                    firstSpacingAsStud.SetStandardSpacing(spacing);
                }
                else
                {
                    // With slope rotation, only the first step may differ;
                    // FirstNoggingSpacingAsStud supplies it from the array offset, and later steps
                    // use its standard spacing.
                    spacing = firstSpacingAsStud.GetFirstSpacing(currentArray.Offset);
                }

                int number = 0;
                // Wood log and siding configurations pass placeAll to TryAddNogging only when the
                // placement limit is All.
                bool placeAll = _ct == ConfigurationType.WoodLog || _ct.IsSidingConfiguration();
                placeAll = placeAll && _noggingInfo.Limits.PlacementLimits == NoggingPlacementLimits.All;

                // A Number of zero or less adds no rows.
                if (currentArray.Number > 0)
                {
                    int count = 0;
                    int rowNumber = 0;
                    // A row is before the max when the vector from it to the max point, taken on
                    // _tspPlane, matches the array direction. On an arc datum plane a side test
                    // with zero tolerance replaces the exact match.
                    bool isBeforeMax = VectorUtils.GetVectorOnPlane(point, arrayLimits.MaxPoint, _tspPlane).IsAlmostEqualTo(arrayLimits.ArrayDirection);
                    if (_frameManager.DatumPlane.CurrentArc != null)
                    {
                        isBeforeMax = VectorUtils.IsVectorPointingToSide(VectorUtils.GetVectorOnPlane(point, arrayLimits.MaxPoint, _tspPlane), arrayLimits.ArrayDirection, 0);
                    }

                    bool isLastRow = false;
                    bool isSidingLast = false;
                    double lastSpacing = 0;
                    bool movedToMax = false;
                    bool lastRowNotAdded = false;
                    // && binds tighter than ||, so the loop runs while the point is before the
                    // max, or while it sits exactly on the max and addLast is off.
                    while (isBeforeMax || VectorUtils.GetVectorOnPlane(point, arrayLimits.MaxPoint, _tspPlane).IsAlmostEqualTo(XYZ.Zero) && !addLast)
                    {
                        int rowNumberBefore = rowNumber;
                        // TryAddNogging appends the row's segments to result, returns the updated
                        // nogging number and advances rowNumber by ref. After the point was moved
                        // to the max, an unchanged rowNumber means that final row was not added.
                        number = BlockingUpdater.TryAddNogging(_frameManager.DatumPlane, _framePolygon, originalSpacing, _frameHost.Document, _noggingInfo, _neededCurveDirection, _openingBoxes, _openingBoxesRealHeight, _calculated, result, _noggingHeight, arrayLimits, _tspPlane, point, number, Frame, _minLengthOfNogging, _blockingProffile, _calculatedForCrossTopBottomToStudCheck, true, placeAll, _frameBottomToTopDirection, ref rowNumber, isLastRow, GetBoundingPlanesOfPlateIfDiagonal());
                        if (movedToMax)
                        {
                            lastRowNotAdded = rowNumberBefore == rowNumber;
                        }
                        count++;

                        // Once the first row exists, its segments are handed to
                        // FirstNoggingSpacingAsStud so later spacing can follow them.
                        if (rowNumber == 1 && firstSpacingAsStud.IsActive())
                        {
                            firstSpacingAsStud.FirstRowAdded(result.FindAll(x => x.RowNumber == rowNumber));
                        }

                        // Number counts attempts, including rows where TryAddNogging added
                        // nothing, so the loop never tries more than Number positions.
                        if (count == currentArray.Number)
                        {
                            break;
                        }

                        // The point is the last position when the distance to the max along the
                        // direction is at most one spacing. Example: distance 0.5 with spacing 0.6
                        // is last; 0.7 is not.
                        bool isLast = IsLast(point, arrayLimits.MaxPoint, arrayLimits.ArrayDirection, 1 * spacing, true);
                        if (addLast & isLast)
                        {
                            bool isSidingNoggings = _ct.IsSidingNoggings(_noggingInfo.StudsType);
                            if (_noggingInfo.CutLastRow | isSidingNoggings)
                            {
                                isSidingLast = isSidingNoggings;
                                // lastSpacing is the remaining distance from the current row to
                                // the max point and becomes the spacing stored on the last row.
                                lastSpacing = PointUtils.GetDistance(point, arrayLimits.MaxPoint, arrayLimits.ArrayDirection, spacing);
                                bool lastFieldValue = true;
                                if (isSidingLast)
                                {
                                    // A siding last row is the remaining distance minus half the
                                    // nogging height. Example: 0.4 remaining with height 0.1 gives
                                    // 0.35, which is compared with MinimalSidingWithLastRow.
                                    double lastRowWidth = lastSpacing - _noggingHeight / 2;
                                    bool isWideEnough = lastRowWidth.IsMoreOrEqual(Frame.CommonWallFrameInfo.ToolsSettings.MinimalSidingWithLastRow);
                                    if (isWideEnough && _noggingInfo.CutLastRow)
                                    {
                                        // A wide enough row with CutLastRow is placed at the max
                                        // point itself: the loop continues with the point moved
                                        // there, and a remaining distance equal to the spacing is
                                        // stored as zero.
                                        addLast = false;
                                        isLastRow = true;
                                        if (lastSpacing.IsDoublesEqual(spacing))
                                        {
                                            lastSpacing = 0;
                                        }
                                        point = arrayLimits.MaxPoint;
                                        movedToMax = true;
                                        continue;
                                    }
                                    // A positive row narrower than the minimum with CutLastRow
                                    // turns addLast off, so neither the marking below nor the
                                    // extra row after the loop is added.
                                    if (lastRowWidth > 0 && lastRowWidth < Frame.CommonWallFrameInfo.ToolsSettings.MinimalSidingWithLastRow && _noggingInfo.CutLastRow)
                                    {
                                        addLast = false;
                                    }
                                    isSidingLast = false;
                                    if (isWideEnough && !_noggingInfo.CutLastRow)
                                    {
                                        lastFieldValue = false;
                                    }
                                }
                                // The current last row is marked with lastFieldValue and the
                                // remaining distance before the loop ends. The latest segment is
                                // added to the list too, so it is marked even if its RowNumber
                                // differs.
                                if (!isSidingLast & addLast)
                                {
                                    addLast = false;
                                    List<HorizontalFrameSegment> lastRow = result.FindAll(x => x.RowNumber == rowNumber);
                                    lastRow.Add(result.Last());
                                    lastRow.ForEach(x =>
                                    {
                                        x.last = lastFieldValue;
                                        x.spacing = lastSpacing;
                                    });
                                }
                                break;
                            }
                        }

                        // Runs in the iteration after the point moved to the max. When that row
                        // was added, its segments are marked as last with the stored remaining
                        // distance.
                        if (isSidingLast && !lastRowNotAdded)
                        {
                            List<HorizontalFrameSegment> lastRow = result.FindAll(x => x.RowNumber == rowNumber);
                            lastRow.Add(result.Last());
                            lastRow.ForEach(x =>
                            {
                                x.last = true;
                                x.spacing = lastSpacing;
                            });
                        }

                        // Full-row mode ends the stepping when the next row would come closer to
                        // the max than one spacing plus half the nogging height; the loop then
                        // continues only while the point is exactly on the max.
                        if (keepFullLastRow & isBeforeMax)
                        {
                            if (IsLast(point, arrayLimits.MaxPoint, arrayLimits.ArrayDirection, 1 * (spacing + _noggingHeight / 2), false))
                            {
                                isBeforeMax = false;
                                continue;
                            }
                        }

                        bool onLayerSurface = !_noggingInfo.StudsType.IsVerticalNogging();
                        // Steps the point by the current spacing on the datum plane. Only
                        // horizontal noggings are kept on the layer surface. Later steps use the
                        // standard spacing.
                        point = _frameManager.DatumPlane.OffsetPointOnLayerSurface(point, arrayLimits.ArrayDirection, spacing, onLayerSurface, true);
                        spacing = firstSpacingAsStud.GetStandardSpacing();

                        // Recomputed with the same plane test as before the loop, including the
                        // arc variant.
                        isBeforeMax = VectorUtils.GetVectorOnPlane(point, arrayLimits.MaxPoint, _tspPlane).IsAlmostEqualTo(arrayLimits.ArrayDirection);
                        if (_frameManager.DatumPlane.CurrentArc != null)
                        {
                            isBeforeMax = VectorUtils.IsVectorPointingToSide(VectorUtils.GetVectorOnPlane(point, arrayLimits.MaxPoint, _tspPlane), arrayLimits.ArrayDirection, 0);
                        }
                    }

                    try
                    {
                        // When rows ran out before Number and CutLastRow is on (with addLast or
                        // the global zero-length siding flag), an extra last row may be added. It
                        // is added only if a line half a nogging height back from the current
                        // point, along the curve direction, still hits the outline.
                        if ((addLast || GLOBAL_SETTINGS.USE_ZERO_LENGTH_SIDING_FOR_ALL) && count != currentArray.Number && _noggingInfo.CutLastRow)
                        {
                            Line lastRowLine = LineUtils.NewLineUnbound(point + arrayLimits.ArrayDirection.Negate() * _noggingHeight / 2, _neededCurveDirection);
                            if (_calculated.GetIntersections(lastRowLine, true, _neededCurveDirection, null).Count > 0)
                            {
                                // Clones the previous segment through XML. An empty result makes
                                // Last throw, which the inner catch swallows without adding
                                // anything.
                                HorizontalFrameSegment previous = result.Last();
                                HorizontalFrameSegment copy = ObjectCopier.CloneXML<HorizontalFrameSegment>(previous);
                                copy.Number = ++number;
                                copy.UID = Guid.NewGuid().ToString();
                                // Both curve ends are moved to the current point while keeping
                                // their own Z values, so the copy lies at the stepped position.
                                copy.ProfileCurve.Curve.StartPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(PointUtils.GetXYZWithZ(point, copy.ProfileCurve.GetStartPoint().Z));
                                copy.ProfileCurve.Curve.EndPoint = new BelveTra.Revit.Extentions.Serialization.XYZ(PointUtils.GetXYZWithZ(point, copy.ProfileCurve.GetEndPoint().Z));
                                copy.last = true;
                                // The copy is marked as last with the original, unadjusted array
                                // spacing, and the cut, angle, extension and join properties are
                                // set equal to those of the previous segment.
                                copy.spacing = originalSpacing;
                                copy.StartAngleTop = previous.StartAngleTop;
                                copy.Angles = previous.Angles;
                                copy.StartRimAngleWithGround = previous.StartRimAngleWithGround;
                                copy.EndRimAngleWithGround = previous.EndRimAngleWithGround;
                                copy.StartTAngle = previous.StartTAngle;
                                copy.EndTAngle = previous.EndTAngle;
                                copy.EndAngleTop = previous.EndAngleTop;
                                copy.StartAngleBottom = previous.StartAngleBottom;
                                copy.EndAngleBottom = previous.EndAngleBottom;
                                copy.CutStartHeight = previous.CutStartHeight;
                                copy.cutEndHeight = previous.cutEndHeight;
                                copy.StartFlange = previous.StartFlange;
                                copy.LeftLengthen = previous.LeftLengthen;
                                copy.RightLengthen = previous.RightLengthen;
                                copy.StartOffset = previous.StartOffset;
                                copy.EndOffset = previous.EndOffset;
                                copy.StartExtension = previous.StartExtension;
                                copy.EndExtension = previous.EndExtension;
                                // The copy is given the next row number after the segment it was
                                // cloned from.
                                copy.RowNumber = previous.RowNumber + 1;
                                copy.endFlange = previous.endFlange;
                                copy.JoinsToOnStart = previous.JoinsToOnStart;
                                copy.JoinsToOnEnd = previous.JoinsToOnEnd;
                                result.Add(copy);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Gets Bounding Planes Of Plate If Diagonal
        /// </summary>
        protected virtual TwoBoundingPlanes GetBoundingPlanesOfPlateIfDiagonal()
        {
            // Returns null here; subclasses can return plate planes for diagonal plates, which are
            // passed on to TryAddNogging.
            return null;
        }

        /// <summary>
        /// Gets Is Last
        /// </summary>
        /// <param name="point"></param>
        /// <param name="maxPoint"></param>
        /// <param name="arrayDirection"></param>
        /// <param name="allowedLastLegth"></param>
        public static bool IsLast(XYZ point, XYZ maxPoint, XYZ arrayDirection, double allowedLastLegth, bool allowEqual = true)
        {
            // Distance from point to maxPoint along arrayDirection compared with the allowed
            // length. Example: distance 0.6 with allowed 0.6 is last when allowEqual is true and
            // not last when it is false.
            double distence = PointUtils.GetDistance(point, maxPoint, arrayDirection);
            if (!allowEqual)
            {
                return distence < allowedLastLegth;
            }
            return distence < allowedLastLegth || distence.IsDoublesEqual(allowedLastLegth);
        }

        /// <summary>
        /// Calculates Needed Noggings
        /// </summary>
        /// <param name="verticalFreeMoggingsCalculator"></param>
        public List<HorizontalFrameSegment> CalculateNeededNoggings(VerticalFreeNoggingCalculator verticalFreeMoggingsCalculator)
        {
            List<HorizontalFrameSegment> finalResult = new List<HorizontalFrameSegment>();
            if (verticalFreeMoggingsCalculator != null)
            {
                // addByFrame and endpoint splitting only apply when the settings are
                // VerticalFreeNogingInfo; for other settings both are false.
                bool addByFrameValue = (_noggingInfo is VerticalFreeNogingInfo) && (_noggingInfo as VerticalFreeNogingInfo).AddByFrame == (FrameSource.CurrentFrame);
                bool splitsNoggingsOnEndPointsValue = (_noggingInfo is VerticalFreeNogingInfo) && (_noggingInfo as VerticalFreeNogingInfo).SillHeaderSplitsNoggingsOnEndPoints.Value;
                List<LineBeamAndSegmentUID> allLinesOfAllStudsOrPlatesOfMainFrame = verticalFreeMoggingsCalculator.GetMainFrameLines(addByFrameValue);
                if (allLinesOfAllStudsOrPlatesOfMainFrame.Any())
                {
                    // Sets CrossTopBottomToStud on the shared settings object, so the change stays
                    // after this call returns.
                    _noggingInfo.CrossTopBottomToStud = true;
                    double allowedLastLegth = 1;
                    XYZ arrayDirection = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    int number = 0;
                    int lastNumber = 0;
                    bool isRotateBySlope = !_noggingInfo.StudsType.IsVerticalNogging();

                    bool onlyOne = false;

                    if (!splitsNoggingsOnEndPointsValue)
                    {
                        // Without endpoint splitting, opening-related vertical lines of
                        // _calculated are shortened by 0.05 at each end. The change is made in
                        // place on the shared outline and stays for later calls on this manager.
                        _calculated.VerticalAndOpenings.Where(x => !string.IsNullOrWhiteSpace(x.OpeningUid) && x.C is Line).ForEachExt(x => x.C = (x.C as Line).LengthenLine(-0.05, -0.05));
                    }

                    foreach (LineBeamAndSegmentUID vert in allLinesOfAllStudsOrPlatesOfMainFrame)
                    {
                        Line segmentLine = vert.SegmentLine;
                        double distance = 0.05;
                        // Lines of top/bottom plates, cripples and trimmers are extended by 1 at
                        // each end, other lines by 0.05, before being pushed onto the datum plane.
                        if (vert.TypeOfStud.IsTopBottomCripplesAntTrimmers())
                        {
                            distance = 1;
                        }

                        segmentLine = segmentLine.LengthenLine(distance, distance);
                        segmentLine = _frameManager.DatumPlane.PushCurveOnPlane(segmentLine, false) as Line;

                        XYZ origin = segmentLine.GetMiddlePointOfCurve();
                        // The nogging is placed through the middle of the stud line, with the
                        // reference point 1 unit along the wall direction from it.
                        XYZ PointOutSideng = origin + arrayDirection * 1;
                        int numberBefore = finalResult.Count;

                        // Empty opening box lists are passed, so openings do not restrict noggings
                        // placed across main frame lines.
                        var boxes1 = new List<OrientedXYZBox>();
                        var boxes2 = new List<OrientedXYZBox>();
                        BlockingUpdater.TryAddNogging(_frameManager.DatumPlane, _framePolygon, allowedLastLegth, _frameHost.Document, _noggingInfo, _neededCurveDirection, boxes1, boxes2, _calculated, finalResult, _noggingHeight, arrayDirection, _tspPlane, PointOutSideng, ref number, Frame, _minLengthOfNogging, _blockingProffile, _calculatedForCrossTopBottomToStudCheck, segmentLine, origin, isRotateBySlope, onlyOne, _frameBottomToTopDirection, ref lastNumber);
                        if (finalResult.Count > numberBefore)
                        {
                            // Noggings added across a wall end stud get the right-side rotate
                            // flag, and their left and right side flags are copied from that
                            // stud's parameters.
                            if (vert.TypeOfStud == Mark.StudType.WallEndStud)
                            {
                                try
                                {
                                    for (int i = numberBefore; i < finalResult.Count; i++)
                                    {
                                        HorizontalFrameSegment fr = finalResult[i];
                                        fr.SetSetting<bool>("RIGHT_SIDE_ROTATE_TYPE", true);
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.LEFT_SIDE, vert.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.LEFT_SIDE));
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.RIGHT_SIDE, vert.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.RIGHT_SIDE));

                                    }
                                }
                                catch
                                {
                                }
                            }

                        }

                    }


                }
            }
            return finalResult;
        }


        /// <summary>
        /// Calculates Needed Noggings
        /// </summary>
        /// <param name="verticalFreeMoggingsCalculator"></param>
        public List<HorizontalFrameSegment> CalculateNeededNoggings(VerticalFreeNoggingsFromHorSplitter verticalFreeMoggingsCalculator)
        {
            List<HorizontalFrameSegment> finalResult = new List<HorizontalFrameSegment>();
            if (verticalFreeMoggingsCalculator != null)
            {
                // The splitter returns the stud fragments and may replace _calculated through the
                // ref argument; the placement below uses whatever it leaves there.
                List<ElementToSplitInfo> allLinesOfAllStudFragmentsU = verticalFreeMoggingsCalculator.GetSplitedStudsLines(ref _calculated);
                if (allLinesOfAllStudFragmentsU.Any())
                {

                    double allowedLastLegth = 1;
                    XYZ arrayDirection = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    int number = 0;
                    int lastNumber = 0;
                    bool isRotateBySlope = !_noggingInfo.StudsType.IsVerticalNogging();

                    bool onlyOne = false;


                    // Both first-and-last filters are switched off on the shared settings object
                    // before placing, and they stay off after this call.
                    _noggingInfo.ForFirstAndLast = false;
                    _noggingInfo.ExceptFirstAndLast = false;

                    _calculated.VerticalAndOpenings.Where(x => !string.IsNullOrWhiteSpace(x.OpeningUid) && x.C is Line).ForEachExt(x => x.C = (x.C as Line).LengthenLine(-0.05, -0.05));
                    // With ridges, each inner top or bottom segment parallel to the bottom-to-top
                    // direction marks a vertical step. The neighbouring segment on one side of the
                    // step is shortened by 0.05 at that step.
                    if (Frame.GetDefaultFrameInfo().RidgeSettings.IsAnyRidges())
                    {
                        for (int i = 0; i < _calculated.Top.Count; i++)

                        {
                            if (i != 0 && i != (_calculated.Top.Count - 1))
                            {
                                if (VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(_calculated.Top[i].C), Frame.CommonWallFrameInfo.FrameV.BottomToTop))

                                {
                                    // The gap vector runs from the end of the previous top segment
                                    // to the start of the next. If it points up, the previous
                                    // segment is shortened at its end; otherwise the next segment
                                    // is shortened at its start. The bottom loop below uses the
                                    // opposite choice.
                                    XYZ v = _calculated.Top[i - 1].C.GetEndPoint(1).GetVector(_calculated.Top[i + 1].C.GetEndPoint(0));
                                    if (VectorUtils.IsVectorPointingToSide(v, Frame.CommonWallFrameInfo.FrameV.BottomToTop))
                                    {

                                        _calculated.Top[i - 1].C = _calculated.Top[i - 1].C.LenthenCurve(0, -0.05);
                                    }
                                    else
                                    {
                                        _calculated.Top[i + 1].C = _calculated.Top[i + 1].C.LenthenCurve(-0.05, 0);
                                    }
                                }
                            }
                        }


                        for (int i = 0; i < _calculated.Bottom.Count; i++)
                        {
                            if (i != 0 && i != (_calculated.Bottom.Count - 1))
                            {
                                if (VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(_calculated.Bottom[i].C), Frame.CommonWallFrameInfo.FrameV.BottomToTop))

                                {
                                    XYZ v = _calculated.Bottom[i - 1].C.GetEndPoint(1).GetVector(_calculated.Bottom[i + 1].C.GetEndPoint(0));
                                    if (VectorUtils.IsVectorPointingToSide(v, Frame.CommonWallFrameInfo.FrameV.BottomToTop))
                                    {

                                        _calculated.Bottom[i + 1].C = _calculated.Bottom[i + 1].C.LenthenCurve(-0.05, 0);
                                    }
                                    else
                                    {
                                        _calculated.Bottom[i - 1].C = _calculated.Bottom[i - 1].C.LenthenCurve(0, -0.05);
                                    }
                                }

                            }
                        }
                    }

                    foreach (ElementToSplitInfo info in allLinesOfAllStudFragmentsU)
                    {
                        Line segmentLine = info.SegmentLine;

                        // Every stud fragment is extended by 1 at both ends before being pushed
                        // onto the datum plane.
                        segmentLine = segmentLine.LengthenLine(1, 1);
                        segmentLine = _frameManager.DatumPlane.PushCurveOnPlane(segmentLine, false) as Line;

                        XYZ origin = segmentLine.GetMiddlePointOfCurve();
                        XYZ PointOutSideng = origin + arrayDirection * 1;
                        int numberBefore = finalResult.Count;
                        BlockingUpdater.TryAddNogging(_frameManager.DatumPlane, _framePolygon, allowedLastLegth, _frameHost.Document, _noggingInfo, _neededCurveDirection, _openingBoxes, _openingBoxesRealHeight, _calculated, finalResult, _noggingHeight, arrayDirection, _tspPlane, PointOutSideng, ref number, Frame, _minLengthOfNogging, _blockingProffile, _calculatedForCrossTopBottomToStudCheck, segmentLine, origin, isRotateBySlope, onlyOne, _frameBottomToTopDirection, ref lastNumber);
                        if (finalResult.Count > numberBefore)
                        {
                            if (info.TypeOfStud == Mark.StudType.WallEndStud)
                            {
                                try
                                {
                                    for (int i = numberBefore; i < finalResult.Count; i++)
                                    {
                                        HorizontalFrameSegment fr = finalResult[i];
                                        fr.SetSetting<bool>("RIGHT_SIDE_ROTATE_TYPE", true);
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.LEFT_SIDE, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.LEFT_SIDE));
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.RIGHT_SIDE, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.RIGHT_SIDE));
                                    }
                                }
                                catch
                                {
                                }

                            }

                            try
                            {
                                for (int i = numberBefore; i < finalResult.Count; i++)
                                {
                                    HorizontalFrameSegment fr = finalResult[i];
                                    // Each nogging added for this fragment records the original
                                    // unsplit segment UID, the beam number in that segment, the
                                    // stud type UID and the custom item, if present.
                                    fr.SetSerializedSetting<string>("SplitedStudOriginalUnsplitedSegmentUID", info.SegmentUID);
                                    fr.SetSerializedSetting<string>("SplitedStudOriginalUnsplitedSegmentBeamNumberInSegment", SearchInFrameUtils.GetBeamNumberInSegment(Frame, info.SegmentBeamUID, _frameHost.Document));
                                    if (info.SegmentBeam != null)
                                    {
                                        fr.SetSerializedSetting<string>("SplitedStudOriginalUnsplitedStudTypeUID", info.SegmentBeam.Symbol.UniqueId);
                                    }

                                    if (info.CustomItemRepresentingBeam != null)
                                    {
                                        fr.SetSetting<ItemInJoinVm>("SplitedStudOriginalCustomItemRepresentingBeam", info.CustomItemRepresentingBeam);
                                    }
                                }
                            }
                            catch
                            {
                            }
                            try
                            {
                                for (int i = numberBefore; i < finalResult.Count; i++)
                                {
                                    HorizontalFrameSegment fr = finalResult[i];

                                    // FM_START goes on the first and FM_END on the last nogging of
                                    // this fragment, both taken from the stud's TOP_BOTTOM_PLATE
                                    // parameter.
                                    if (i == numberBefore)
                                    {
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.FM_START, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.TOP_BOTTOM_PLATE));
                                    }
                                    if (i == (finalResult.Count - 1))
                                    {
                                        fr.SetSetting<bool>(GLOBAL_PARAMETERS.FM_END, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.TOP_BOTTOM_PLATE));
                                    }

                                    // With more than one nogging for the fragment, every nogging
                                    // but the first is flagged Split Start and every one but the
                                    // last Split End, each with half the fragment gap when split
                                    // gaps are enabled. Example: three noggings give End, Start
                                    // and End, then Start.
                                    if (i != numberBefore && finalResult.Count - numberBefore > 1)
                                    {
                                        fr.SetSetting<bool>("Split Start", true);
                                        if (GLOBAL_STATE.IsSplitGapsEnabled())
                                        {
                                            fr.SetSetting<double>(GLOBAL_PARAMETERS.SPLIT_GAP_START, info.Gap / 2);
                                        }
                                    }

                                    if (i != finalResult.Count - 1 && finalResult.Count - numberBefore > 1)
                                    {
                                        fr.SetSetting<bool>("Split End", true);
                                        if (GLOBAL_STATE.IsSplitGapsEnabled())
                                        {
                                            fr.SetSetting<double>(GLOBAL_PARAMETERS.SPLIT_GAP_END, info.Gap / 2);
                                        }
                                    }
                                    fr.SetSetting<bool>(GLOBAL_PARAMETERS.LEFT_SIDE, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.LEFT_SIDE));
                                    fr.SetSetting<bool>(GLOBAL_PARAMETERS.RIGHT_SIDE, info.SegmentBeam.GetParameterValueInstaceOrTypeBooleanNotNulable(GLOBAL_PARAMETERS.RIGHT_SIDE));

                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            return finalResult;
        }

        /// <summary>
        /// Calculates Needed Noggings
        /// </summary>
        /// <param name="curve"></param>
        public List<HorizontalFrameSegment> CalculateNeededNoggings(Curve curve)
        {
            List<HorizontalFrameSegment> finalResult = new List<HorizontalFrameSegment>();

            try
            {

                if (curve != null)
                {
                    double allowedLastLegth = 1;
                    XYZ arrayDirection = Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ();
                    int number = 0;
                    int lastNumber = 0;
                    bool addLast = false;
                    bool isRotateBySlope = !_noggingInfo.StudsType.IsVerticalNogging();

                    // Places at most one nogging along the given curve after pushing it onto the
                    // datum plane. onlyOne goes to the final parameter, and addLast takes the slot
                    // the other overloads use for onlyOne.
                    bool onlyOne = true;

                    curve = _frameManager.DatumPlane.PushCurveOnPlane(curve, false);

                    XYZ origin = curve.GetMiddlePointOfCurve();
                    XYZ PointOutSideng = origin + arrayDirection * 1;
                    BlockingUpdater.TryAddNogging(_frameManager.DatumPlane, _framePolygon, allowedLastLegth, _frameHost.Document, _noggingInfo, _neededCurveDirection, _openingBoxes, _openingBoxesRealHeight, _calculated, finalResult, _noggingHeight, arrayDirection, _tspPlane, PointOutSideng, ref number, Frame, _minLengthOfNogging, _blockingProffile, _calculatedForCrossTopBottomToStudCheck, curve, origin, isRotateBySlope, addLast, _frameBottomToTopDirection, ref lastNumber, null, onlyOne);

                }
            }
            catch
            {
            }



            return finalResult;
        }

        public double GetOffset(ArrayNoggings arrayNoggings, double externalSlope = 0)
        {
            double currentLayerWidth = Frame.GetCurrentLayerWidth();
            double arrayNoggingOffset = arrayNoggings.Offset;
            // The raw offset is first converted by the array's offset calculation type using the
            // host slope.
            arrayNoggingOffset = arrayNoggings.RecalculateOffsetByCalculationType(arrayNoggingOffset, Frame.CommonWallFrameInfo.FrameHostSlope);


            CustomJoinItemWithType customconnectionSymbol = _nm?.Settings?.Block?.Block?.Definition?.Items?.FirstOrDefault();
            if (customconnectionSymbol != null)
            {
                // When the block defines join items, an extra slope-dependent offset from its
                // first symbol and its first item's Rotate90 setting is added.
                arrayNoggingOffset += arrayNoggings.GetAdditionalOffsetBySlope(Frame.CommonWallFrameInfo.FrameHostSlope, _nm.Settings.Block.Block.Definition.GetFirstSymbol(_frameHost.Document, currentLayerWidth), customconnectionSymbol.JoinItemDefinition.Rotate90);
            }
            double sl = Frame.CommonWallFrameInfo.FrameHostSlope;
            // A non-zero externalSlope replaces the host slope for the measure-to delta and the
            // level delta, but not for the recalculation above.
            if (!externalSlope.IsDoublesEqual(0))
            {
                sl = externalSlope;
            }

            // An array attached to a plate side replaces the offset with the total plate height on
            // its starting side, and sets MeasureOffsetsTo on the array itself to Bottom, Top or
            // Center.
            if (arrayNoggings.AttachToTopBottomPlateSide)
            {
                if (arrayNoggings.ArrayDirection.IsFromBottom())
                {
                    arrayNoggings.MeasureOffsetsTo = MeasureTo.Bottom;

                    arrayNoggingOffset = PlateFrameExtensionUtils.GetBottomPlateTotalHeight(Frame, _frameHost.Document);

                    if (!Frame.IsBottomRotateBySlope())
                    {
                        // The height is stretched when that plate is not rotated by slope.
                        // Example: plate height 0.3 at a 60° slope gives 0.6.
                        arrayNoggingOffset /= Frame.CommonWallFrameInfo.FrameHostSlope.SafeCos();
                    }
                }
                else if (arrayNoggings.ArrayDirection.IsFromTop())
                {
                    arrayNoggings.MeasureOffsetsTo = MeasureTo.Top;

                    arrayNoggingOffset = PlateFrameExtensionUtils.GetTopPlateTotalHeight(Frame, _frameHost.Document);

                    if (!Frame.IsTopRotateBySlope())
                    {
                        arrayNoggingOffset /= Frame.CommonWallFrameInfo.FrameHostSlope.SafeCos();
                    }
                }
                else
                {
                    arrayNoggings.MeasureOffsetsTo = MeasureTo.Center;
                }

                // Both branches add the measure-to delta; attaching only changes the base value
                // and MeasureOffsetsTo beforehand.
                arrayNoggingOffset += GetMeasureToDeltaInVector(arrayNoggings, sl);
            }
            else
            {
                arrayNoggingOffset += GetMeasureToDeltaInVector(arrayNoggings, sl);
            }

            // The level delta for the external/internal type is applied only when the array
            // reports it is needed and a nogging manager exists.
            if (arrayNoggings.IsOffsetTypeRecalculationNeeded(Frame, Frame.GetCurrentLayerWidth()) && _nm != null)
            {
                arrayNoggingOffset = arrayNoggings.ApplyOffsetLevelDelta(currentLayerWidth, sl, arrayNoggings, _nm.Settings.Settings.ExternalInternalType, arrayNoggingOffset);
            }

            if (_noggingInfo.StudsType.IsVerticalNoggingSingle() && arrayNoggings.AsStudSpacingAndOffset)
            {
                // Single vertical noggings spaced like studs get their offset corrected by
                // FirstNoggingSpacingAsStud as the final step.
                arrayNoggingOffset = FirstNoggingSpacingAsStud.FixOffset(_nm, arrayNoggings, arrayNoggingOffset);
            }
            return arrayNoggingOffset;
        }

        /// <summary>
        /// Wraps the static overload and divides its delta by the slope's cosine when the
        /// external/internal type is Vertically and the noggings are not rotated by slope.
        /// </summary>
        private double GetMeasureToDeltaInVector(ArrayNoggings arrayNoggings, double slope = 0)
        {
            double res = GetMeasureToDeltaInVector(arrayNoggings, _nm?.Settings?.Block?.Block, Frame, _frameHost?.Document);
            if (_nm?.Settings?.Settings?.ExternalInternalType == ExternalInternalType.Vertically && !_nm.Settings.Settings.RotateBySlope)
            {
                res /= slope.SafeCos();
            }

            return res;
        }
        /// <summary>
        /// Returns the block's distance from its centre along the frame bottom-to-top direction, so
        /// offsets are measured to the chosen side of the block. It returns 0 for OutsideBottom or
        /// on any exception.
        /// </summary>
        public static double GetMeasureToDeltaInVector(ArrayNoggings arrayNoggings, CustomConnectionBase block, TotalFrame frame, Document doc)
        {
            double res = 0;
            try
            {
                if (arrayNoggings.MeasureOffsetsTo != MeasureTo.OutsideBottom)
                {
                    CustomJoinDimensionAnalyzer c = new CustomJoinDimensionAnalyzer(block, frame.GetCurrentLayerWidth(), doc);
                    c.GetDistanceFromCenter(frame.CommonWallFrameInfo.FrameV.BottomToTop, frame.CommonWallFrameInfo.FrameV.Normal, out double top, out double bottom);

                    // For Bottom, the bottom distance is added for arrays running from the bottom
                    // and subtracted otherwise. Any other MeasureOffsetsTo value uses the top
                    // distance with the opposite signs.
                    if (arrayNoggings.MeasureOffsetsTo == MeasureTo.Bottom)
                    {
                        if (arrayNoggings.ArrayDirection.IsFromBottom())
                        {
                            return bottom;
                        }
                        else
                        {
                            return -bottom;
                        }
                    }
                    else
                    {
                        if (arrayNoggings.ArrayDirection.IsFromBottom())
                        {
                            return -top;
                        }
                        else
                        {
                            return top;
                        }
                    }
                }
            }
            catch
            {
            }

            return res;
        }
    }


}
