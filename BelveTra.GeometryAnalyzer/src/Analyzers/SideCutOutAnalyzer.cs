/*
 * Finds cut-out loops in an ordered loop of curves. It picks the curves lying on one cut line,
 * orders them along the frame's bottom-to-top direction, and for each neighbouring pair takes the
 * shorter run of loop curves between them, closed by a straight line. CalculateSideCutOutLoops
 * uses one given line, while CalculateTopBottomCutOutLoops tries each curve parallel to the frame
 * direction and lets the caller reject it. Both go through GetInnerClosedProfile and CloseLoop.
 * Positions in allCurves are read as loop order, so the list must follow the loop.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities.GenericUtils;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.GeometryAnalyzer.Analyzers
{
    public class SideCutOutAnalyzer
    {
        /// <summary>
        /// Returns an empty list for three or fewer curves or fewer than two curves on the cut
        /// line; any exception is swallowed and the loops collected so far are returned.
        /// </summary>
        public List<List<Curve>> CalculateSideCutOutLoops(List<Curve> allCurves, Curve cutWithCurve, XYZ frameBottomToTopDirection)
        {
            List<List<Curve>> result = new List<List<Curve>>();
            try
            {
                if (allCurves.Count > 3)
                {
                    // The clone is made unbounded so curves on the same line beyond cutWithCurve's
                    // extent still match, while the caller's curve stays bounded.
                    Curve cutWith = cutWithCurve.Clone();
                    cutWith.MakeUnbound();
                    List<Curve> curvesOnCutLine = allCurves.FindAll(c => IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith));
                    if (curvesOnCutLine.Count >= 2)
                    {
                        // After this ordering each consecutive pair (i, i + 1) is tried as the two
                        // edges bounding one cut-out, so n curves on the line give n - 1 attempts.
                        curvesOnCutLine.Sort(new CurveByDirectionComparer(frameBottomToTopDirection, false));
                        for (int i = 0; i < curvesOnCutLine.Count - 1; i++)
                        {
                            List<Curve> innerClosedProfile = GetInnerClosedProfile(allCurves, curvesOnCutLine[i], curvesOnCutLine[i + 1]);
                            if (innerClosedProfile.Any())
                            {
                                result.Add(innerClosedProfile);
                            }
                        }
                    }
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// The callback receives each candidate line together with the loops found so far, so the
        /// caller can reject a line based on earlier results.
        /// </summary>
        public List<List<Curve>> CalculateTopBottomCutOutLoops(List<Curve> allCurves, XYZ frameBottomToTopDirection, Func<Curve, List<List<Curve>>, bool> isCurveIsValidToFormCutOut)
        {
            List<List<Curve>> result = new List<List<Curve>>();
            try
            {
                if (allCurves.Count > 3)
                {
                    // Candidates are curves whose direction equals frameBottomToTopDirection in
                    // either sense.
                    List<Curve> cutOutsCutLines = allCurves.FindAll(c => VectorUtils.IsVectorsEqualAnySide(VectorUtils.GetVectorOfCurve(c), frameBottomToTopDirection));
                    foreach (var cutOutsCutLine in cutOutsCutLines)
                    {
                        if (isCurveIsValidToFormCutOut(cutOutsCutLine, result))
                        {
                            Curve cutWith = cutOutsCutLine.Clone();
                            cutWith.MakeUnbound();
                            List<Curve> curvesOnCutLine = allCurves.FindAll(c => IntersectionUtils.IsCurvesSubsetOrEqual(c, cutWith));
                            if (curvesOnCutLine.Count >= 2)
                            {
                                curvesOnCutLine.Sort(new CurveByDirectionComparer(frameBottomToTopDirection, false));
                                for (int i = 0; i < curvesOnCutLine.Count - 1; i++)
                                {
                                    List<Curve> innerClosedProfile = GetInnerClosedProfile(allCurves, curvesOnCutLine[i], curvesOnCutLine[i + 1]);
                                    if (innerClosedProfile.Any())
                                    {
                                        result.Add(innerClosedProfile);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch{}
            return result;
        }

        /// <summary>
        /// Both touching curves are located by geometry in either direction; FindIndex keeps the
        /// first match, and a missing curve or both matching one entry gives an empty list.
        /// </summary>
        private List<Curve> GetInnerClosedProfile(List<Curve> allCurves, Curve sideTouchingCurve1, Curve sideTouchingCurve2)
        {
            List<Curve> result = new List<Curve>();
            int index1 = allCurves.FindIndex(c => CurveUtils.IsCurvesEqualAnyDirection(c, sideTouchingCurve1));
            int index2 = allCurves.FindIndex(c => CurveUtils.IsCurvesEqualAnyDirection(c, sideTouchingCurve2));
            if(index1 != -1 && index2 != -1 && index1 != index2)
            {
                if (index1 > index2)
                {
                    SwapUtills.Swap(ref index1, ref index2);
                }

                // With 10 curves and indices 1 and 6, result1 takes 2 to 5 and result2 wraps
                // around with 7, 8, 9 and 0; the touching curves are in neither.
                List<Curve> result1 = new List<Curve>();
                for (int i = index1 + 1; i < index2; i++)
                {
                    result1.Add(allCurves[i]);
                }

                List<Curve> result2 = new List<Curve>();
                for (int i = index2 + 1; i < allCurves.Count; i++)
                {
                    result2.Add(allCurves[i]);
                }
                for (int i = 0; i < index1; i++)
                {
                    result2.Add(allCurves[i]);
                }

                // The shorter path is taken as the inner cut-out, e.g. 4 m against 20 m picks the
                // 4 m path.
                bool result1IsShorter = result1.Sum(x => x.ApproximateLength) < result2.Sum(x => x.ApproximateLength);
                // On equal lengths the comparison is false, so the wrap-around path result2 is
                // kept.
                if (result1IsShorter)
                {
                    result = result1;
                }
                else
                {
                    result = result2;
                }
                // Paths of fewer than three curves are dropped; longer ones get a closing line
                // from CloseLoop.
                if (result.Count < 3)
                {
                    result.Clear();
                }
                else
                {
                    result = CloseLoop(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the curves strictly between startIndex and endIndex, and returns empty when
        /// either index is -1, the indices are equal, or fewer than three curves lie between.
        /// </summary>
        private List<Curve> GetClosedProfile(List<Curve> allCurves, int startIndex, int endIndex, bool iterateFromEndIndexToEndOfListAndToStart)
        {
            List<Curve> result = new List<Curve>();

            if (startIndex != -1 && endIndex != -1 && startIndex != endIndex)
            {
                for (int i = startIndex + 1; i < endIndex; i++)
                {
                    result.Add(allCurves[i]);
                }
                if (result.Count < 3)
                {
                    result.Clear();
                }
            }
            return result;
        }

        /// <summary>
        /// Appends a line from the end of the last curve to the start of the first, changing and
        /// returning the same list. For exactly two curves whose first line comes back null, the
        /// opposite ends are joined instead. An empty list throws inside the try and is returned
        /// unchanged.
        /// </summary>
        public static List<Curve> CloseLoop(List<Curve> unclosedLoop)
        {
            try
            {
                // close the loop
                var firstEdge = unclosedLoop.First();
                var lastEdge = unclosedLoop.Last();
                Line lineConnectingEndsOfTheCurves = LineUtils.NewLineBound(CurveUtils.GetEndPoint(lastEdge, 1), CurveUtils.GetEndPoint(firstEdge, 0));
                if(unclosedLoop.Count == 2 && lineConnectingEndsOfTheCurves == null)
                {
                    lineConnectingEndsOfTheCurves = LineUtils.NewLineBound(CurveUtils.GetEndPoint(lastEdge, 0), CurveUtils.GetEndPoint(firstEdge, 1));
                }
                unclosedLoop.Add(lineConnectingEndsOfTheCurves);
            }
            catch { }
            return unclosedLoop;
        }
    }
}
