using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CompoundStructureExtensions.Utilities;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Symbols;
using BelveTra.Revit.FramingExtensions4D.Classes.Joins.CustomFramingJoins.Model;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.CustomJoins
{
    /// <summary>
    /// Keeps per-analysis state in fields (axes, connecting layer width, connection direction, core
    /// planes), so an instance analyzes one join at a time and each walk reuses whatever the last
    /// InitAxis and InitData left behind.
    /// </summary>
    public class CustomJoinAnalyzer
    {
        private readonly CustomConnectionBase _customConnection;
        private readonly WallFramingManager _wallFramingManager;
        private readonly Document _doc;
        /// <summary>
        /// The distance transforms are applied to every x or y size read from a symbol; a null
        /// argument becomes the identity, so without them sizes are used exactly as read.
        /// </summary>
        private readonly Func<double, double> _xAxisDistanceTransform;
        private readonly Func<double, double> _yAxisDistanceTransform;
        /// <summary>
        /// _currentLayerWidth holds the layer width after the y transform, matching the transformed
        /// heights it is combined with in GetYTranslation; _currentLayerWidthForSymbolDepth keeps
        /// the untransformed value that is handed to symbol lookups.
        /// </summary>
        private readonly double _currentLayerWidth;
        private readonly double _currentLayerWidthForSymbolDepth;
        /// <summary>
        /// Written only inside the InitData overloads; when neither runs, or a wall end has no
        /// connecting wall, it keeps its previous value, which starts at zero, and positions
        /// measured from the connecting layer width then use that value.
        /// </summary>
        private double _connectingLayerWidth;

        private XYZ _xAxis;
        private XYZ _yAxis;
        /// <summary>
        /// Direction from the current layer toward the connected one; Automatic and connected-wall
        /// rotated positions place items along it instead of along _yAxis. It is set by the
        /// property setter or by either InitData, and it falls back to _yAxis when a wall end has
        /// no connecting wall.
        /// </summary>
        private XYZ _externalToConnectionAxis;
        /// <summary>
        /// Only the wall-end InitData assigns this, and nothing clears it, so core alignment stays
        /// active for later analyses on the same instance; while it is null the JoinCoreInside and
        /// JoinWithCoreOutside alignments are skipped.
        /// </summary>
        private TwoBoundingPlanes _connectingCorePlanes;

        /// <summary>
        /// Optional override; when set, it supplies every y size in place of the B/H choice and the
        /// y transform.
        /// </summary>
        private Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> _yAxisSymbolSizeRecalculator;

        /// <summary>
        /// Takes the current layer width from the manager's frame host profile and the document
        /// from the direct frame host, then keeps the manager, which only the wall-end InitData
        /// reads.
        /// </summary>
        public CustomJoinAnalyzer(CustomConnectionBase customConnection, WallFramingManager wallFramingManager,
            Func<double, double> xAxisDistanceTransform = null,
            Func<double, double> yAxisDistanceTransform = null,
            IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider = null)
            : this(
                customConnection, wallFramingManager.FrameHostProfile.GetCurrentLayerWidth(),
                wallFramingManager.FrameHost.DirectFrameHost.Document, xAxisDistanceTransform,
                yAxisDistanceTransform, familySymbolAndDimensionProvider)
        {
            _wallFramingManager = wallFramingManager;
        }

        /// <summary>
        /// Default provider; the field initializer runs before the constructor body, which replaces
        /// it only when a non-null provider is passed.
        /// </summary>
        public IFamilySymbolAndDimensionDataProvider FamilySymbolAndDimensionProvider =
            new FamilySymbolAndDimensionDataProvider();

        public CustomJoinAnalyzer(CustomConnectionBase customConnection, double currentLayerWidth, Document doc,
            Func<double, double> xAxisDistanceTransform = null,
            Func<double, double> yAxisDistanceTransform = null,
            IFamilySymbolAndDimensionDataProvider familySymbolAndDimensionProvider = null)
        {
            _customConnection = customConnection;
            _currentLayerWidth = currentLayerWidth;
            // The raw width is copied before the y transform is applied below, so symbol depth
            // lookups see untransformed units.
            _currentLayerWidthForSymbolDepth = currentLayerWidth;
            _doc = doc;
            _xAxisDistanceTransform = xAxisDistanceTransform;
            _yAxisDistanceTransform = yAxisDistanceTransform;

            if (_xAxisDistanceTransform == null)
            {
                _xAxisDistanceTransform = dist => dist;
            }

            if (_yAxisDistanceTransform == null)
            {
                _yAxisDistanceTransform = dist => dist;
            }

            // Example: with a y transform that halves distances, a width of 0.4 becomes 0.2 here
            // while _currentLayerWidthForSymbolDepth stays 0.4.
            _currentLayerWidth = _yAxisDistanceTransform(_currentLayerWidth);

            if (familySymbolAndDimensionProvider != null)
            {
                FamilySymbolAndDimensionProvider = familySymbolAndDimensionProvider;
            }
        }

        /// <summary>
        /// Once set, GetDimensionInYAxis uses this callback for every item regardless of Rotate90,
        /// and its result is not passed through the y transform.
        /// </summary>
        public void SetYAxisSymbolSizeRecalculator(
            Func<CustomJoinItemWithType, FamilySymbolAndDimensionData, double> yAxisSymbolSizeRecalculator)
        {
            _yAxisSymbolSizeRecalculator = yAxisSymbolSizeRecalculator;
        }

        /// <summary>
        /// Lets a caller supply the connection direction before an analysis; AnalyzeT and the
        /// wall-end InitData overwrite it.
        /// </summary>
        public XYZ ExternalToConnectionAxis
        {
            set { _externalToConnectionAxis = value; }
            get { return _externalToConnectionAxis; }
        }

        /// <summary>
        /// Reads the connection side only when the analyzer was built with a wall framing manager,
        /// the parent host is a Wall and wallEnd is not -1; otherwise every field keeps its
        /// previous value. The fallback copies _yAxis, so InitAxis must have run first.
        /// </summary>
        private void InitData(int wallEnd)
        {
            if (_wallFramingManager?.FrameHost.ParentHost is Wall && wallEnd != -1)
            {
                var wall = _wallFramingManager.FrameHost.ParentHost as Wall;

                // Also returns the wall joined at this end, if any; the tolerance value is passed
                // through unchanged.
                _externalToConnectionAxis =
                    WallConnectionUtilities.GetVectorOfConnectingWall(wall, wallEnd, 0.03,
                        out Wall connectingWall);

                if (connectingWall != null)
                {
                    // Called for its width out-parameter, which becomes the connecting layer width
                    // used by symbol lookups and by the connecting-side positions.
                    _wallFramingManager.FrameHostProfile.GetCurrentLayerCurve(connectingWall,
                        out _connectingLayerWidth);
                    double coreThickness = 0;
                    var coreCurve = connectingWall.GetCoreLayerCurve(out coreThickness);
                    // The two planes are the faces of the connecting wall's core: each passes
                    // through the core curve's start point shifted half the core thickness along
                    // the wall orientation or its negation, with its normal pointing away from the
                    // core. A core thickness of 0.2 puts the faces 0.1 either side of the core
                    // line.
                    _connectingCorePlanes = new TwoBoundingPlanes();

                    _connectingCorePlanes.Plane1 = PlaneUtils.NewPlane(connectingWall.Orientation,
                        coreCurve.GetEndPoint(0) + connectingWall.Orientation * coreThickness / 2);
                    _connectingCorePlanes.Plane2 = PlaneUtils.NewPlane(connectingWall.Orientation.Negate(),
                        coreCurve.GetEndPoint(0) + connectingWall.Orientation.Negate() * coreThickness / 2);
                }
                else
                {
                    // Without a connecting wall, items fall back to the host's own y axis, so
                    // Automatic positions are placed the same way External ones are.
                    _externalToConnectionAxis = _yAxis;
                }
            }
        }

        /// <summary>
        /// Axes must be set before InitData because its fallback copies _yAxis; symbol lookups
        /// inside Analyze then read the connecting width InitData produced.
        /// </summary>
        public List<CustomJoinItemAnalyzed> AnalyzeEnd(XYZ zero, XYZ xAxis, XYZ yAxis,
            int wallEnd)
        {
            InitAxis(xAxis, yAxis);
            InitData(wallEnd);
            var ret = Analyze(zero, xAxis);

            return ret;
        }

        /// <summary>
        /// For a T join the caller provides the direction toward the connecting member and its
        /// layer width; core planes are not touched, so any left by an earlier wall-end analysis
        /// remain in effect.
        /// </summary>
        public List<CustomJoinItemAnalyzed> AnalyzeT(XYZ zero, XYZ xAxis, XYZ yAxis, XYZ fromCurrentToConnecting,
            double connectingLayerWidth)
        {
            InitAxis(xAxis, yAxis);
            InitData(fromCurrentToConnecting, connectingLayerWidth);
            var ret = Analyze(zero, xAxis);

            return ret;
        }

        /// <summary>
        /// Walks groups and their items in definition order and produces one entry per item, with a
        /// global Index starting at 0 and a 1-based IndexInGroup.
        /// </summary>
        private List<CustomJoinItemAnalyzed> Analyze(XYZ zero, XYZ xAxis)
        {
            var itemsList = new List<CustomJoinItemAnalyzed>();

            try
            {
                // pointOnConnectedSide is the +x edge of the last placed item and feeds
                // GetLocalZero as its previousEnd, so Standart items chain one after another.
                // previousGroupZero is the -x edge of the first item of the last group not joined
                // to its predecessor, and previousEnd is the -x edge of the current group's first
                // item.
                var pointOnConnectedSide = zero;
                var pointOnFramingSide = zero;
                var previousGroupZero = zero;
                var previousEnd = zero;
                int order = 0;

                // The calculator gets start, per-item and end notifications for every group in
                // this fixed order; AnalyzeZZ does not use it.
                var customJoinYRotatedJoinToPreviousCalculator = new CustomJoinYRotatedJoinToPreviousCalculator();
                var previouslyAnalyzed = new CustomJoinAnalysisInfo();
                for (int i = 0; i < _customConnection.Definition.Items.Count; i++)
                {
                    var item = _customConnection.Definition.Items[i];
                    customJoinYRotatedJoinToPreviousCalculator.OnNewGroupStart(item);

                    // One symbol lookup serves the whole group, so every item in a group has the
                    // same sizes.
                    var fs = GetItemSymbol(item);

                    for (int ii = 0; ii < item.JoinItemDefinition.Count; ii++)
                    {
                        var analysis = new CustomJoinItemAnalyzed
                        {
                            Item = item,
                            Symbol = fs,
                            Index = order++,
                            IndexInGroup = ii + 1
                        };

                        var localZero = GetLocalZero(pointOnConnectedSide, item, previousGroupZero, zero, fs,
                            _customConnection.Definition,
                            i,
                            ii, previouslyAnalyzed);

                        // The center is reduced to xAxis scaled by its signed distance from zero,
                        // so the stored translation lies along xAxis.
                        analysis.TranslationFromZeroXAxis = xAxis * PointUtils.GetDistanceWithSign(zero,
                            localZero,
                            xAxis);

                        var yTranslation =
                            GetYTranslation(item, fs, ii);

                        analysis.IsExternalInternal = yTranslation.IsExternalInternal;
                        customJoinYRotatedJoinToPreviousCalculator.OnYTranslationCalculated(item, ii, yTranslation);
                        analysis.TranslationFromXAxisToYAxis = yTranslation.TranslationToCenter;

                        itemsList.Add(analysis);

                        // Diagonal brace items have no extent along x here, so both edges equal
                        // the center and the next item starts from it.
                        if (item.JoinItemDefinition.IsDiagonalBraceGroup)
                        {
                            pointOnFramingSide = zero + analysis.TranslationFromZeroXAxis;
                            pointOnConnectedSide = zero + analysis.TranslationFromZeroXAxis;
                        }
                        else
                        {
                            // Example: a center at 0.175 with a width of 0.15 gives a framing side
                            // of 0.1 and a connected side of 0.25, the point the next Standart
                            // item starts from.
                            pointOnFramingSide = zero + analysis.TranslationFromZeroXAxis - xAxis *
                                GetDimensionInXAxis(item, fs)
                                / 2;
                            pointOnConnectedSide = zero + analysis.TranslationFromZeroXAxis + xAxis *
                                GetDimensionInXAxis(item, fs)
                                / 2;
                        }

                        // A JoinWithPrevious group leaves previousGroupZero alone, so a run of
                        // such groups all align to the first item of the last independent group.
                        if (ii == 0)
                        {
                            if (!(item.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious))
                            {
                                previousGroupZero = pointOnFramingSide;
                            }
                        }

                        customJoinYRotatedJoinToPreviousCalculator.OnNewGroupEnd(item, ii, yTranslation);
                        if (ii == 0)
                        {
                            previousEnd = pointOnFramingSide;
                        }

                        // At a group's last item, the span from its first item's -x edge to this
                        // item's +x edge is recorded; InternalSide1 and ExternalSide1 positions
                        // read it back through GetLast.
                        if (ii == item.JoinItemDefinition.Count - 1)
                        {
                            previouslyAnalyzed.OnGroupDrawEnd(previousEnd,
                                pointOnConnectedSide, item);
                        }
                    }
                }
            }
            catch
            {
            }

            // An exception anywhere in the walk ends it, and the items added before it are
            // returned.
            return itemsList;
        }

        /// <summary>
        /// Looks the symbol up through the provider with the untransformed current width and the
        /// current connecting width, so the result depends on InitData having run.
        /// </summary>
        public FamilySymbolAndDimensionData GetItemSymbol(CustomJoinItemWithType groupItem)
        {
            return FamilySymbolAndDimensionProvider.GetCustomItemSymbol(groupItem, _doc,
                _currentLayerWidthForSymbolDepth, _connectingLayerWidth);
        }
        /// <summary>
        /// T-join form: stores the given direction and width exactly as they are.
        /// </summary>
        private void InitData(XYZ fromCurrentToConnecting, double connectingLayerWidth)
        {
            _externalToConnectionAxis = fromCurrentToConnecting;
            _connectingLayerWidth = connectingLayerWidth;
        }

        public void InitAxis(XYZ xAxis, XYZ yAxis)
        {
            _yAxis = yAxis;
            _xAxis = xAxis;
        }

        /// <summary>
        /// Returns the center point of item indexInGroup of currentGroup. The switch sets a base
        /// from the Position and Rotate90 settings, and the alignment rules after it may replace
        /// that base: JoinWithPrevious for the first item, core alignment, or attachment to the
        /// next group. previousEnd is the +x edge of the previously placed item.
        /// </summary>
        private XYZ GetLocalZero(XYZ previousEnd, CustomJoinItemWithType currentGroup, XYZ previousGroupZero,
            XYZ zero, FamilySymbolAndDimensionData fs, CustomConnectionBaseBase joinDefinition, int groupIndex,
            int indexInGroup,
            CustomJoinAnalysisInfo previouslyAnalysedInfo)
        {
            var ret = previousEnd;

            int count = currentGroup.JoinItemDefinition.Count;
            var spacing = currentGroup.JoinItemDefinition.Spacing;

            // After the first item, only positions that IsCenter accepts keep the spacing, so
            // spacing separates a group from what precedes it rather than the items inside it.
            if (indexInGroup != 0)
            {
                if (!JoinItemPositionUtils.IsCenter(currentGroup.JoinItemDefinition.Position))
                {
                    spacing = 0;
                }
            }


            // Unrotated items in a group sit side by side along x; in the rotated branch below
            // they share one x position and GetYTranslation stacks them along y instead.
            if (!currentGroup.JoinItemDefinition.Rotate90)
            {
                switch (currentGroup.JoinItemDefinition.Position)
                {
                    // Example: a previous +x edge at 0, a width of 0.15 and a spacing of 0.1 put
                    // the first center at 0.175; the next item starts at 0.25 with no spacing and
                    // is centered at 0.325.
                    case JoinItemPossition.Standart:

                        if (currentGroup.JoinItemDefinition.IsDiagonalBraceGroup)
                        {
                            ret = ret + _xAxis * spacing;
                        }
                        else
                        {
                            ret = ret +
                                  _xAxis * (GetDimensionInXAxis(currentGroup, fs) / 2 + spacing);
                        }

                        break;

                    // Items start half a width beyond the point GetLast returns for earlier groups
                    // and step one width each in +x.
                    case JoinItemPossition.InternalSide1:
                        var startZero =
                            zero + _xAxis * GetDimensionInXAxis(currentGroup, fs) / 2;
                        startZero = previouslyAnalysedInfo.GetLast(currentGroup, zero, 0) + _xAxis *
                            GetDimensionInXAxis(currentGroup, fs) / 2;

                        //startZero is in center
                        ret = startZero + _xAxis * (indexInGroup *
                                                    GetDimensionInXAxis(currentGroup, fs) + spacing);
                        break;

                    // The group's last item ends flush with the connecting layer width and earlier
                    // items step back one width each. With width 0.05, connecting width 0.2, count
                    // 3 and no spacing, the centers are 0.075, 0.125 and 0.175.
                    case JoinItemPossition.InternalSide2:
                        var internal2Zero =
                            zero + _xAxis * (_connectingLayerWidth -
                                             GetDimensionInXAxis(currentGroup, fs) / 2);
                        ret = internal2Zero + _xAxis.Negate() * ((count -
                                                                  (indexInGroup + 1)) * GetDimensionInXAxis(
                                                                     currentGroup, fs) +
                                                                 spacing);
                        break;

                    // Mirror of InternalSide1 toward -x: the last item is centered half a width
                    // before the GetLast point and earlier items lie one width further out each,
                    // while the spacing, which only the first item keeps, moves that item further
                    // in -x.
                    case JoinItemPossition.ExternalSide1:
                        var external1Zero =
                            zero - _xAxis * GetDimensionInXAxis(currentGroup, fs) / 2;
                        external1Zero = previouslyAnalysedInfo.GetLast(currentGroup, zero, 0) - _xAxis *
                            GetDimensionInXAxis(currentGroup, fs) / 2;
                        ret = external1Zero + _xAxis.Negate() * ((count -
                                                                  (indexInGroup + 1)) * GetDimensionInXAxis(
                                                                     currentGroup, fs) +
                                                                 spacing);

                        break;

                    // Items stack in +x beyond the connecting layer width, the first touching it:
                    // with connecting width 0.2 and width 0.05 the centers are 0.225, 0.275 and so
                    // on.
                    case JoinItemPossition.ExternalSide2:
                        var external2Zero =
                            zero + _xAxis * (_connectingLayerWidth +
                                               GetDimensionInXAxis(currentGroup, fs) / 2);

                        ret = external2Zero +
                              _xAxis * (indexInGroup * GetDimensionInXAxis(currentGroup, fs) +
                                        spacing);
                        break;

                    // The center positions spread the group symmetrically around an anchor,
                    // shifted by spacing: zero for CenterSide1, the connecting layer width for
                    // CenterSide2 and half of it for Center.
                    case JoinItemPossition.CenterSide1:
                        ret = ItemTopLeftPointCenterPositioning(currentGroup, fs,
                            zero, indexInGroup) + _xAxis * spacing;
                        break;

                    case JoinItemPossition.CenterSide2:
                        ret = ItemTopLeftPointCenterPositioning(currentGroup, fs,
                            zero + _xAxis * _connectingLayerWidth, indexInGroup) + _xAxis *
                              spacing;
                        break;

                    case JoinItemPossition.Center:
                        ret = ItemTopLeftPointCenterPositioning(currentGroup, fs,
                            zero + _xAxis * _connectingLayerWidth / 2, indexInGroup) + _xAxis *
                              spacing;
                        break;

                    // The first center is one connecting layer width on the -x side of zero, and
                    // each later item steps one width in +x.
                    case JoinItemPossition.ConnectedLayerOppositeSideCenter:
                        var connectedWallCenter = zero + _xAxis.Negate() * _connectingLayerWidth;
                        ret = connectedWallCenter + _xAxis * (indexInGroup * GetDimensionInXAxis(
                                                                  currentGroup, fs) + spacing);
                        break;
                }
            }
            else
            {
                switch (currentGroup.JoinItemDefinition.Position)
                {
                    // The first item is centered half a width plus spacing past the previous +x
                    // edge. Each later item subtracts that half width from the previous +x edge,
                    // which lands it on the previous item's center, so the whole group shares one
                    // x. Diagonal brace groups use no half width.
                    case JoinItemPossition.Standart:

                        double additionalSpacing = GetDimensionInXAxis(currentGroup, fs) / 2;

                        if (currentGroup.JoinItemDefinition.IsDiagonalBraceGroup)
                        {
                            additionalSpacing = 0;
                        }

                        if (indexInGroup == 0)
                        {
                            ret = ret + _xAxis *
                                (additionalSpacing + spacing);
                        }
                        else
                        {
                            ret = ret - _xAxis *
                                additionalSpacing;
                        }

                        break;

                    // The rotated variants keep the anchor of the unrotated case but drop the
                    // per-item step, since items in a rotated group share one x position.
                    case JoinItemPossition.InternalSide1:
                        var startZero = zero + _xAxis *
                            GetDimensionInXAxis(currentGroup, fs) / 2;
                        startZero = previouslyAnalysedInfo.GetLast(currentGroup, zero, 0) + _xAxis *
                            GetDimensionInXAxis(currentGroup, fs) / 2;
                        //startZero is in center
                        ret = startZero + _xAxis * spacing;
                        break;

                    case JoinItemPossition.InternalSide2:
                        var internal2Zero =
                            zero + _xAxis * (_connectingLayerWidth -
                                             GetDimensionInXAxis(currentGroup, fs) / 2);
                        ret = internal2Zero + _xAxis.Negate() * spacing;
                        break;

                    case JoinItemPossition.ExternalSide1:
                        var external1Zero =
                            zero - _xAxis * GetDimensionInXAxis(currentGroup, fs) / 2;
                        external1Zero = previouslyAnalysedInfo.GetLast(currentGroup, zero, 0) - _xAxis *
                            GetDimensionInXAxis(currentGroup, fs) / 2;

                        ret = external1Zero + _xAxis.Negate() * spacing;

                        break;

                    case JoinItemPossition.ExternalSide2:
                        var external2Zero = zero + _xAxis * (_connectingLayerWidth
                                                             + GetDimensionInXAxis(currentGroup, fs) / 2);

                        ret = external2Zero + _xAxis * spacing;
                        break;

                    case JoinItemPossition.CenterSide1:
                        ret = zero + _xAxis * spacing;
                        break;

                    case JoinItemPossition.CenterSide2:
                        ret = zero + _xAxis * _connectingLayerWidth + _xAxis * spacing;
                        break;

                    case JoinItemPossition.Center:
                        ret = zero + _xAxis * _connectingLayerWidth / 2 + _xAxis * spacing;
                        break;

                    case JoinItemPossition.ConnectedLayerOppositeSideCenter:
                        ret = zero + _xAxis.Negate() * _connectingLayerWidth + _xAxis * spacing;
                        break;
                }
            }


            // Overrides the switch for the first item: the group starts at the -x edge of the last
            // independent group's first item, offset by half its own width plus the spacing.
            if (currentGroup.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious)
            {
                if (indexInGroup == 0)
                {
                    ret = previousGroupZero;

                    ret += _xAxis * (GetDimensionInXAxis(currentGroup, fs) / 2 + spacing);
                }
            }

            // Core alignment: the switch result is projected onto one face of the connecting
            // wall's core and then shifted so the items lie side by side from that face.
            if (currentGroup.JoinItemDefinition.AllignType == JoinItemAllignType.JoinCoreInside ||
                currentGroup.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithCoreOutside)
            {
                if (_connectingCorePlanes != null)
                {
                    var pl = _connectingCorePlanes.Plane1;
                    bool isFirstGroup = groupIndex == 0;

                    // The first group uses the core face nearer to zero and later groups the
                    // farther one; when both faces are equally distant, Plane1 counts as the
                    // farther.
                    if (_connectingCorePlanes.Plane2.PointProjectionOnPlane(zero).DistanceTo(zero) >
                        _connectingCorePlanes.Plane1.PointProjectionOnPlane(zero).DistanceTo(zero))
                    {
                        pl = _connectingCorePlanes.Plane2;
                        if (isFirstGroup)
                        {
                            pl = _connectingCorePlanes.Plane1;
                        }
                    }
                    else
                    {
                        if (isFirstGroup)
                        {
                            pl = _connectingCorePlanes.Plane2;
                        }
                    }

                    ret = pl.PointProjectionOnPlane(ret);

                    // (2(i+1)-1)·w/2 is the center of item i when items are laid flush from the
                    // face: with width 0.05, items 0 and 1 sit 0.025 and 0.075 from it.
                    // JoinWithCoreOutside sends the first group toward -x and later groups toward
                    // +x, and JoinCoreInside reverses both.
                    if (currentGroup.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithCoreOutside)
                    {
                        if (isFirstGroup)
                        {
                            ret = ret - _xAxis * (((indexInGroup + 1) * 2 - 1) *
                                                  GetDimensionInXAxis(currentGroup, fs) / 2) +
                                  _xAxis.Negate() * spacing;
                        }
                        else
                        {
                            ret = ret + _xAxis * (((indexInGroup + 1) * 2 - 1) *
                                                  GetDimensionInXAxis(currentGroup, fs) / 2) +
                                  _xAxis * spacing;
                        }
                    }
                    else
                    {
                        if (isFirstGroup)
                        {
                            ret = ret + _xAxis * (((indexInGroup + 1) * 2 - 1) *
                                                  GetDimensionInXAxis(currentGroup, fs) / 2) +
                                  _xAxis * spacing;
                        }
                        else
                        {
                            ret = ret - _xAxis * (((indexInGroup + 1) * 2 - 1) *
                                                  GetDimensionInXAxis(currentGroup, fs) / 2) +
                                  _xAxis.Negate() * spacing;
                        }
                    }
                }
            }

            // Places this item against the next group: every item of the next group is positioned
            // by a recursive call with the same chaining points, and the first of those centers
            // under XYZ_ByDirectionComparer on _xAxis is taken. Nothing changes when this is the
            // last group or when the next group has no items.
            if (currentGroup.JoinItemDefinition.AllignType == JoinItemAllignType.AttachToNext)
            {
                if (joinDefinition.Items.Count > groupIndex + 1)
                {
                    int nextIndex = groupIndex + 1;
                    var nextGroup = joinDefinition.Items[nextIndex];

                    var possibleZeros =
                        new List<Tuple<XYZ, FamilySymbolAndDimensionData>>();

                    for (int ii = 0; ii < nextGroup.JoinItemDefinition.Count; ii++)
                    {
                        // Symbols for the next group come from its type definition with the
                        // untransformed layer width, not through FamilySymbolAndDimensionProvider.
                        var nextFs = new FamilySymbolAndDimensionData(
                            nextGroup.TypeDefinition.GetSymbol(_doc,
                                _currentLayerWidthForSymbolDepth));
                        possibleZeros.Add(
                            new Tuple<XYZ, FamilySymbolAndDimensionData>(
                                GetLocalZero(previousEnd, nextGroup,
                                    previousGroupZero,
                                    zero, nextFs, joinDefinition, nextIndex, ii,
                                    previouslyAnalysedInfo), nextFs));
                    }

                    var firstPossibleZero =
                        possibleZeros.OrderBy(x => x.Item1, new XYZ_ByDirectionComparer(_xAxis))
                            .FirstOrDefault();

                    if (firstPossibleZero != null)
                    {
                        // The current item is centered so that its +x edge meets the -x edge of
                        // that next item, less the spacing. A next center at 0.5, a next width of
                        // 0.1 and a current width of 0.05 give 0.5 - 0.05 - 0.025 = 0.425. The y
                        // term then offsets later items in the group by half a y size per index.
                        ret = firstPossibleZero.Item1 + _xAxis.Negate() *
                             GetDimensionInXAxis(nextGroup, firstPossibleZero.Item2) / 2 +
                             _xAxis.Negate() * GetDimensionInXAxis(currentGroup, fs) / 2;
                        ret = ret + _xAxis.Negate() * spacing + _yAxis *
                            indexInGroup * GetDimensionInYAxis(currentGroup, fs) / 2;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns item centers spread alternately around centerPoint along x. For an odd count,
        /// item 0 sits on centerPoint, odd indices go toward -x and even ones toward +x, so items
        /// 1, 2, 3 and 4 land at -1, +1, -2 and +2 widths. For an even count, even indices go
        /// toward -x and odd ones toward +x, at odd multiples of half a width; with count 2 and
        /// width 0.1 the centers are at -0.05 and +0.05.
        /// </summary>
        private XYZ ItemTopLeftPointCenterPositioning(CustomJoinItemWithType item, FamilySymbolAndDimensionData fs,
            XYZ centerPoint, int indexInGroup)
        {
            var ret = centerPoint;

            // itemWidth holds half the item's x size, so 2 * itemWidth is one full width.
            var itemWidth = GetDimensionInXAxis(item, fs) / 2;

            var numberOfItems = item.JoinItemDefinition.Count;

            if (numberOfItems % 2 == 1)
            {
                if (indexInGroup == 0)
                {
                    ret = centerPoint;
                }
                else
                {
                    if (indexInGroup % 2 == 1)
                    {
                        //odd
                        int index = (indexInGroup + 1) / 2;
                        ret = centerPoint - _xAxis * (itemWidth + itemWidth +
                                                      (index - 1) * 2 * itemWidth);
                    }
                    else
                    {
                        int index = (indexInGroup + 1 - 1) / 2;
                        ret = centerPoint + _xAxis * (itemWidth + itemWidth +
                                                      (index - 1) * 2 * itemWidth);
                        //even
                    }
                }
            }
            else
            {
                //even number
                if (indexInGroup % 2 == 0)
                {
                    //even index
                    int index = (indexInGroup + 1 + 1) / 2;
                    ret = centerPoint - _xAxis * (itemWidth +
                                                  (index - 1) * 2 * itemWidth);
                }
                else
                {
                    int index = (indexInGroup + 1) / 2;
                    ret = centerPoint + _xAxis * (itemWidth +
                                                  (index - 1) * 2 * itemWidth);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the offset across the layer, along _yAxis or _externalToConnectionAxis, from the
        /// layer's center line to the item's center, chosen by RotatedPosition. Rotated items stack
        /// by index from a face or from the center, while unrotated items of a group all share one
        /// offset.
        /// </summary>
        private RotatedYCustomJoinItemTranslations GetYTranslation(CustomJoinItemWithType itemInJoin,
            FamilySymbolAndDimensionData fs,
            int indexInGroup)
        {
            var ret =
                new RotatedYCustomJoinItemTranslations(itemInJoin.JoinItemDefinition.RotatedPosition);

            if (itemInJoin.JoinItemDefinition.Rotate90)
            {
                var hightOfShape = GetDimensionInYAxis(itemInJoin, fs);

                // Center of item i when items of height h are stacked from a face: with h 0.05,
                // items 0 and 1 lie 0.025 and 0.075 from it.
                var translation = hightOfShape * (indexInGroup + 0.5);

                switch (itemInJoin.JoinItemDefinition.RotatedPosition)
                {
                    // Stacks inward from the +y face: a layer width of 0.2 and a height of 0.05
                    // place items 0 and 1 at 0.075 and 0.025 from the center. The Outside variants
                    // add instead, stacking beyond the face.
                    case JoinItemRotatedPositionType.External:
                        ret.TranslationToCenter = _yAxis * (_currentLayerWidth / 2 - translation);
                        ret.SetStartEndFromCenter(hightOfShape, _yAxis.Negate());
                        break;

                    case JoinItemRotatedPositionType.ExternalOutside:
                        ret.TranslationToCenter = _yAxis * (_currentLayerWidth / 2 + translation);
                        ret.SetStartEndFromCenter(hightOfShape, _yAxis);
                        break;

                    // Same as External but measured along the direction toward the connected
                    // member; SetIsExternalInternal receives that direction together with _yAxis.
                    case JoinItemRotatedPositionType.Automatic:
                    case JoinItemRotatedPositionType.AutomaticDepthByJoining:
                        ret.TranslationToCenter = _externalToConnectionAxis *
                                                  (_currentLayerWidth / 2 - translation);
                        ret.SetStartEndFromCenter(hightOfShape, _externalToConnectionAxis.Negate());
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis);
                        break;

                    case JoinItemRotatedPositionType.OppositeSideOfConnectedWall:
                        ret.TranslationToCenter = _externalToConnectionAxis.Negate() *
                                                  (_currentLayerWidth / 2 - translation);
                        ret.SetStartEndFromCenter(hightOfShape, _externalToConnectionAxis);
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis.Negate());
                        break;

                    case JoinItemRotatedPositionType.Internal:
                        ret.TranslationToCenter = _yAxis.Negate() * (_currentLayerWidth / 2 - translation);
                        ret.SetStartEndFromCenter(hightOfShape, _yAxis);
                        break;

                    case JoinItemRotatedPositionType.InternalOutside:
                        ret.TranslationToCenter = _yAxis.Negate() * (_currentLayerWidth / 2 + translation);
                        ret.SetStartEndFromCenter(hightOfShape, _yAxis.Negate());
                        break;

                    case JoinItemRotatedPositionType.OutsideNearConnectedWall:
                        ret.TranslationToCenter = _externalToConnectionAxis *
                                                  (_currentLayerWidth / 2 + translation);
                        ret.SetStartEndFromCenter(hightOfShape, _externalToConnectionAxis);
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis);
                        break;

                    // Spreads items symmetrically around the layer center along y, and subtracting
                    // XYZ.Zero leaves the offset unchanged. Center, CenterExternal and
                    // CenterInternal set neither the start/end values nor the external/internal
                    // flag.
                    case JoinItemRotatedPositionType.Center:

                        var res = ItemTopLeftPointCenterPositioningYAxis(itemInJoin, fs, XYZ.Zero,
                            indexInGroup);
                        ret.TranslationToCenter = res - XYZ.Zero;
                        break;

                    // CenterExternal and CenterInternal stack items from the layer's center line
                    // toward +y and -y respectively.
                    case JoinItemRotatedPositionType.CenterExternal:

                        ret.TranslationToCenter = _yAxis * translation;
                        break;

                    case JoinItemRotatedPositionType.CenterInternal:

                        ret.TranslationToCenter = _yAxis.Negate() * translation;
                        break;
                }
            }
            else
            {
                // Unrotated items are placed flush with a face, inside or outside it, offset by
                // half their y size. The center positions have no case here, so their translation
                // stays as the constructor leaves it.
                switch (itemInJoin.JoinItemDefinition.RotatedPosition)
                {
                    case JoinItemRotatedPositionType.External:
                        ret.TranslationToCenter = _yAxis *
                                                  (_currentLayerWidth / 2 - GetDimensionInYAxis(itemInJoin, fs) / 2);
                        break;

                    case JoinItemRotatedPositionType.ExternalOutside:
                        ret.TranslationToCenter = _yAxis *
                                                  (_currentLayerWidth / 2 + GetDimensionInYAxis(itemInJoin, fs) / 2);
                        break;

                    case JoinItemRotatedPositionType.Automatic:
                    case JoinItemRotatedPositionType.AutomaticDepthByJoining:
                        ret.TranslationToCenter = _externalToConnectionAxis *
                                                  (_currentLayerWidth / 2 - GetDimensionInYAxis(itemInJoin, fs) / 2);
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis);
                        break;

                    case JoinItemRotatedPositionType.OppositeSideOfConnectedWall:
                        ret.TranslationToCenter = _externalToConnectionAxis.Negate() *
                                                  (_currentLayerWidth / 2 - GetDimensionInYAxis(itemInJoin, fs) / 2);
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis.Negate());
                        break;

                    case JoinItemRotatedPositionType.Internal:
                        ret.TranslationToCenter = _yAxis.Negate() *
                                                  (_currentLayerWidth / 2 - GetDimensionInYAxis(itemInJoin, fs) / 2);
                        break;

                    case JoinItemRotatedPositionType.InternalOutside:
                        ret.TranslationToCenter = _yAxis.Negate() *
                                                  (_currentLayerWidth / 2 + GetDimensionInYAxis(itemInJoin, fs) / 2);
                        break;

                    case JoinItemRotatedPositionType.OutsideNearConnectedWall:
                        ret.TranslationToCenter = _externalToConnectionAxis *
                                                  (_currentLayerWidth / 2 + GetDimensionInYAxis(itemInJoin, fs) / 2);
                        ret.SetIsExternalInternal(_yAxis, _externalToConnectionAxis);
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same alternating spread as ItemTopLeftPointCenterPositioning, but along _yAxis with half
        /// the y size as the step unit.
        /// </summary>
        private XYZ ItemTopLeftPointCenterPositioningYAxis(CustomJoinItemWithType item,
            FamilySymbolAndDimensionData fs,
            XYZ centerPoint, int indexInGroup)
        {
            var ret = centerPoint;

            var itemWidth = GetDimensionInYAxis(item, fs) / 2;

            var numberOfItems = item.JoinItemDefinition.Count;

            if (numberOfItems % 2 == 1)
            {
                if (indexInGroup == 0)
                {
                    ret = centerPoint;
                }
                else
                {
                    if (indexInGroup % 2 == 1)
                    {
                        //odd
                        int index = (indexInGroup + 1) / 2;
                        ret = centerPoint - _yAxis * (itemWidth + itemWidth +
                                                      (index - 1) * 2 * itemWidth);
                    }
                    else
                    {
                        int index = (indexInGroup + 1 - 1) / 2;
                        ret = centerPoint + _yAxis * (itemWidth + itemWidth +
                                                      (index - 1) * 2 * itemWidth);
                        //even
                    }
                }
            }
            else
            {
                //even number
                if (indexInGroup % 2 == 0)
                {
                    //even index
                    int index = (indexInGroup + 1 + 1) / 2;
                    ret = centerPoint - _yAxis * (itemWidth +
                                                  (index - 1) * 2 * itemWidth);
                }
                else
                {
                    int index = (indexInGroup + 1) / 2;
                    ret = centerPoint + _yAxis * (itemWidth +
                                                  (index - 1) * 2 * itemWidth);
                }
            }

            return ret;
        }

        /// <summary>
        /// Rotated items lie with their H dimension along x and unrotated ones with B; both go
        /// through the x transform.
        /// </summary>
        public double GetDimensionInXAxis(CustomJoinItemWithType itemInJoin, FamilySymbolAndDimensionData fs)
        {
            if (itemInJoin.JoinItemDefinition.Rotate90)
            {
                return _xAxisDistanceTransform(fs.H);
            }
            else
            {
                return _xAxisDistanceTransform(fs.B);
            }
        }

        /// <summary>
        /// When present, the override takes precedence over the B/H choice for both orientations.
        /// </summary>
        private double GetDimensionInYAxis(CustomJoinItemWithType itemInJoin, FamilySymbolAndDimensionData fs)
        {
            if (_yAxisSymbolSizeRecalculator != null)
            {
                return _yAxisSymbolSizeRecalculator(itemInJoin, fs);
            }
            else if (itemInJoin.JoinItemDefinition.Rotate90)
            {
                return _yAxisDistanceTransform(fs.B);
            }
            else
            {
                return _yAxisDistanceTransform(fs.H);
            }
        }

        /// <summary>
        /// Repeats Analyze's walk but records start, mid and end points for each item instead of
        /// in-group indices and the y-rotation calculator. It neither sets the axes nor reads
        /// connecting data itself, so InitAxis and a connecting-side setup (AnalyzeEnd, AnalyzeT or
        /// the setter) must have run first. GetLocalZero uses _xAxis, while the projections here
        /// use the xAxis argument.
        /// </summary>
        public List<CustomJoinItemAnalyzedData> AnalyzeZZ(XYZ zero, XYZ xAxis)
        {
            var itemsList = new List<CustomJoinItemAnalyzedData>();

            try
            {
                var pointOnConnectedSide = zero;
                var pointOnFramingSide = zero;
                var previousGroupZero = zero;
                var previousEnd = zero;
                var previouslyAnalyzed = new CustomJoinAnalysisInfo();

                int order = 0;
                for (int i = 0; i < _customConnection.Definition.Items.Count; i++)
                {
                    var item = _customConnection.Definition.Items[i];

                    var fs = GetItemSymbol(item);

                    for (int ii = 0; ii < item.JoinItemDefinition.Count; ii++)
                    {
                        var analysis = new CustomJoinItemAnalyzedData
                        {
                            Item = item,
                            Symbol = fs,
                            Index = order++
                        };

                        var localZero = GetLocalZero(pointOnConnectedSide, item, previousGroupZero, zero, fs,
                            _customConnection.Definition,
                            i,
                            ii, previouslyAnalyzed);

                        analysis.TranslationFromZeroXAxis = xAxis * PointUtils.GetDistanceWithSign(zero,
                            localZero,
                            xAxis);

                        var yTranslation =
                            GetYTranslation(item, fs, ii);

                        analysis.TranslationFromXAxisToYAxis = yTranslation.TranslationToCenter;
                        analysis.IsExternalInternal = yTranslation.IsExternalInternal;

                        itemsList.Add(analysis);

                        pointOnConnectedSide = zero + analysis.TranslationFromZeroXAxis + xAxis *
                            GetDimensionInXAxis(item, fs)
                            / 2;
                        // MidPoint keeps the local zero before its projection onto xAxis, while
                        // StartPoint and EndPoint are built from the projected translation.
                        analysis.MidPoint = localZero;
                        analysis.EndPoint = pointOnConnectedSide;
                        analysis.StartPoint = zero + analysis.TranslationFromZeroXAxis - xAxis *
                            GetDimensionInXAxis(item, fs)
                            / 2;
                        pointOnFramingSide = analysis.StartPoint;

                        // For diagonal braces, StartPoint and both chaining points move to the
                        // center; EndPoint was stored earlier and keeps the center-plus-half-width
                        // value.
                        if (item.JoinItemDefinition.IsDiagonalBraceGroup)
                        {
                            pointOnFramingSide = zero + analysis.TranslationFromZeroXAxis;
                            analysis.StartPoint = pointOnFramingSide;
                            pointOnConnectedSide = zero + analysis.TranslationFromZeroXAxis;
                        }

                        if (ii == 0)
                        {
                            if (!(item.JoinItemDefinition.AllignType == JoinItemAllignType.JoinWithPrevious))
                            {
                                previousGroupZero = pointOnFramingSide;
                            }
                        }

                        if (ii == 0)
                        {
                            previousEnd = pointOnFramingSide;
                        }

                        if (ii == item.JoinItemDefinition.Count - 1)
                        {
                            previouslyAnalyzed.OnGroupDrawEnd(previousEnd,
                                pointOnConnectedSide, item);
                        }
                    }
                }
            }
            catch
            {
            }

            // As in Analyze, an exception ends the walk and the partial list is returned.
            return itemsList;
        }

        /// <summary>
        /// Delegates to the connection and does not depend on any analysis state.
        /// </summary>
        public double GetFirstItemSpacing()
        {
            return _customConnection.GetFirstItemSpacing();
        }
    }
}
