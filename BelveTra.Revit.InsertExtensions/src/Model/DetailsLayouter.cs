/*
 * Turns one placement rule into concrete detail insertion points, or layout lines, along and
 * across a host element. The public LayoutPoints call picks a strategy from the rule's connection
 * settings. Simple rules lay points out along the layout line and copy them across the array line.
 * Connection rules first ask the connection or intersection finders where other elements touch the
 * host, then centre, trim or validate the layout there. Face rules keep only points whose search
 * ray is clear of the host's or neighbours' faces. GetDetailLayouts and GetDetailArrays build the
 * spacing description for one axis, and GetArrayedLayouts and GetArrayedPoints combine both axes
 * by moving copies of a line or point set.
 */
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.CollectionExtensions;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Model;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Common;
using BelveTra.Revit.InsertExtensions.Insertion;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Intersections.Validators;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.Connection;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Revit.InsertExtensions.Model.DTOs;
using BelveTra.Revit.InsertExtensions.Model.Interfaces;
using Location = BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.Location;

namespace BelveTra.Revit.InsertExtensions.Model
{
    /// <summary>
    /// Holds the rule and its axis settings for the whole object lifetime. The end-connection path
    /// briefly changes the shared X-axis layout direction, so calls on one instance should not
    /// overlap.
    /// </summary>
    public class DetailsLayouter : IDetailsLayouter
    {
        #region Private Fields

        /// <summary>
        /// Source of every setting below; its rule-kind checks (end, side, height, end-point, real
        /// intersection) choose between the connection strategies.
        /// </summary>
        private readonly SDRule _rule;
        /// <summary>
        /// X-axis settings: direction, spacing rule, count, distances, offsets and rotations for
        /// points along the layout line.
        /// </summary>
        private readonly XAxisSettings _layoutSettings;
        /// <summary>
        /// Y-axis settings that control how the layout is repeated across the array line.
        /// </summary>
        private readonly YAxisSettings _arraySettings;
        /// <summary>
        /// Connection type, direction and category; LayoutPoints dispatches mainly on these three
        /// values.
        /// </summary>
        private readonly ConnTypeSettings _connectionSettings;
        /// <summary>
        /// Supplies the geometry the layouts are measured from: gravity point, length and height
        /// curves, faces, search directions and distances.
        /// </summary>
        private readonly ElementHostBase _elementHostBase;
        private readonly IIntersectionsFinder _intersectionsFinder;
        private readonly IConnectionFinder _connectionFinder;
        private readonly Document _doc;

        #endregion

        #region Ctor

        /// <summary>
        /// Convenience overload that takes the document from the host element itself, so the host
        /// must already carry a valid element.
        /// </summary>
        public DetailsLayouter(ElementHost elementHost, SDRule rule, IIntersectionsFinder intersectionsFinder, IConnectionFinder connectionFinder):
            this(elementHost, rule, elementHost.Element.Document, intersectionsFinder, connectionFinder)
        {
        }

