/*
 * Moves the curves of a ProfileCurveModel by an opening's offsets and then rejoins the corners.
 * OffsetProfile runs three steps in order: each curve group is translated along the frame vectors,
 * side curves are turned toward bottom-to-top, and the highest and lowest side curve on each side
 * are cut or extended to the unbound intersection with the first (left) or last (right) top and
 * bottom curve, which are cut at the same point. The model is changed in place, and each step has
 * its own empty catch, so a failure keeps the work done before it.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Geometry.DataClasses;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Opening;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile {
    public static class ProfileCurveModelOffseter {
        /// <summary>
        /// Public entry point; profileModel is modified in place and nothing is returned.
        /// </summary>
        public static void OffsetProfileCurveModel(ProfileCurveModel profileModel, OpeningOffsets offsetInfo, FrameVectorBase frameV) {
            OffsetProfile(profileModel, offsetInfo, frameV);
        }
        private static void OffsetProfile(ProfileCurveModel profileModel, OpeningOffsets offsetInfo, FrameVectorBase frameV) {
            OffsetAllProfileLines(profileModel, offsetInfo, frameV);
            FixLeftRightSideCurvesToGoUp(profileModel, frameV);
            try {
                // The highest left curve is trimmed against the first top curve and the lowest left
                // curve against the first bottom curve.
                // If there are no top or bottom curves, the index throws and the empty catch ends
                // the whole left-side pass.
                GetHighestAndLowestSideCurveIndexes(profileModel.LeftSideCurves, frameV.BottomToTop, out int leftTopIndex, out int leftBottomIndex);
                for (int i = 0; i < profileModel.LeftSideCurves.Count; i++) {
                    Curve topCurve = profileModel.TopCurves[0];
                    Curve bottomCurve = profileModel.BottomCurves[0];
                    Curve leftCurveUnbounded = CurveUtils.MakeUnbound(profileModel.LeftSideCurves[i]);
                    Curve topCurveUnbounded = CurveUtils.MakeUnbound(topCurve);
                    Curve bottomCurveUnbounded = CurveUtils.MakeUnbound(bottomCurve);
                    // Top and bottom chains are treated as running left to right: at the left
                    // corner the first top and first bottom curves take the intersection as their
                    // start. The highest side curve keeps its start and ends at the top
                    // intersection, and the lowest starts at the bottom intersection.
                    XYZ intersection = leftCurveUnbounded.GetCurvesIntersectionPoint(topCurveUnbounded);
                    if (i == leftTopIndex && intersection != null) {
                        profileModel.LeftSideCurves[i] = ChangeCurve(profileModel.LeftSideCurves[i].GetEndPoint(0), intersection, profileModel.LeftSideCurves[i]);
                        profileModel.TopCurves[0] = ChangeCurve(intersection, profileModel.TopCurves[0].GetEndPoint(1), profileModel.TopCurves[0]);
                    }
                    intersection = leftCurveUnbounded.GetCurvesIntersectionPoint(bottomCurveUnbounded);
                    // A single side curve that is both highest and lowest gets both trims. The
                    // bottom intersection still comes from the untrimmed unbound copy, and the end
                    // just set at the top is kept; e.g. a left line from height 0.2 to 2.8 between
                    // a top at 3 and a bottom at 0 becomes a line from 0 to 3.
                    if (i == leftBottomIndex && intersection != null) {
                        profileModel.LeftSideCurves[i] = ChangeCurve(intersection, profileModel.LeftSideCurves[i].GetEndPoint(1), profileModel.LeftSideCurves[i]);
                        profileModel.BottomCurves[0] = ChangeCurve(intersection, profileModel.BottomCurves[0].GetEndPoint(1), profileModel.BottomCurves[0]);
                    }
                }
                // With no left curves, the first top and first bottom curves are joined to each
                // other, both starting at their intersection; if no intersection is returned they
                // stay unchanged.
                if (profileModel.LeftSideCurves.Count == 0) {
                    XYZ intersection = CurveUtils.MakeUnbound(profileModel.TopCurves[0]).GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(profileModel.BottomCurves[0]));
                    if (intersection != null) {
                        profileModel.BottomCurves[0] = ChangeCurve(intersection, profileModel.BottomCurves[0].GetEndPoint(1), profileModel.BottomCurves[0]);
                        profileModel.TopCurves[0] = ChangeCurve(intersection, profileModel.TopCurves[0].GetEndPoint(1), profileModel.TopCurves[0]);
                    }
                }
            }
            catch { }
            try {
                // The right pass mirrors the left one on the last top and last bottom curves,
                // which keep their start and end at the intersection; an empty right list skips
                // the loop.
                GetHighestAndLowestSideCurveIndexes(profileModel.RightSideCurves, frameV.BottomToTop, out int rightTopIndex, out int rightBottomIndex);
                for (int i = 0; i < profileModel.RightSideCurves.Count; i++) {
                    Curve topCurve = profileModel.TopCurves[profileModel.TopCurves.Count - 1];
                    Curve bottomCurve = profileModel.BottomCurves[profileModel.BottomCurves.Count - 1];
                    Curve rightCurveUnbounded = CurveUtils.MakeUnbound(profileModel.RightSideCurves[i]);
                    Curve topCurveUnbounded = CurveUtils.MakeUnbound(topCurve);
                    Curve bottomCurveUnbounded = CurveUtils.MakeUnbound(bottomCurve);
                    XYZ intersection = rightCurveUnbounded.GetCurvesIntersectionPoint(topCurveUnbounded);
                    if (i == rightTopIndex && intersection != null) {
                        profileModel.RightSideCurves[i] = ChangeCurve(profileModel.RightSideCurves[i].GetEndPoint(0), intersection, profileModel.RightSideCurves[i]);
                        profileModel.TopCurves[profileModel.TopCurves.Count - 1] =
                            ChangeCurve(profileModel.TopCurves[profileModel.TopCurves.Count - 1].GetEndPoint(0),
                            intersection, profileModel.TopCurves[profileModel.TopCurves.Count - 1]);
                    }
                    intersection = rightCurveUnbounded.GetCurvesIntersectionPoint(bottomCurveUnbounded);
                    if (i == rightBottomIndex && intersection != null) {
                        profileModel.RightSideCurves[i] = ChangeCurve(intersection, profileModel.RightSideCurves[i].GetEndPoint(1), profileModel.RightSideCurves[i]);
                        profileModel.BottomCurves[profileModel.BottomCurves.Count - 1] =
                            ChangeCurve(profileModel.BottomCurves[profileModel.BottomCurves.Count - 1].GetEndPoint(0),
                            intersection, profileModel.BottomCurves[profileModel.BottomCurves.Count - 1]);
                    }
                }
                // With no right curves, as after the three-curve floor path, which fills only
                // LeftSideCurves, the last top and bottom curves both end at their mutual
                // intersection.
                if (profileModel.RightSideCurves.Count == 0) {
                    XYZ intersection = CurveUtils.MakeUnbound(profileModel.TopCurves[profileModel.TopCurves.Count - 1])
                            .GetCurvesIntersectionPoint(CurveUtils.MakeUnbound(profileModel.BottomCurves[profileModel.BottomCurves.Count - 1]));
                    if (intersection != null) {
                        profileModel.TopCurves[profileModel.TopCurves.Count - 1] =
                            ChangeCurve(profileModel.TopCurves[profileModel.TopCurves.Count - 1].GetEndPoint(0),
                            intersection, profileModel.TopCurves[profileModel.TopCurves.Count - 1]);
                        profileModel.BottomCurves[profileModel.BottomCurves.Count - 1] =
                            ChangeCurve(profileModel.BottomCurves[profileModel.BottomCurves.Count - 1].GetEndPoint(0),
                            intersection, profileModel.BottomCurves[profileModel.BottomCurves.Count - 1]);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Finds the side curve whose upper end (end point 1) lies highest along up and the one whose
        /// lower end (end point 0) lies lowest. On a tie the earlier curve is kept, and an empty list
        /// gives 0 for both.
        /// </summary>
        private static void GetHighestAndLowestSideCurveIndexes(List<Curve> sideCurves, XYZ up, out int topIndex, out int bottomIndex) {
            topIndex = 0;
            bottomIndex = 0;
            for (int j = 1; j < sideCurves.Count; j++) {
                if (sideCurves[j].GetEndPoint(1).DotProduct(up) > sideCurves[topIndex].GetEndPoint(1).DotProduct(up))
                    topIndex = j;
                if (sideCurves[j].GetEndPoint(0).DotProduct(up) < sideCurves[bottomIndex].GetEndPoint(0).DotProduct(up))
                    bottomIndex = j;
            }
        }
        /// <summary>
        /// Rebuilds a curve between new end points: an arc becomes a new arc through the old arc's
        /// midpoint, so it still passes that point while its radius may change, and any other curve
        /// type becomes a bound straight line.
        /// </summary>
        private static Curve ChangeCurve(XYZ startPoint, XYZ endPoint, Curve curve) {
            if (curve is Arc)
                return CurveUtils.NewArc(startPoint, endPoint, curve.GetMiddlePointOfCurve());
            else
                return LineUtils.NewLineBound(startPoint, endPoint);
        }
        /// <summary>
        /// Top moves by BottomToTop times TopOffset, bottom by its negation times BottomOffset,
        /// left by negated LeftToRight times LeftOffset, and right by LeftToRight times
        /// RightOffset. With BottomToTop the unit Z vector and TopOffset 0.5, a top line at height
        /// 3 moves to 3.5; a negative offset moves a group the other way. One failing group does
        /// not stop the others.
        /// </summary>
        private static void OffsetAllProfileLines(ProfileCurveModel profileOfOpening, OpeningOffsets offsetInfo, FrameVectorBase frameV) {
            try {
                Transform topOffsetTransform = Transform.CreateTranslation(frameV.BottomToTop * offsetInfo.TopOffset);
                for (int i = 0; i < profileOfOpening.TopCurves.Count; i++) {
                    if (AllowToOffset(profileOfOpening.TopCurves[i]))
                        profileOfOpening.TopCurves[i] = profileOfOpening.TopCurves[i].CreateTransformed(topOffsetTransform);
                }
            }
            catch { }
            try {
                Transform buttomOffsetTransform = Transform.CreateTranslation((frameV.BottomToTop * -1) * offsetInfo.BottomOffset);
                for (int i = 0; i < profileOfOpening.BottomCurves.Count; i++) {
                    if (AllowToOffset(profileOfOpening.BottomCurves[i]))
                        profileOfOpening.BottomCurves[i] = profileOfOpening.BottomCurves[i].CreateTransformed(buttomOffsetTransform);
                }
            }
            catch { }
            try {
                Transform leftOffsetTransform = Transform.CreateTranslation((frameV.LeftToRight * -1) * offsetInfo.LeftOffset);
                for (int i = 0; i < profileOfOpening.LeftSideCurves.Count; i++) {
                    if (AllowToOffset(profileOfOpening.LeftSideCurves[i]))
                        profileOfOpening.LeftSideCurves[i] = profileOfOpening.LeftSideCurves[i].CreateTransformed(leftOffsetTransform);
                }
            }
            catch { }
            try {
                Transform rightOffsetTransform = Transform.CreateTranslation(frameV.LeftToRight * offsetInfo.RightOffset);
                for (int i = 0; i < profileOfOpening.RightSideCurves.Count; i++) {
                    if (AllowToOffset(profileOfOpening.RightSideCurves[i]))
                        profileOfOpening.RightSideCurves[i] = profileOfOpening.RightSideCurves[i].CreateTransformed(rightOffsetTransform);
                }
            }
            catch { }
        }
        /// <summary>
        /// Arcs are never translated here; they change only through the corner trims.
        /// </summary>
        private static bool AllowToOffset(Curve curve) {
            return !(curve is Arc);
        }
        /// <summary>
        /// Each side curve is replaced by MakeCurveGoDirection with BottomToTop; the corner trims
        /// then treat end point 0 of a side curve as its lower end and end point 1 as its upper
        /// end.
        /// </summary>
        private static void FixLeftRightSideCurvesToGoUp(ProfileCurveModel profileOfOpening, FrameVectorBase frameV) {
            try {
                //left side
                for (int i = 0; i < profileOfOpening.LeftSideCurves.Count; i++)
                    profileOfOpening.LeftSideCurves[i] = profileOfOpening.LeftSideCurves[i].MakeCurveGoDirection(frameV.BottomToTop);
                //right
                for (int i = 0; i < profileOfOpening.RightSideCurves.Count; i++)
                    profileOfOpening.RightSideCurves[i] = profileOfOpening.RightSideCurves[i].MakeCurveGoDirection(frameV.BottomToTop);
            }
            catch { }
        }
    }
}
