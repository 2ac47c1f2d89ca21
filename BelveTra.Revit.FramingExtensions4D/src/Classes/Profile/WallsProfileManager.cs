/*
 * Splits a wall layer's profile loop into top, bottom, left-side and right-side curve groups
 * relative to a given left direction, and adds two small Z-based helpers for curves and profiles.
 * A static switch decides whether the split is handed to ProfileCurveModelAnalyzer or done by the
 * inline legacy routine. The legacy routine sorts curves along the left direction to find the two
 * extreme side curves and locates them in the loop's own order. It then either walks the loop
 * between them or, for three-curve and some four-curve loops, assigns curves by index and by how
 * neighbouring curves meet. Afterwards the groups are trimmed with RecalculateProfileBottomCurves
 * and each curve is re-oriented to run along the left direction; exceptions are swallowed and
 * whatever was filled in is returned.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;
using System.Linq;
using BelveTra.Utilities;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public static class WallsProfileManager
    {
        /// <summary>
        /// Process-wide switch read on every call. When true, which is its initial value,
        /// GetProfileCurveModel goes straight to ProfileCurveModelAnalyzer and skips the legacy
        /// body below. Changing it affects every caller.
        /// </summary>
        public static bool NewProfileAnalyzeSystem = true;
        /// <summary>
        /// Returns an empty or partly filled model rather than throwing, because every legacy step
        /// after the setup sits inside catch-all blocks and a failure leaves the groups filled up
        /// to that point.
        /// </summary>
        public static ProfileCurveModel GetProfileCurveModel(HostObjectProfileInLayer wallsProfile, XYZ leftDir)
        {
            if (NewProfileAnalyzeSystem)
            {
                return ProfileCurveModelAnalyzer.GetProfileCurveModel(wallsProfile.Profile, wallsProfile.ProfileWithOpenings, leftDir, wallsProfile.FrameVectors.BottomToTop, true);
            }

            ProfileCurveModel curveModel = new ProfileCurveModel();
            CurveArray profile = wallsProfile.Profile;
            List<Curve> allCurves = new List<Curve>();
            try
            {
                Curve leftSide = null;
                Curve rightSide = null;
                // Used by FlipBottomWithTopIfNeeded to compare positions along the wall's
                // bottom-to-top axis.
                XYZ_ByDirectionComparer xyz_ByDirectionComparer = new XYZ_ByDirectionComparer(wallsProfile.FrameVectors.BottomToTop);
                CurveByDirectionComparer curveComparer = new CurveByDirectionComparer(leftDir, false);
                // allCurves keeps the loop order, which the index arithmetic below depends on.
                // curvesByDir is a separate copy sorted along leftDir, so its first and last
                // curves are the two extreme sides.
                allCurves = profile.ToList();
                List<Curve> curvesByDir = profile.ToList();
                curvesByDir.Sort(curveComparer);
                // First() throws on an empty profile; the outer catch then returns the empty
                // model.
                leftSide = curvesByDir.First();
                rightSide = curvesByDir.Last();
                int leftSideIndex = -1;
                int rightSideIndex = -1;
                if (leftSide != null)
                {
                    try
                    {
                        // The sorted extremes are matched back to loop positions by geometric
                        // equality with a 0.0001 tolerance. The index stays -1 if nothing matches
                        // or if the comparison throws.
                        leftSideIndex = allCurves.FindIndex(x => x.IsCurvesEqual(leftSide, 0.0001));
                    }
                    catch
                    {

                    }
                }
                if (rightSide != null)
                {
                    try
                    {
                        rightSideIndex = allCurves.FindIndex(x => x.IsCurvesEqual(rightSide, 0.0001));
                    }
                    catch
                    {

                    }
                }

                bool profileWithOpenings = true;
                // Built from the profile with openings, using the wall's own left-to-right and
                // bottom-to-top axes. Its curves are passed as reference geometry each time a
                // group is recalculated.
                var profileWithoutOpenings = GeometryAnalyzer.Analyzers.BaseProfileManager.GetProfileCurveModel(wallsProfile.ProfileWithOpenings, wallsProfile.FrameVectors.LeftToRight, wallsProfile.FrameVectors.BottomToTop, true).AllCurves;

                // A curve counts as a true side when its direction is perpendicular to leftDir. A
                // four-curve loop with at least one slanted extreme is "too small"; with both
                // extremes slanted it is also "inverted". A three-curve loop with both extremes
                // slanted is the triangle-on-top case.
                bool isProfileTooSmall = profile.Size == 4 && (!leftSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir) || !rightSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir));
                bool isProfileInverted = profile.Size == 4 && !leftSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir) && !rightSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir);
                bool isRectWithTriangleOnTop = profile.Size == 3 && !leftSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir) && !rightSide.GetVectorOfCurve().IsVectorsPerpendicular(leftDir);

                bool minimizeProfile = false;
                // Three-curve loops and four-curve loops with a slanted extreme are split by the
                // index rules below instead of by walking between the sides. minimizeProfile
                // records this choice so that the shared tail skips the steps already done here.
                if (profile.Size == 3 || isProfileTooSmall || (isProfileInverted && profileWithOpenings))
                {
                    minimizeProfile = true;
                    // Starts from the left extreme. If the right extreme is a line parallel to
                    // bottom-to-top, in either sense, the right extreme is chosen instead. Any
                    // exception here is swallowed and the current choice is kept.
                    bool isLeftSideTop = leftSideIndex != -1;
                    try
                    {
                        Line line = profile[rightSideIndex] as Line;
                        if (line != null)
                        {
                            if (line.Direction.IsAlmostEqualTo(wallsProfile.FrameVectors.BottomToTop) || line.Direction.IsAlmostEqualTo(wallsProfile.FrameVectors.BottomToTop.Negate()))
                            {
                                isLeftSideTop = false;
                            }
                        }
                    }
                    catch
                    {

                    }

                    // topIndex marks the extreme curve that is kept out of the top and bottom
                    // groups and later becomes the single side curve.
                    int topIndex = leftSideIndex;
                    if (!isLeftSideTop)
                    {
                        topIndex = rightSideIndex;
                    }

                    Curve diferentCurveIndex = null;

                    if (profile.Size == 3)
                    {
                        if (isRectWithTriangleOnTop)
                        {
                            // In the triangle case the split uses direction alone: curves whose
                            // vector points to the leftDir side (zero tolerance) go on top, and
                            // all others go below.
                            curveModel.TopCurves = allCurves
                                .FindAll(x => (x.GetVectorOfCurve().IsVectorPointingToSide(leftDir, 0.0)));

                            curveModel.BottomCurves = allCurves
                                .FindAll(x => !(x.GetVectorOfCurve().IsVectorPointingToSide(leftDir, 0.0)));
                        }
                        else
                        {
                            // The two curves other than topIndex keep their loop order, with the
                            // lower index going on top and the higher one below. Example: topIndex
                            // 1 gives top = curve 0 and bottom = curve 2. A topIndex of -1 adds
                            // nothing.
                            if (topIndex == 0)
                            {
                                curveModel.TopCurves.Add(allCurves[1]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                            }
                            else if (topIndex == 1)
                            {
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                            }
                            else if (topIndex == 2)
                            {
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.BottomCurves.Add(allCurves[1]);
                            }
                        }
                    }
                    else
                    {
                        if (profileWithOpenings)
                        {
                            if (isProfileInverted)
                            {
                                // An inverted four-curve loop starts from a fixed split by loop
                                // order, with curves 0 and 1 on top and curves 2 and 3 below.
                                // Curves are then moved between the groups according to
                                // IsConenctionPairValid.
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.TopCurves.Add(allCurves[1]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                                curveModel.BottomCurves.Add(allCurves[3]);

                                bool isTopPair = IsConenctionPairValid(curveModel.TopCurves[0], curveModel.TopCurves[1]);
                                bool isBottomPair = IsConenctionPairValid(curveModel.BottomCurves[0], curveModel.BottomCurves[1]);
                                // If only the top pair meets validly, one bottom curve that meets
                                // a top curve validly joins the top, leaving three curves on top
                                // and one below. The mirror case moves one top curve down.
                                if (isTopPair && !isBottomPair)
                                {
                                    if (IsConenctionPairValid(curveModel.TopCurves[0], curveModel.BottomCurves[0]) || IsConenctionPairValid(curveModel.TopCurves[1], curveModel.BottomCurves[0]))
                                    {
                                        curveModel.TopCurves.Add(curveModel.BottomCurves[0]);
                                        curveModel.BottomCurves.RemoveAt(0);
                                    }
                                    else if (IsConenctionPairValid(curveModel.TopCurves[0], curveModel.BottomCurves[1]) || IsConenctionPairValid(curveModel.TopCurves[1], curveModel.BottomCurves[1]))
                                    {
                                        curveModel.TopCurves.Add(curveModel.BottomCurves[1]);
                                        curveModel.BottomCurves.RemoveAt(1);
                                    }
                                }
                                else if (!isTopPair && isBottomPair)
                                {
                                    if (IsConenctionPairValid(curveModel.BottomCurves[0], curveModel.TopCurves[0]) || IsConenctionPairValid(curveModel.BottomCurves[1], curveModel.TopCurves[0]))
                                    {
                                        curveModel.BottomCurves.Add(curveModel.TopCurves[0]);
                                        curveModel.TopCurves.RemoveAt(0);
                                    }
                                    else if (IsConenctionPairValid(curveModel.BottomCurves[0], curveModel.TopCurves[1]) || IsConenctionPairValid(curveModel.BottomCurves[1], curveModel.TopCurves[1]))
                                    {
                                        curveModel.BottomCurves.Add(curveModel.TopCurves[1]);
                                        curveModel.TopCurves.RemoveAt(1);
                                    }
                                }
                                // If neither pair meets validly, a bottom curve is first moved up.
                                // Then the top curve that meets the remaining first bottom curve
                                // validly is moved down. The second step reads the lists as
                                // already changed by the first.
                                if (!isTopPair && !isBottomPair)
                                {
                                    if (IsConenctionPairValid(curveModel.TopCurves[0], curveModel.BottomCurves[0]) || IsConenctionPairValid(curveModel.TopCurves[1], curveModel.BottomCurves[0]))
                                    {
                                        curveModel.TopCurves.Add(curveModel.BottomCurves[0]);
                                        curveModel.BottomCurves.RemoveAt(0);
                                    }
                                    else if (IsConenctionPairValid(curveModel.TopCurves[0], curveModel.BottomCurves[1]) || IsConenctionPairValid(curveModel.TopCurves[1], curveModel.BottomCurves[1]))
                                    {
                                        curveModel.TopCurves.Add(curveModel.BottomCurves[1]);
                                        curveModel.BottomCurves.RemoveAt(1);
                                    }

                                    if (IsConenctionPairValid(curveModel.BottomCurves[0], curveModel.TopCurves[0]))
                                    {
                                        curveModel.BottomCurves.Add(curveModel.TopCurves[0]);
                                        curveModel.TopCurves.RemoveAt(0);
                                    }
                                    else if (IsConenctionPairValid(curveModel.BottomCurves[0], curveModel.TopCurves[1]))
                                    {
                                        curveModel.BottomCurves.Add(curveModel.TopCurves[1]);
                                        curveModel.TopCurves.RemoveAt(1);
                                    }
                                }
                            }
                            else
                            {
                                // Takes the neighbours of topIndex in loop order. The previous
                                // curve (wrapping from 0 to the last) goes on top, the next goes
                                // below, and the one after that is held back. Example: topIndex 0
                                // in a four-curve loop gives top = curve 3, bottom = curve 1, held
                                // = curve 2.
                                int diferentLeftIndex = topIndex - 1;
                                if (diferentLeftIndex == -1) diferentLeftIndex = profile.Size - 1;
                                int diferenBottomLeftIndex = (topIndex + 1) % profile.Size;
                                int diferenBottomRightIndex = (diferenBottomLeftIndex + 1) % profile.Size;

                                curveModel.TopCurves.Add(allCurves[diferentLeftIndex]);
                                curveModel.BottomCurves.Add(allCurves[diferenBottomLeftIndex]);
                                diferentCurveIndex = allCurves[diferenBottomRightIndex];
                            }
                        }
                        else
                        {
                            if (topIndex == 0)
                            {
                                curveModel.TopCurves.Add(allCurves[1]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                                curveModel.BottomCurves.Add(allCurves[3]);
                            }
                            else if (topIndex == 1)
                            {
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                                curveModel.BottomCurves.Add(allCurves[3]);
                            }
                            else if (topIndex == 2)
                            {
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.TopCurves.Add(allCurves[1]);
                                curveModel.BottomCurves.Add(allCurves[3]);
                            }
                            else if (topIndex == 3)
                            {
                                curveModel.TopCurves.Add(allCurves[0]);
                                curveModel.BottomCurves.Add(allCurves[1]);
                                curveModel.BottomCurves.Add(allCurves[2]);
                            }
                        }
                    }

                    // Runs before the held curve is placed, so the connection test below reads the
                    // bottom group as it stands after this step.
                    curveModel.FlipBottomWithTopIfNeeded(xyz_ByDirectionComparer);
                    if (profileWithOpenings)
                    {
                        if (diferentCurveIndex != null)
                        {
                            // The held curve goes on top only when it touches the first bottom
                            // curve and the two vectors taken from their shared point point to the
                            // same side (zero tolerance). Otherwise, including when the curves do
                            // not touch, it joins the bottom group.
                            var curvesConnectionData = CurveConnectionUtils.GetCurvesConnectionData(diferentCurveIndex, curveModel.BottomCurves.FirstOrDefault());
                            if (curvesConnectionData.IsConnected)
                            {
                                curvesConnectionData.GetVectorsFromConnectionPoint(out XYZ v1, out XYZ v2);
                                bool addToTop = v1.IsVectorPointingToSide(v2, 0.0);
                                if (!addToTop)
                                {
                                    curveModel.BottomCurves.Add(diferentCurveIndex);
                                }
                                else
                                {
                                    curveModel.TopCurves.Add(diferentCurveIndex);
                                }
                            }
                            else
                            {
                                curveModel.BottomCurves.Add(diferentCurveIndex);
                            }
                        }

                        // Sorting with the leftDir comparer restores an along-the-wall order after
                        // curves were appended out of place.
                        curveModel.TopCurves.Sort(curveComparer);
                        curveModel.BottomCurves.Sort(curveComparer);
                    }
                    else
                    {
                        if (profile.Size == 4)
                        {
                            if (curveModel.TopCurves.Count == 2 && curveModel.BottomCurves.Count == 1)
                            {
                                int topToAdd = curveModel.TopCurves.FindIndex(x => x.AreConnected(curveModel.BottomCurves[0], 0.0001));
                                if (topToAdd == -1) topToAdd = 1;
                                curveModel.BottomCurves.Add(curveModel.TopCurves[topToAdd]);
                                curveModel.TopCurves.RemoveAt(topToAdd);

                                curveModel.TopCurves.Sort(curveComparer);
                                curveModel.BottomCurves.Sort(curveComparer);
                            }
                        }
                    }

                    // The bottom group is saved as BottomCurvesUnCut before trimming.
                    // RecalculateProfileBottomCurves then reworks it against the reference curves
                    // built above and both stored profiles. The shared tail skips this for
                    // minimized loops so the trimming is not done twice.
                    curveModel.BottomCurvesUnCut = curveModel.BottomCurves.ToList();
                    curveModel.BottomCurves = ProfileCurveModelAnalyzer.RecalculateProfileBottomCurves(curveModel.BottomCurves, profileWithoutOpenings, wallsProfile.Profile, wallsProfile.ProfileWithOpenings);
                    // Except in the inverted and triangle cases, the topIndex curve becomes the
                    // one side curve, added to the left or right group depending on which extreme
                    // it was.
                    if (!isProfileInverted && !isRectWithTriangleOnTop)
                    {
                        if (isLeftSideTop)
                        {
                            curveModel.LeftSideCurves.Add(allCurves[leftSideIndex]);
                        }
                        else
                        {
                            curveModel.RightSideCurves.Add(allCurves[rightSideIndex]);
                        }
                    }
                }
                else
                {
                    // Regular loop: the top group takes the curves strictly after the left extreme
                    // up to the right extreme, in loop order. The bottom group takes the curves
                    // after the right extreme back round to the left one. This is skipped when
                    // both indices are 0.
                    if (leftSideIndex != 0 || rightSideIndex != 0)
                    {
                        // Counts the curves between the two extremes going forward with
                        // wrap-around. Example with five curves: left 1 and right 3 gives 1 curve
                        // (index 2), and from 3 back to 1 gives 2 curves (indices 4 and 0).
                        int topStartIndex = GetDistanceBetweenIndexes(leftSideIndex, rightSideIndex, allCurves.Count);
                        // Starts one past the left extreme, so neither extreme enters the top
                        // group. The modulo wraps past the last curve to index 0.
                        for (int i = leftSideIndex; i < leftSideIndex + topStartIndex; i++)
                        {
                            int index = (i + 1) % allCurves.Count;
                            curveModel.TopCurves.Add(allCurves[index]);
                        }

                        int bottomStartIndex = GetDistanceBetweenIndexes(rightSideIndex, leftSideIndex, allCurves.Count);
                        for (int i = rightSideIndex; i < rightSideIndex + bottomStartIndex; i++)
                        {
                            int index = (i + 1) % allCurves.Count;
                            curveModel.BottomCurves.Add(allCurves[index]);
                        }
                    }
                    // Labels the extremes by the vector from the first extreme's midpoint to the
                    // other's. If that vector points toward leftDir, the two keep their roles;
                    // otherwise they are swapped between the left and right groups.
                    XYZ v1Middle = CurveUtils.GetMiddlePointOfCurve(allCurves[leftSideIndex]);
                    XYZ v2Middle = CurveUtils.GetMiddlePointOfCurve(allCurves[rightSideIndex]);
                    XYZ dif = VectorUtils.GetVector(v1Middle, v2Middle);
                    if (dif.IsVectorPointingToSide(leftDir, 0.0))
                    {
                        curveModel.LeftSideCurves.Add(allCurves[leftSideIndex]);
                        curveModel.RightSideCurves.Add(allCurves[rightSideIndex]);
                    }
                    else
                    {
                        curveModel.LeftSideCurves.Add(allCurves[rightSideIndex]);
                        curveModel.RightSideCurves.Add(allCurves[leftSideIndex]);
                    }
                }

                try
                {
                    // Shared tail for both routes. It repeats the flip check, snapshots the top
                    // group before trimming, and trims the top group with the same routine. The
                    // bottom group is trimmed here only on the regular route.
                    curveModel.FlipBottomWithTopIfNeeded(xyz_ByDirectionComparer);
                    curveModel.TopCurvesUnCut = curveModel.TopCurves.ToList();
                    if (!minimizeProfile)
                    {
                        curveModel.BottomCurvesUnCut = curveModel.BottomCurves.ToList();
                        curveModel.BottomCurves = ProfileCurveModelAnalyzer.RecalculateProfileBottomCurves(curveModel.BottomCurves, profileWithoutOpenings, wallsProfile.Profile, wallsProfile.ProfileWithOpenings);
                    }
                    curveModel.TopCurves = ProfileCurveModelAnalyzer.RecalculateProfileBottomCurves(curveModel.TopCurves, profileWithoutOpenings, wallsProfile.Profile, wallsProfile.ProfileWithOpenings);

                    bool wasFlipped = false;
                    // Orients each top curve along leftDir. A curve with a negative dot product is
                    // reversed and marks the group as flipped. A perpendicular curve (dot equal to
                    // zero under IsDoublesEqual) is reversed only if an earlier curve in the list
                    // was flipped, so it follows that flip.
                    for (int i = 0; i < curveModel.TopCurves.Count; i++)
                    {
                        double dotVectors = curveModel.TopCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (dotVectors.IsDoublesEqual(0.0))
                        {
                            if (wasFlipped)
                            {
                                curveModel.TopCurves[i] = curveModel.TopCurves[i].ReverseCurve();
                            }
                        }
                        else if (dotVectors < 0.0)
                        {
                            curveModel.TopCurves[i] = curveModel.TopCurves[i].ReverseCurve();
                            wasFlipped = true;
                        }
                    }
                    // On the regular route, a flipped group whose order no longer runs along
                    // leftDir has its list order reversed. The uncut copy is reversed with it so
                    // the two lists stay index-aligned.
                    if (!minimizeProfile)
                    {
                        if (wasFlipped)
                        {
                            if (!curveModel.TopCurves.IsGoingByDirection(leftDir))
                            {
                                curveModel.TopCurves.Reverse();
                                curveModel.TopCurvesUnCut.Reverse();
                            }
                        }
                    }

                    // Once any top curve has been reversed, every uncut top curve is reversed too,
                    // whether or not its trimmed counterpart was.
                    if (wasFlipped)
                    {
                        for (int i = 0; i < curveModel.TopCurvesUnCut.Count; i++)
                        {
                            curveModel.TopCurvesUnCut[i] = curveModel.TopCurvesUnCut[i].ReverseCurve();
                        }
                    }

                    // Same orientation pass for the bottom group. The flag is reset first so that
                    // top flips do not carry over.
                    wasFlipped = false;
                    for (int i = 0; i < curveModel.BottomCurves.Count; i++)
                    {
                        double dotVectors = curveModel.BottomCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (dotVectors.IsDoublesEqual(0.0))
                        {
                            if (wasFlipped)
                            {
                                curveModel.BottomCurves[i] = curveModel.BottomCurves[i].ReverseCurve();
                            }
                        }
                        else if (dotVectors < 0.0)
                        {
                            curveModel.BottomCurves[i] = curveModel.BottomCurves[i].ReverseCurve();
                            wasFlipped = true;
                        }
                    }
                    if (!minimizeProfile)
                    {
                        if (wasFlipped)
                        {
                            if (!curveModel.BottomCurves.IsGoingByDirection(leftDir))
                            {
                                curveModel.BottomCurves.Reverse();
                                curveModel.BottomCurvesUnCut.Reverse();
                            }
                        }
                    }

                    if (wasFlipped)
                    {
                        for (int i = 0; i < curveModel.BottomCurvesUnCut.Count; i++)
                        {
                            curveModel.BottomCurvesUnCut[i] = curveModel.BottomCurvesUnCut[i].ReverseCurve();
                        }
                    }
                }
                catch
                {

                }
            }
            catch
            {

            }

            return curveModel;
        }

        /// <summary>
        /// Counts the loop indices strictly between startIndex and endIndex, walking forward with
        /// wrap-around. Equal indices fall into the wrap branch and give count - 1, meaning every
        /// other curve; for example, start 2, end 2, count 4 gives 1 + 2 = 3.
        /// </summary>
        private static int GetDistanceBetweenIndexes(int startIndex, int endIndex, int count)
        {
            int bottomStartIndex = 0;
            if (startIndex < endIndex)
            {
                bottomStartIndex = endIndex - startIndex - 1;
            }
            else
            {
                int first = count - 1 - startIndex;
                int second = endIndex;
                bottomStartIndex = first + second;
            }

            return bottomStartIndex;
        }

        /// <summary>
        /// True only when the two curves touch and, from their connection point, the first vector
        /// does not point to the side of the second (zero tolerance). Curves that do not touch
        /// count as invalid.
        /// </summary>
        private static bool IsConenctionPairValid(Curve firstCurve, Curve secondCurve)
        {
            bool valid = false;
            var topCurvesConnectionData = CurveConnectionUtils.GetCurvesConnectionData(firstCurve, secondCurve);
            if (topCurvesConnectionData.IsConnected)
            {
                topCurvesConnectionData.GetVectorsFromConnectionPoint(out XYZ v1, out XYZ v2);
                bool isValid = !v1.IsVectorPointingToSide(v2, 0.0);
                valid = isValid;
            }

            return valid;
        }

        /// <summary>
        /// Mean Z of the curve's two end points; for example, ends at Z 2 and 6 give 4. A null
        /// curve or a failure while reading the end points returns 0.0, which cannot be told apart
        /// from a real average of zero.
        /// </summary>
        public static double AverageZOfCurve(Curve c)
        {
            try
            {
                if (c != null)
                {
                    return (CurveUtils.GetEndPoint(c, 0).Z + CurveUtils.GetEndPoint(c, 1).Z) / 2.0;
                }
            }
            catch
            {

            }

            return 0.0;
        }

        /// <summary>
        /// Scans every tessellated point of every curve for the lowest Z. A strictly lower point
        /// adds a new entry keyed by its Z, so keys never collide. A point equal to the current
        /// minimum replaces that entry with its own curve and a single-point list. If tessellating
        /// a curve throws, the rest of that curve is skipped.
        /// </summary>
        public static KeyValuePair<double, Tuple<Curve, List<XYZ>>> GetMinZProfilePoints(CurveArray profile)
        {
            List<XYZ> pointsBetween = new List<XYZ>();
            try
            {
                double min = double.MaxValue;
                var points = new Dictionary<double, Tuple<Curve, List<XYZ>>>();
                if (profile != null)
                {
                    foreach (Curve c in profile)
                    {
                        if (c != null)
                        {
                            try
                            {
                                foreach (XYZ p in c.Tessellate())
                                {
                                    if (p != null)
                                    {
                                        if (p.Z < min)
                                        {
                                            min = p.Z;
                                            points.Add(p.Z, Tuple.Create(c, new List<XYZ> { p }));
                                        }
                                        else
                                        {
                                            if (p.Z == min)
                                            {
                                                points[p.Z] = Tuple.Create(c, new List<XYZ> { p });
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }

                    if (points.Count > 0)
                    {
                        // Last() takes the final entry as the dictionary enumerates it. A null
                        // profile, or one with no points, yields the default pair: key 0 with a
                        // null value.
                        return points.Last();
                    }
                }
            }
            catch
            {

            }

            return new KeyValuePair<double, Tuple<Curve, List<XYZ>>>();
        }

    }
}
