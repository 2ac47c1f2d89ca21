/*
 * Keeps one split record per wall end and reshapes walls when the gap width changes.
 * ChangeGapDistanceBothEnds creates a distance provider, then processes WallStart and then
 * WallEnd. For each end that names a wall across the gap, both walls are resolved. The provider
 * measures the current gap and picks the end of this wall that faces it. The neighbour's own split
 * records decide whether this wall takes the whole difference or half of it. The wall end is then
 * moved and the new gap recorded. ChangeGapDistanceOneEnd, RecalculateGapDistance and
 * GetGapDistanceBetweenWalls form a separate path that measures from the stored end type, without
 * the provider.
 */
using BelveTra.ElementExtentions;
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.WallUtils;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions.BID.WallSplits.RecalculatedGapDistanceProviders;
using BelveTra.Utilities;
using BelveTra.Utilities.SerializationUtils;
using Autodesk.Revit.DB;
using System;

namespace BelveTra.Revit.Extentions.BID.WallSplits
{
    public class WallSplitPersitInformation
    {
        /// <summary>
        /// Holds at most one record per end, because AddSplit overwrites an existing key.
        /// </summary>
        public SerializableDictionary<WallEndType, WallSplitPersitInfo> WallEndsSplits;

        /// <summary>
        /// Must be set before ChangeGapDistanceOneEndWithProvider runs. ChangeGapDistanceBothEnds
        /// sets it first.
        /// </summary>
        private BelveTra.Common.ValueProviders.Interfaces.IValueProvider<RecalculateDistanceInfo, RecalculatedDistanceResult> _recalculatedDistanceProvider;

        /// <summary>
        /// Schema version by wich was writen this entity , if variable not exist it is version 1
        /// </summary>
        public double SchemaVersion = 1;

        /// <summary>
        /// Starts with an empty dictionary, so AddSplit and the lookups below never meet a null map
        /// on a fresh instance.
        /// </summary>
        public WallSplitPersitInformation()
        {
            WallEndsSplits = new SerializableDictionary<WallEndType, WallSplitPersitInfo>();
        }

        /// <summary>
        /// A second call for the same end replaces the earlier record; the last call wins.
        /// </summary>
        public void AddSplit(WallEndType wallEnd, WallSplitPersitInfo splitInfo)
        {
            if (WallEndsSplits.ContainsKey(wallEnd))
            {
                WallEndsSplits[wallEnd] = splitInfo;
            }
            else
            {
                WallEndsSplits.Add(wallEnd, splitInfo);
            }

        }

        public void ChangeGapDistanceBothEnds(double newGapDistance, DocumentContainer docH)
        {
            // A new provider is created on every call, and both ends share it.
            _recalculatedDistanceProvider = new RecalculatedDistanceProvider(docH);
            // The start is moved and its gap stored before the end is measured. The second
            // measurement therefore reads the wall's location after the first move.
            ChangeGapDistanceOneEndWithProvider(newGapDistance, WallEndType.WallStart, docH, true);
            ChangeGapDistanceOneEndWithProvider(newGapDistance, WallEndType.WallEnd, docH, true);
        }

