/*
 * Takes a splitting curve and cuts its line into pieces according to how it passes across a set of
 * profile models projected on the frame plane. Each piece is returned as a copy of the original
 * splitting curve. GetCrossingFrameLinesNew does the work in two passes. The first pass chooses,
 * for each profile the line crosses, a segment of the line to set apart. The second pass cuts the
 * line at those segments, removes pieces that profile edges close off, and cuts the line again at
 * what is left. The division curve and profile edges are cast to Line throughout. Failures are
 * caught and yield partial or empty lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Intersect
{
    public class SplittingCurvesIntersectManager
    {
        public SplittingCurvesIntersectManager(List<ProfileCurveModel> curveModels, Plane framePlane)
        {
            ProfileCurveModels = curveModels;
            FramePlane = framePlane;
        }

        public List<ProfileCurveModel> ProfileCurveModels { get; set; }

        public Plane FramePlane { get; set; }

        /// <summary>
        /// The pieces come back from GetCrossingFrameLinesNew already projected. They are merged
        /// and de-duplicated, then each is wrapped in a clone of the incoming splitting curve.
        /// </summary>
        public List<SplittingCurve> IntersectDivisionCurves(SplittingCurve divisionCurve)
        {
            var curve = divisionCurve.SplitCurve;

            var crossingLines = GetCrossingFrameLinesNew(curve) ?? new List<Curve>();

            // Touching or overlapping collinear pieces become one curve, and pieces equal in
            // either direction are kept once.
            crossingLines = crossingLines.ConnectAllConnectedOrIntersectedParallelCurves().RemoveEqualCurvesAnyDirection();

            var divisionCurves = ConvertCurvesToDivisionCurves(divisionCurve, crossingLines);

            return divisionCurves;
        }

        private List<Curve> GetCrossingFrameLinesNew(Curve divisionCurve)
        {
            // Returned as an empty list when the division curve is null or the second pass throws.
            var tempList = new List<Curve>(); // Lines to return at end if failure

            var intersectedProfileCurveModels = new List<ProfileCurveModel>();
            var exlusionCurves = new List<Curve>();

            var tempDivisionLinesCollection =
                new List<Curve>(); // Temp Collection to add Profile Lines that their intersection crossing splitting line (non paralel and concurent)
            var allNotParalelProfileLines = new List<Curve>();
            var allParalelProfileLines = new List<Curve>();
            var allCrossingProfileLines = new List<Curve>();

            if (divisionCurve == null)
                return tempList;

            try
            {
                // The division curve and the profile curves are compared on the same frame plane,
                // so every later test works in projected coordinates.
                divisionCurve = ProjectionUtils.CurveProjectionOnPlane(divisionCurve, FramePlane);

                foreach (var profileCurveModel in ProfileCurveModels)
                {
                    var projectedCurves = ProjectionUtils.CurvesProjectionOnPlane(FramePlane, profileCurveModel.AllCurves);

                    var intersectingLine = GetProfileCrossingLine(divisionCurve, projectedCurves);

                    allCrossingProfileLines.Add(intersectingLine);

                    // Profiles crossed in fewer than two points give no crossing span and are not
                    // considered further.
                    if (intersectingLine == null) continue;

                    intersectedProfileCurveModels.Add(profileCurveModel);

                    var curvesOnDivisionLine = GetProfileCurvesOnSplittingLine(divisionCurve, projectedCurves);
                    curvesOnDivisionLine = curvesOnDivisionLine.ConnectAllConnectedOrIntersectedParallelCurves();

                    // The first two branches both keep a single collinear profile edge as the
                    // segment. The third keeps the crossing span when several collinear edges
                    // reach both ends of the division line. The fourth keeps it when those edges
                    // reach both ends of the span, but only if the check below passes.
                    if (curvesOnDivisionLine.Count == 1 &&
                        intersectingLine.IsCurvesEqualAnyDirection(curvesOnDivisionLine.First()))
                        tempDivisionLinesCollection.Add(curvesOnDivisionLine.First());
                    else if (curvesOnDivisionLine.Count == 1)
                        tempDivisionLinesCollection.Add(curvesOnDivisionLine.First());
                    else if (curvesOnDivisionLine.Count >= 2 &&
                             CurvesCollectionEndPointsContainsFirstLineEndPoints(divisionCurve, curvesOnDivisionLine))
                        tempDivisionLinesCollection.Add(intersectingLine);
                    else if (curvesOnDivisionLine.Count >= 2 &&
                             CurvesCollectionEndPointsContainsFirstLineEndPoints(intersectingLine, curvesOnDivisionLine))
                    {
                        // The first profile edge not parallel to the division line gives the
                        // direction along which all profile endpoints are sorted.
                        var thirdLine =
                            profileCurveModel.AllCurves.FirstOrDefault(x => !x.AreParallel(divisionCurve)); // not paralel to division line

                        var thirdLineVector = thirdLine.GetVectorOfCurve();

                        var thirdLineEndpoints = profileCurveModel.AllCurves.GetEndPoints(true);

                        thirdLineEndpoints = thirdLineEndpoints.SortPointsInDirection(thirdLineVector);

                        // This line runs from the first to the last sorted endpoint, spanning the
                        // profile across the division line.
                        Curve curveOfProfilesOfFrame = LineUtils.NewLineBound(thirdLineEndpoints.FirstOrDefault(),
                            thirdLineEndpoints.LastOrDefault());

                        curveOfProfilesOfFrame = ProjectionUtils.CurveProjectionOnPlane(curveOfProfilesOfFrame, FramePlane);

                        // The span is kept only if this profile-wide line touches the division
                        // line, either at an endpoint or with one of its ends inside the division
                        // line.
                        if (divisionCurve.AreConnected(curveOfProfilesOfFrame) ||
                                divisionCurve.IsOnCurveAndNotEndPoint(CurveUtils.GetEndPoint(curveOfProfilesOfFrame, 0)) ||
                                divisionCurve.IsOnCurveAndNotEndPoint(CurveUtils.GetEndPoint(curveOfProfilesOfFrame, 1))) // the line is connected to the divition line
                                tempDivisionLinesCollection.Add(intersectingLine);
                    }
                }
            }
            catch
            { }

            try
            {
                // Overlapping or touching segments from neighbouring profiles are joined before
                // cutting.
                tempDivisionLinesCollection = tempDivisionLinesCollection.ConnectAllConnectedOrIntersectedParallelCurves();

                // These pieces are the parts of the division line left once the collected segments
                // are cut out.
                exlusionCurves = DivideCurveByExcludingLinePart(divisionCurve, tempDivisionLinesCollection);

                var toRemove = new List<int>();

                intersectedProfileCurveModels.ForEach(profile => allParalelProfileLines.AddRange(profile.AllCurves.Where(profileCurve => divisionCurve.AreParallel(profileCurve))));
                // Only edges of profiles that produced a crossing span are used for the tests
                // below, split by whether they are parallel to the division line.
                intersectedProfileCurveModels.ForEach(profile => allNotParalelProfileLines.AddRange(profile.AllCurves.Where(profileCurve => !divisionCurve.AreParallel(profileCurve))));

                allNotParalelProfileLines = ProjectionUtils.CurvesProjectionOnPlane(FramePlane, allNotParalelProfileLines) ?? new List<Curve>();
                allParalelProfileLines = ProjectionUtils.CurvesProjectionOnPlane(FramePlane, allParalelProfileLines) ?? new List<Curve>();

                foreach (var exlusionCurve in exlusionCurves)
                {
                    // A piece overlapped by a non-parallel edge that is not connected to it is
                    // left in place.
                    var fullyCutCurves = allNotParalelProfileLines.Where(x =>
                        exlusionCurve.Intersect(x) == SetComparisonResult.Overlap &&
                        !exlusionCurve.AreConnected(x)).ToList();

                    if (fullyCutCurves.Count() > 0)
                        continue;

                    var edgesEndingAtStart = allNotParalelProfileLines.Count(x => x.AreConnectedInEndPoint(exlusionCurve, CurveUtils.GetEndPoint(exlusionCurve, 0)));
                    var edgesEndingAtEnd = allNotParalelProfileLines.Count(x => x.AreConnectedInEndPoint(exlusionCurve, CurveUtils.GetEndPoint(exlusionCurve, 1)));
                    var edgesThroughStart = allNotParalelProfileLines.Count(x => x.IsOnCurveAndNotEndPoint(CurveUtils.GetEndPoint(exlusionCurve, 0)));
                    var edgesThroughEnd = allNotParalelProfileLines.Count(x => x.IsOnCurveAndNotEndPoint(CurveUtils.GetEndPoint(exlusionCurve, 1)));

                    // A piece is removed when at least two non-parallel edges end at each of its
                    // ends and no edge passes through either end.
                    if (edgesEndingAtStart >= 2 && edgesEndingAtEnd >= 2 && edgesThroughStart == 0 && edgesThroughEnd == 0)
                        toRemove.Add(exlusionCurves.IndexOf(exlusionCurve));
                    else
                    {
                        // This filter holds non-parallel edges that overlap the piece and are
                        // connected to it.
                        var notParalelProfileLinesConnectedToExlusionCurve = 
                            allNotParalelProfileLines.Where(x => exlusionCurve.Intersect(x) == SetComparisonResult.Overlap && exlusionCurve.AreConnected(x)).ToList();

                        var connectedEdgesEndingAtStart = notParalelProfileLinesConnectedToExlusionCurve.Count(x => x.AreConnectedInEndPoint(exlusionCurve, CurveUtils.GetEndPoint(exlusionCurve, 0)));
                        var connectedEdgesEndingAtEnd = notParalelProfileLinesConnectedToExlusionCurve.Count(x => x.AreConnectedInEndPoint(exlusionCurve, CurveUtils.GetEndPoint(exlusionCurve, 1)));

                        // Otherwise the piece is still removed when at least two overlapping,
                        // connected non-parallel edges end at one of its ends.
                        if (connectedEdgesEndingAtStart >= 2 || connectedEdgesEndingAtEnd >= 2)
                            toRemove.Add(exlusionCurves.IndexOf(exlusionCurve));
                    }
                }

                // Indices are removed from highest to lowest so that earlier indices stay valid.
                toRemove.Reverse();

                toRemove.ForEach(index => exlusionCurves.RemoveAt(index));

                exlusionCurves = exlusionCurves.ConnectAllConnectedOrIntersectedParallelCurves();

                // The line is cut again at the remaining pieces, so the result is the line minus
                // those pieces.
                tempList = DivideCurveByExcludingLinePart(divisionCurve, exlusionCurves);

                return tempList;

            }
            catch { }

            return tempList;
        }

        /// <summary>
        /// Returns true only when both endpoints of firstLine match some endpoint in the collection
        /// under PointUtils.IsTwoPointsEqual.
        /// </summary>
        private bool CurvesCollectionEndPointsContainsFirstLineEndPoints(Curve firstLine,
            List<Curve> curvesCollection)
        {
            var firstLinePoints = CurveUtils.GetEndPoints(firstLine);

            var curvesCollectionPoints = CurveUtils.GetEndPoints(curvesCollection, true);

            var containsP1 =
                curvesCollectionPoints.Any(x =>
                    PointUtils.IsTwoPointsEqual(firstLinePoints.First(), x));

            var containsP2 =
                curvesCollectionPoints.Any(x =>
                    PointUtils.IsTwoPointsEqual(firstLinePoints.Last(), x));

            return containsP1 && containsP2;
        }

        /// <summary>
        /// Gathers every crossing point of the profile curves with the division line and sorts them
        /// along the line's direction. The outermost two bound the result. For example, crossings
        /// at 5, 2 and 3 along the line sort to 2, 3, 5 and give the segment 2 to 5. Fewer than two
        /// points give null.
        /// </summary>
        private Curve GetProfileCrossingLine(Curve divisionCurve, List<Curve> profileCurves)
        {
            var intersectPoints = new List<XYZ>();
            
            foreach (var profileCurve in profileCurves)
                intersectPoints.AddRange(profileCurve.GetIntersectPointsReal(divisionCurve));

            if (intersectPoints.Count < 2)
                return null;

            var comparer =
                new XYZ_ByDirectionComparer(
                    (divisionCurve as Line).Direction);

            intersectPoints.Sort(comparer);

            var p1 = intersectPoints.First();

            var p2 = intersectPoints.Last();

            var crossingLine = LineUtils.NewLineBound(p1, p2);

            return crossingLine;
        }

        /// <summary>
        /// Keeps only profile edges that are parallel to the division line and have all their
        /// points on it, meaning they lie along it.
        /// </summary>
        private List<Curve> GetProfileCurvesOnSplittingLine(Curve divisionCurve, List<Curve> profileCurves)
        {
            var curvesOnDivisionLine = new List<Curve>();

            foreach (var profileCurve in profileCurves)
                if ((divisionCurve as Line).IsLinesParallel(profileCurve as Line))
                    if ((divisionCurve as Line).IsAllPointsInLine((profileCurve as Line).GetPointsOfLine()))
                        curvesOnDivisionLine.Add(profileCurve);

            return curvesOnDivisionLine;
        }

        /// <summary>
        /// Cuts the line at every point of the exclude lines and drops pieces equal, in either
        /// direction, to an exclude line. For example, a line from 0 to 10 and an exclude line from
        /// 3 to 5 give pieces 0 to 3, 3 to 5 and 5 to 10, and 0 to 3 and 5 to 10 are returned.
        /// </summary>
        public List<Curve> DivideCurveByExcludingLinePart(Curve lineExcludeFrom, List<Curve> excluceLines)
        {
            var points = new List<XYZ>();
            var divisionLines = new List<Curve>();
            var result = new List<Curve>();

            points.AddRange(excluceLines.GetPointsOfCurves());

            divisionLines = DivideCurveByDivisionPoints(lineExcludeFrom, points);

            foreach (var divisionLine in divisionLines)
                if (!divisionLine.IsCurvesEqualAnyDirection(excluceLines))
                    result.Add(divisionLine);

            return result;
        }

        private List<SplittingCurve> ConvertCurvesToDivisionCurves(SplittingCurve originalSplittingCurve, List<Curve> curves)
        {
            var resultCuves = new List<SplittingCurve>();

            foreach (var curve in curves)
            {
                // Each piece keeps whatever CloneSplittingCurve copies from the original, with
                // only SplitCurve replaced.
                var divisionCurve = originalSplittingCurve.CloneSplittingCurve();

                divisionCurve.SplitCurve = curve;

                resultCuves.Add(divisionCurve);
            }

            return resultCuves;
        }

        public List<Curve> DivideCurveByDivisionPoints(Curve curve, List<XYZ> divisionPoints)
        {
            var lineList = new List<Curve>();

            // The curve's endpoints are added to the caller's list itself, so that list is changed
            // by the call.
            divisionPoints.Add((curve as Line).GetEndPoint(0));
            divisionPoints.Add((curve as Line).GetEndPoint(1));

            divisionPoints = divisionPoints.SortPointsInDirection((curve as Line).Direction);

            // Consecutive sorted points form the pieces. A pair for which LineUtils.NewLineBound
            // returns null adds no piece.
            for (int i = 0; i < divisionPoints.Count - 1; i++)
            {
                var initialPoint = divisionPoints[i];
                var finalPoint = divisionPoints[i + 1];
                var newLine = LineUtils.NewLineBound(initialPoint, finalPoint);
                if (newLine != null)
                    lineList.Add(LineUtils.NewLineBound(initialPoint, finalPoint));
            }

            return lineList;
        }
    }
}
