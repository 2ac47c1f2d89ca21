/*
 * Splits a closed profile loop into the top, bottom, left and right curve lists of a
 * ProfileCurveModel, relative to a left direction and a bottom-to-top direction.
 * GetProfileCurveModel wraps each curve with its end points, rotates the loop to start at the
 * leftmost curve, and walks it. Curves go into a first group until one reaches the rightmost
 * curve, and the rest go into a second group. Curves perpendicular to the left direction at the
 * group ends become side candidates. The groups become top and bottom, are swapped if the bottom
 * lies higher, and are replaced by matching curves of the openings profile when one is given.
 * Finally each chain is turned, if needed, so its first curve points toward the left direction.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;


namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    /// <summary>
    /// Caches a curve's start (parameter 0) and end (parameter 1) points once at construction; the
    /// setters are independent, so changing Curve later does not refresh them.
    /// </summary>
    public class CurveAndEndPoints
    {
        public Curve Curve { get; set; }
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }

        public CurveAndEndPoints(Curve curve)
        {
            this.Curve = curve;
            this.StartPoint = CurveUtils.GetEndPoint(curve, 0);
            this.EndPoint = CurveUtils.GetEndPoint(curve, 1);
        }


        /// <summary>
        /// True when either end point equals the given point within PointUtils tolerance, whatever
        /// the curve's direction.
        /// </summary>
        public bool JoinsToPoint(XYZ point)
        {
            return PointUtils.IsTwoPointsEqual(this.StartPoint, point) ||
                PointUtils.IsTwoPointsEqual(this.EndPoint, point);
        }
    }
    public static class ProfileCurveModelAnalyzer
    {
        /// <summary>
        /// Any exception is caught at the end, and unless throwException is true the caller gets
        /// the model as built so far; with an empty profile, for example, mostLeft is null, its
        /// first use throws, and no curves are added.
        /// </summary>
        public static ProfileCurveModel GetProfileCurveModel(this CurveArray profile, CurveArray profileWithOpenings,
            XYZ leftDir, XYZ bottomToTopDir, bool fixTopBottomDirections = true, bool throwException = false)
        {

            var curveModel = new ProfileCurveModel();

            try
            {
                List<Curve> profileAsList = profile.ToList();

                var allCurves = profileAsList.Select(curve => new CurveAndEndPoints(curve)).ToList();

                // The direction comparer sorts by start point along leftDir; the first entry is
                // taken as the leftmost curve and the last as the rightmost.
                var allCurvesOrderedbyLeftPoint = allCurves
                    .OrderBy(curveAndEndPoints => curveAndEndPoints.StartPoint,
                    new XYZ_ByDirectionComparer(leftDir)).ToList();



                var mostLeft = allCurvesOrderedbyLeftPoint.FirstOrDefault();
                var mostRight = allCurvesOrderedbyLeftPoint.LastOrDefault();


                // The sort lost the loop order, so mostLeft is found again in the original list by
                // start point and the loop is rotated around it. Example: loop A,B,C,D with C
                // leftmost gives startIndex 2 and order C,D,A,B, so the walk still follows
                // connected curves.
                var startIndex = allCurves.FindIndex(x => PointUtils.IsTwoPointsEqual(mostLeft.StartPoint, x.StartPoint));




                var orderedList = new List<CurveAndEndPoints>();
                orderedList.AddRange(allCurves.GetRange(startIndex, allCurves.Count - startIndex));
                if (startIndex > 0)
                {
                    orderedList.AddRange(allCurves.GetRange(0, startIndex));
                }


                var groupOne = new List<CurveAndEndPoints>();
                var groupTwo = new List<CurveAndEndPoints>();


                bool groupOneSelected = true;

                // Every curve up to and including the first one whose end point meets the
                // rightmost curve's start or end goes to groupOne, and all later curves go to
                // groupTwo; if no curve meets it, groupTwo stays empty.
                foreach (var item in orderedList)
                {
                    if (groupOneSelected)
                        groupOne.Add(item);
                    else
                        groupTwo.Add(item);

                    bool end = PointUtils.IsTwoPointsEqual(item.EndPoint, mostRight.StartPoint) ||
                        PointUtils.IsTwoPointsEqual(item.EndPoint, mostRight.EndPoint);

                    if (end)
                        groupOneSelected = false;
                }


                Curve profileLeftSideCurve;
                Curve profileRightSideCurve;

                // This call removes perpendicular curves from the ends of both groups, so it must
                // run before the groups are copied into TopCurves and BottomCurves.
                GetVerticalSideCurves(leftDir, groupOne, groupTwo, mostRight, mostLeft, out profileLeftSideCurve, out profileRightSideCurve);


                groupOne.ForEach(x => curveModel.TopCurves.Add(x.Curve));
                groupTwo.ForEach(x => curveModel.BottomCurves.Add(x.Curve));


                if (profileLeftSideCurve != null)
                {
                    curveModel.LeftSideCurves.Add(profileLeftSideCurve);
                }
                if (profileRightSideCurve != null)
                {
                    curveModel.RightSideCurves.Add(profileRightSideCurve);
                }


                XYZ_ByDirectionComparer bottomTopComparer = new XYZ_ByDirectionComparer(bottomToTopDir);


                // groupOne is only assumed to be the top; comparing both chains along
                // bottomToTopDir corrects that assumption.
                FlipBottomWithTopIfNeeded(curveModel, bottomTopComparer);

                #region Handle Cutting

                // The openings profile is analysed with the same directions, and its full curve
                // list selects the cut top and bottom curves; the UnCut lists keep the chains from
                // the plain profile. RecalculateProfileBottomCurves serves both sides here.
                if (profileWithOpenings != null)
                {
                    var profileOpenings = BaseProfileManager.GetProfileCurveModel(profileWithOpenings,
                        leftDir, bottomToTopDir).AllCurvesStartingFromLeftSide;

                    curveModel.BottomCurvesUnCut = curveModel.BottomCurves.ToList();
                    curveModel.BottomCurves = RecalculateProfileBottomCurves(curveModel.BottomCurves, profileOpenings, profile, profileWithOpenings);


                    curveModel.TopCurvesUnCut = curveModel.TopCurves.ToList();
                    curveModel.TopCurves = RecalculateProfileBottomCurves(curveModel.TopCurves, profileOpenings, profile, profileWithOpenings);



                    // When the first cut and first uncut curves point different ways, the uncut
                    // chain is reversed in order and, with fixTopBottomDirections, curve by curve,
                    // so both chains run alike.
                    if (curveModel.TopCurvesUnCut.Any() && curveModel.TopCurves.Any() &&
                        VectorUtils.IsVectorsEqual(
                        VectorUtils.GetVectorOfCurve(curveModel.TopCurvesUnCut.FirstOrDefault()),
                        VectorUtils.GetVectorOfCurve(curveModel.TopCurves.FirstOrDefault())) == false)
                    {

                        curveModel.TopCurvesUnCut.Reverse();
                        if (fixTopBottomDirections)
                        {
                            ReverseCurves(curveModel.TopCurvesUnCut);
                        }

                    }

                    if (curveModel.BottomCurvesUnCut.Any() && curveModel.BottomCurves.Any() &&
                        VectorUtils.IsVectorsEqual(
                        VectorUtils.GetVectorOfCurve(curveModel.BottomCurvesUnCut.FirstOrDefault()),
                        VectorUtils.GetVectorOfCurve(curveModel.BottomCurves.FirstOrDefault())) == false)
                    {

                        curveModel.BottomCurvesUnCut.Reverse();

                        if (fixTopBottomDirections)
                        {
                            ReverseCurves(curveModel.BottomCurvesUnCut);
                        }
                    }

                    #endregion
                }


                // b and t are true when the first bottom or top curve does not point toward
                // leftDir. The UnCut lists are flipped together with the cut ones so each pair
                // stays aligned. Reversing list order alone keeps each curve's own direction,
                // which is why fixTopBottomDirections also reverses every curve.
                var b = !VectorUtils.IsVectorPointingToSide(VectorUtils.GetVectorOfCurve(curveModel.BottomCurves.FirstOrDefault()), leftDir);
                var t = !VectorUtils.IsVectorPointingToSide(VectorUtils.GetVectorOfCurve(curveModel.TopCurves.FirstOrDefault()), leftDir);
                if (b)
                {
                    curveModel.BottomCurves.Reverse();
                    if (fixTopBottomDirections)
                    {
                        ReverseCurves(curveModel.BottomCurves);
                    }

                    curveModel.BottomCurvesUnCut.Reverse();
                    if (fixTopBottomDirections)
                    {
                        ReverseCurves(curveModel.BottomCurvesUnCut);
                    }
                }

                if (t)
                {
                    curveModel.TopCurves.Reverse();
                    if (fixTopBottomDirections)
                    {
                        ReverseCurves(curveModel.TopCurves);
                    }

                    curveModel.TopCurvesUnCut.Reverse();
                    if (fixTopBottomDirections)
                    {
                        ReverseCurves(curveModel.TopCurvesUnCut);
                    }
                }
            }
            catch
            {
                // A caller that cannot go on with a partial model asks for the failure itself.
                if (throwException) throw;
            }
            return curveModel;
        }

        /// <summary>
        /// Replaces each curve in place with its reversed copy while keeping list order; callers
        /// pair it with List.Reverse to run a whole chain the other way.
        /// </summary>
        private static void ReverseCurves(List<Curve> curves)
        {
            for (int i = 0; i < curves.Count; i++)
            {
                curves[i] = CurveUtils.ReverseCurve(curves[i]);
            }
        }

        /// <summary>
        /// Assigns at most one left and one right side from the candidates, checking only the first
        /// and the last. A candidate touching the rightmost curve's start point becomes rightSide,
        /// and one touching the leftmost curve's start point becomes leftSide; one curve can fill
        /// both. Other candidates are dropped, since they are already removed from the groups, and
        /// sides stay null when nothing matches.
        /// </summary>
        private static void GetVerticalSideCurves(XYZ leftDir,
            List<CurveAndEndPoints> groupOne,
            List<CurveAndEndPoints> groupTwo,
            CurveAndEndPoints mostRight,
            CurveAndEndPoints mostLeft,
            out Curve leftSide, out Curve rightSide)
        {

            leftSide = null;
            rightSide = null;

            var verticalSides = GetVerticalSidePretenders(leftDir, groupOne, groupTwo);


            if (verticalSides.Any())
            {
                var removed = false;

                if (verticalSides.FirstOrDefault().JoinsToPoint(mostRight.StartPoint))
                {
                    rightSide = verticalSides.FirstOrDefault().Curve;
                    removed = true;
                }


                if (verticalSides.FirstOrDefault().JoinsToPoint(mostLeft.StartPoint))
                {
                    leftSide = verticalSides.FirstOrDefault().Curve;
                    removed = true;
                }

                // The flag is reset after the first removal so the second removal depends only on
                // whether the last candidate matched.
                if (removed)
                {
                    verticalSides.RemoveAt(0);
                    removed = false;
                }


                if (verticalSides.Count > 0)
                {
                    if (verticalSides.LastOrDefault().JoinsToPoint(mostRight.StartPoint))
                    {
                        rightSide = verticalSides.LastOrDefault().Curve;
                        removed = true;
                    }

                    if (verticalSides.LastOrDefault().JoinsToPoint(mostLeft.StartPoint))
                    {
                        leftSide = verticalSides.LastOrDefault().Curve;
                        removed = true;
                    }
                }

                if (removed)
                {
                    verticalSides.RemoveAt(verticalSides.Count - 1);
                }
            }

        }

        /// <summary>
        /// Moves, not copies, curves perpendicular to leftDir from the first and last positions of
        /// each group, in the order groupOne first, groupOne last, groupTwo first, groupTwo last.
        /// The Count &gt; 1 checks stop a lone remaining curve being tested twice.
        /// </summary>
        private static List<CurveAndEndPoints> GetVerticalSidePretenders(XYZ leftDir,
            List<CurveAndEndPoints> groupOne,
            List<CurveAndEndPoints> groupTwo)
        {

            var verticalSides = new List<CurveAndEndPoints>();

            if (groupOne.Count > 0)
            {
                if (VectorUtils.IsVectorsPerpendicular(leftDir, VectorUtils.GetVectorOfCurve(groupOne.FirstOrDefault().Curve)))
                {
                    verticalSides.Add(groupOne.FirstOrDefault());
                    groupOne.RemoveAt(0);
                }


                if (groupOne.Count > 1)
                {
                    if (VectorUtils.IsVectorsPerpendicular(leftDir, VectorUtils.GetVectorOfCurve(groupOne.LastOrDefault().Curve)))
                    {
                        verticalSides.Add(groupOne.LastOrDefault());
                        groupOne.RemoveAt(groupOne.Count - 1);
                    }
                }
            }

            if (groupTwo.Count > 0)
            {
                if (VectorUtils.IsVectorsPerpendicular(leftDir, VectorUtils.GetVectorOfCurve(groupTwo.FirstOrDefault().Curve)))
                {
                    verticalSides.Add(groupTwo.FirstOrDefault());
                    groupTwo.RemoveAt(0);
                }


                if (groupTwo.Count > 1)
                {
                    if (VectorUtils.IsVectorsPerpendicular(leftDir, VectorUtils.GetVectorOfCurve(groupTwo.LastOrDefault().Curve)))
                    {
                        verticalSides.Add(groupTwo.LastOrDefault());
                        groupTwo.RemoveAt(groupTwo.Count - 1);
                    }
                }
            }


            return verticalSides;
        }

        /// <summary>
        /// Compares the mid points of each chain's end points along the comparer's direction; when
        /// the bottom is greater, the two list references are exchanged and no curves are copied.
        /// </summary>
        public static void FlipBottomWithTopIfNeeded(this ProfileCurveModel curveModel,
            XYZ_ByDirectionComparer bottomTopComparer)
        {
            var topCurvesMiddlePoint = PointUtils.GetMiddlePoint(curveModel.TopCurves.GetEndPoints(true));
            var bottomCurveMiddlePoint = PointUtils.GetMiddlePoint(curveModel.BottomCurves.GetEndPoints(true));


            if (bottomTopComparer.IsGreater(bottomCurveMiddlePoint, topCurvesMiddlePoint))
            {
                var topCopyClone = curveModel.TopCurves;
                curveModel.TopCurves = curveModel.BottomCurves;
                curveModel.BottomCurves = topCopyClone;
            }

        }


        /// <summary>
        /// Returns the input list itself when both profiles have the same curve count. Otherwise it
        /// collects each curve of allCurves that Intersect reports Equal to, or that matches in
        /// either direction, some input curve. The results follow allCurves order, and a curve
        /// matching two input curves is added twice. An exception returns what was built so far, or
        /// the input list when profileWithOpenings is null.
        /// </summary>
        public static List<Curve> RecalculateProfileBottomCurves(
            List<Curve> profileBottomCurves,
            List<Curve> allCurves,
            CurveArray profile,
            CurveArray profileWithOpenings)
        {
            var newProfileCurrves = profileBottomCurves;

            try
            {
                if ((profile.Size != profileWithOpenings.Size))
                {
                    newProfileCurrves = new List<Curve>();
                    foreach (var item in allCurves)
                    {
                        foreach (var profileBottomCurve in profileBottomCurves)
                        {
                            var result = item.Intersect(profileBottomCurve);
                            if (result == SetComparisonResult.Equal || item.IsCurvesEqualAnyDirection(profileBottomCurve))
                            {
                                newProfileCurrves.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            { }

            return newProfileCurrves;
        }

        /// <summary>
        /// Applies the same selection, but the outer loop runs over the input curves, so the result
        /// follows their order first and allCurves order within each.
        /// </summary>
        public static List<Curve> RecalculateProfileBottomCurvesOther(
            List<Curve> profileBottomCurves,
            List<Curve> allCurves,
            CurveArray profile,
            CurveArray profileWithOpenings)
        {
            var newProfileCurrves = profileBottomCurves;

            try
            {
                if ((profile.Size != profileWithOpenings.Size))
                {
                    newProfileCurrves = new List<Curve>();
                    foreach (var profileBottomCurve in profileBottomCurves)
                    {
                        foreach (var item in allCurves)
                        {
                            var result = item.Intersect(profileBottomCurve);
                            if (result == SetComparisonResult.Equal || item.IsCurvesEqualAnyDirection(profileBottomCurve))
                            {
                                newProfileCurrves.Add(item);
                            }
                        }
                    }
                }
            }
            catch
            { }

            return newProfileCurrves;
        }








        /// <summary>
        /// Null, empty or throwing input gives false. With two or more curves the result is only
        /// whether the first curve's end meets the second's start, meaning the chain runs in stored
        /// order; direction is used only for a single curve.
        /// </summary>
        public static bool IsGoingByDirection(this List<Curve> curves, XYZ direction)
        {
            try
            {
                if (curves != null)
                {
                    if (curves.Count > 1)
                    {
                        return PointUtils.IsTwoPointsEqualByDoubleComparison(CurveUtils.GetEndPoint(curves[0], 1), CurveUtils.GetEndPoint(curves[1], 0));
                    }
                    else if (curves.Count == 1)
                        return VectorUtils.IsVectorPointingToSide(VectorUtils.GetVectorOfCurve(curves[0]), direction);
                }
            }
            catch
            { }

            return false;
        }
    }
}
