/*
 * Keeps, per wall, the stored state of each of its ends, keyed by end type, and uses it to undo or
 * redo the shortening or lengthening that separates a wall end from the walls joined to it.
 * Reverse and LengthenOrShorthenAlreadyDisjoined first rebuild the original joined geometry
 * through ResoreToOriginalState. They then reapply the opposite change through WallJoinsManager in
 * a new transaction. Gap changes measure the present gap from the wall end to the nearer side face
 * of the joined wall, then shorten or lengthen the wall by the difference. Joined walls' own
 * records are read and written back through WallJoinsPersistance, so the stored data of both walls
 * stays in step. Reverse, LengthenOrShorthenAlreadyDisjoined and ResoreToOriginalState open their
 * own transactions, so they must be called while no other transaction is open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.Extentions.Common;
using BelveTra.Revit.Extentions.BID.WallJoins;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using System;
using BelveTra.Common.Extensions;
using Autodesk.Revit.UI;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    public class WallEnds
    {
        public double Ver = 1.0;
        public Curve Lc;
        public ElementId Id;
        /// <summary>
        /// Stored state per end, keyed by end type; null until the first AddWallEndInformation
        /// call, which is why Reverse, LengthenOrShorthenAlreadyDisjoined and the gap methods check
        /// it for null and for the key before use.
        /// </summary>
        public SerializableDictionary<WallEndType, WallEndInformation> wallEnds;

        /// <summary>
        /// Creates an empty record with no wall id, curve or end data; the public fields are filled
        /// afterwards.
        /// </summary>
        public WallEnds()
        {
        }

        /// <summary>
        /// Captures the wall's id and its current location curve; the end data stays null until
        /// entries are added.
        /// </summary>
        public WallEnds(Wall wall)
        {
            Id = wall.Id;
            Lc = wall.GetLocationCurveCurve();
        }

        public void SetLocationCurve(Curve locationCurve)
        {
            Lc = locationCurve;
        }

        /// <summary>
        /// Stores the entry under its own end type, creating the dictionary on first use; an
        /// existing entry for that end type is replaced, so each end keeps at most one entry.
        /// </summary>
        internal void AddWallEndInformation(WallEndInformation wei)
        {
            if (wallEnds == null)
            {
                wallEnds = new SerializableDictionary<WallEndType, WallEndInformation>();
            }
            if (wallEnds.ContainsKey(wei.EndType))
            {
                wallEnds[wei.EndType] = wei;
            }
            else
            {
                wallEnds[wei.EndType] = wei;
            }
        }

        /// <summary>
        /// Switches a disjoined end to the opposite state: a shortened end is lengthened and a
        /// lengthened end is shortened, with a gap of 0 passed to WallJoinsManager. Ends with no
        /// entry are ignored.
        /// </summary>
        public void Reverse(WallEndType endType, UIApplication uiApp, bool useTypeConfig = false)
        {
            if (wallEnds != null && wallEnds.ContainsKey(endType) && wallEnds[endType] != null)
            {
                // When both this end and the connecting wall were shortened, the original geometry
                // cannot be rebuilt, so nothing is changed.
                if (wallEnds[endType].IsShorthenedAndConnectingShorthenedToo(uiApp.ActiveUIDocument.Document))
                {
                    return; //Shortened and connecting wall shortened too - cannot restore
                }

                Wall wall = Id.GetWall(uiApp.ActiveUIDocument.Document);

                // The original joined geometry is rebuilt and committed first, and the new change
                // is then computed from that state in its own transaction.
                ResoreToOriginalState(endType, uiApp, wall);

                //Step 2 - Now, shorten the wall, disjoin walls and shorten/lengthen connecting walls
                Document doc = uiApp.ActiveUIDocument.Document;
                Transaction t = new Transaction(doc, "aa");
                t.Start();
                WallJoinsManager wallJoinsManager = new WallJoinsManager(uiApp);
                // Only one branch runs; an end flagged neither shortened nor lengthened is left in
                // its restored state.
                if (wallEnds[endType].Shortened)
                {
                    wallJoinsManager.DisallowWallJoinsToOneEnd(wall, 0, WallShorteningType.LenthenOneEnd, endType, false, true);
                }
                else if (wallEnds[endType].Lengthened)
                {
                    wallJoinsManager.DisallowWallJoinsToOneEnd(wall, 0, WallShorteningType.ShorthenOneEnd, endType, false, true);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Rebuilds the joined state of one end in six committed transactions, each step working on
        /// the model as the previous commit left it.
        /// </summary>
        public void ResoreToOriginalState(WallEndType endType, UIApplication uiApp, Wall wall)
        {
            Document doc = uiApp.ActiveUIDocument.Document;
            Transaction t = new Transaction(doc, "aa");

            t.Start();
            // Step 1: put the stored original end points back on this wall and on its joined
            // walls, without allowing joins yet.
            RestoreOriginalJoinedStateNoAllow(endType, uiApp);
            t.Commit();

            t.Start();
            // Step 2 allows joining at this wall's end, then step 3 does the same at each joined
            // wall's recorded end.
            wall.AllowWallJoinAtEnd(endType);
            t.Commit();

            t.Start();
            AllowJoining(endType, uiApp);
            t.Commit();

            t.Start();
            // Steps 4 and 5: after a regenerate, joining at this end is turned off and then on
            // again.
            uiApp.ActiveUIDocument.Document.Regenerate();
            wall.DisallowWallJoinAtEnd(endType);
            t.Commit();

            t.Start();
            wall.AllowWallJoinAtEnd(endType);
            t.Commit();

            t.Start();
            try
            {
                // Step 6: move the wall by a small fraction of its curve vector; a failed move is
                // ignored and the transaction still commits.
                wall.Location.Move(Geometry.VectorUtils.GetVectorOfCurve(wall.GetLocationCurveCurve()) * 0.0001);
            }
            catch
            {
                //possible lock (when panels of curtainwall)
            }
            t.Commit();

        }

        /// <summary>
        /// Writes the stored original end points back to this wall's end and to the recorded end of
        /// every joined wall that still exists and has a stored record. Any exception is swallowed,
        /// so a failure part way leaves the remaining walls unrestored and gives the caller no
        /// signal.
        /// </summary>
        private void RestoreOriginalJoinedStateNoAllow(WallEndType endType, UIApplication uiApp)
        {
            try
            {
                //Reparation of stored original endpoints, if walls were 3D intersected (disjoined) during joining
                TryToFixStoredOriginalEndPointsByIntersecting(endType, uiApp);

                //Restore orginal wall with orginal end points
                wallEnds[endType].RestoreOriginal(Id, uiApp, endType);

                //try to restore original state also to all joined walls to this one
                foreach (IdWallEndType idWallEndType in wallEnds[endType].JoinsTo)
                {
                    Wall wall = idWallEndType.GetWall(uiApp.ActiveUIDocument.Document);
                    if (wall != null)
                    {
                        WallEnds we = WallJoinsPersistance.GetWallJoinInformation(wall);
                        if (we != null)
                        {
                            // Each joined wall's record is loaded fresh from storage and restored
                            // at the end that wall recorded, not at this wall's end type.
                            we.wallEnds[idWallEndType.EndType].RestoreOriginal(we.Id, uiApp, idWallEndType.EndType);
                        }

                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Replaces the stored original point of this end, and of the joined wall's matching end,
        /// with the intersection of the two walls' infinite location lines. It runs only when
        /// exactly one wall is joined and both walls are straight; otherwise, or on any exception,
        /// the stored points stay as they are.
        /// </summary>
        private void TryToFixStoredOriginalEndPointsByIntersecting(WallEndType endType, UIApplication uiApp)
        {
            try
            {
                if (wallEnds[endType].JoinsTo.Count == 1)
                {
                    Wall wall = Id.GetWall(uiApp.ActiveUIDocument.Document);
                    if (wall != null)
                    {
                        IdWallEndType idWallEndType = wallEnds[endType].JoinsTo[0];
                        Wall wall1 = idWallEndType.GetWall(uiApp.ActiveUIDocument.Document);
                        if (wall1 != null)
                        {
                            LocationCurve lc0 = wall.GetLocationCurve();
                            LocationCurve lc1 = wall1.GetLocationCurve();
                            if (lc0.Curve is Line && lc1.Curve is Line)
                            {
                                // The clones are made unbound so the walls' own curves stay
                                // unchanged and an intersection beyond either wall's ends is still
                                // found.
                                Curve curve0 = wall.GetLocationCurveCurve().Clone();
                                curve0.MakeUnbound();
                                Curve curve1 = wall1.GetLocationCurveCurve().Clone();
                                curve1.MakeUnbound();
                                XYZ intersection = CurveExtensions.GetIntersectionPoint(curve0, curve1);
                                if (intersection != null)
                                {
                                    // This record is changed only in memory here, while the joined
                                    // wall's record is written back to its storage at once.
                                    wallEnds[endType].SetOrgPoint(intersection);
                                    WallEnds w0 = WallJoinsPersistance.GetWallJoinInformation(wall1);
                                    if(w0 != null)
                                    {
                                        w0.wallEnds[idWallEndType.EndType].SetOrgPoint(intersection);
                                        WallJoinsPersistance.SetWallJoinInformation(wall1, w0);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Allows joins at the recorded end of each joined wall that still exists; this changes the
        /// model, so it must run inside an open transaction.
        /// </summary>
        private void AllowJoining(WallEndType endType, UIApplication uiApp)
        {
            foreach (IdWallEndType idWallEndType in wallEnds[endType].JoinsTo)
            {
                Wall wall = idWallEndType.GetWall(uiApp.ActiveUIDocument.Document);
                if (wall != null)
                {
                    wall.AllowWallJoinAtEnd(idWallEndType.EndType);
                }
            }
        }

        /// <summary>
        /// Rebuilds the original joined state of one end, then reapplies the opposite change using
        /// the end's stored gap distance. A shortened end is lengthened when lengthening is asked,
        /// and a lengthened end is shortened when shortening is asked.
        /// </summary>
        internal void LengthenOrShorthenAlreadyDisjoined(double gapDistanceInFeet, WallShorteningType shorteningType, WallEndType endType, UIApplication uiApp)
        {
            if (wallEnds != null && wallEnds.ContainsKey(endType) && wallEnds[endType] != null)
            {
                if (wallEnds[endType].IsShorthenedAndConnectingShorthenedToo(uiApp.ActiveUIDocument.Document) && shorteningType == WallShorteningType.ShorthenOneEnd)
                {
                    return; //Shortened and connecting wall shortened too - cannot shorthen
                }
                // A request for the state the end is already in does nothing, so no restore and no
                // transaction take place.
                if (wallEnds[endType].Shortened && shorteningType == WallShorteningType.ShorthenOneEnd || (wallEnds[endType].Lengthened && shorteningType == WallShorteningType.LenthenOneEnd))
                {
                    return; //Already shortened and same shortening required
                }

                Wall wall = Id.GetWall(uiApp.ActiveUIDocument.Document);

                ResoreToOriginalState(endType, uiApp, wall);

                //Step 2 - Now, shorten the wall, disjoin walls and shorten/lengthen connecting walls
                Document doc = uiApp.ActiveUIDocument.Document;
                Transaction t = new Transaction(doc, "aa");
                t.Start();
                WallJoinsManager wallJoinsManager = new WallJoinsManager(uiApp);
                // An end flagged neither shortened nor lengthened passes the checks above, gets
                // restored, and the transaction then commits with no further change.
                if(wallEnds[endType].Shortened && shorteningType == WallShorteningType.LenthenOneEnd)
                {
                    wallJoinsManager.DisallowWallJoinsToOneEnd(wall, wallEnds[endType].GapDistance, WallShorteningType.LenthenOneEnd, endType, false, true);
                }
                else if (wallEnds[endType].Lengthened && shorteningType == WallShorteningType.ShorthenOneEnd)
                {
                    wallJoinsManager.DisallowWallJoinsToOneEnd(wall, wallEnds[endType].GapDistance, WallShorteningType.ShorthenOneEnd, endType, false, true);
                }
                t.Commit();
            }
        }

        /// <summary>
        /// Applies the new gap to the bottom and top ends of this wall, then to the ends of the
        /// walls that join this wall's middle.
        /// </summary>
        internal void ChangeGapDistanceBothEnds(double newGapDistance, UIApplication uiApp)
        {
            this.ChangeGapDistanceOneEnd(newGapDistance, WallEndType.BottomEnd, uiApp, true);
            this.ChangeGapDistanceOneEnd(newGapDistance, WallEndType.TopEnd, uiApp, true);
            this.ChangeGapDistanceOneEndMidlle(newGapDistance, WallEndType.WallsMidlePoint, uiApp);
        }

        /// <summary>
        /// Only a shortened end is adjusted. The present gap is measured again from the model
        /// rather than taken from the stored value. The wall is shortened by the difference when
        /// the new gap is larger, or lengthened by it otherwise. Example: a measured gap of 0.5 ft
        /// and a new gap of 0.8 ft give a diff of 0.3, so the wall is shortened by 0.3; a new gap
        /// of 0.2 ft gives a diff of -0.3, so it is lengthened by 0.3.
        /// </summary>
        private void ChangeGapDistanceOneEnd(double newGapDistance, WallEndType endType, UIApplication uiApp, bool firstTime = true)
        {
            if (wallEnds != null && wallEnds.ContainsKey(endType) && wallEnds[endType] != null)
            {
                double currentGapDistance = 0;
                double diff = newGapDistance - wallEnds[endType].GapDistance;
                if (wallEnds[endType].Shortened)
                {
                    Wall wall = Id.GetWall(uiApp.ActiveUIDocument.Document);
                    currentGapDistance = this.RecalculateGapDistance(wall, endType, uiApp);
                    // -1 means the gap could not be measured, and the end is left untouched.
                    if (currentGapDistance != -1)
                    {
                        diff = newGapDistance - currentGapDistance;
                        if (wall != null)
                        {
                            XYZ newPoint = null;
                            if (diff > 0)
                            {
                                newPoint = wall.MakeWallShorter((int)endType, diff);
                            }
                            else
                            {
                                diff = Math.Abs(diff);
                                newPoint = wall.MakeWallLonger((int)endType, diff);
                            }
                            // The stored gap is updated only when the wall change returned a new
                            // end point, and only in this in-memory record.
                            if (newPoint != null)
                            {
                                wallEnds[endType].GapDistance = newGapDistance;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For the middle entry, each wall that joins this wall's middle gets its own recorded end
        /// adjusted and its record written back to storage; missing walls or records are skipped.
        /// </summary>
        private void ChangeGapDistanceOneEndMidlle(double newGapDistance, WallEndType endType, UIApplication uiApp)
        {
            if (wallEnds != null && wallEnds.ContainsKey(endType) && wallEnds[endType] != null && endType == WallEndType.WallsMidlePoint)
            {
                foreach (IdWallEndType idWallEndType in wallEnds[endType].JoinsTo)
                {
                    Wall wall = idWallEndType.GetWall(uiApp.ActiveUIDocument.Document);
                    if (wall != null)
                    {
                        WallEnds w0 = WallJoinsPersistance.GetWallJoinInformation(wall);
                        if (w0 != null)
                        {
                            w0.ChangeGapDistanceOneEnd(newGapDistance, idWallEndType.EndType, uiApp, false);
                            WallJoinsPersistance.SetWallJoinInformation(wall, w0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Measures the gap at one end against the first joined wall that exists and onto whose
        /// lengthened curve the end point projects. The gap counts only when that wall lies
        /// straight ahead of the end, that is, when the vector from the end point to the projected
        /// point matches this wall's direction in either sense. Returns -1 when this wall is not
        /// straight, when no joined wall qualifies, or on failure.
        /// </summary>
        private double RecalculateGapDistance(Wall wall, WallEndType endType, UIApplication uiApp)
        {
            XYZ endPoint = wall.GetWallEndPoint((int)endType);
            LocationCurve lc0 = wall.GetLocationCurve();
            if (endPoint != null)
            {
                foreach (IdWallEndType idWallEndType in wallEnds[endType].JoinsTo)
                {
                    Wall wall1 = idWallEndType.GetWall(uiApp.ActiveUIDocument.Document);
                    if (wall1 == null)
                    {
                        continue;
                    }
                    LocationCurve lc1 = wall1.GetLocationCurve();
                    // The joined wall's curve is lengthened so that an end point lying beyond it
                    // can still project onto it.
                    Curve newCurve = WallUtilities.LengthenCurve(lc1.Curve, uiApp.ActiveUIDocument.Document);
                    XYZ pointProjected = newCurve.GetPointProjected(endPoint);
                    if (pointProjected != null)
                    {
                        XYZ v = VectorUtils.GetVector(endPoint, pointProjected);
                        // Only a straight wall has a single direction; for other curves no gap
                        // is measured.
                        if (!(lc0.Curve is Line))
                        {
                            return -1;
                        }
                        XYZ orientation = (lc0.Curve as Line).Direction;
                        if (v.IsAlmostEqualTo(orientation) || v.IsAlmostEqualTo(orientation.Negate()))
                        {
                            return GetGapDistanceBetweenWalls(wall, wall1, endType, idWallEndType.EndType, uiApp);
                        }
                        else
                        {
                            //Second options
                            try
                            {
                                if (lc1.Curve as Line != null)
                                {
                                    // This wall's infinite line is intersected with the joined
                                    // wall's line, and the direction test is repeated toward that
                                    // intersection point.
                                    Line l0 = LineUtils.NewLineUnbound(lc0.Curve.GetEndPoint(0), VectorUtils.GetVector(lc0.Curve.GetEndPoint(0), lc0.Curve.GetEndPoint(1)));
                                    if(lc1.Curve is Line)
                                    {
                                        pointProjected = IntersectionUtils.GetLinesIntersectionPoint(l0, lc1.Curve as Line);
                                        if (pointProjected != null)
                                        {
                                            v = VectorUtils.GetVector(endPoint, pointProjected);
                                            orientation = (lc0.Curve as Line).Direction;
                                            if (v.IsAlmostEqualTo(orientation) || v.IsAlmostEqualTo(orientation.Negate()))
                                            {
                                                return GetGapDistanceBetweenWalls(wall, wall1, endType, idWallEndType.EndType, uiApp);
                                            }
                                        }
                                    }

                                }
                            }
                            catch
                            { }
                            // Neither test matched this joined wall, and no other joined wall is
                            // tried.
                            return -1; //Error
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the distance along wall0's infinite location line from its end point to the
        /// nearer of wall1's two side face planes. Example: if the line meets one face 0.3 ft from
        /// the end and the other face 0.8 ft away, 0.3 is returned.
        /// </summary>
        private double GetGapDistanceBetweenWalls(Wall wall0, Wall wall1, WallEndType wall0EndType, WallEndType wall1EndType, UIApplication uiApp)
        {
            //Wall0 - to be changed
            LocationCurve lc0 = wall0.GetLocationCurve();

            //Wall1 - wall1 is a wall, which we are orienting to
            Plane p1A = default, p1B = default;
            wall1.GetWallSideFacesPlanes(out p1A, out p1B);

            Curve unboundCurve = WallUtilities.MakeCurveUnbound(lc0.Curve, uiApp.ActiveUIDocument.Document);
            XYZ p0A = unboundCurve.Evaluate(0, false);
            // Any two points of the unbound curve define the line that is intersected with the
            // planes.
            XYZ p0B = unboundCurve.Evaluate(1, false);

            XYZ intersectionA = IntersectionUtils.LinePlaneIntersection(p1A.Normal, p1A.Origin, p0A, p0B);
            XYZ intersectionB = IntersectionUtils.LinePlaneIntersection(p1B.Normal, p1B.Origin, p0A, p0B);

            XYZ w0EndPoint = CurveUtils.GetEndPoint(lc0.Curve, (int)wall0EndType);
            double d1 = w0EndPoint.DistanceTo(intersectionA);
            double d2 = w0EndPoint.DistanceTo(intersectionB);
            if(d1 < d2)
            {
                return d1;
            }
            return d2;
        }


    }
}
