/*
 * Unjoins Revit walls at their ends and then moves the freed ends. One wall is pulled back from
 * its neighbour's faces by a gap, and the other is pushed out to meet those faces. Each change is
 * stored on the walls, so it can later be restored, reversed or given a new gap. Per-type rules
 * are read once from an XML file into _wallTypesConfig; the global gap and shortening mode come
 * from WallJoinsConfiguration.GetConfiguration. Bulk and click commands collect WallsToConnectJoin
 * pairs from WallConnections and dispatch each pair by connection type to a T-join or end-to-end
 * handler. These handlers call MakeWallShorter or MakeWallLonger and save WallEnds records through
 * WallJoinsPersistance. Methods that do not start their own Transaction change the document
 * directly, so the caller must already have one open.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Revit.UnitUtilities;
using BelveTra.ElementUtils;
using BelveTra.Geometry;

using BelveTra.Revit.Extentions.BID.WallJoins.Configuration;
using BelveTra.Revit.Extentions.BID.WallJoins.Enums;
using BelveTra.Revit.Extentions.BID.WallJoins.AutoClick;
using System.Xml.Serialization;
using BelveTra.Revit.Extentions.Common.Controls.Modify2MenuCommands;
using BelveTra.Utilities;
using WallEndType = BelveTra.ElementUtils.WallUtils.WallEndType;

namespace BelveTra.Revit.Extentions.BID.WallJoins
{
    /// <summary>
    /// One instance carries _uiApp and _selectedWalls between calls. So the end-to-end handler
    /// reads whatever selection the most recent bulk unjoin stored.
    /// </summary>
    public class WallJoinsManager
    {

        /// <summary>
        /// Set by the constructor and replaced by each bulk unjoin call. The shorten and lengthen
        /// helpers, the stored-record operations and the gap-change commands use it to reach the
        /// application and the active document.
        /// </summary>
        private UIApplication _uiApp;
        /// <summary>
        /// Assigned only in DisallowWallJoinsToSelected. ProceedEndToEndJT reads it to decide each
        /// wall's role, so that handler depends on this assignment having run first.
        /// </summary>
        private List<Wall> _selectedWalls;
        /// <summary>
        /// Never null once the constructor returns, because a failed or missing XML load is
        /// replaced by a new, empty WallTypesXmlInformation.
        /// </summary>
        private WallTypesXmlInformation _wallTypesConfig;
        private Wall _userClickedWall;
        private const short _defaultGapDistanceToUndefinedInFeets = 0;
        /// <summary>
        /// Static and writable, so changing it affects only managers constructed afterwards. The
        /// name is resolved by AppDomainUtils.ApplicationData.DeserializeXml.
        /// </summary>
        public static string wallTypesXmlFileName = "WallTypesJoinsConfiguration.xml";

        /// <summary>
        /// The per-type configuration is loaded here once. Edits to the XML file after construction
        /// are not seen by this instance.
        /// </summary>
        public WallJoinsManager(UIApplication uiApp)
        {
            _uiApp = uiApp;
            InitalizeTypeConfig();
        }

        /// <summary>
        /// Any exception while reading or deserializing the file is swallowed, and the fallback
        /// object below is used instead. That keeps IsUnjoinAllowedFromTypesConfig and the gap
        /// lookups from ever dereferencing null.
        /// </summary>
        private void InitalizeTypeConfig()
        {
            try
            {
                // The `as` cast yields null if the file holds some other type; that case falls
                // through to the fallback below.
                _wallTypesConfig = BelveTra.Utilities.AppDomainUtils.ApplicationData.DeserializeXml(typeof(WallTypesXmlInformation), wallTypesXmlFileName) as WallTypesXmlInformation;
            }
            catch
            {
            }
            if (_wallTypesConfig == null)
            {
                _wallTypesConfig = new WallTypesXmlInformation();
            }
        }



        /// <summary>
        /// Undoes earlier unjoins by restoring each recorded end of each wall from its stored
        /// WallEnds record. Walls with no record are skipped. The two ends are handled in separate
        /// try blocks, so a failure on the start end does not stop the restore of the other end.
        /// </summary>
        public void AllowWallJoinsToSelectedFormConfig(List<Wall> selectedWalls, UIApplication uiApp)
        {
            foreach (Wall w in selectedWalls)
            {
                WallEnds wals;
                wals = WallJoinsPersistance.GetWallJoinInformation(w);

                if (wals != null)
                {
                    try
                    {
                        // The dictionary lookup doubles as an existence check. If this end was
                        // never recorded, the lookup throws and ResoreToOriginalState is not
                        // reached for it.
                        WallEndInformation wei0 = wals.wallEnds[WallEndType.StartingEnd];
                        wals.ResoreToOriginalState(WallEndType.StartingEnd, uiApp, w);
                    }
                    catch (Exception e)
                    {

                    }
                    try
                    {
                        WallEndInformation wei1 = wals.wallEnds[WallEndType.EndEnd];
                        wals.ResoreToOriginalState(WallEndType.EndEnd, uiApp, w);
                    }
                    catch (Exception e)
                    {

                    }

                }

            }
        }

        /// <summary>
        /// Uses the global gap and shortening type with per-type gaps switched off for end-to-end
        /// pairs. T-join pairs still take their gap from the wall type.
        /// </summary>
        public void DisallowWallJoinsToSelectedFormConfig(List<Wall> selectedWalls, UIApplication uiApp)
        {
            WallJoinsConfiguration wallJoinConfig = WallJoinsConfiguration.GetConfiguration();
            DisallowWallJoinsToSelected(selectedWalls, uiApp, wallJoinConfig.GapDistanceInFeet, wallJoinConfig.ShorteringType, false);
        }

        /// <summary>
        /// Same as the method above, except that end-to-end pairs also take the gap from the type
        /// of whichever wall is shortened, when the type configuration defines one.
        /// </summary>
        public void DisallowWallJoinsToSelectedFormTypesConfig(List<Wall> selectedWalls, UIApplication uiApp)
        {
            WallJoinsConfiguration wallJoinConfig = WallJoinsConfiguration.GetConfiguration();
            DisallowWallJoinsToSelected(selectedWalls, uiApp, wallJoinConfig.GapDistanceInFeet, wallJoinConfig.ShorteringType, true);
        }

        /// <summary>
        /// Collects the connections of every selected wall for the chosen shortening mode, removes
        /// duplicates, and then hands each pair to the T-join or end-to-end handler. Any other
        /// WallShorteningType value matches no case, so the list stays empty and only the fallback
        /// at the end runs.
        /// </summary>
        private void DisallowWallJoinsToSelected(List<Wall> selectedWalls, UIApplication uiApp, double gapDistanceInFeet, WallShorteningType shorteningType, bool useTypeConfig = false)
        {
            // Both fields must be set before any pair is handled, because ProceedEndToEndJT reads
            // _selectedWalls to tell selected walls from unselected ones.
            _uiApp = uiApp;
            _selectedWalls = selectedWalls;
            List<WallsToConnectJoin> listOfParsedWalls = new List<WallsToConnectJoin>();
            foreach (Wall w0 in selectedWalls)
            {
                // select only walls connections end to end or T or T type
                switch (shorteningType)
                {
                    case WallShorteningType.AtBothEnds:
                        // The connections found for each wall are added to listOfParsedWalls, so
                        // every wall in selectedWalls reaches the loop below.
                        listOfParsedWalls.AddRange(WallConnections.InvestigateWallsConnections22(w0, selectedWalls));
                        break;

                    case WallShorteningType.AtStartPoint:
                        // Only the start end of each wall is examined. The selection is not
                        // passed, so the partner wall found there may be one that is not selected.
                        listOfParsedWalls.AddRange(WallConnections.InvestigateWallsConnectionsOneEnd(w0, WallEndType.StartingEnd));
                        break;

                    case WallShorteningType.AtEndPoint:
                        listOfParsedWalls.AddRange(WallConnections.InvestigateWallsConnectionsOneEnd(w0, WallEndType.EndEnd));
                        break;
                }

            }

            // A joint of two selected walls is found from both walls; it is kept once, so it is
            // shortened and recorded only once.
            listOfParsedWalls = listOfParsedWalls.FindAll(c => listOfParsedWalls.Find(x => x.IsConnectionEqualTo(c.Wall0, c.Wall1)) == c);

            // Each pair has its own try block, so one failing pair does not stop the others.
            // Geometry already moved before an exception stays moved inside the caller's
            // transaction.
            foreach (WallsToConnectJoin wtc in listOfParsedWalls)
            {
                try
                {
                    switch (wtc.ConnectionType)
                    {
                        case WallConnectionType.TType:
                            // T pairs always look up the type gap in ProceedTJT, whatever
                            // useTypeConfig says.
                            ProceedTJT(wtc, gapDistanceInFeet);
                            break;

                        case WallConnectionType.EndToEnd:
                            ProceedEndToEndJT(wtc, gapDistanceInFeet, shorteningType, useTypeConfig);
                            break;

                    }
                }
                catch
                {

                }

            }

            // When no connections were found, joins are still disallowed on all selected walls. In
            // that case no geometry moves and no WallEnds record is written.
            if (listOfParsedWalls.Count == 0)
            {
                WallUtilities.DisallowWallJoinsToWalls(selectedWalls);
            }

        }

        /// <summary>
        /// Handles a pair whose two ends meet. It unjoins the ends of both walls that the type
        /// config allows to be unjoined, shortens one wall by the gap, and lengthens the other to
        /// the first wall's faces. It then records both ends with the partner's id and end type.
        /// The shortened wall is the one whose end type numerically equals shorteningType. If
        /// neither matches, the choice falls back to selection membership.
        /// </summary>
        private void ProceedEndToEndJT(WallsToConnectJoin wtc, double gapDistanceInFeet, WallShorteningType shorteningType, bool useTypeConfig = false)
        {
            bool isWall0UnjoinAllowedFromTypesConfig = IsUnjoinAllowedFromTypesConfig(wtc.Wall0);
            bool isWall1UnjoinAllowedFromTypesConfig = IsUnjoinAllowedFromTypesConfig(wtc.Wall1);
            // When neither wall's type allows unjoining, nothing is changed and nothing is
            // recorded.
            if (!isWall0UnjoinAllowedFromTypesConfig && !isWall1UnjoinAllowedFromTypesConfig)
            {
                return;

            }

            if (isWall0UnjoinAllowedFromTypesConfig)
            {
                WallUtilities.DisallowWallJoinAtEnd(wtc.Wall0, wtc.Wall0EndType);
            }

            if (isWall1UnjoinAllowedFromTypesConfig)
            {
                WallUtilities.DisallowWallJoinAtEnd(wtc.Wall1, wtc.Wall1EndType);
            }


            // An existing record is extended rather than replaced, so data stored for the wall's
            // other end is kept.
            WallEnds wals0 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall0);
            WallEnds wals1 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall1);

            if (wals0 == null)
            {
                wals0 = new WallEnds(wtc.Wall0);
            }

            if (wals1 == null)
            {
                wals1 = new WallEnds(wtc.Wall1);
            }

            WallEndInformation wei0 = null;
            WallEndInformation wei1 = null;
            // The enums are compared by their numeric values, so this branch is taken only when
            // Wall0's end index equals the number behind the shortening type.
            if ((int)wtc.Wall0EndType == (int)shorteningType)
            {
                if (useTypeConfig)
                {
                    // This overwrites the parameter, so Wall1's record below also stores Wall0's
                    // type gap.
                    gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall0, gapDistanceInFeet);
                }

                if (isWall0UnjoinAllowedFromTypesConfig)
                {
                    // The end point is read before MakeWallShorter moves the end, so the record
                    // keeps the original location. A shortened end is stored with flags (true,
                    // false); a lengthened end with (false, true).
                    wei0 =
                        new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                            wtc.Wall0EndType,
                            true,
                            false,
                            gapDistanceInFeet);

                    MakeWallShorter(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                }

                if (isWall1UnjoinAllowedFromTypesConfig)
                {
                    wei1 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall1), (int)wtc.Wall1EndType),
                            wtc.Wall1EndType,
                            false,
                            true,
                            gapDistanceInFeet);
                    // No gap is passed, so MakeWallLonger uses 0 and the wall is pushed to the
                    // shortened wall's face rather than past it.
                    MakeWallLonger(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType);
                }

            }
            else if ((int)wtc.Wall1EndType == (int)shorteningType)
            {
                if (useTypeConfig)
                {
                    gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall1, gapDistanceInFeet);
                }

                if (isWall1UnjoinAllowedFromTypesConfig)
                {
                    wei1 =
                        new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall1), (int)wtc.Wall1EndType),
                            wtc.Wall1EndType,
                            true,
                            false,
                            gapDistanceInFeet);

                    MakeWallShorter(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                }

                if (isWall0UnjoinAllowedFromTypesConfig)
                {
                    wei0 = new WallEndInformation(
                        CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                        wtc.Wall0EndType,
                        false,
                        true,
                        gapDistanceInFeet);

                    MakeWallLonger(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType);
                }
            }
            else
            {
                // A wall counts as locked when it is not in _selectedWalls exactly once. Example:
                // with selection {A} and pair (A, B), A is not locked and gets lengthened, while B
                // is not selected, so it is locked and gets shortened. If A and B are both
                // selected, neither is locked and both ends are lengthened with a recorded gap of
                // 0.
                bool isFirstWallLocked = !(_selectedWalls.FindAll(x => x.Id == wtc.Wall0.Id).Count == 1);
                bool isSecondWallLocked = !(_selectedWalls.FindAll(x => x.Id == wtc.Wall1.Id).Count == 1);
                bool areBothLocked = isFirstWallLocked && isSecondWallLocked;

                if (isFirstWallLocked)
                {
                    if (useTypeConfig)
                    {
                        gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall0, gapDistanceInFeet);
                    }

                    if (isWall0UnjoinAllowedFromTypesConfig)
                    {
                        wei0 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                            wtc.Wall0EndType,
                            true,
                            false,
                            gapDistanceInFeet);

                        MakeWallShorter(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                    }
                }
                else
                {

                    if (isWall0UnjoinAllowedFromTypesConfig)
                    {
                        wei0 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                            wtc.Wall0EndType,
                            false,
                            true,
                            0);
                        // A lengthened end in this branch records a gap of 0, not the configured
                        // gap.
                        MakeWallLonger(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType);
                    }
                }

                // The areBothLocked test makes sure that when neither wall is selected, only Wall0
                // is shortened and Wall1 is lengthened toward it, instead of both being cut back.
                if (isSecondWallLocked && !areBothLocked)
                {
                    if (useTypeConfig)
                    {
                        gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall1, gapDistanceInFeet);
                    }

                    if (isWall1UnjoinAllowedFromTypesConfig)
                    {
                        wei1 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall1), (int)wtc.Wall1EndType),
                            wtc.Wall1EndType,
                            true,
                            false,
                            gapDistanceInFeet);
                        MakeWallShorter(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                    }
                }
                else
                {
                    if (isWall1UnjoinAllowedFromTypesConfig)
                    {
                        wei1 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve((wtc.Wall1)), (int)wtc.Wall1EndType),
                            wtc.Wall1EndType,
                            false,
                            true,
                            0);
                        MakeWallLonger(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType);
                    }
                }

            }

            // Only ends that were actually changed get a record. Each record names the partner
            // wall and end, so a later restore or reverse can find the other side of the joint.
            if (wei0 != null)
            {
                wei0.AddJoiningWall(new IdWallEndType(wtc.Wall1.Id, wtc.Wall1EndType));
                wals0.AddWallEndInformation(wei0);
                WallJoinsPersistance.SetWallJoinInformation(wtc.Wall0, wals0);
            }
            if (wei1 != null)
            {
                wei1.AddJoiningWall(new IdWallEndType(wtc.Wall0.Id, wtc.Wall0EndType));
                wals1.AddWallEndInformation(wei1);
                WallJoinsPersistance.SetWallJoinInformation(wtc.Wall1, wals1);
            }


        }

        /// <summary>
        /// Returns the type-specific gap for the wall, or the given default when the lookup throws.
        /// Example: a default of 0.1 stays 0.1 if GetGapDistanceForType fails.
        /// </summary>
        private double GetGapDistanceFromTypesConfig(Wall wall, double defaultGapDistanceInFeet)
        {
            try
            {
                defaultGapDistanceInFeet = _wallTypesConfig.GetGapDistanceForType(wall, defaultGapDistanceInFeet);
            }
            catch
            {

            }
            return defaultGapDistanceInFeet;
        }

        /// <summary>
        /// There is no try here, so an exception from the type lookup reaches the caller's per-pair
        /// try block.
        /// </summary>
        private bool IsUnjoinAllowedFromTypesConfig(Wall wall)
        {
            return _wallTypesConfig.GetIfUnjoinIsAllowed(wall);
        }

        /// <summary>
        /// Handles a T pair, where TTypeJoiner's end meets the side of TTypeJoinsTo. It finds where
        /// the joiner's line crosses the two side-face planes of the other wall and keeps the
        /// crossing nearer the joiner's far end, which is the near face. It then sets the end back
        /// from that face by the gap. The end is read through Wall0EndType and Wall0's record is
        /// saved under TTypeJoiner, so Wall0 must be the joiner.
        /// </summary>
        private void ProceedTJT(WallsToConnectJoin wtc, double gapDistanceInFeet)
        {
            // The type gap is always looked up here, whichever bulk command called this method.
            gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.TTypeJoiner, gapDistanceInFeet);
            bool isWallUnjoinAllowedFromTypesConfig = IsUnjoinAllowedFromTypesConfig(wtc.TTypeJoiner);
            if (!isWallUnjoinAllowedFromTypesConfig)
            {
                return;
            }

            DissableWallJoinsAtEnds(wtc);

            // The joiner's curve must be a Line. Otherwise the `as Line` casts below yield null,
            // the call throws, and the caller's try block skips the pair.
            LocationCurve wallTTypeLC = LocationUtils.GetLocationCurve(wtc.TTypeJoiner);

            Plane wallTTypeJoinsToFacePlaneH, wallTTypeJoinsToFacePlaneV;
            WallUtilities.GetWallSideFacesPlanes(wtc.TTypeJoinsTo, out wallTTypeJoinsToFacePlaneH, out wallTTypeJoinsToFacePlaneV);

            // The two points given to the intersection define the joiner's line: its T-end and a
            // point 100 feet along the curve direction. Revit's internal length unit is feet.
            XYZ hIntersection = IntersectionUtils.LinePlaneIntersection(wallTTypeJoinsToFacePlaneH.Normal, wallTTypeJoinsToFacePlaneH.Origin, CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType), CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType) + (((wallTTypeLC.Curve) as Line).Direction) * 100);
            XYZ vInttersection = IntersectionUtils.LinePlaneIntersection(wallTTypeJoinsToFacePlaneV.Normal, wallTTypeJoinsToFacePlaneV.Origin, CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType), CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType) + (((wallTTypeLC.Curve) as Line).Direction) * 100);

            WallEnds wals0 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall0);
            WallEnds wals1 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall1);

            if (wals0 == null)
            {
                wals0 = new WallEnds(wtc.Wall0);
            }

            if (wals1 == null)
            {
                wals1 = new WallEnds(wtc.Wall1);
            }

            WallEndInformation wei0, wei1;

            XYZ target;
            // Example for a start-end T: the joiner runs from (0,0) to (10,0), and the faces cross
            // its line at x = -1 and x = 1. From the far end (10,0) the distances are 11 and 9, so
            // the face at x = 1 is chosen. With a 0.5 gap the new start becomes (1.5,0).
            if (wtc.Wall0EndType == WallEndType.StartingEnd)
            {
                // make t wall longer
                double hTestDistance1 = hIntersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));
                double vTestDistance1 = vInttersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));

                if (vTestDistance1 > hTestDistance1)
                {
                    target = hIntersection;
                    // Direction points from the start toward the end, so adding it moves the start
                    // end away from the face toward the joiner's own far end.
                    target = hIntersection + ((wallTTypeLC.Curve as Line).Direction) * gapDistanceInFeet;
                }
                else
                {
                    target = vInttersection;
                    target = vInttersection + ((wallTTypeLC.Curve as Line).Direction) * gapDistanceInFeet;
                }



                wei0 = new WallEndInformation(
                                            CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType),
                                            wtc.Wall0EndType,
                                            true,
                                            false,
                                            gapDistanceInFeet);

                // The joined-to wall keeps its geometry, so its record stores no point, both flags
                // false, and a gap of -1.
                wei1 = new WallEndInformation(
                            null,
                            wtc.Wall1EndType,
                            false,
                            false,
                            -1);

                // Assigning LocationCurve.Curve moves the wall in the document. The far end is
                // kept and the start end is replaced by the target.
                wallTTypeLC.Curve = LineUtils.NewLineBound(target, CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));

            }
            else
            {
                // make wall t longer
                double hTestDistance1 = hIntersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0));
                double vTestDistance1 = vInttersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0));
                if (vTestDistance1 > hTestDistance1)
                {
                    target = hIntersection;
                    // At the end side the direction is negated, so the gap pulls the end back
                    // toward the start end.
                    target = hIntersection + ((wallTTypeLC.Curve as Line).Direction).Negate() * gapDistanceInFeet;
                }
                else
                {
                    target = vInttersection;
                    target = vInttersection + ((wallTTypeLC.Curve as Line).Direction).Negate() * gapDistanceInFeet;
                }


                wei0 = new WallEndInformation(
                                            CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType),
                                            wtc.Wall0EndType,
                                            true,
                                            false,
                                            gapDistanceInFeet);

                wei1 = new WallEndInformation(
                                            null,
                                            wtc.Wall1EndType,
                                            false,
                                            false,
                                            -1);

                wallTTypeLC.Curve = LineUtils.NewLineBound(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0), target);
            }

            wei0.AddJoiningWall(new IdWallEndType(wtc.Wall1.Id, wtc.Wall1EndType));
            wei1.AddJoiningWall(new IdWallEndType(wtc.Wall0.Id, wtc.Wall0EndType));

            wals0.AddWallEndInformation(wei0);
            wals1.AddWallEndInformation(wei1);

            WallJoinsPersistance.SetWallJoinInformation(wtc.TTypeJoiner, wals0);
            WallJoinsPersistance.SetWallJoinInformation(wtc.TTypeJoinsTo, wals1);
        }

        /// <summary>
        /// Turns off automatic joining at each end of the pair. An end is skipped unless
        /// WallUtilities.IsWallEndValid accepts its end type. The enum is cast to the 0 or 1 end
        /// index that the Revit WallUtils call takes.
        /// </summary>
        private static void DissableWallJoinsAtEnds(WallsToConnectJoin wtc)
        {
            if (WallUtilities.IsWallEndValid(wtc.Wall0EndType))
            {
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wtc.Wall0, (int)wtc.Wall0EndType);
            }

            if (WallUtilities.IsWallEndValid(wtc.Wall1EndType))
            {
                Autodesk.Revit.DB.WallUtils.DisallowWallJoinAtEnd(wtc.Wall1, (int)wtc.Wall1EndType);
            }
        }

        /// <summary>
        /// Mirror of DissableWallJoinsAtEnds that turns joining back on at the same valid ends.
        /// </summary>
        private static void EnableWallJoinsAtEnds(WallsToConnectJoin wtc)
        {
            if (WallUtilities.IsWallEndValid(wtc.Wall0EndType))
            {
                Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wtc.Wall0, (int)wtc.Wall0EndType);
            }

            if (WallUtilities.IsWallEndValid(wtc.Wall1EndType))
            {
                Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(wtc.Wall1, (int)wtc.Wall1EndType);
            }
        }

        /// <summary>
        /// Shortens one wall at the given end. It intersects the wall's unbounded curve with the
        /// other wall's two side surfaces: planes for a straight wall, cylindrical faces for an
        /// arc. It then cuts the end back by the gap plus the straight-line distance to the nearer
        /// crossing. Example: with the end 0.3 from the exterior crossing and 0.7 from the interior
        /// one and a 0.1 gap, the wall is shortened by 0.4.
        /// </summary>
        private void MakeWallShorter(UIApplication uiApp, Wall wallToMakeShorter, Wall wallToMakeShoerterFrom, int wallToMakeShorterEnd, double gabDistanceInFeet = 0, WallShorteningType shorteningType = WallShorteningType.AtStartPoint)
        {
            // Copies are used so that making a curve unbound for the intersection tests never
            // touches the walls' own location curves.
            Curve wallToMakeShovrterFromCurve = LocationUtils.GetLocationCurveCurveAsCopy(wallToMakeShoerterFrom);
            Curve newC = wallToMakeShovrterFromCurve.Clone();
            newC.MakeUnbound();

            Curve wallToMakeShorterCurve = LocationUtils.GetLocationCurveCurveAsCopy(wallToMakeShorter);
            Curve unboundWallToMakeShorterCurve = wallToMakeShorterCurve.Clone();
            unboundWallToMakeShorterCurve.MakeUnbound();

            XYZ hIntersection = null, vIntersection = null;
            if (wallToMakeShovrterFromCurve is Line)
            {
                Plane exterior = WallUtilities.GetStraightWallExteriorPlane(wallToMakeShoerterFrom),
                       interior = WallUtilities.GetStraightWallInteriorPlane(wallToMakeShoerterFrom);

                if (wallToMakeShorterCurve is Line)
                {
                    hIntersection = IntersectionUtils.CurvePlaneIntersection(unboundWallToMakeShorterCurve, exterior, true);
                    vIntersection = IntersectionUtils.CurvePlaneIntersection(unboundWallToMakeShorterCurve, interior, true);
                }
                else if (wallToMakeShorterCurve is Arc)
                {
                    // An arc can cross a plane twice, so the crossing nearest the end being
                    // shortened is used for each face.
                    List<XYZ> arcExteriorPlaneIntersection = IntersectionUtils.CurvePlaneIntersections(unboundWallToMakeShorterCurve, exterior, true);
                    List<XYZ> arcInteriorPlaneIntersection = IntersectionUtils.CurvePlaneIntersections(unboundWallToMakeShorterCurve, interior, true);

                    if (!CollectionUtils.IsNullOrEmptyIList(arcExteriorPlaneIntersection) && !CollectionUtils.IsNullOrEmptyIList(arcInteriorPlaneIntersection))
                    {
                        XYZ shorterEnd = CurveUtils.GetEndPoint(wallToMakeShorterCurve, wallToMakeShorterEnd);
                        hIntersection = PointUtils.GetNearestPoint(shorterEnd,arcExteriorPlaneIntersection);
                        vIntersection = PointUtils.GetNearestPoint(shorterEnd, arcInteriorPlaneIntersection);
                    }
                }
            }
            else if (wallToMakeShovrterFromCurve is Arc)
            {
                CylindricalFace exterior = WallUtilities.GetWallExteriorCylindricalFaceAlmostUnboundPlane(wallToMakeShoerterFrom),
                       interior = WallUtilities.GetWallInteriorCylindricalFaceAlmostUnboundPlane(wallToMakeShoerterFrom);

                List<XYZ> lineExteriorPlaneIntersection = IntersectionUtils.FindIntersectionMethod(unboundWallToMakeShorterCurve, exterior);
                List<XYZ> lineInteriorPlaneIntersection = IntersectionUtils.FindIntersectionMethod(unboundWallToMakeShorterCurve, interior);

                if (!CollectionUtils.IsNullOrEmptyIList(lineExteriorPlaneIntersection) && !CollectionUtils.IsNullOrEmptyIList(lineInteriorPlaneIntersection))
                {
                    XYZ shorterEnd = CurveUtils.GetEndPoint(wallToMakeShorterCurve, wallToMakeShorterEnd);
                    hIntersection = PointUtils.GetNearestPoint(shorterEnd,lineExteriorPlaneIntersection);
                    vIntersection = PointUtils.GetNearestPoint(shorterEnd, lineInteriorPlaneIntersection);
                }
            }

            // Both crossings must exist; a single one is not enough to pick the nearer face.
            if (hIntersection != null && vIntersection != null)
            {

                LocationCurve wallToMakeShorterLC = LocationUtils.GetLocationCurve(wallToMakeShorter);
                double uTestDistance1 = hIntersection.DistanceTo(CurveUtils.GetEndPoint(wallToMakeShorterLC.Curve, wallToMakeShorterEnd));
                double vTestDistance1 = vIntersection.DistanceTo(CurveUtils.GetEndPoint(wallToMakeShorterLC.Curve, wallToMakeShorterEnd));
                // When the two distances are equal, the interior crossing is used.
                if (vTestDistance1 > uTestDistance1)
                {
                    WallUtilities.MakeWallShorter(wallToMakeShorter, wallToMakeShorterEnd, gabDistanceInFeet + uTestDistance1);
                }
                else
                {
                    WallUtilities.MakeWallShorter(wallToMakeShorter, wallToMakeShorterEnd, gabDistanceInFeet + vTestDistance1);
                }


            }
            else
            {
                // we have no intersections need to make wall shorter
                if (unboundWallToMakeShorterCurve.Intersect(newC) == SetComparisonResult.Disjoint)
                {
                    WallUtilities.MakeWallShorter(wallToMakeShorter, wallToMakeShorterEnd, gabDistanceInFeet);
                }
            }
        }

        /// <summary>
        /// Extends one wall's end to the other wall's side surfaces, using the same intersection
        /// search as MakeWallShorter. The exterior crossing is tried first. If it already lies on
        /// the wall's curve within 0.001, the interior crossing is used; if both already lie on it,
        /// nothing moves. Example: a curve from x = -10 to x = 1.0 with faces at 0.8 and 1.2 covers
        /// 0.8, so the end is pushed to 1.2.
        /// </summary>
        private void MakeWallLonger(UIApplication uiApp, Wall wallToMakeLonger, Wall wallToMakeLongerFrom, int wallToMakeLongerEnd, double gabDistanceInFeet = 0)
        {
            Curve wallToMakeLongerFromCurve = LocationUtils.GetLocationCurveCurveAsCopy(wallToMakeLongerFrom);
            Curve newC = wallToMakeLongerFromCurve.Clone();
            newC.MakeUnbound();

            Curve wallToMakeLongerCurve = LocationUtils.GetLocationCurveCurveAsCopy(wallToMakeLonger);
            Curve unboundWallToMakeLongerCurve = wallToMakeLongerCurve.Clone();
            unboundWallToMakeLongerCurve.MakeUnbound();

            XYZ hIntersection = null, vIntersection = null;
            if (wallToMakeLongerFromCurve is Line)
            {
                Plane exterior = WallUtilities.GetStraightWallExteriorPlane(wallToMakeLongerFrom),
                       interior = WallUtilities.GetStraightWallInteriorPlane(wallToMakeLongerFrom);

                if (wallToMakeLongerCurve is Line)
                {
                    hIntersection = IntersectionUtils.CurvePlaneIntersection(unboundWallToMakeLongerCurve, exterior, true);
                    vIntersection = IntersectionUtils.CurvePlaneIntersection(unboundWallToMakeLongerCurve, interior, true);
                }
                else if (wallToMakeLongerCurve is Arc)
                {
                    List<XYZ> arcExteriorPlaneIntersection = IntersectionUtils.CurvePlaneIntersections(unboundWallToMakeLongerCurve, exterior, true);
                    List<XYZ> arcInteriorPlaneIntersection = IntersectionUtils.CurvePlaneIntersections(unboundWallToMakeLongerCurve, interior, true);

                    if (!CollectionUtils.IsNullOrEmptyIList(arcExteriorPlaneIntersection) && !CollectionUtils.IsNullOrEmptyIList(arcInteriorPlaneIntersection))
                    {
                        XYZ longerEnd = CurveUtils.GetEndPoint(wallToMakeLongerCurve, wallToMakeLongerEnd);
                        hIntersection = PointUtils.GetNearestPoint(longerEnd,arcExteriorPlaneIntersection);
                        vIntersection = PointUtils.GetNearestPoint(longerEnd, arcInteriorPlaneIntersection);
                    }
                }
            }
            else if (wallToMakeLongerFromCurve is Arc)
            {
                CylindricalFace exterior = WallUtilities.GetWallExteriorCylindricalFaceAlmostUnboundPlane(wallToMakeLongerFrom),
                       interior = WallUtilities.GetWallInteriorCylindricalFaceAlmostUnboundPlane(wallToMakeLongerFrom);

                List<XYZ> lineExteriorPlaneIntersection = IntersectionUtils.FindIntersectionMethod(unboundWallToMakeLongerCurve, exterior);
                List<XYZ> lineInteriorPlaneIntersection = IntersectionUtils.FindIntersectionMethod( unboundWallToMakeLongerCurve, interior);

                if (!CollectionUtils.IsNullOrEmptyIList(lineExteriorPlaneIntersection) && !CollectionUtils.IsNullOrEmptyIList(lineInteriorPlaneIntersection))
                {
                    XYZ shorterEnd = CurveUtils.GetEndPoint(wallToMakeLongerCurve, wallToMakeLongerEnd);
                    hIntersection = PointUtils.GetNearestPoint(shorterEnd, lineExteriorPlaneIntersection);
                    vIntersection = PointUtils.GetNearestPoint(shorterEnd,lineInteriorPlaneIntersection);
                }
            }

            if (hIntersection != null && vIntersection != null)
            {
                LocationCurve wallToMakeLongerLC = LocationUtils.GetLocationCurve(wallToMakeLonger);

                // The 0.001 tolerance is in Revit's internal feet and decides whether the wall
                // already reaches that face.
                if (!CurveUtils.IsOnCurve(wallToMakeLongerCurve, hIntersection, 0.001))
                {
                    wallToMakeLongerLC.Curve = CurveUtils.PushCurveEndToPoint(wallToMakeLongerCurve, wallToMakeLongerEnd, hIntersection, wallToMakeLonger.Document);
                }
                else if (!CurveUtils.IsOnCurve(wallToMakeLongerCurve, vIntersection, 0.001))
                {
                    wallToMakeLongerLC.Curve = CurveUtils.PushCurveEndToPoint(wallToMakeLongerCurve, wallToMakeLongerEnd, vIntersection, wallToMakeLonger.Document);
                }
            }
            else
            {
                // The gap is used only in this fallback, and every call in this class leaves it at
                // the default of 0.
                WallUtilities.MakeWallLonger(wallToMakeLonger, wallToMakeLongerEnd, gabDistanceInFeet);
            }
        }



        /// <summary>
        /// Turns joining back on at both ends (indices 0 and 1) of each wall. Unlike
        /// AllowWallJoinsToSelectedFormConfig, it neither moves geometry nor reads or changes
        /// stored WallEnds records. A failure on one wall does not stop the rest.
        /// </summary>
        public void AllowWallJoinsOnlyIntersections(List<Wall> walls)
        {
            foreach (Wall w in walls)
            {
                try
                {
                    Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(w, 0);
                    Autodesk.Revit.DB.WallUtils.AllowWallJoinAtEnd(w, 1);
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Each click command builds a fresh AutoJoinUnjoinManager for the given walls and starts
        /// it in the matching mode.
        /// </summary>
        public void ClickJoinsLenthen(List<Wall> selectedWalls, UIApplication uiApp)
        {
            AutoJoinUnjoinManager aujum = new AutoJoinUnjoinManager(uiApp, selectedWalls);
            aujum.StartLengthen();
        }

        public void ClickJoinsShorten(List<Wall> selectedWalls, UIApplication uiApp)
        {
            AutoJoinUnjoinManager aujum = new AutoJoinUnjoinManager(uiApp, selectedWalls);
            aujum.StartShorten();
        }

        public void ClickJoinsReverse(List<Wall> selectedWalls, UIApplication uiApp)
        {
            AutoJoinUnjoinManager aujum = new AutoJoinUnjoinManager(uiApp, selectedWalls);
            aujum.StartReverse();

        }

        /// <summary>
        /// Runs the one-end shorten inside its own Transaction, so it must be called while no other
        /// transaction is open. The transaction is committed even if the work throws. When no
        /// connection is found at the end, the already-disjoined end is shortened through its
        /// stored record with a gap of 0. The type must allow unjoining, and the gapDistance
        /// argument is not used for that step.
        /// </summary>
        internal void ClickOnWallShorthen(Wall wall, WallEndType endType, double gapDistance)
        {
            bool done = true;
            Transaction tr = new Transaction(wall.Document, "aa");
            tr.Start();
            try
            {
                // If this call throws, done stays true, so the fallback through the stored record
                // is not attempted.
                done = DisallowWallJoinsToOneEnd(wall, gapDistance, WallShorteningType.ShorthenOneEnd, endType, true, true);
            }
            catch
            {

            }
            tr.Commit();
            if (!done)
            {
                if (IsUnjoinAllowedFromTypesConfig(wall))
                {
                    // This runs after Commit, outside the transaction started above.
                    TryToDo(wall, 0, WallShorteningType.ShorthenOneEnd, endType);
                }
            }
        }

        /// <summary>
        /// Same flow as ClickOnWallShorthen, but in lengthen mode.
        /// </summary>
        internal void ClickOnWallLengthen(Wall wall, WallEndType endType, double gapDistance)
        {
            bool done = true;
            Transaction tr = new Transaction(wall.Document, "aa");
            tr.Start();
            try
            {
                done = DisallowWallJoinsToOneEnd(wall, gapDistance, WallShorteningType.LenthenOneEnd, endType, true, true);
            }
            catch
            {

            }
            tr.Commit();
            if (!done)
            {
                if (IsUnjoinAllowedFromTypesConfig(wall))
                {
                    TryToDo(wall, 0, WallShorteningType.LenthenOneEnd, endType);
                }
            }
        }

        /// <summary>
        /// Reverses the recorded state of one end through the wall's stored WallEnds record. No
        /// transaction is started here, and nothing happens when the wall's type forbids unjoining
        /// or the wall has no record.
        /// </summary>
        internal void ClickOnWallReverse(Wall wall, WallEndType endType)
        {
            WallJoinsConfiguration wallJoinConfig = WallJoinsConfiguration.GetConfiguration();
            if (IsUnjoinAllowedFromTypesConfig(wall))
            {
                DisallowWallJoinsToOneEndReverse(wall, wallJoinConfig.GapDistanceInFeet, WallShorteningType.ShorthenOneEnd, endType);
            }
        }

        /// <summary>
        /// Handles one clicked end. It finds the pairs at that end, disallows joining at the
        /// clicked end if the type allows it, and dispatches each pair. The return value reports
        /// whether anything was found, which the click commands use to choose the fallback.
        /// </summary>
        public bool DisallowWallJoinsToOneEnd(Wall wall, double gapDistanceInFeet, WallShorteningType shorteningType, WallEndType endType, bool fromUser = true, bool useTypeConfig = true)
        {
            List<WallsToConnectJoin> listOfParsedWalls = new List<WallsToConnectJoin>();
            switch (shorteningType)
            {
                // There is only a default case, so every shortening type uses the one-end
                // connection search.
                default:
                    listOfParsedWalls = WallConnections.InvestigateWallsConnectionsOneEnd(wall, endType);
                    break;

            }

            if (IsUnjoinAllowedFromTypesConfig(wall))
            {
                WallUtilities.DisallowWallJoinAtEnd(wall, endType);
            }


            foreach (WallsToConnectJoin wtc in listOfParsedWalls)
            {
                try
                {
                    switch (wtc.ConnectionType)
                    {
                        case WallConnectionType.TType:
                            ProceedTJT2(wtc, gapDistanceInFeet);
                            break;

                        case WallConnectionType.EndToEnd:
                            ProceedEndToEndJT_OneEnd(wtc, gapDistanceInFeet, shorteningType, useTypeConfig);
                            break;

                    }
                }
                catch
                {

                }

            }
            // Both operands are bool, so the non-short-circuit & gives the same result as &&.
            // False comes back only when no pairs were found and fromUser is true. True comes back
            // even if every pair threw.
            if (listOfParsedWalls.Count == 0 & fromUser)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Acts on an end that is already disjoined, using the wall's stored record. A wall with no
        /// record is left unchanged.
        /// </summary>
        private void TryToDo(Wall wall, double gapDistanceInFeet, WallShorteningType shorteningType, WallEndType wallEndType)
        {

            WallEnds wals = WallJoinsPersistance.GetWallJoinInformation(wall);
            if (wals == null)
            {
                return;
            }
            wals.LengthenOrShorthenAlreadyDisjoined(gapDistanceInFeet, shorteningType, wallEndType, _uiApp);
        }

        private void DisallowWallJoinsToOneEndReverse(Wall wall, double gapDistanceInFeet, WallShorteningType shorteningType, WallEndType endType)
        {
            ProceedEndToEndJT_OneEndReverse(wall, gapDistanceInFeet, shorteningType, endType);
        }



        /// <summary>
        /// One-end version of ProceedEndToEndJT, where the roles come from shorteningType instead
        /// of the end numbers. ShorthenOneEnd shortens Wall0 and lengthens Wall1; LenthenOneEnd
        /// does the reverse. Unlike the bulk handler, joins are disallowed here after the walls
        /// have moved. The gap is taken from the type of the wall being shortened.
        /// </summary>
        private void ProceedEndToEndJT_OneEnd(WallsToConnectJoin wtc, double gapDistanceInFeet, WallShorteningType shorteningType, bool useTypeConfig)
        {
            bool isWall0UnjoinAllowedFromTypesConfig = IsUnjoinAllowedFromTypesConfig(wtc.Wall0);
            bool isWall1UnjoinAllowedFromTypesConfig = IsUnjoinAllowedFromTypesConfig(wtc.Wall1);
            if (!isWall0UnjoinAllowedFromTypesConfig && !isWall1UnjoinAllowedFromTypesConfig)
            {
                return;

            }

            WallEnds wals0 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall0);
            WallEnds wals1 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall1);

            if (wals0 == null)
            {
                wals0 = new WallEnds(wtc.Wall0);
            }

            if (wals1 == null)
            {
                wals1 = new WallEnds(wtc.Wall1);
            }

            WallEndInformation wei0 = null;
            WallEndInformation wei1 = null;
            // Any other shorteningType matches no case, so no record is created and only the joins
            // are disallowed below.
            switch (shorteningType)
            {
                case WallShorteningType.ShorthenOneEnd:
                    if (useTypeConfig)
                    {
                        gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall0, gapDistanceInFeet);
                    }

                    if (isWall0UnjoinAllowedFromTypesConfig)
                    {
                        wei0 =
                            new WallEndInformation(
                                CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                                wtc.Wall0EndType,
                                true,
                                false,
                                gapDistanceInFeet);

                        MakeWallShorter(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                    }

                    if (isWall1UnjoinAllowedFromTypesConfig)
                    {
                        wei1 = new WallEndInformation(
                                CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall1), (int)wtc.Wall1EndType),
                                wtc.Wall1EndType,
                                false,
                                true,
                                gapDistanceInFeet);
                        MakeWallLonger(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType);
                    }
                    break;
                case WallShorteningType.LenthenOneEnd:
                    if (useTypeConfig)
                    {
                        gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.Wall1, gapDistanceInFeet);
                    }

                    if (isWall1UnjoinAllowedFromTypesConfig)
                    {
                        wei1 =
                            new WallEndInformation(
                                CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall1), (int)wtc.Wall1EndType),
                                wtc.Wall1EndType,
                                true,
                                false,
                                gapDistanceInFeet);

                        MakeWallShorter(_uiApp, wtc.Wall1, wtc.Wall0, (int)wtc.Wall1EndType, gapDistanceInFeet, WallShorteningType.AtStartPoint);
                    }

                    if (isWall0UnjoinAllowedFromTypesConfig)
                    {
                        wei0 = new WallEndInformation(
                            CurveUtils.GetEndPoint(LocationUtils.GetLocationCurveCurve(wtc.Wall0), (int)wtc.Wall0EndType),
                            wtc.Wall0EndType,
                            false,
                            true,
                            gapDistanceInFeet);

                        MakeWallLonger(_uiApp, wtc.Wall0, wtc.Wall1, (int)wtc.Wall0EndType);
                    }
                    break;

            }

            if (isWall0UnjoinAllowedFromTypesConfig)
            {
                WallUtilities.DisallowWallJoinAtEnd(wtc.Wall0, wtc.Wall0EndType);
            }

            if (isWall1UnjoinAllowedFromTypesConfig)
            {
                WallUtilities.DisallowWallJoinAtEnd(wtc.Wall1, wtc.Wall1EndType);
            }

            if (wei0 != null)
            {
                wei0.AddJoiningWall(new IdWallEndType(wtc.Wall1.Id, wtc.Wall1EndType));
                wals0.AddWallEndInformation(wei0);
                WallJoinsPersistance.SetWallJoinInformation(wtc.Wall0, wals0);
            }
            if (wei1 != null)
            {
                wei1.AddJoiningWall(new IdWallEndType(wtc.Wall0.Id, wtc.Wall0EndType));
                wals1.AddWallEndInformation(wei1);
                WallJoinsPersistance.SetWallJoinInformation(wtc.Wall1, wals1);
            }


        }

        /// <summary>
        /// Has no effect for a wall without a stored WallEnds record. Otherwise the record's
        /// Reverse works on the given end with the stored data.
        /// </summary>
        private void ProceedEndToEndJT_OneEndReverse(Wall wall, double gapDistanceInFeet, WallShorteningType shorteningType, WallEndType endType)
        {
            WallEnds wals = WallJoinsPersistance.GetWallJoinInformation(wall);
            if (wals == null)
            {
                return;
            }
            wals.Reverse(endType, _uiApp, false);
        }

        /// <summary>
        /// Click-mode version of ProceedTJT. It skips the per-type unjoin check and the disallow
        /// step, because DisallowWallJoinsToOneEnd has already disallowed the clicked end. The
        /// target point, the gap offset and the record layout follow ProceedTJT, so the joiner's
        /// curve must again be a Line.
        /// </summary>
        private void ProceedTJT2(WallsToConnectJoin wtc, double gapDistanceInFeet)
        {
            gapDistanceInFeet = GetGapDistanceFromTypesConfig(wtc.TTypeJoiner, gapDistanceInFeet);
            LocationCurve wallTTypeLC = LocationUtils.GetLocationCurve(wtc.TTypeJoiner);

            Plane wallTTypeJoinsToFacePlaneH, wallTTypeJoinsToFacePlaneV;
            WallUtilities.GetWallSideFacesPlanes(wtc.TTypeJoinsTo, out wallTTypeJoinsToFacePlaneH, out wallTTypeJoinsToFacePlaneV);

            XYZ hIntersection = IntersectionUtils.LinePlaneIntersection(wallTTypeJoinsToFacePlaneH.Normal, wallTTypeJoinsToFacePlaneH.Origin, CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType), CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType) + (((wallTTypeLC.Curve) as Line).Direction) * 100);
            XYZ vInttersection = IntersectionUtils.LinePlaneIntersection(wallTTypeJoinsToFacePlaneV.Normal, wallTTypeJoinsToFacePlaneV.Origin, CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType), CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType) + (((wallTTypeLC.Curve) as Line).Direction) * 100);

            WallEnds wals0 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall0);
            WallEnds wals1 = WallJoinsPersistance.GetWallJoinInformation(wtc.Wall1);

            if (wals0 == null)
            {
                wals0 = new WallEnds(wtc.Wall0);
            }

            if (wals1 == null)
            {
                wals1 = new WallEnds(wtc.Wall1);
            }

            WallEndInformation wei0, wei1;

            XYZ target;
            if (wtc.Wall0EndType == WallEndType.StartingEnd)
            {
                // make t wall longer
                double hTestDistance1 = hIntersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));
                double vTestDistance1 = vInttersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));

                if (vTestDistance1 > hTestDistance1)
                {
                    target = hIntersection;
                    target = hIntersection + ((wallTTypeLC.Curve as Line).Direction) * gapDistanceInFeet;
                }
                else
                {
                    target = vInttersection;
                    target = vInttersection + ((wallTTypeLC.Curve as Line).Direction) * gapDistanceInFeet;
                }

                wei0 = new WallEndInformation(
                                            CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType),
                                            wtc.Wall0EndType,
                                            true,
                                            false,
                                            gapDistanceInFeet);

                wei1 = new WallEndInformation(
                            null,
                            wtc.Wall1EndType,
                            false,
                            false,
                            -1);

                wallTTypeLC.Curve = LineUtils.NewLineBound(target, CurveUtils.GetEndPoint(wallTTypeLC.Curve, 1));

            }
            else
            {
                // make wall t longer
                double hTestDistance1 = hIntersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0));
                double vTestDistance1 = vInttersection.DistanceTo(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0));
                if (vTestDistance1 > hTestDistance1)
                {
                    target = hIntersection;
                    target = hIntersection + ((wallTTypeLC.Curve as Line).Direction).Negate() * gapDistanceInFeet;
                }
                else
                {
                    target = vInttersection;
                    target = vInttersection + ((wallTTypeLC.Curve as Line).Direction).Negate() * gapDistanceInFeet;
                }

                wei0 = new WallEndInformation(
                                            CurveUtils.GetEndPoint(wallTTypeLC.Curve, (int)wtc.Wall0EndType),
                                            wtc.Wall0EndType,
                                            true,
                                            false,
                                            gapDistanceInFeet);

                wei1 = new WallEndInformation(
                                            null,
                                            wtc.Wall1EndType,
                                            false,
                                            false,
                                            -1);

                wallTTypeLC.Curve = LineUtils.NewLineBound(CurveUtils.GetEndPoint(wallTTypeLC.Curve, 0), target);
            }



            wei0.AddJoiningWall(new IdWallEndType(wtc.Wall1.Id, wtc.Wall1EndType));
            wals0.AddWallEndInformation(wei0);
            WallJoinsPersistance.SetWallJoinInformation(wtc.TTypeJoiner, wals0);

            wei0.AddJoiningWall(new IdWallEndType(wtc.Wall1.Id, wtc.Wall1EndType));
            wei1.AddJoiningWall(new IdWallEndType(wtc.Wall0.Id, wtc.Wall0EndType));
            wals0.AddWallEndInformation(wei0);

            wals1.AddWallEndInformation(wei1);

            WallJoinsPersistance.SetWallJoinInformation(wtc.TTypeJoiner, wals0);
            WallJoinsPersistance.SetWallJoinInformation(wtc.TTypeJoinsTo, wals1);
        }

        /// <summary>
        /// Resets the gap of every recorded wall to the global value. One Transaction object is
        /// started and committed once per wall that has a record, so it must be called with no
        /// transaction open. If ChangeGapDistanceBothEnds throws, finally still commits the partial
        /// change, and the exception then ends the loop.
        /// </summary>
        public void ChangeGapDistanceFromConfig(List<Wall> selectedWalls)
        {
            WallJoinsConfiguration wallJoinConfig = WallJoinsConfiguration.GetConfiguration();
            Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "aa");
            foreach (Wall w in selectedWalls)
            {
                WallEnds wals;
                wals = WallJoinsPersistance.GetWallJoinInformation(w);
                if (wals != null)
                {
                    tr.Start();
                    try
                    {
                        wals.ChangeGapDistanceBothEnds(wallJoinConfig.GapDistanceInFeet, _uiApp);
                        WallJoinsPersistance.SetWallJoinInformation(w, wals);

                    }
                    finally
                    {
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Like ChangeGapDistanceFromConfig, but each wall gets the gap of its own type, with the
        /// global gap as the fallback.
        /// </summary>
        public void ChangeGapDistanceFromTYPEConfig(List<Wall> selectedWalls)
        {
            WallJoinsConfiguration wallJoinConfig = WallJoinsConfiguration.GetConfiguration();
            Transaction tr = new Transaction(_uiApp.ActiveUIDocument.Document, "aa");
            foreach (Wall w in selectedWalls)
            {
                WallEnds wals;
                wals = WallJoinsPersistance.GetWallJoinInformation(w);
                if (wals != null)
                {
                    tr.Start();
                    try
                    {
                        // Unlike GetGapDistanceFromTypesConfig, this lookup has no try block. An
                        // exception here is committed around by finally and then propagates.
                        double defaultGapDistanceInFeet = _wallTypesConfig.GetGapDistanceForType(w, wallJoinConfig.GapDistanceInFeet);


                        wals.ChangeGapDistanceBothEnds(defaultGapDistanceInFeet, _uiApp);
                        WallJoinsPersistance.SetWallJoinInformation(w, wals);

                    }
                    finally
                    {
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Applies the given gap to both ends of one recorded wall without starting a transaction,
        /// so the caller must have one open. A wall without a record is left unchanged.
        /// </summary>
        public void ChangeGapDistanceFromConfigClick(Wall wall, double gap)
        {

            WallEnds wals;
            wals = WallJoinsPersistance.GetWallJoinInformation(wall);
            if (wals != null)
            {
                wals.ChangeGapDistanceBothEnds(gap, _uiApp);
                WallJoinsPersistance.SetWallJoinInformation(wall, wals);

            }

        }
    }
}
