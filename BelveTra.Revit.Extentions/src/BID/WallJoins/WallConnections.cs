/*
 * Finds which walls are joined to a given wall and classifies each pair, using the elements Revit
 * reports at each of a location curve's two ends through get_ElementsAtJoin. A pair is end-to-end
 * when each wall lists the other at one of its ends, and T-type when only one of them does. In a
 * T-type pair the wall whose end lists the other is the connector, and the other wall is the one
 * it connects to. The Investigate methods walk the ends of a wall, skip the wall itself and any
 * pair already recorded in either order, and turn each classified pair into a WallsToConnectJoin
 * through ConnectingByEnds or ConnectingByEnds2.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using WallUtils = BelveTra.ElementUtils.WallUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    /// <summary>
    /// Has only static methods and keeps no state between calls, so all results live in the lists
    /// that callers pass in or get back.
    /// </summary>
    public class WallConnections
    {
        //*******************************************************
        public static bool IsConnecting(Wall wall0, Wall wall1)
        {
            WallConnectionType wtc;
            // The connection type is computed and then dropped; only the yes/no answer is
            // returned.
            return IsConnecting(wall0, wall1, out wtc);
        }

        //*******************************************************
        public static bool IsConnecting(Wall wall0, Wall wall1, out WallConnectionType wtc)
        {
            // The out value is set before any search so it is always assigned, but it only has
            // meaning when the method returns true.
            wtc = WallConnectionType.EndToEnd;

            // Both walls must have a LocationCurve, because the loops below call
            // get_ElementsAtJoin on these casts without a null check.
            var lc0 = wall0.Location as LocationCurve;
            var lc1 = wall1.Location as LocationCurve;

            var found0 = false;
            var found1 = false;

            // Join index 0 is the curve's start and 1 is its end. The break leaves only the inner
            // foreach, so the other end is still scanned.
            for (int i = 0; i < 2; i++)
            {
                var el = lc0.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    if (e.Id == wall1.Id)
                    {
                        found0 = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < 2; i++)
            {
                var el = lc1.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    if (e.Id == wall0.Id)
                    {
                        found1 = true;
                        break;
                    }
                }
            }

            // If wall A's end stops on the middle of wall B, A lists B at one end but B lists
            // nothing at its ends, so only found0 is true and the pair is TType.
            if (found0 && found1)
            {
                wtc = WallConnectionType.EndToEnd;
                return true;
            }
            else if (found0 || found1)
            {
                wtc = WallConnectionType.TType;
                return true;
            }
            else
                return false;

        }
        /// <summary>
        /// Records a connection for each wall joined at either end of wallInQuestion, but only when
        /// that wall's id also appears in explodeWalls. New entries are appended to the caller's
        /// list, which also serves as the record of pairs already handled.
        /// </summary>
        public static void InvestigateWallsConnections(List<WallsToConnectJoin> listWallsToConnect, Wall wallInQuestion, List<Wall> explodeWalls)
        {
            var lc0 = wallInQuestion.Location as LocationCurve;

            for (int i = 0; i < 2; i++)
            {
                var el = lc0.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    var w = e as Wall;

                    if (w != null)
                    {
                        // Walls are matched by integer id, so a joined wall counts only if the
                        // same element is in explodeWalls.
                        foreach (var ww in explodeWalls)
                            if (ww.Id.IntegerValue == w.Id.IntegerValue)
                            {
                                // A wall can show up among its own join elements, and it is never
                                // paired with itself.
                                if (wallInQuestion.Id.IntegerValue != ww.Id.IntegerValue)
                                {
                                    var alreadyExists = false;

                                    // The scan checks both orders of the pair and keeps going
                                    // after a match, so an existing entry is caught whichever wall
                                    // was first when it was stored.
                                    foreach (var b in listWallsToConnect)
                                    {
                                        if (((b.Wall0Id == wallInQuestion.Id.IntegerValue) && (b.Wall1Id == ww.Id.IntegerValue)) || ((b.Wall1Id == wallInQuestion.Id.IntegerValue) && (b.Wall0Id == ww.Id.IntegerValue)))
                                        {
                                            alreadyExists = true;
                                        }
                                    }
                                    int wall0End = 0;
                                    int wall1End = 0;

                                    WallConnectionType wtc;
                                    Wall connector;
                                    Wall connectsTo;

                                    if (!alreadyExists)
                                    {
                                        if (ConnectingByEnds(wallInQuestion, ww, out wall0End, out wall1End, out wtc, out connector, out connectsTo))
                                        {
                                            // The join point is wallInQuestion's endpoint at index
                                            // i, where the other wall was found. connectsTo is
                                            // passed before connector.
                                            listWallsToConnect.Add(new WallsToConnectJoin(wallInQuestion, ww, wall0End, wall1End, lc0.Curve.GetEndPoint(i), wtc, connectsTo, connector));
                                        }
                                    }
                                }
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Same steps as InvestigateWallsConnections, but every wall joined at either end of
        /// wallInQuestion is considered, not only those in explodeWalls.
        /// </summary>
        public static void InvestigateWallsConnections2(List<WallsToConnectJoin> listWallsToConnect, Wall wallInQuestion, List<Wall> explodeWalls)
        {
            var lc0 = wallInQuestion.Location as LocationCurve;

            for (int i = 0; i < 2; i++)
            {
                var el = lc0.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    var w = e as Wall;

                    if (w != null)
                    {
                        if (wallInQuestion.Id.IntegerValue != w.Id.IntegerValue)
                        {
                            var alreadyExists = false;

                            foreach (var b in listWallsToConnect)
                            {
                                if (((b.Wall0Id == wallInQuestion.Id.IntegerValue) && (b.Wall1Id == w.Id.IntegerValue)) || ((b.Wall1Id == wallInQuestion.Id.IntegerValue) && (b.Wall0Id == w.Id.IntegerValue)))
                                {
                                    alreadyExists = true;
                                }
                            }
                            int wall0End = 0;
                            int wall1End = 0;

                            WallConnectionType wtc;
                            Wall connector;
                            Wall connectsTo;

                            if (!alreadyExists)
                            {
                                if (ConnectingByEnds(wallInQuestion, w, out wall0End, out wall1End, out wtc, out connector, out connectsTo))
                                {
                                    listWallsToConnect.Add(new WallsToConnectJoin(wallInQuestion, w, wall0End, wall1End, lc0.Curve.GetEndPoint(i), wtc, connectsTo, connector));
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds and returns a new list of connections for the walls joined at either end of
        /// wallInQuestion. Each pair is classified by ConnectingByEnds2, which leaves the join
        /// point at XYZ.Zero.
        /// </summary>
        public static List<WallsToConnectJoin> InvestigateWallsConnections22(Wall wallInQuestion, List<Wall> allWalls)
        {
            var listWallsToConnect = new List<WallsToConnectJoin>();

            // Any exception thrown while reading joins or classifying a pair ends the search, and
            // the method returns the connections gathered up to that point.
            try
            {
                var lc0 = LocationUtils.GetLocationCurve(wallInQuestion);

                for (int i = 0; i < 2; i++)
                {
                    var el = lc0.get_ElementsAtJoin(i);

                    foreach (Element e in el)
                    {
                        var w = e as Wall;

                        if (w != null)
                        {
                            if (w.Id.IntegerValue != wallInQuestion.Id.IntegerValue)
                            {
                                if (w is Wall wallVar)
                                {
                                    // IsConnectionEqualTo decides whether a pair is a duplicate.
                                    // This stops a wall that is joined at both ends of
                                    // wallInQuestion from being added twice.
                                    var alreadyExists = listWallsToConnect.Any(x => x.IsConnectionEqualTo(wallInQuestion, wallVar));

                                    if (!alreadyExists)
                                    {
                                        WallsToConnectJoin wtcj = null;

                                        if (ConnectingByEnds2(wallInQuestion, wallVar, out wtcj))
                                        {
                                            listWallsToConnect.Add(wtcj);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return listWallsToConnect;
        }

        /// <summary>
        /// Like InvestigateWallsConnections22, but it reads the join elements at only the one end
        /// given by endType.
        /// </summary>
        public static List<WallsToConnectJoin> InvestigateWallsConnectionsOneEnd(Wall wallInQuestion, WallUtils.WallEndType endType)
        {
            var listWallsToConnect = new List<WallsToConnectJoin>();

            try
            {
                var lc0 = LocationUtils.GetLocationCurve(wallInQuestion);
                // The end type is cast straight to a join index. ConnectingByEnds2 uses the same
                // mapping in reverse, casting 0 and 1 to WallEndType.
                var el = lc0.get_ElementsAtJoin((int)endType);

                foreach (Element e in el)
                {
                    if (e is Wall connectingWall)
                    {
                        if (connectingWall.Id.IntegerValue != wallInQuestion.Id.IntegerValue)
                        {
                            var alreadyExists = listWallsToConnect.Any(x => x.IsConnectionEqualTo(wallInQuestion, connectingWall));

                            if (!alreadyExists)
                            {
                                WallsToConnectJoin wtcj = null;

                                // ConnectingByEnds2 checks both ends of both walls, so the stored
                                // end values can name ends other than the requested one.
                                if (ConnectingByEnds2(wallInQuestion, connectingWall, out wtcj))
                                {
                                    listWallsToConnect.Add(wtcj);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            return listWallsToConnect;
        }

        //*******************************************************
        public static bool ConnectingByEnds(Wall wall0, Wall wall1, out int wall0End, out int wall1End, out WallConnectionType wtc, out Wall connector, out Wall connectsTo)
        {
            connector = null;
            connectsTo = null;

            wtc = WallConnectionType.EndToEnd;
            // -1 stays in place for any wall that does not list the other at its ends. In a T-type
            // pair one of the two values is -1.
            wall0End = -1;
            wall1End = -1;

            var lc0 = wall0.Location as LocationCurve;
            var lc1 = wall1.Location as LocationCurve;

            var found0 = false;
            var found1 = false;

            // The outer loop keeps going after a match. If wall1 is listed at both ends of wall0
            // (first at 0, then at 1), wall0End ends up as 1.
            for (int i = 0; i < 2; i++)
            {
                var el = lc0.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    if (e.Id == wall1.Id)
                    {
                        wall0End = i;
                        found0 = true;
                        break;
                    }
                }
            }

            for (int i = 0; i < 2; i++)
            {
                var el = lc1.get_ElementsAtJoin(i);

                foreach (Element e in el)
                {
                    if (e.Id == wall0.Id)
                    {
                        wall1End = i;
                        found1 = true;
                        break;
                    }
                }
            }

            if (found0 && found1)
            {
                wtc = WallConnectionType.EndToEnd;
                return true;
            }
            else if (found0 || found1)
            {
                wtc = WallConnectionType.TType;

                // found0 means wall0's own end touches wall1, so wall0 is the connector and wall1
                // the wall it runs into.
                if (found0)
                {
                    connector = wall0;
                    connectsTo = wall1;
                }
                else
                {
                    connector = wall1;
                    connectsTo = wall0;
                }

                return true;
            }
            else
                return false;

        }

        //*******************************************************
        public static bool ConnectingByEnds2(Wall wall0, Wall wall1, out WallsToConnectJoin wtcj)
        {
            wtcj = null;

            // Neither marks an end that has not been found. The checks below test each end value
            // for that flag.
            var wall0End = WallUtils.WallEndType.Neither;
            var wall1End = WallUtils.WallEndType.Neither;

            for (int i = 0; i < 2; i++)
            {
                var elements = ((LocationCurve)wall0.Location).get_ElementsAtJoin(i);

                // Any stops at the first match, but there is no break across ends, so a match at
                // end 1 overwrites one found at end 0.
                if (elements.Cast<Element>().Any(e0 => e0.Id == wall1.Id))
                {
                    wall0End = (WallUtils.WallEndType)i;
                }
            }

            for (int i = 0; i < 2; i++)
            {
                var elements = ((LocationCurve)wall1.Location).get_ElementsAtJoin(i);

                if (elements.Cast<Element>().Any(e1 => e1.Id == wall0.Id))
                {
                    wall1End = (WallUtils.WallEndType)i;
                }
            }

            // When each wall lists the other, the pair is end-to-end. No connector is set, and the
            // join point is left at XYZ.Zero because no point is computed here.
            if (!wall0End.HasFlag(WallUtils.WallEndType.Neither) && !wall1End.HasFlag(WallUtils.WallEndType.Neither))
            {
                wtcj = new WallsToConnectJoin(wall0, wall1, wall0End, wall1End, XYZ.Zero, WallConnectionType.EndToEnd, null, null);

                return true;
            }
            else if (!wall0End.HasFlag(WallUtils.WallEndType.Neither) || !wall1End.HasFlag(WallUtils.WallEndType.Neither))
            {
                // The wall passed last is the one whose end lists the other, and the wall passed
                // before it is the one it meets. This follows the same argument order the callers
                // of ConnectingByEnds use.
                if (!wall0End.HasFlag(WallUtils.WallEndType.Neither))
                    wtcj = new WallsToConnectJoin(wall0, wall1, wall0End, wall1End, XYZ.Zero, WallConnectionType.TType, wall1, wall0);
                else
                    wtcj = new WallsToConnectJoin(wall0, wall1, wall0End, wall1End, XYZ.Zero, WallConnectionType.TType, wall0, wall1);

                return true;
            }
            else
                return false;
        }
    }
}
