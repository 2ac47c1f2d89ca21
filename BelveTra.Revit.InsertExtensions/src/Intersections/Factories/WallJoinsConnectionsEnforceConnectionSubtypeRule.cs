/*
 * Filters wall joins by whether each pair of walls meets with or without a gap, for X-type
 * connections whose LT join subtype filter is set. The two overloads filter the same way, one
 * finding the host end by index and the other by a point. Both rely on a plan check that projects
 * both location lines onto the XY plane, tests that one line touches the other, and then asks
 * whether wall joins are allowed at the resolved ends. A failure or a setting that does not match
 * returns the input list unchanged.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.ElementUtils;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.VM.Rules;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;
using BelveTra.Revit.InsertExtensions.Model.Base;
using BelveTra.Revit.InsertExtensions.Model.DataObjects;
using BelveTra.Revit.InsertExtensions.Model.Hosts;
using BelveTra.Geometry;

namespace BelveTra.Revit.InsertExtensions.Intersections.Factories
{
    public class WallJoinsConnectionsEnforceConnectionSubtypeRule
    {
        private readonly ElementHost _host;
        private readonly ConnectionDirection _connection;


        public WallJoinsConnectionsEnforceConnectionSubtypeRule(ElementHost host, ConnectionDirection connection)
        {
            _host = host;
            _connection = connection;
        }


        public List<EndConnectionData> EnsureWallJoinsConnectionSubtype(
            List<EndConnectionData> joins,
            ConnTypeSettings connTypeSettings)
        {
            try
            {
                var joinsConnectionSubtype = connTypeSettings.LtJoinsConnectionSubtypeFilter;

                // Filtering runs only when all three conditions hold and the host element is a
                // wall; otherwise the original list itself is returned, not a copy.
                if (connTypeSettings.ConnectionType == ConnectionType.XTypeConnection &&
                    joinsConnectionSubtype != LTJoinsConnectionSubtype.None &&
                    _connection.IsLTOrLTButtConnection())
                    if (_host.Element is Wall hostWall)
                    {
                        var filteredJoins = new List<EndConnectionData>();
                        // Joins whose connected element is not a wall are dropped; NoGap keeps the
                        // joins that meet with no gap, and Gap keeps the rest.
                        foreach (var join in joins)
                            if (CollectorUtils.GetElement(_host.Element.Document, join.ConnectToElementId) is Wall connectedWall)
                            {
                                if (IsWallsJoinedWithNoGap(hostWall, connectedWall, join.ConnectedEndIndex))
                                {
                                    if (joinsConnectionSubtype == LTJoinsConnectionSubtype.NoGap)
                                        filteredJoins.Add(join);
                                }
                                else if (joinsConnectionSubtype == LTJoinsConnectionSubtype.Gap)
                                {
                                    filteredJoins.Add(join);
                                }
                            }

                        // If an exception occurs inside the loop, the catch throws away the
                        // partial result and the unfiltered list is returned.
                        return filteredJoins;
                    }
            }
            catch
            {
                // ignored
            }

            return joins;
        }


        /// <summary>
        /// Same filter as the index overload, but the host end is found from the join's point
        /// instead of an end index.
        /// </summary>
        public List<ConnectionData> EnsureWallJoinsConnectionSubtype(
            List<ConnectionData> joins,
            ConnTypeSettings connTypeSettings)
        {
            try
            {
                var joinsConnectionSubtype = connTypeSettings.LtJoinsConnectionSubtypeFilter;

                if (connTypeSettings.ConnectionType == ConnectionType.XTypeConnection &&
                    joinsConnectionSubtype != LTJoinsConnectionSubtype.None &&
                    _connection.IsLTOrLTButtConnection())
                    if (_host.Element is Wall hostWall)
                    {
                        var filteredJoins = new List<ConnectionData>();
                        foreach (var join in joins)
                            if (CollectorUtils.GetElement(_host.Element.Document, join.ConnectToElementId) is Wall connectedWall)
                            {
                                if (IsWallsJoinedWithNoGap(hostWall, connectedWall, join.Point))
                                {
                                    if (joinsConnectionSubtype == LTJoinsConnectionSubtype.NoGap)
                                        filteredJoins.Add(join);
                                }
                                else if (joinsConnectionSubtype == LTJoinsConnectionSubtype.Gap)
                                {
                                    filteredJoins.Add(join);
                                }
                            }

                        return filteredJoins;
                    }
            }
            catch
            {
                // ignored
            }

            return joins;
        }


        private bool IsWallsJoinedWithNoGap(Wall hostWall, Wall connectedWall, int hostWallConnectedEnd)
        {
            try
            {
                // The index selects an end of the host's location line, and that point goes to the
                // point overload; any failure gives false, which the callers treat as a gap.
                return IsWallsJoinedWithNoGap(hostWall, connectedWall, _host.GetLocationLine().GetEndPoint(hostWallConnectedEnd));
            }
            catch
            {
                // ignored
            }

            return false;
        }


        private bool IsWallsJoinedWithNoGap(Wall hostWall, Wall connectedWall, XYZ connectionPoint)
        {
            try
            {
                // Both location lines are projected onto the horizontal plane through the origin,
                // so the touch tests ignore differences in elevation.
                var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
                var hostWallLocationCurve = ProjectionUtils.CurveProjectionOnPlane(_host.GetLocationLine(), plane);
                var connectedWallLocationCurve =
                    ProjectionUtils.CurveProjectionOnPlane(ConnectionFinderByRule.GetElementLocationLine(connectedWall), plane);
                // The host end nearest the connection point decides which end the join is at; for
                // example, a point near end point 1 of the host line gives index 1.
                var hostWallConnectedEnd = PointUtils.GetCurveEndIndexCloserToPoint(hostWallLocationCurve, connectionPoint);

                // By default the connected wall must end on the host line; for butt connections
                // this test is replaced, so the host must end on the connected line instead.
                var wallsConnected = CurveUtils.IsPointOnCurve(hostWallLocationCurve, connectedWallLocationCurve.GetEndPoint(0)) ||
                                 CurveUtils.IsPointOnCurve(hostWallLocationCurve, connectedWallLocationCurve.GetEndPoint(1));

                if (_connection.IsButtConnection())
                    wallsConnected = CurveUtils.IsPointOnCurve(connectedWallLocationCurve, hostWallLocationCurve.GetEndPoint(0)) ||
                                 CurveUtils.IsPointOnCurve(connectedWallLocationCurve, hostWallLocationCurve.GetEndPoint(1));

                if (wallsConnected)
                {
                    // connectedWall1End always indexes wall1's end and connectedWall1EndInModel
                    // indexes wall2's end; non-butt connections treat the connected wall as wall1,
                    // and butt connections swap walls, curves and indexes together so that pairing
                    // still holds.
                    var wall1 = connectedWall;
                    var wall2 = hostWall;
                    var connectedWall1End = PointUtils.GetCurveEndIndexCloserToPoint(connectedWallLocationCurve, hostWallLocationCurve.GetEndPoint(hostWallConnectedEnd));
                    var connectedWall1EndInModel = hostWallConnectedEnd;
                    var wall1LocationCurve = connectedWallLocationCurve;
                    var wall2LocationCurve = hostWallLocationCurve;

                    if (_connection.IsButtConnection())
                    {
                        wall1 = hostWall;
                        wall2 = connectedWall;
                        connectedWall1EndInModel = connectedWall1End;
                        connectedWall1End = hostWallConnectedEnd;
                        wall1LocationCurve = hostWallLocationCurve;
                        wall2LocationCurve = connectedWallLocationCurve;
                    }

                    // End indexes were found on the projected curves, so if a projected curve
                    // points the other way from the wall's model location curve, the index is
                    // flipped (0 becomes 1, 1 becomes 0) to name the same physical end.
                    if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVectorOfCurve(wall1LocationCurve), LocationUtils.GetVectorOfElementLocationCurve(wall1)))
                        connectedWall1End = (connectedWall1End + 1) % 2;

                    if (!VectorUtils.IsVectorsEqual(VectorUtils.GetVectorOfCurve(wall2LocationCurve), LocationUtils.GetVectorOfElementLocationCurve(wall2)))
                        connectedWall1EndInModel = (connectedWall1EndInModel + 1) % 2;

                    var isCurvesConnectedWithEndPoints = CurveUtils.IsCurvesConnectedWithEndPoints(hostWallLocationCurve, connectedWallLocationCurve);

                    // When the curves do not meet end to end, only wall1's end is checked; when
                    // they do, both walls must allow joins at their ends.
                    if (!isCurvesConnectedWithEndPoints)
                        return WallUtils.IsWallJoinAllowedAtEnd(wall1, connectedWall1End);

                    return WallUtils.IsWallJoinAllowedAtEnd(wall1, connectedWall1End) &&
                           WallUtils.IsWallJoinAllowedAtEnd(wall2, connectedWall1EndInModel);
                }
            }
            catch
            {
                // ignored
            }

            // Walls that do not touch in plan, or any exception, count as not joined without a
            // gap.
            return false;
        }
    }
}