        /// <summary>
        /// Changes gap distance of one end type (start or end) of wall , then function must be called for another end
        /// </summary>
        /// <param name="newGapDistance">
        /// New gap distance
        /// </param>
        /// <param name="endType">
        /// Where to change (start or end)
        /// </param>
        /// <param name="docH">
        /// Revit document
        /// </param>
        /// <param name="firstTime">
        /// Is this method used for first time (and for second too ) if yes , than non of the gaps have changed ,
        /// so if we use old method _RecalculateGapDistance than we have problem ,becouse it will always return new gap (which we will send) 
        /// and don't recalculate right information , thats why for this use we must use "RecalculatedGapDistanceProviders" who persist information about 
        /// gap distance (not only in entity attribute , but only in this provider in memory) for one calculation of form
        /// </param>
        private void ChangeGapDistanceOneEndWithProvider(double newGapDistance, WallEndType endType, DocumentContainer docH, bool firstTime = true)
        {
            try
            {
                // An end with no record is skipped, and nothing changes.
                if (WallEndsSplits != null && WallEndsSplits.ContainsKey(endType) && WallEndsSplits[endType] != null)
                {
                    // With a neighbour id, a wall is moved. Without one, only a WallStart record's
                    // stored gap changes, and a WallEnd record is left as it is.
                    if (!String.IsNullOrWhiteSpace(WallEndsSplits[endType].SplittedWallAfterGapUID))
                    {
                        var w = WallUtilities.GetWall(WallEndsSplits[endType].WallUID, docH.Doc);
                        var wallJoining = WallUtilities.GetWall(WallEndsSplits[endType].SplittedWallAfterGapUID, docH.Doc);

                        if (w != null && wallJoining != null)
                        {
                            // The enum value is cast to the end index that the provider passes to
                            // CurveUtils.GetEndPoint.
                            RecalculateDistanceInfo recalculateInfo = new RecalculateDistanceInfo
                            {
                                End = (int)endType,
                                W = w,
                                WallJoining = wallJoining,
                                WallSplitInfo = this
                            };

                            // The provider may return the opposite end from endType, if that is
                            // the end of w lying next to the neighbour.
                            RecalculatedDistanceResult result = _recalculatedDistanceProvider.Provide(recalculateInfo);

                            // A null result leaves both the wall and the stored gap unchanged.
                            if(result != null)
                            {
                                // Looks up the same neighbour again, this time to read its stored
                                // split information.
                                Wall wall0 = WallUtilities.GetWall(WallEndsSplits[endType].SplittedWallAfterGapUID, docH.Doc);

                                WallSplitPersitInformation wallSplitInformationAfterGap = WallSplitPersistance.GetWallSplitsInformation(wall0);
                                double multy = double.MinValue;
                                // multy is 1 when the neighbour already records newGapDistance at
                                // both of its ends, so this wall closes the whole difference.
                                // Otherwise it is 2, and this wall moves by only half of it.
                                if (wallSplitInformationAfterGap.WallEndsSplits.ContainsKey(WallEndType.WallStart) &&
                                    DoubleUtilities.IsDoublesEqual(newGapDistance, wallSplitInformationAfterGap.WallEndsSplits[WallEndType.WallStart].GapDistance) &&
                                    wallSplitInformationAfterGap.WallEndsSplits.ContainsKey(WallEndType.WallEnd) &&
                                    DoubleUtilities.IsDoublesEqual(newGapDistance, wallSplitInformationAfterGap.WallEndsSplits[WallEndType.WallEnd].GapDistance))
                                {
                                    multy = 1;
                                }
                                else
                                {
                                    multy = 2;
                                }

                                // Example: measured 0.5, new 0.3, multy 2 gives -(0.2)/2 = -0.1,
                                // so the wall is lengthened by 0.1. Measured 0.2, new 0.3, multy 1
                                // gives 0.1, so the wall is shortened by 0.1.
                                double shorterLen = -(result.RecalculatedDistance - newGapDistance) / multy;

                                if (w != null)
                                {
                                    XYZ newEndPoint = null;

                                    // A result of exactly 0 takes the lengthen branch with a
                                    // length of 0.
                                    if (shorterLen > 0)
                                    {
                                        newEndPoint = WallUtilities.MakeWallShorter(w, result.RecalculatedEnd, shorterLen);
                                    }
                                    else
                                    {
                                        shorterLen = Math.Abs(shorterLen);
                                        newEndPoint = WallUtilities.MakeWallLonger(w, result.RecalculatedEnd, shorterLen);
                                    }

                                    // The new gap is stored only when the move returned a point;
                                    // otherwise the old value stays.
                                    if (newEndPoint != null)
                                    {
                                        WallEndsSplits[endType].GapDistance = newGapDistance;
                                    }
                                }
                            }


                        }

                    }
                    else
                    {
                        if(endType == WallEndType.WallStart)
                        {
                            WallEndsSplits[WallEndType.WallStart].GapDistance = newGapDistance;
                        }
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Makes the same adjustment as the provider path, but measures with RecalculateGapDistance
        /// and always moves the end named by endType. There is no try/catch, so exceptions from the
        /// lookups reach the caller.
        /// </summary>
        private void ChangeGapDistanceOneEnd(double newGapDistance, WallEndType endType, Document doc, bool firstTime = true)
        {
            if (WallEndsSplits != null && WallEndsSplits.ContainsKey(endType) && WallEndsSplits[endType] != null)
            {
                double distanceArtificial = 0;

                if (!String.IsNullOrWhiteSpace(WallEndsSplits[endType].SplittedWallAfterGapUID))
                {
                    var w = WallUtilities.GetWall(WallEndsSplits[endType].WallUID, doc);

                    distanceArtificial = RecalculateGapDistance(w, endType, doc);

                    // -1 means the walls were not lined up or the end point was missing, so
                    // nothing is moved.
                    if (distanceArtificial != -1)
                    {
                        Wall wall0 = WallUtilities.GetWall(WallEndsSplits[endType].SplittedWallAfterGapUID, doc);

                        WallSplitPersitInformation wallSplitInformationAfterGap = WallSplitPersistance.GetWallSplitsInformation(wall0);
                        double multy = double.MinValue;
                        if (wallSplitInformationAfterGap.WallEndsSplits.ContainsKey(WallEndType.WallStart) &&
                            DoubleUtilities.IsDoublesEqual(newGapDistance, wallSplitInformationAfterGap.WallEndsSplits[WallEndType.WallStart].GapDistance) &&
                            wallSplitInformationAfterGap.WallEndsSplits.ContainsKey(WallEndType.WallEnd) &&
                            DoubleUtilities.IsDoublesEqual(newGapDistance, wallSplitInformationAfterGap.WallEndsSplits[WallEndType.WallEnd].GapDistance))
                        {
                            multy = 1;
                        }
                        else
                        {
                            multy = 2;
                        }


                        // Uses the same formula and the same multy rule as the provider path.
                        double shorterLen = -(distanceArtificial - newGapDistance) / multy;

                        if (w != null)
                        {
                            XYZ newEndPoint = null;

                            if (shorterLen > 0)
                            {
                                // Moves the end named by endType. If the wall's curve runs the
                                // other way, this is not necessarily the end facing the neighbour.
                                newEndPoint = WallUtilities.MakeWallShorter(w, (int)endType, shorterLen);
                            }
                            else
                            {
                                shorterLen = Math.Abs(shorterLen);
                                newEndPoint = WallUtilities.MakeWallLonger(w, (int)endType, shorterLen);
                            }

                            if (newEndPoint != null)
                            {
                                WallEndsSplits[endType].GapDistance = newGapDistance;
                            }
                        }
                    }
                }
                else
                {
                    if (endType == WallEndType.WallStart)
                    {
                        WallEndsSplits[WallEndType.WallStart].GapDistance = newGapDistance;
                    }
                }

            }
        }
        /// <summary>
        /// Recalculate gap distance
        /// </summary>
        private double RecalculateGapDistance(Wall wall, WallEndType endType, Document doc)
        {
            // Returns the gap only when this wall's end lies on the neighbour's curve as returned
            // by LengthenCurve. The test is that projecting the end point onto that curve lands on
            // the point itself (IsAlmostEqualTo). In every other case it returns -1.
            XYZ wallEndPointProjection = WallUtilities.GetWallEndPoint(wall, (int)endType);

            LocationCurve locationCurve = LocationUtils.GetLocationCurve(wall);

            if (wallEndPointProjection != null)
            {
                Wall connectedWall = WallUtilities.GetWall(WallEndsSplits[endType].SplittedWallAfterGapUID, doc);

                LocationCurve cl = LocationUtils.GetLocationCurve(connectedWall);

                Curve clCurve = WallUtilities.LengthenCurve(cl.Curve, doc);

                XYZ cPoint = ProjectionUtils.GetPointProjected(clCurve, wallEndPointProjection);

                if (cPoint != null)
                {
                    if (cPoint.IsAlmostEqualTo(wallEndPointProjection))
                    {
                        // Pairs this wall's start with the neighbour's end, and its end with the
                        // neighbour's start. This treats both walls as running in the same
                        // direction.
                        WallEndType wetOther = WallEndType.WallStart;
                        if (endType == WallEndType.WallStart)
                            wetOther = WallEndType.WallEnd;

                        return GetGapDistanceBetweenWalls(wall, connectedWall, endType, wetOther, doc);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Measures from wall0's chosen end to wall1's chosen end, with the distance taken along
        /// the direction of wall0's location line. That direction is reversed when wall0's start is
        /// paired with wall1's end.
        /// </summary>
        private double GetGapDistanceBetweenWalls(Wall wall0, Wall wall1, WallEndType wall0EndType, WallEndType wall1EndType, Document doc)
        {
            XYZ wall0Point = WallUtilities.GetWallEndPoint(wall0, (int)wall0EndType);
            XYZ wall1Point = WallUtilities.GetWallEndPoint(wall1, (int)wall1EndType);

            double gapDistance = -1;

            if(wall0EndType == WallEndType.WallStart && wall1EndType == WallEndType.WallEnd)
            {
                gapDistance = VectorUtils.GetDistanceByVector(wall0Point, wall1Point, LocationUtils.GetVectorOfElementLocationLine(wall0).Negate());
            }
            else
            {
                gapDistance = VectorUtils.GetDistanceByVector(wall0Point, wall1Point, LocationUtils.GetVectorOfElementLocationLine(wall0));
            }

            return gapDistance;
        }
    }
}
