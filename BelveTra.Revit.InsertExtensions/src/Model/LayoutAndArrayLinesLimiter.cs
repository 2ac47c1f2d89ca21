/*
 * Trims a detail's layout and array lines to the extent of elements connected to the host. Each
 * connection's element id is looked up in the document and wrapped in an ElementHost. The lines
 * are then projected onto that element's dimension line. The batch methods build one
 * ConnectionDataAndLines per connection and share the original array line. The height-zone methods
 * also overwrite ConnectionData.Point, so they change the connection objects they are given: the
 * layout method sets the point, and the array method reprojects whatever point the connection
 * already holds.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Intersections;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.InsertExtensions.Model
{
    public class LayoutAndArrayLinesLimiter
    {
        private readonly Document _doc;
        /// <summary>
        /// The rule's X-axis layout direction decides whether width-zone lines keep their direction
        /// for framing-to-column connections.
        /// </summary>
        private SDRule _rule;

        public LayoutAndArrayLinesLimiter(Document doc, SDRule rule)
        {
            _rule = rule;
            _doc = doc;
        }

        /// <summary>
        /// Keeps a connection only when its limited layout line is not null. When the connected
        /// element or its dimension line cannot be found, the original layout line is kept rather
        /// than dropped.
        /// </summary>
        public List<ConnectionDataAndLines> LimitLayoutToConnectedHeightZone(IEnumerable<ConnectionData> connections, LayoutAndArrayLines lines)
        {
            var resConnections = new List<ConnectionDataAndLines>();
            foreach (var connection in connections)
            {
                var newLayoutLine = LimitLayoutLineToConnectedHeightZone(lines.LayoutLine, connection);
                if(newLayoutLine != null)
                resConnections.Add(new ConnectionDataAndLines() { Connection = connection, Lines = new LayoutAndArrayLines(newLayoutLine, lines.ArrayLine) });
            }
            return resConnections;
        }

        /// <summary>
        /// Same filtering as the height-zone batch, but with the width-zone limit and without
        /// changing connection points.
        /// </summary>
        public List<ConnectionDataAndLines> LimitLayoutToConnectedWidthZone(IEnumerable<ConnectionData> connections, LayoutAndArrayLines lines)
        {
            var resConnections = new List<ConnectionDataAndLines>();
            foreach (var connection in connections)
            {
                var newLayoutLine = LimitLayoutLineToConnectedWidthZone(lines.LayoutLine, connection);
                if(newLayoutLine!=null)
                   resConnections.Add(new ConnectionDataAndLines() { Connection = connection, Lines = new LayoutAndArrayLines(newLayoutLine, lines.ArrayLine) });
            }
            return resConnections;
        }

        private Line LimitLayoutLineToConnectedWidthZone(Line layoutLine, ConnectionData connection)
        {
            var resultLayout = layoutLine;
            var otherElementHost = GetElementHost(connection);
            if (otherElementHost != null)
            {
                Line lengthDimensionLine = GetOtherElementDimensionLine(layoutLine, otherElementHost);
                if (lengthDimensionLine != null)
                {
                    // The layout line is clipped to the overlap with the connected element's
                    // dimension line, then made to run along the original layout direction again.
                    resultLayout = ProjectionUtils.LineProjectationOnLine(lengthDimensionLine, layoutLine);
                    if (resultLayout != null)
                    {
                        resultLayout = LineUtils.MakeLineGoDirection(resultLayout, layoutLine.Direction);

                        // Framing-to-column lined connections with an X-axis layout direction set
                        // by the rule keep the original direction. All other connections at end
                        // index 0 are reversed.
                        var beamAndRule = connection.ConnectionType == ConnectionDirection.StructuralFramingToStructuralColumnLined
                            && _rule.XAxis.LayoutDirection != LayoutDirection.None;

                        if (connection.ConnectedEndIndex == 0 && !beamAndRule)
                            resultLayout = LineUtils.ReverseLine(resultLayout);
                    }
                }
            }
            return resultLayout;
        }
        private static Line GetOtherElementDimensionLine(Line layoutLine, ElementHost otherElementHost)
        {
            // The host's own dimension line along the layout direction is preferred. The fallback
            // below builds one only when it returns null.
            var newLayoutLine = otherElementHost.GetDimensionLine(layoutLine.Direction);
            if (newLayoutLine == null)
            {
                try
                {
                    var mainLine = ConnectionFinderByRule.GetMainElementLocationLineForConnectionAnalysis(otherElementHost);
                    var mainLineDirection = mainLine.Direction;
                    // The curve along the element's run is excluded: the height curve for columns,
                    // the length curve for others.
                    var elementLineToRemove = otherElementHost.LengthCurve;
                    if (otherElementHost is StrColumnHost)
                        elementLineToRemove = otherElementHost.HeightCurve;
                       
                    // From the remaining width and height curves, the one most parallel to the
                    // layout is chosen. With a layout along X, a width curve along X (|dot| 1)
                    // beats a height curve along Z (|dot| 0).
                    var dimensionData = new[] {
                                    new { Curve = otherElementHost.WidthCurve, DotProduct = Math.Abs(layoutLine.Direction.DotProduct(otherElementHost.WidthCurve.Direction)) },
                                    new { Curve = otherElementHost.HeightCurve, DotProduct = Math.Abs(layoutLine.Direction.DotProduct(otherElementHost.HeightCurve.Direction)) }
                                }.Where(x => !CurveUtils.IsCurvesEqualAnyDirection(x.Curve, elementLineToRemove)).OrderBy(x => x.DotProduct).LastOrDefault();

                    if (dimensionData != null)
                    {
                        // The plane holds the layout line and the chosen curve's midpoint. Both
                        // ends of that curve are carried along the main line direction onto it,
                        // and the new line runs between their crossings with the projected layout
                        // line.
                        var plane = Plane.CreateByThreePoints(layoutLine.GetEndPoint(0), layoutLine.GetEndPoint(1), dimensionData.Curve.GetMiddlePointOfCurve());
                        
                        var layoutOnPlane = ProjectionUtils.CurveProjectionOnPlane(layoutLine, plane);                                   
                        var dim0OnPlane = ProjectionUtils.CurveProjectionOnPlane(LineUtils.NewLineUnbound(dimensionData.Curve.GetEndPoint(0), mainLineDirection), plane);
                        var dim1OnPlane = ProjectionUtils.CurveProjectionOnPlane(LineUtils.NewLineUnbound(dimensionData.Curve.GetEndPoint(1), mainLineDirection), plane);
                                               
                        newLayoutLine = LineUtils.NewLineBound(layoutOnPlane.GetCurvesIntersectionPoint(dim0OnPlane), layoutOnPlane.GetCurvesIntersectionPoint(dim1OnPlane));
                    }
                }
                catch
                {

                }
            }

            return newLayoutLine;
        }

        /// <summary>
        /// Besides clipping, this moves connection.Point to the clipped line's midpoint, projected
        /// into the plane through the connected element's centre that is normal to the layout
        /// direction.
        /// </summary>
        public Line LimitLayoutLineToConnectedHeightZone(Line layoutLine, ConnectionData connection)
        {
            var resultLayout = layoutLine;
            var otherElementHost = GetElementHost(connection);
            if (otherElementHost != null)
            {
                Line otherElHostDimensionLine = GetOtherElementDimensionLine(layoutLine, otherElementHost);
                if (otherElHostDimensionLine != null)
                {
                    resultLayout = ProjectionUtils.LineProjectationOnLine(otherElHostDimensionLine, layoutLine);

                    if (resultLayout != null)
                    {
                        var connectionCenterPoint = resultLayout.GetMiddlePointOfCurve();
                        var projected = ProjectionUtils.PointProjectionOnPlane(Plane.CreateByNormalAndOrigin(layoutLine.Direction, otherElementHost.Center), connectionCenterPoint);
                        connection.Point = projected;
                    }
                }
            }
            return resultLayout;
        }
        /// <summary>
        /// Clips the array line the same way. connection.Point, for example as set by
        /// LimitLayoutLineToConnectedHeightZone, is projected into the plane normal to the array
        /// line through the clipped line's midpoint. This keeps the layout-derived position and
        /// only moves the point along the array direction.
        /// </summary>
        public Line LimitArrayLineToConnectedHeightZone(Line arrayLine, ConnectionData connection)
        {
            var newArrayLine = arrayLine;
            var otherElementHost = GetElementHost(connection);
            if (otherElementHost != null)
            {
                Line otherElHostDimensionLine = GetOtherElementDimensionLine(arrayLine, otherElementHost);
                if (otherElHostDimensionLine != null)
                {
                    newArrayLine = ProjectionUtils.LineProjectationOnLine(otherElHostDimensionLine, arrayLine);

                    if (newArrayLine != null)
                    {
                        var newArrayLineCenterPoint = newArrayLine.GetMiddlePointOfCurve();
                        var projected = ProjectionUtils.PointProjectionOnPlane(Plane.CreateByNormalAndOrigin(arrayLine.Direction, newArrayLineCenterPoint), connection.Point);
                        connection.Point = projected;
                    }
                }
            }
            return newArrayLine;
        }
        /// <summary>
        /// The line is reversed when VectorUtils.IsVectorPointingToSide reports its direction on
        /// the side of the intersection-to-connected-element vector. Otherwise it is returned as
        /// is.
        /// </summary>
        public Line ReverseArrayLineToBeFromConnectedElement(Line arrayLine, ConnectionData connection)
        {
            if (VectorUtils.IsVectorPointingToSide(arrayLine.Direction, connection.DirectionFromIntersectionToConnectedElementByMainElementVectors))
                return LineUtils.ReverseLine(arrayLine);
            return arrayLine;
        }

        /// <summary>
        /// Returns null when the id does not resolve to an element in this document, and the
        /// callers then leave lines unchanged.
        /// </summary>
        private ElementHost GetElementHost(ConnectionData connection)
        {
            var otherElementId = connection.ConnectToElementId;
            var otherElement = _doc.GetElement(new ElementId(otherElementId));
            return otherElement != null ? ElementHost.GetObjectHost(otherElement) : null;
        }
    }
}