        public DetailsLayouter(ElementHostBase elementHostBase, SDRule rule, Document doc, IIntersectionsFinder intersectionsFinder, IConnectionFinder connectionFinder)
        {
            _elementHostBase = elementHostBase;
            _rule = rule;
            _layoutSettings = _rule.XAxis;
            _arraySettings = _rule.YAxis;
            _connectionSettings = _rule.ConnTypeSettings;
            _intersectionsFinder = intersectionsFinder;
            _connectionFinder = connectionFinder;
            _doc = doc;

            // Categories for which each laid-out point looks up its own connected element instead
            // of using plane intersections along the length curve.
            _pointBasedCategories = new HashSet<BuiltInCategory>
            {
                BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_Roofs,
            };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Lays out the full point grid, then asks the intersections finder for a connection at
        /// each point. The returned tuple supplies the element, its transform and a host-side
        /// validator. The grid comes back as a list, so the assignments survive until the filter
        /// runs. Points with no connected element, or whose location IsOnConnectionElement rejects,
        /// are dropped. That filter is lazy and runs when the caller enumerates the result.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutWithConnectionEachPointSearchesForConnectedElement(Line layoutLine, Line arrayLine)
        {
            var layoutedPoints = ArrayLayoutPoints(layoutLine, arrayLine);
            foreach (var layoutedPoint in layoutedPoints)
            {
                var intersection = _intersectionsFinder.FindConnection(layoutedPoint.LayoutLocation);

                if (intersection != null)
                {
                    layoutedPoint.ConnectToElement = new ConnectionToElement(intersection.Item1, ElementConnectionType.Standard)
                    { 
                        Transform = intersection.Item2,
                    };
                    layoutedPoint.PlaceOnHostSideValidator = intersection.Item3;
                }
            }

            var validPointsWithConnections = layoutedPoints
                .Where(p => p.ConnectToElement?.ConnectTo != null)
                .Where(p => p.ConnectToElement.IsOnConnectionElement(p.LayoutLocation, _elementHostBase, _connectionSettings, _elementHostBase.LengthCurve?.Direction));

            return validPointsWithConnections;
        }

        /// <summary>
        /// Chooses one of three connection layouts by rule kind. End rules are checked first, then
        /// side rules and HamerBolts height rules together, then the remaining height rules. Any
        /// other rule kind yields an empty list.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutConnectionPoints(Line layoutLine, Line arrayLine)
        {
            // A height rule with HamerBolts connection is routed with the side rules, so it gets
            // both a width-limited layout and a height-limited array.
            var isArrayLayoutThenLayout = _rule.ConnTypeSettings.ConnectionType == ConnectionType.HamerBolts && _rule.IsHeightRule();

            if (_rule.IsEndRule())
            {
                return ArrayLayoutConnectionPointsLimitLayoutToConnectedHeight(layoutLine, arrayLine);
            }
            else if (_rule.IsSideRule() || isArrayLayoutThenLayout)
            {
                return ArrayLayoutConnectionPointsLimitLayoutToConnectedWidthArrayToConnectedHeight(layoutLine, arrayLine);
            }
            else if (_rule.IsHeightRule())
            {
                return ArrayLayoutConnectionPointsLimitLayoutToConnectedWidthReverseArrayToBeFromConnection(layoutLine, arrayLine);
            }

            return new List<PointDetailInsertion>();
        }

        /// <summary>
        /// For end rules: each connected element gets its own layout line, trimmed to the connected
        /// height zone. The full array line is then applied unchanged to every one of them.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutConnectionPointsLimitLayoutToConnectedHeight(Line layoutLine, Line arrayLine)
        {
            var connections = _connectionFinder.GetConnectedElements(_connectionSettings.ConnectionDirection);

            var limiter = new LayoutAndArrayLinesLimiter(_doc, _rule);

            var connectionsWithLimitedLayoutLine = limiter.LimitLayoutToConnectedHeightZone(connections,
                new LayoutAndArrayLines(layoutLine, arrayLine));


            return LayoutThenArray(arrayLine, connectionsWithLimitedLayoutLine);
        }

        /// <summary>
        /// For height rules other than HamerBolts: the layout line is trimmed to each connection's
        /// width zone. The array line is reversed so that it starts at the connected element,
        /// giving rows counted from the connection outward.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutConnectionPointsLimitLayoutToConnectedWidthReverseArrayToBeFromConnection(Line layoutLine, Line arrayLine)
        {
            var connections = _connectionFinder.GetConnectedElements(_connectionSettings.ConnectionDirection);

            var limiter = new LayoutAndArrayLinesLimiter(_doc, _rule);

            var connectionsWithLimitedLayoutLine = limiter.LimitLayoutToConnectedWidthZone(connections,
                new LayoutAndArrayLines(layoutLine, arrayLine));

            var points = new List<PointDetailInsertion>();

            foreach (var connection in connectionsWithLimitedLayoutLine)
            {
                // Reversing per connection lets elements on different sides of the host each get
                // an array that starts at their own face.
                var limittedArrayLine = limiter.ReverseArrayLineToBeFromConnectedElement(arrayLine, connection.Connection);

                // Centres the trimmed layout line on the connection point and fills in the
                // connection data before arraying.
                var layoutedPoints = LayoutPoints(connection.Lines.LayoutLine, connection.Connection);

                foreach (var layoutedPoint in layoutedPoints)
                {
                    // The skip-if-occupied flag and start rotation are copied onto each point
                    // before arraying, so every arrayed copy made by GetCopy carries them too.
                    layoutedPoint.DoNotPlaceDetailInPointIfAnotherDetailExists = _rule.ConnTypeSettings.DoNotPlaceDetailInPointIfAnotherDetailExists;
                    layoutedPoint.Rotation = _rule.XAxis.StartLayoutRotate;
                    points.AddRange(GetArrayedPoints(layoutedPoint, connection.Lines.LayoutLine, limittedArrayLine));
                }
            }

            return points;
        }

        /// <summary>
        /// Shared tail of the end-rule path. Each connection's trimmed layout is centred on its
        /// connection point, and each resulting point is then copied across the untrimmed array
        /// line.
        /// </summary>
        private IEnumerable<PointDetailInsertion> LayoutThenArray(Line arrayLine, List<ConnectionDataAndLines> connectionsWithLimitedLayoutLine)
        {
            var points = new List<PointDetailInsertion>();

            foreach (var connection in connectionsWithLimitedLayoutLine)
            {
                var layoutedPoints = LayoutPoints(connection.Lines.LayoutLine, connection.Connection);

                foreach (var layoutedPoint in layoutedPoints)
                {
                    layoutedPoint.DoNotPlaceDetailInPointIfAnotherDetailExists = _rule.ConnTypeSettings.DoNotPlaceDetailInPointIfAnotherDetailExists;
                    layoutedPoint.Rotation = _rule.XAxis.StartLayoutRotate;
                    points.AddRange(GetArrayedPoints(layoutedPoint, connection.Lines.LayoutLine, arrayLine));
                }
            }

            return points;
        }

        /// <summary>
        /// For side rules and HamerBolts height rules: the layout is trimmed to the connected width
        /// and the array to the connected height, connection by connection.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutConnectionPointsLimitLayoutToConnectedWidthArrayToConnectedHeight(Line layoutLine, Line arrayLine)
        {
            var connections = _connectionFinder.GetConnectedElements(_connectionSettings.ConnectionDirection);

            var limiter = new LayoutAndArrayLinesLimiter(_doc, _rule);

            var connectionsWithLimitedLayoutLine = limiter.LimitLayoutToConnectedWidthZone(connections,
                new LayoutAndArrayLines(layoutLine, arrayLine));

            var points = new List<PointDetailInsertion>();

            foreach (var connection in connectionsWithLimitedLayoutLine)
            {
                // A null array line means the connected element has no usable height overlap here,
                // so that connection contributes no points at all.
                var limittedArrayLine = limiter.LimitArrayLineToConnectedHeightZone(arrayLine, connection.Connection);

                if (limittedArrayLine == null)
                    continue;

                var layoutedPoints = LayoutPoints(connection.Lines.LayoutLine, connection.Connection);

                foreach (var layoutedPoint in layoutedPoints)
                {
                    layoutedPoint.DoNotPlaceDetailInPointIfAnotherDetailExists = _rule.ConnTypeSettings.DoNotPlaceDetailInPointIfAnotherDetailExists;
                    layoutedPoint.Rotation = _rule.XAxis.StartLayoutRotate;
                    points.AddRange(GetArrayedPoints(layoutedPoint, connection.Lines.LayoutLine, limittedArrayLine));
                }
            }

            return points;
        }

        #endregion

        #region Public Methodst

        /// <summary>
        /// Main entry point; the branch order matters. Settings without a valid connection type get
        /// a plain grid. Parallel types search for parallel neighbours. End and other connection
        /// directions with a category use the connection finder. Remaining valid types other than
        /// OnFace use intersections. Anything else, including OnFace or an INVALID category,
        /// returns an empty list.
        /// </summary>
        public IEnumerable<PointDetailInsertion> LayoutPoints(Line layoutLine, Line arrayLine)
        {
            if (!_connectionSettings.ConnectionType.IsValidConnection())
            {
                return ArrayLayoutPoints(layoutLine, arrayLine);
            }
            else if (_connectionSettings.ConnectionType == ConnectionType.Parallel)
            {
                return ArrayLayoutPointsWhereHasParallelConnected(layoutLine, arrayLine);
            }
            else if (_connectionSettings.ConnectionDirection.IsEndConnection() && _connectionSettings.Category != BuiltInCategory.INVALID)
            {
                return ArrayLayoutEndConnectionPoints(layoutLine, arrayLine);
            }
            else if (_connectionSettings.ConnectionDirection.IsConnection() && _connectionSettings.Category != BuiltInCategory.INVALID)
            {
                return ArrayLayoutConnectionPoints(layoutLine, arrayLine);
            }
            else if(_connectionSettings.ConnectionType.IsValidConnection() && 
                    _connectionSettings.ConnectionType != ConnectionType.OnFace &&
                    _connectionSettings.Category != BuiltInCategory.INVALID)
            {
                // IntersectionsAround is tested before the point-based check, so floors and roofs
                // with this type still use the surrounding-intersection search.
                if (_connectionSettings.ConnectionType == ConnectionType.IntersectionsAround)
                {
                    return ArrayLayoutWithArroundIntersections(layoutLine, arrayLine);
                }

                if (_pointBasedCategories.Contains(_connectionSettings.Category) ||
                    _connectionSettings.ConnectionType.IsNonIntersectionConnectionType())
                {
                    return ArrayLayoutWithConnectionEachPointSearchesForConnectedElement(layoutLine, arrayLine);
                }

                // Intersections are measured along the host's length curve rather than the passed
                // layout line; the array line is still used for copying.
                return ArrayedIntersectionPoints(_elementHostBase.LengthCurve, arrayLine);
            }

            return new List<PointDetailInsertion>();
        }

        /// <summary>
        /// Returns the layout lines rather than points. A missing or zero-length array line yields
        /// only the single layout line's own layout. A 90-degree rotated X axis swaps the roles of
        /// the two lines, so the lines run across the element instead of along it.
        /// </summary>
        public IEnumerable<Line> LayoutLines(Line layoutLine, Line arrayLine)
        {
            if (arrayLine != null && !arrayLine.ApproximateLength.IsDoublesEqual(0))
            {
                if (_layoutSettings.IsRotated90Degrees)
                {
                    return ArrayLayoutLines(arrayLine, layoutLine);
                }
                else
                {
                    return ArrayLayoutLines(layoutLine, arrayLine);
                }
            }
            else
            {
                return LayoutLines(layoutLine);
            }
        }

        /// <summary>
        /// Uses the rule's configured X-axis direction; the private overload lets callers force a
        /// direction such as Start or End.
        /// </summary>
        public IEnumerable<DetailsLayout> GetDetailLayouts(Line layoutLine)
        {
            return GetDetailLayouts(layoutLine, _layoutSettings.LayoutDirection);
        }

        /// <summary>
        /// Face-based placement. Each arrayed copy of the location line is projected onto faces
        /// lying in each search direction, and the farthest projection is kept. Points on that line
        /// are then kept only if their search rays pass the face checks in GetPointsOnFace.
        /// </summary>
        public IEnumerable<PointDetailInsertion> LayoutPointsOnFace(Line locationLine, Line arrayLine, Location searchingDirection)
        {
            var lines = GetArrayedLayouts(locationLine, arrayLine);
            // The host expands the single searching location into one or more search vectors,
            // depending on the rule.
            var faceSearchingDirections = _elementHostBase.GetFaceSearchingDirections(searchingDirection, _rule);
            var faces = _elementHostBase.AllFaces;
            var points = new List<PointDetailInsertion>();
            foreach (var line in lines)
            {
                foreach (var faceSearchingDirection in faceSearchingDirections)
                {
                    var linesOnFaces = GetLinesOnAboveFaces(faces, line, faceSearchingDirection);
                    points.AddRange(GetPointsOnFace(line.GetFarestLine(linesOnFaces), _rule.ConnTypeSettings.ConnectionDirection, searchingDirection));
                }
            }

            return points;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Plain grid: the layout line is copied once per array position, and each copy is laid out
        /// with the X-axis settings.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutPoints(Line layoutLine, Line arrayLine)
        {
            var lines = GetArrayedLayouts(layoutLine, arrayLine);
            return LayoutPoints(lines);
        }

        /// <summary>
        /// End-connection layout. For each connection end reported by the connection finder, the
        /// same arrayed lines are laid out again using that end as the layout direction. Each point
        /// is then tagged with search direction, search distance and butt-join end data.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutEndConnectionPoints(Line layoutLine, Line arrayLine)
        {
            var lines = GetArrayedLayouts(layoutLine, arrayLine);

            // A null result means the settings do not request connection ends, so no points are
            // produced rather than an empty loop.
            var connectionEndLayouts = GetConnectionEndLayouts(_layoutSettings, _connectionSettings);

            if (connectionEndLayouts == null)
                return Enumerable.Empty<PointDetailInsertion>();


            var connectionPoints = new List<PointDetailInsertion>();

            foreach (var connectionEndLayout in connectionEndLayouts)
            {
                // For end-point rules, an explicit X-axis direction overrides the end that the
                // connection finder reported, unless the setting itself is ConnectionEnds.
                if (_rule.IsEndPointRule())
                {
                    if (_layoutSettings.LayoutDirection != LayoutDirection.ConnectionEnds)
                    {
                        connectionEndLayout.ConnectionEnd = _layoutSettings.LayoutDirection;
                    }
                }

                // GetDetailLayouts reads the shared layout direction, so it is switched to this
                // end for the call and restored afterwards; the next end and later calls must see
                // the original value.
                var orgLayoutDirection = _layoutSettings.LayoutDirection;
                _layoutSettings.LayoutDirection = connectionEndLayout.ConnectionEnd.Value;

                // The lines were computed once before the loop; only the direction along each line
                // changes per connection end.
                var layoutedPoints = LayoutPoints(lines);

                foreach (var layoutedPoint in layoutedPoints)
                {
                    layoutedPoint.Rotation = _rule.XAxis.StartLayoutRotate;
                    layoutedPoint.DefaultSearchingDirection = connectionEndLayout.SearchingDirection;
                    layoutedPoint.DefaultSearchingDistance = _elementHostBase.FaceSearchingDistance;
                    layoutedPoint.DoNotPlaceDetailInPointIfAnotherDetailExists = _rule.ConnTypeSettings.DoNotPlaceDetailInPointIfAnotherDetailExists;

                    // An id of -1 marks an end with no connected element, and such points keep no
                    // ConnectToElement.
                    if (connectionEndLayout.ConnectToElementId != -1)
                    { 
                        layoutedPoint.ConnectToElement = new ConnectionToElement(_doc.GetElement(new ElementId(connectionEndLayout.ConnectToElementId)), ElementConnectionType.ByHost);
                    }

                    layoutedPoint.HostConnectionEndData = new DetailsHostEndPointConnectionData
                    { 
                        ConnectedEndIndex = connectionEndLayout.ConnectedEndIndex,
                        IsButtJoin = true,
                        DirectionFromIntersectionToConnectedElement = connectionEndLayout.DirectionFromIntersectionToConnectedElement,
                    };
                   
                    connectionPoints.Add(layoutedPoint);
                }

                _layoutSettings.LayoutDirection = orgLayoutDirection;
            }

            return connectionPoints;
        }

        private IEnumerable<PointDetailInsertion> ArrayLayoutPointsOnPerimeter()
        {
            var layoutedLines = ((IPerimeterMeasurable)_elementHostBase).GetPerimeterLines();
            var arrayLines = layoutedLines.Select(l => LineUtils.MoveLine(_elementHostBase.HeightCurve, Common.ExtensionMethods.LineExtensions.GetCenter(l) - _elementHostBase.Center));

            var connectorElementContainer = layoutedLines
                .Zip(arrayLines, (l, a) => new { layout = l, array = a, points = ArrayLayoutPoints(l, a) })
                .Select(x =>
                {
                    x.points.ForEachExt(p => p.DefaultSearchingDirection = x.layout.Direction.CrossProduct(x.array.Direction));
                    return x.points;
                })
                .SelectMany(ps => ps.Select(p => p));

            return connectorElementContainer;
        }

        private IEnumerable<Line> ArrayLayoutLines(Line layoutLine, Line arrayLine)
        {
            var lines = GetArrayedLayouts(layoutLine, arrayLine);
            return LayoutLines(lines);
        }

        /// <summary>
        /// Lays out every line in turn and concatenates the results in line order into one list, so
        /// callers may enumerate or modify the result repeatedly.
        /// </summary>
        private IEnumerable<PointDetailInsertion> LayoutPoints(IEnumerable<Line> layoutLines)
        {
            var result = new List<PointDetailInsertion>();
            foreach (var layoutLine in layoutLines)
            {
                var points = LayoutPoints(layoutLine);
                result.AddRange(points);
            }
            return result;
        }

        /// <summary>
        /// Lazily lays out one centred copy of the line per connection, in the order the
        /// connections are enumerated.
        /// </summary>
        private IEnumerable<PointDetailInsertion> LayoutPoints(Line layoutLine, IEnumerable<ConnectionData> locations)
        {
            foreach (var connection in locations)
            {
                foreach (var insertion in LayoutPoints(layoutLine, connection))
                {
                    yield return insertion;
                }
            }
        }

        /// <summary>
        /// Moves the layout line so its centre lands on the connection point; for example, a line
        /// centred at (5,0,0) and a connection at (5,2,0) move by (0,2,0). Each resulting point
        /// then gets the connected element, search direction and end-index data. Being an iterator,
        /// it rebuilds these objects on every enumeration, so callers enumerate it once.
        /// </summary>
        private IEnumerable<PointDetailInsertion> LayoutPoints(Line layoutLine, ConnectionData connection)
        {
            var lineCenter = LineUtils.GetCenter(layoutLine);
            var movedLine = LineUtils.MoveLine(layoutLine, connection.Point - lineCenter);
            foreach (var insertion in LayoutPoints(movedLine))
            {
                insertion.ConnectToElement = new ConnectionToElement(_doc.GetElement(new ElementId(connection.ConnectToElementId)), ElementConnectionType.ByHost);
                insertion.SearchingDirection = connection.ConnectionDirection;
                insertion.ConnectedElementDirectionFromConnection = connection.ConnectedElementDirectionFromConnection;
                insertion.HostConnectionEndData = new DetailsHostEndPointConnectionData
                {
                    ConnectedEndIndex = connection.ConnectedEndIndex,
                    ConnectedEndIndexForWritingStartEnd = connection.ConnectedEndIndexForWritingStartEnd,
                    OtherConnectedElementEndIndex = connection.OtherConnectedElementEndIndex,
                    DirectionFromIntersectionToConnectedElement = connection.DirectionFromIntersectionToConnectedElementByMainElementVectors,
                    ConnectionType = connection.ConnectionType,
                };

                yield return insertion;
            }
        }

        /// <summary>
        /// Same as the point overload but collects lines; the order follows the input lines.
        /// </summary>
        private IEnumerable<Line> LayoutLines(IEnumerable<Line> layoutLines)
        {
            var result = new List<Line>();
            foreach (var layoutLine in layoutLines)
            {
                var lines = LayoutLines(layoutLine);
                result.AddRange(lines);
            }
            return result;
        }

        /// <summary>
        /// One line to points: build the spacing descriptions for the current X-axis direction,
        /// then let DetailsLayout expand them into insertions.
        /// </summary>
        private IEnumerable<PointDetailInsertion> LayoutPoints(Line layoutLine)
        {
            var layouts = GetDetailLayouts(layoutLine);
            return DetailsLayout.LayoutPoints(layouts);
        }

        private IEnumerable<PointDetailInsertion> LayoutPointForCurve(Curve layoutCurve)
        {
            return Enumerable.Empty<PointDetailInsertion>();
        }

        private IEnumerable<Line> LayoutLines(Line layoutLine)
        {
            // Reads the direction from the rule's X axis directly, not from the field. The
            // reversed line direction passed to DetailsLayout sets the orientation of the produced
            // lines.
            var layouts = GetDetailLayouts(layoutLine, _rule.XAxis.LayoutDirection);

            return DetailsLayout.LayoutLines(layouts, -layoutLine.Direction);
        }

        /// <summary>
        /// Builds the spacing description for one line. It starts from the fixed count, spacing and
        /// side offset, then adjusts the start point, direction, count or offset for the chosen
        /// direction. StartEnd produces its own list and returns early. An exception in any step
        /// returns an empty list, because each path adds its layout only at the end.
        /// </summary>
        private IEnumerable<DetailsLayout> GetDetailLayouts(Line layoutLine, LayoutDirection layoutDirection)
        {
            XYZ startPoint = null;
            XYZ direction = null;
            double startOffsetDistance = 0;
            double maximalDistance = _layoutSettings.FixedMaximalDistance;
            int number = _layoutSettings.FixedNumberInteger;
            double sideOffset = _layoutSettings.SideOffset;
            double rotate = 0;

            var layouts = new List<DetailsLayout>();

            try
            {
                switch (layoutDirection)
                {
                    case LayoutDirection.Middle:
                        var layoutPrecisionManager = new DetailsLayoutPrecisionManager(_layoutSettings.LayoutPrecision);
                        // Relative spacing is a fraction of the line length, rounded by the
                        // precision manager; for example, 0.25 of a 12-unit line gives 3 before
                        // rounding. The side offset is rounded the same way.
                        if (_layoutSettings.LayoutRule == LayoutRule.Relative)
                        {
                            maximalDistance = _layoutSettings.RelativeToLength * layoutLine.ApproximateLength;
                            maximalDistance = layoutPrecisionManager.Apply(maximalDistance);
                            sideOffset = layoutPrecisionManager.Apply(sideOffset);
                        }
                        direction = layoutLine.Direction;
                        rotate = _layoutSettings.StartLayoutRotate;
                        // Centres the group on the gravity point projected onto the line. number /
                        // 2 is integer division, and even counts then shift forward half a
                        // spacing. Count 3 with spacing 2 starts 2 back, giving -2, 0, 2. Count 4
                        // starts 4 back and then moves up 1, giving -3, -1, 1, 3 if points are
                        // spaced by the spacing from the start.
                        startPoint = layoutLine.Project(_elementHostBase.GetGravityPoint()).XYZPoint - number / 2 * maximalDistance * direction;
                        startPoint += (1 - number % 2) * 0.5 * maximalDistance * direction;
                        break;
                    case LayoutDirection.Edge:
                    case LayoutDirection.Attached:
                    case LayoutDirection.Parallel:
                        direction = layoutLine.Direction;
                        rotate = _layoutSettings.StartLayoutRotate;
                        // Same centring as Middle, but around the line's own centre. Line-based
                        // rules always shift back half a spacing whatever the count parity, where
                        // other rules shift forward only for even counts.
                        startPoint = layoutLine.GetCenter() - number / 2 * maximalDistance * direction;

                        if (_rule is LineBasedRule)
                        {
                            startPoint -= 0.5 * maximalDistance * direction;
                        }
                        else
                        {
                            startPoint += (1 - number % 2) * 0.5 * maximalDistance * direction;
                        }


                        break;
                    case LayoutDirection.Start:
                        direction = layoutLine.Direction;
                        rotate = _layoutSettings.StartLayoutRotate;
                        startPoint = layoutLine.GetEndPoint(0);
                        // Counting starts at the line's start point, skipping the configured start
                        // offset, and runs toward the end.
                        startOffsetDistance = _layoutSettings.GetStartOffsetDistance(layoutLine);

                        if (_layoutSettings.LayoutRule == LayoutRule.FixedSpacing)
                        {
                            // With fixed spacing the count is derived from the remaining length.
                            // Length 10, offset 1 and spacing 2 give floor(9 / 2) + 1 = 5 points.
                            number = (int)Math.Floor((layoutLine.GetEndPoint(0) + layoutLine.Direction * startOffsetDistance).DistanceTo(layoutLine.GetEndPoint(1)) / maximalDistance) + 1;
                        }

                        break;
                    case LayoutDirection.End:
                        // Mirror of Start: points run backward from the end point using the end
                        // offset and end rotation. The count is again floor(remaining / spacing) +
                        // 1.
                        direction = -layoutLine.Direction;
                        rotate = _layoutSettings.EndLayoutRotate;
                        startPoint = layoutLine.GetEndPoint(1);
                        startOffsetDistance = _layoutSettings.GetEndOffsetDistance(layoutLine);

                        if (_layoutSettings.LayoutRule == LayoutRule.FixedSpacing)
                        {
                            number = (int)Math.Floor((layoutLine.GetEndPoint(1) - layoutLine.Direction * startOffsetDistance).DistanceTo(layoutLine.GetEndPoint(0)) / maximalDistance) + 1;
                        }

                        break;
                    case LayoutDirection.StartEnd:
                        layouts.AddRange(GetStartEndDetailLayout(_layoutSettings.LayoutRule, layoutLine, null, number, maximalDistance, sideOffset, _layoutSettings.GetStartOffsetDistance(layoutLine), _layoutSettings.GetEndOffsetDistance(layoutLine), true));
                        return layouts;
                }

                layouts.Add(new DetailsLayout(_connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists, startPoint, direction, number, maximalDistance, sideOffset, startOffsetDistance, rotate));
            }
            catch
            {
                // ignored
            }

            return layouts;
        }

        private IEnumerable<DetailsLayoutOnCurve> GetDetailLayoutsForCurve(Curve layoutCurve, LayoutDirection layoutDirection)
        {
            return Enumerable.Empty<DetailsLayoutOnCurve>();
        }

        /// <summary>
        /// Y-axis counterpart of GetDetailLayouts, producing positions across the array line
        /// instead of along the layout. It has no rotation. Its side offset comes from the host's
        /// legacy side-offset helper. As there, an exception in any step gives an empty list.
        /// </summary>
        private IEnumerable<DetailsLayout> GetDetailArrays(Line arrayLine, Line layoutLine, LayoutDirection arrayDirection)
        {
            XYZ startPoint = null;
            XYZ direction = null;
            double startOffsetDistance = 0;
            double maximalDistance = _arraySettings.YFixedMaximalDistance;
            int number = _arraySettings.YFixedNumberInteger;
            double sideOffset = _elementHostBase.GetOldSideOffset(_rule.XAxis.Location, _rule.YAxis.YSideOffset);

            var layoutPrecisionManager = new DetailsLayoutPrecisionManager(_arraySettings.LayoutPrecision);

            var layouts = new List<DetailsLayout>();

            try
            {
                switch (arrayDirection)
                {
                    case LayoutDirection.Middle:
                        if (_arraySettings.YLayoutRule == LayoutRule.Relative)
                        {
                            maximalDistance = _arraySettings.RelativeToLength * arrayLine.ApproximateLength;
                            maximalDistance = layoutPrecisionManager.Apply(maximalDistance);
                            sideOffset = layoutPrecisionManager.Apply(sideOffset);
                        }
                        direction = arrayLine.Direction;
                        // Centres on the unprojected gravity point, with the same integer-halving
                        // and even-count half shift as the X axis.
                        startPoint = _elementHostBase.GetGravityPoint() - number / 2 * maximalDistance * direction;
                        startPoint += (1 - number % 2) * 0.5 * maximalDistance * direction;
                        break;
                    case LayoutDirection.Edge:
                    case LayoutDirection.Parallel:
                        direction = arrayLine.Direction;
                        // Centres on the layout line's centre but steps along the array direction;
                        // GetArrayedLayouts has already moved the array line to share that centre.
                        startPoint = layoutLine.GetCenter() - number / 2 * maximalDistance * direction;
                        startPoint += (1 - number % 2) * 0.5 * maximalDistance * direction;
                        break;
                    case LayoutDirection.Start:
                        direction = arrayLine.Direction;
                        startPoint = arrayLine.GetEndPoint(0);
                        // Y start and end offsets are taken directly from settings, while the X
                        // axis computes its offsets from the line.
                        startOffsetDistance = _arraySettings.YStartOffset;
                        break;
                    case LayoutDirection.End:
                        direction = -arrayLine.Direction;
                        startPoint = arrayLine.GetEndPoint(1);
                        startOffsetDistance = _arraySettings.YEndOffset;
                        break;
                    case LayoutDirection.StartEnd:
                        // Arguments are passed so that GetStartEndDetailLayout's Equivalent branch
                        // hands them back to GetDetailArrays in the original order.
                        layouts.AddRange(GetStartEndDetailLayout(_arraySettings.YLayoutRule, arrayLine, layoutLine, number, maximalDistance, sideOffset, _arraySettings.YStartOffset, _arraySettings.YEndOffset, false));
                        return layouts;
                }

                layouts.Add(new DetailsLayout(_connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists, startPoint, direction, number, maximalDistance, sideOffset, startOffsetDistance, 0));
            }
            catch
            {
                // ignored
            }

            return layouts;
        }

        /// <summary>
        /// Spreads points between both ends of a line after trimming the start and end offsets. The
        /// count rule decides how many points there are and how far apart. isLayout chooses whether
        /// the Equivalent rule recurses through the X-axis or Y-axis builder.
        /// </summary>
        private IEnumerable<DetailsLayout> GetStartEndDetailLayout(LayoutRule layoutRule, Line layoutLine, Line arrayLine, int total, double spacing, double layoutMove, double startOffset, double endOffset, bool isLayout)
        {
            var startPoint = layoutLine.GetEndPoint(0) + layoutLine.Direction * startOffset;
            var endPoint = layoutLine.GetEndPoint(1) - layoutLine.Direction * endOffset;

            Line line;
            // A bound Revit line needs distinct end points. When the offsets meet, a 0.02-long
            // line around the shared point is used instead.
            if (startPoint.IsAlmostEqualTo(endPoint))
            {
                line = Line.CreateBound(startPoint - layoutLine.Direction * 0.01, endPoint + layoutLine.Direction * 0.01);
            }
            else
            {
                line = Line.CreateBound(startPoint, endPoint);
            }

            var details = new List<DetailsLayout>();

            switch (layoutRule)
            {
                case LayoutRule.Fixed:
                    // Fixed count spreads evenly: 4 points over 9 units gives spacing 3. One point
                    // or fewer uses the whole trimmed length as spacing.
                    var fixedRuleSpacing = total <= 1 ? line.Length : line.Length / (total - 1);
                    details.Add(new DetailsLayout(_connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists,
                        startPoint, endPoint, total, fixedRuleSpacing, layoutMove, 0, 0,
                        _layoutSettings.StartLayoutRotate,
                        _layoutSettings.EndLayoutRotate));
                    break;
                case LayoutRule.Equivalent:
                    // Equivalent places two independent groups, one counted from each end, by
                    // recursing with explicit Start and End directions.
                    if (isLayout)
                    {
                        details.AddRange(GetDetailLayouts(layoutLine, LayoutDirection.Start));
                        details.AddRange(GetDetailLayouts(layoutLine, LayoutDirection.End));
                    }
                    else
                    {
                        details.AddRange(GetDetailArrays(layoutLine, arrayLine, LayoutDirection.Start));
                        details.AddRange(GetDetailArrays(layoutLine, arrayLine, LayoutDirection.End));
                    }
                    break;
                case LayoutRule.MaximalDistance:
                    // The maximal distance is an upper bound. Length 10 and maximum 3 give
                    // ceil(3.33) = 4 gaps of 2.5, so 5 points including both ends.
                    var locationCount = (int)Math.Ceiling(line.Length / spacing);
                    var maximalDistanceSpacing = line.Length / locationCount;
                    details.Add(new DetailsLayout(_connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists,
                        startPoint, endPoint, locationCount + 1, maximalDistanceSpacing, layoutMove, 0, 0,
                        _layoutSettings.StartLayoutRotate,
                        _layoutSettings.EndLayoutRotate));
                    break;
                case LayoutRule.FixedSpacing:
                    // Fixed spacing keeps the exact spacing and fits as many points as possible:
                    // length 10 and spacing 3 give floor(3.33) + 1 = 4 points.
                    var fixedSpacingTotal = (int)Math.Floor(line.Length / spacing) + 1;
                    details.Add(new DetailsLayout(_connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists,
                        startPoint, endPoint, fixedSpacingTotal, spacing, layoutMove, 0, 0,
                        _layoutSettings.StartLayoutRotate,
                        _layoutSettings.EndLayoutRotate));
                    break;
            }

            return details;
        }

        /// <summary>
        /// Repeats the layout line once per Y-axis position. The array line is first moved so its
        /// centre coincides with the layout line's centre, and its positions are computed there.
        /// Each layout copy is then shifted by the signed distance from the layout centre to that
        /// position along the array direction. No array positions means no lines.
        /// </summary>
        private IEnumerable<Line> GetArrayedLayouts(Line layoutLine, Line arrayLine)
        {
            var layoutLineCenter = layoutLine.GetCenter();
            var arrayLineCenter = arrayLine.GetCenter();
            var arrayLineMoved = LineUtils.MoveLine(arrayLine, layoutLineCenter - arrayLineCenter);

            var points = GetDetailArrays(arrayLineMoved, layoutLine, _arraySettings.YLayoutDirection).ToList();

            var arrayPoints = DetailsLayout.LayoutPoints(points);

            var arrayedLayout = new List<Line>();

            foreach (var arrayPoint in arrayPoints)
            {
                arrayedLayout.Add(LineUtils.MoveLine(layoutLine, layoutLineCenter.GetDistanceInVerctorWithSign(arrayPoint.LayoutLocation, arrayLine.Direction) * arrayLine.Direction));
            }

            return arrayedLayout;
        }

        private IEnumerable<PointDetailInsertion> GetArrayedPoints(PointDetailInsertion layoutedPoint, Line locationLine, Line arrayLine)
        {
            return GetArrayedPoints(new List<PointDetailInsertion> { layoutedPoint }, locationLine, arrayLine);
        }

        private IEnumerable<PointDetailInsertion> GetArrayedPoints(IEnumerable<PointDetailInsertion> layoutedPoints, Line locationLine, Line arrayLine)
        {
            return GetArrayedPoints(layoutedPoints, locationLine, arrayLine, 0);
        }

        /// <summary>
        /// Copies a point set to every array position. The layout line is first slid along itself
        /// by sideOffset, then arrayed. Each copy is moved by the vector from the original start
        /// point to the arrayed line's start, so that shift includes the side offset.
        /// </summary>
        private IEnumerable<PointDetailInsertion> GetArrayedPoints(IEnumerable<PointDetailInsertion> layoutedPoints, Line layoutLine, Line arrayLine, double sideOffset)
        {
            var layoutLineStartPoint = layoutLine.GetEndPoint(0);
            var layoutedLineMoved = LineUtils.MoveLine(layoutLine, sideOffset * layoutLine.Direction);

            var arrayedLines = GetArrayedLayouts(layoutedLineMoved, arrayLine);

            var points = new List<PointDetailInsertion>();

            foreach (var arrayedLine in arrayedLines)
            {
                var moveVector = arrayedLine.GetEndPoint(0) - layoutLineStartPoint;
                var arrayedPoints = layoutedPoints.Select(di =>
                {
                    // Copies are made so each array position gets independent insertions; the
                    // originals stay unchanged and are not returned.
                    var point = (PointDetailInsertion)di.GetCopy();
                    point.SetLayoutLocation(di.LayoutLocation + moveVector);
                    point.Translation = moveVector;
                    return point;
                });

                // AddRange enumerates the lazy Select right away, so each copy uses the move
                // vector of its own arrayed line.
                points.AddRange(arrayedPoints);
            }

            return points;
        }

        private IEnumerable<PointDetailInsertion> ArrayLayoutWithConnection(Line layoutLine, Line arrayLine)
        {
            var connectTuple = _intersectionsFinder.FindConnection();

            if (connectTuple == null)
                return Enumerable.Empty<PointDetailInsertion>();

            var layoutedPoints = ArrayLayoutPoints(layoutLine, arrayLine);

            layoutedPoints.ForEachExt(p =>
            {
                p.ConnectToElement = new ConnectionToElement(connectTuple.Item1, ElementConnectionType.Standard)
                {
                    Transform = connectTuple.Item2,
                };
                p.PlaceOnHostSideValidator = connectTuple.Item3;
            });

            var validConnectorElementContainers = layoutedPoints
                .Where(p => p.ConnectToElement.ConnectTo != null)
                .Where(p => p.ConnectToElement.IsOnConnectionElement(p.LayoutLocation, _elementHostBase, _connectionSettings, _elementHostBase.LengthCurve?.Direction));

            return validConnectorElementContainers;
        }

        /// <summary>
        /// Each surrounding intersection supplies its own insertion and layout line. Only the array
        /// line is shared, so each one is copied across it separately.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutWithArroundIntersections(Line layoutLine, Line arrayLine)
        {
            var pointsToAdd = _intersectionsFinder.FindIntersectionsWithArroundElements();

            var points = new List<PointDetailInsertion>();

            foreach (var arroundPoint in pointsToAdd)
            {
                points.AddRange(GetArrayedPoints(arroundPoint.Insertion, arroundPoint.LayoutLine, arrayLine));
            }

            return points;
        }

        /// <summary>
        /// Intersection-based placement. Each intersection on the host's plane becomes an insertion
        /// tied to the intersected element, in Item5 order. Real-intersection rules also get
        /// per-direction search distances. Unless the type is point-based or IntersectionsOnPlane,
        /// the points are then arrayed along the length line and filtered by IsOnConnectionElement.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayedIntersectionPoints(Line lengthLine, Line arrayLine)
        {
            var points = _intersectionsFinder.FindIntersectionsOnPlane();

            points = points.OrderBy(x => x.Item5);

            var result = new List<PointDetailInsertion>();

            foreach (var point in points)
            {
                var p = new PointDetailInsertion(point.Item1, _connectionSettings.DoNotPlaceDetailInPointIfAnotherDetailExists)
                {
                    Rotation = _layoutSettings.StartLayoutRotate,
                    ConnectToElement = new ConnectionToElement(point.Item2, ElementConnectionType.ByHost)
                    {
                        Transform = point.Item3,
                    },
                    PlaceOnHostSideValidator = point.Item4,
                };
                result.Add(p);

                if (_rule.IsRealIntersection())
                {
                    // A reversed-beam detail setting or a top-by-project point flips the face
                    // search directions the host returns.
                    var isReversedBeam = _rule.DetailSettings.ReverseBeam || p.TopByProject;

                    var searchingDirections = _elementHostBase.GetFaceSearchingDirections(_rule.XAxis.Location, isReversedBeam).ToList();
                    p.DefaultSearchingDirections = new List<Tuple<XYZ, double>>();

                    foreach (var searchingDirection in searchingDirections)
                    {
                        // For each search direction, the search distance reaches the farther end
                        // of Item6 as seen from the point. Signed distances of -0.5 and 1.2 give
                        // 1.2. If both are negative or zero, the distance becomes 0.
                        var dir = point.Item6.Direction.PickVector(searchingDirection);

                        var dist1 = p.LayoutLocation.GetDistanceInVerctorWithSign(point.Item6.GetEndPoint(0), dir);
                        var dist2 = p.LayoutLocation.GetDistanceInVerctorWithSign(point.Item6.GetEndPoint(1), dir);

                        var maxDist = new[] { dist1, dist2 }.GetMax();

                        if (maxDist.IsLessOrEqual(0))
                        {
                            maxDist = 0;
                        }

                        p.DefaultSearchingDirections.Add(new Tuple<XYZ, double>(dir, maxDist));
                    }
                }

            }

            // Point-based intersection types and IntersectionsOnPlane keep exactly one insertion
            // per intersection. Other types copy each insertion across the array with the X-axis
            // side offset. They then keep copies that still lie on the connected element when
            // checked along the host's connection-direction face vector.
            var connectionExtensionPoints =
                BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop.ConnectionTypeExtensions.IsConnectedByIntersectionPointBased(_connectionSettings.ConnectionType) || _connectionSettings.ConnectionType == ConnectionType.IntersectionsOnPlane?
                result : GetArrayedPoints(result, lengthLine, arrayLine, _layoutSettings.SideOffset).Where(p => p.ConnectToElement.IsOnConnectionElement(p.LayoutLocation, _elementHostBase.GetFaceSearchingDirection(_connectionSettings.ConnectionDirection), _connectionSettings, _elementHostBase.LengthCurve?.Direction));

            return connectionExtensionPoints;
        }

        /// <summary>
        /// Iterator, so the search runs only when the result is enumerated. Every point connects to
        /// the first parallel element found, with its Item5 transform. No parallel element gives no
        /// points.
        /// </summary>
        private IEnumerable<PointDetailInsertion> ArrayLayoutPointsWhereHasParallelConnected(Line layoutLine, Line arrayLine)
        {
            var connectionData = _intersectionsFinder.FindParallelBelowOrAbove();

            if (connectionData.Any())
            {
                foreach (var layoutPoint in ArrayLayoutPoints(layoutLine, arrayLine))
                {
                    layoutPoint.ConnectToElement = new ConnectionToElement(connectionData.First().Item1, ElementConnectionType.ByHost)
                    { 
                        Transform = connectionData.First().Item5,
                    };
                    yield return layoutPoint;
                }
            }
        }

        /// <summary>
        /// Keeps layout points on a face line whose search ray is clear. A point must first lie on
        /// some face, then its segment along the search vector must not cross those faces. Above,
        /// Middle and Below check only host faces, Start and End check only neighbouring elements'
        /// faces, and other directions combine both checks.
        /// </summary>
        IEnumerable<PointDetailInsertion> GetPointsOnFace(Line lineOnFace, ConnectionDirection connectionDirection, Location searchingDirection)
        {
            var detailLayouts = LayoutPoints(lineOnFace);

            var faces = _elementHostBase.AllFaces;

            // Search length comes from the connection settings' maximal searching distance; the
            // vector is the host's face direction scaled by it.
            var searchingVector = _elementHostBase.GetFaceSearchingDirection(connectionDirection, searchingDirection) * _rule.ConnTypeSettings.MaximalSearchingDistance;

            var pointsWithoutSpecifiedSearchingDirection = GetPointsOnFaces(faces, detailLayouts.Select(di => di.LayoutLocation)).ToList();

            var pointsOnOwnFace = GetPointsOnFaces(faces, pointsWithoutSpecifiedSearchingDirection, searchingVector).ToList();


            switch (connectionDirection)
            {
                case ConnectionDirection.Above:
                case ConnectionDirection.Middle:
                case ConnectionDirection.Below:
                    // Results are matched back to insertions by comparing each surviving point
                    // with == against their layout locations.
                    return detailLayouts.Where(di => pointsOnOwnFace.Any(p => p == di.LayoutLocation));
            }

            if (connectionDirection == ConnectionDirection.FaceDefined)
            {
                // FaceDefined searches for neighbours in the opposite direction from the one used
                // for the host's own faces.
                searchingVector = -searchingVector;
            }

            var otherElements = _elementHostBase.GetElementsInBoundingBox();

            var otherFaces = FaceUtils.GetFacesAndTransformAll(otherElements);

            var pointsOnOtherFace = GetPointsOnFaces(otherFaces, pointsWithoutSpecifiedSearchingDirection).ToList();

            pointsOnOtherFace = GetPointsOnFaces(otherFaces, pointsOnOtherFace, searchingVector).ToList();

            switch (connectionDirection)
            {
                case ConnectionDirection.Start:
                case ConnectionDirection.End:
                    return detailLayouts.Where(di => pointsOnOtherFace.Any(p => p == di.LayoutLocation));
            }

            var pointsOnOwnOtherFace = new List<XYZ>();
            pointsOnOwnOtherFace.AddRange(pointsOnOwnFace);
            pointsOnOwnOtherFace.AddRange(pointsOnOtherFace);

            // When no point passes the neighbour test, the host-face result alone decides.
            if (pointsOnOtherFace.Count == 0)
            {
                return detailLayouts.Where(di => pointsOnOwnOtherFace.Any(p => p == di.LayoutLocation));
            }
            else
            {
                // Otherwise a point counted in both lists appears twice, so keeping groups larger
                // than one selects points clear of both the host and its neighbours.
                pointsOnOwnOtherFace = pointsOnOwnOtherFace.GroupBy(p=>p)
                    .Where(p => p.Count() > 1)
                    .SelectMany(p=>p).ToList();

                return detailLayouts.Where(di => pointsOnOwnOtherFace.Any(p => p == di.LayoutLocation));
            }
        }

        private IEnumerable<XYZ> GetPointsOnFaces(Element element, IEnumerable<XYZ> points)
        {
            var faces = FaceUtils.GetFacesAndTransformAll(element, true);

            return GetPointsOnFaces(faces, points);
        }

        /// <summary>
        /// Keeps points that FaceUtils reports as lying on at least one of the faces, in input
        /// order; an empty face set gives an empty result.
        /// </summary>
        private IEnumerable<XYZ> GetPointsOnFaces(IEnumerable<FaceAndTransfom> faces, IEnumerable<XYZ> points)
        {
            var pointsInFace = new List<XYZ>();
            if (faces.Count() == 0)
                return pointsInFace;

            foreach (var point in points)
            {
                if (FaceUtils.GetFacesOnPoint(faces.ToList(), point).Count > 0)
                {
                    pointsInFace.Add(point);
                }
            }

            return pointsInFace;
        }

        /// <summary>
        /// Returns the points whose search segment hits none of the faces. The segment starts 0.01
        /// along the vector, so the face the point sits on is not counted as a hit.
        /// </summary>
        private IEnumerable<XYZ> GetPointsOnFaces(IEnumerable<FaceAndTransfom> faces, IEnumerable<XYZ> points, XYZ searchingVector)
        {
            var pointsNotOnFace = new List<XYZ>();

            foreach (var point in points)
            {
                var testLine = Line.CreateBound(point + searchingVector.Normalize() * 0.01, point + searchingVector);
                if (!IsIntersectingFaces(faces, testLine))
                {
                    pointsNotOnFace.Add(point);
                }
            }

            return pointsNotOnFace;
        }

        /// <summary>
        /// For each face, projects the line onto a plane through the face origin with the given
        /// direction as normal. Faces where PointSideOfPlane reports 1 for the line's centre are
        /// skipped. If the projection lies within the face, it is yielded once for every face in
        /// the list that reports intersection points with it, so the same line can appear several
        /// times.
        /// </summary>
        private IEnumerable<Line> GetLinesOnAboveFaces(List<FaceAndTransfom> faces, Line line, XYZ direction)
        {
            var lineCenter = line.GetCenter();

            foreach (var face in faces)
            {
                var plane = PlaneUtils.NewPlane(direction, face.GetOrigin());

                var projectedLine = ProjectionUtils.LineProjectationOnPlane(plane, line);

                if (PlaneUtils.PointSideOfPlane(plane, lineCenter) == 1)
                {
                    continue;
                }

                var comparison = face.Intersect(projectedLine);

                if (comparison == SetComparisonResult.Subset)
                {
                    foreach (var tempFace in faces)
                    {
                        var intersectionPoints = tempFace.GetIntersections(projectedLine);

                        if (intersectionPoints != null && intersectionPoints.Count > 0)
                        {
                            yield return projectedLine;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A line counts as crossing only if some face reports an overlap that is neither Disjoint
        /// nor Subset; a line lying inside a face does not count.
        /// </summary>
        private bool IsIntersectingFaces(IEnumerable<FaceAndTransfom> faces, Line line)
        {
            SetComparisonResult comparison;

            foreach (var face in faces)
            {
                comparison = face.Intersect(line);

                if (comparison != SetComparisonResult.Disjoint && comparison != SetComparisonResult.Subset)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Connection ends are requested only when the X axis asks for ConnectionEnds, or a
        /// horizontal connection type has an end direction. Otherwise null is returned, and the
        /// caller turns that into no points.
        /// </summary>
        private IEnumerable<EndConnectionData> GetConnectionEndLayouts(XAxisSettings layoutSettings, ConnTypeSettings connectionSettings)
        {
            IEnumerable<EndConnectionData> endLayouts = null;

            if (layoutSettings.LayoutDirection == LayoutDirection.ConnectionEnds ||
                (connectionSettings.ConnectionType.IsHorizontal() && connectionSettings.ConnectionDirection.IsEndConnection()))
            {
                return _connectionFinder.GetConnectionEnds(connectionSettings.ConnectionDirection);
            }

            return endLayouts;
        }

        #endregion

        #region Fields From Old Versions
        private readonly HashSet<BuiltInCategory> _pointBasedCategories;
        #endregion
    }
}
