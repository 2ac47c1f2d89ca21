/*
 * Splits a floor's layer profile into top, bottom and side curve chains of a ProfileCurveModel.
 * GetProfileCurveModel projects each curve's midpoint onto a line along the profile plane's
 * LeftToRight vector and takes the outermost curves as sides. Three-curve profiles keep a single
 * side and a single top and bottom curve, while larger profiles split the remaining curves into
 * two chains by their position between the sides in loop order. Each path passes its chains
 * through RecalculateProfileBottomCurves, and any exception returns the model as filled so far.
 */
using BelveTra.Revit.Extentions.Utilities;
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.Geometry.Comparers;
using System;
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using Autodesk.Revit.DB.Structure;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry.DataClasses;
using BelveTra.ElementUtils;
using BelveTra.Geometry.Extensions;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile {
    public class FloorProfileManager : BaseProfileManager {
        /// <summary>
        /// The returned model is never null; leftDir is used only on the general path, to sort each
        /// chain and orient its curves.
        /// </summary>
        public static ProfileCurveModel GetProfileCurveModel(Document doc, CeilingAndFloor floor, HostObjectProfileInLayer floorsProfile, XYZ leftDir) {
            ProfileCurveModel res = new ProfileCurveModel();
            var floorProfile = floorsProfile.Profile;
            var curves = new List<Curve>();
            try {
                XYZ lcDir = floorsProfile.ProfilePlane.LeftToRight;
                Line bottomLine = LineUtils.NewLineUnbound(XYZ.Zero, lcDir);
                var wCenter = floor.GetLocationCurveCurve().GetMiddlePointOfCurve();
                var floorPointsProjected = new List<XYZ>();
                foreach (Curve curve in floorProfile) {
                    var p = bottomLine.GetPointProjected(curve.GetMiddlePointOfCurve());
                    if (p != null)
                        floorPointsProjected.Add(p);
                }
                // Ordering by distance from a point 1000 units back along lcDir sorts the
                // projections along lcDir when none lies behind that point, so the first and last
                // mark the ends of the extent and their midpoint is its centre.
                floorPointsProjected = floorPointsProjected.OrderBy(x => x.DistanceTo(XYZ.Zero + lcDir * -1000)).ToList();
                wCenter = PointUtils.GetMiddlePoint(floorPointsProjected.First(), floorPointsProjected.Last());
                // Starting at double.MinValue lets the first candidate on each side win, and the
                // >= tests let a later curve at an equal distance replace it.
                double left = double.MinValue;
                double right = double.MinValue;
                Curve leftSide = null;
                Curve rightSide = null;
                foreach (Curve curve in floorProfile) {
                    curves.Add(curve);
                    var p = bottomLine.GetPointProjected(curve.GetMiddlePointOfCurve());
                    if (p != null) {
                        XYZ vector = wCenter.GetVector(p);
                        // A projection lying in lcDir's direction from the centre makes the curve
                        // a leftSide candidate; any other makes it a rightSide candidate.
                        if (vector.IsAlmostEqualTo(bottomLine.Direction)) {
                            if (wCenter.DistanceTo(p) >= left) {
                                left = wCenter.DistanceTo(p);
                                leftSide = curve;
                            }
                        }
                        else {
                            if (wCenter.DistanceTo(p) >= right) {
                                right = wCenter.DistanceTo(p);
                                rightSide = curve;
                            }
                        }
                    }
                }
                // Three curves: one becomes the only side curve, and the other two become a single
                // top and a single bottom curve.
                if (floorProfile.Size == 3) {
                    int lIndex = -1;
                    int rIndex = -1;
                    if (leftSide != null) {
                        try {
                            lIndex = curves.FindIndex(x => IsCurvesEqual(x, leftSide));
                        }
                        catch { }
                    }
                    if (rightSide != null) {
                        try {
                            rIndex = curves.FindIndex(x => IsCurvesEqual(x, rightSide));
                        }
                        catch { }
                    }
                    // The left candidate is the base side unless it was not found in curves or the
                    // right candidate is a line along plus or minus Z; the empty catch absorbs any
                    // failure of that check.
                    bool useLeft = true;
                    if (lIndex == -1) {
                        useLeft = false;
                    }
                    try {
                        Line l = floorProfile[rIndex] as Line;
                        if (l != null) {
                            if (l.Direction.IsAlmostEqualTo(XYZ.BasisZ) || l.Direction.IsAlmostEqualTo(XYZ.BasisZ.Negate())) {
                                useLeft = false;
                            }
                        }
                    }
                    catch { }
                    int baseSide = lIndex;
                    if (!useLeft) {
                        baseSide = rIndex;
                    }
                    // The two curves other than baseSide fill top and bottom in list order, e.g.
                    // baseSide 1 gives top curves[0] and bottom curves[2]; a baseSide of -1 fills
                    // neither, and curves[-1] below throws into the outer catch.
                    if (baseSide == 0) {
                        res.TopCurves.Add(curves[1]);
                        res.BottomCurves.Add(curves[2]);
                    }
                    else if (baseSide == 1) {
                        res.TopCurves.Add(curves[0]);
                        res.BottomCurves.Add(curves[2]);
                    }
                    else if (baseSide == 2) {
                        res.TopCurves.Add(curves[0]);
                        res.BottomCurves.Add(curves[1]);
                    }
                    // Comparing the summed average Z of each side swaps them when needed, so the
                    // higher curve ends up on top.
                    double t = res.TopCurves.Sum(x => AverageZOfCurve(x));
                    double b = res.BottomCurves.Sum(x => AverageZOfCurve(x));
                    if (t < b) {
                        var c = res.TopCurves;
                        res.TopCurves = res.BottomCurves;
                        res.BottomCurves = c;
                    }
                    res.BottomCurvesUnCut = res.BottomCurves;
                    res.BottomCurves = RecalculateProfileBottomCurves(floorsProfile, res.BottomCurves, doc);
                    res.LeftSideCurves.Add(curves[baseSide]);
                }
                else {
                    int lIndex = curves.FindIndex(x => IsCurvesEqual(x, leftSide));
                    int rIndex = curves.FindIndex(x => IsCurvesEqual(x, rightSide));
                    // Curves between the two side indexes in loop order form one chain and the
                    // rest form the other: in four curves with lIndex 1 and rIndex 3, curve 2 goes
                    // to bottom and curve 0 to top, and the roles flip when rIndex is below
                    // lIndex. When both indexes are 0 no chain is filled.
                    if (lIndex != 0 || rIndex != 0) {
                        for (int i = 0; i < curves.Count; i++) {
                            if (i != lIndex && i != rIndex) {
                                if (rIndex > lIndex) {
                                    if (i > rIndex || i < lIndex)
                                        res.TopCurves.Add(curves[i]);
                                    else if (i > lIndex || i < rIndex)
                                        res.BottomCurves.Add(curves[i]);
                                }
                                else {
                                    if (i > lIndex || i < rIndex)
                                        res.BottomCurves.Add(curves[i]);
                                    else if (i > rIndex || i < lIndex)
                                        res.TopCurves.Add(curves[i]);
                                }
                            }
                        }
                    }
                    // The chains are swapped when the comparer on the bottom-to-top vector returns
                    // -1 for the first top start point against the first bottom start point; an
                    // empty chain throws here into the outer catch.
                    var bottomVector = floorsProfile.ProfilePlane.BottomToTop;
                    XYZ_ByDirectionComparer horizComparer = new XYZ_ByDirectionComparer(bottomVector);
                    if (horizComparer.Compare(res.TopCurves[0].GetEndPoint(0), res.BottomCurves[0].GetEndPoint(0)) == -1) {
                        var c = res.TopCurves;
                        res.TopCurves = res.BottomCurves;
                        res.BottomCurves = c;
                    }
                    res.BottomCurvesUnCut = res.BottomCurves;
                    res.TopCurvesUnCut = res.TopCurves;
                    Line l = LineUtils.NewLineUnbound(XYZ.Zero, lcDir);
                    Curve s1 = curves[lIndex];
                    Curve s2 = curves[rIndex];
                    XYZ l1 = l.GetPointProjected(s1.GetMiddlePointOfCurve());
                    XYZ l2 = l.GetPointProjected(s2.GetMiddlePointOfCurve());
                    // The side whose projected midpoint comes first along lcDir is the left side:
                    // if s1 projects 5 units and s2 2 units along lcDir, the vector from l1 to l2
                    // points backwards and s2 becomes left.
                    if (l1.GetVector(l2).IsAlmostEqualTo(lcDir)) {
                        res.LeftSideCurves.Add(curves[lIndex]);
                        res.RightSideCurves.Add(curves[rIndex]);
                    }
                    else {
                        res.LeftSideCurves.Add(curves[rIndex]);
                        res.RightSideCurves.Add(curves[lIndex]);
                    }
                    res.BottomCurves = RecalculateProfileBottomCurves(floorsProfile, res.BottomCurves, doc);
                    res.TopCurves = RecalculateProfileBottomCurves(floorsProfile, res.TopCurves, doc);
                    var c1 = new CurveByDirectionComparer(leftDir);
                    res.TopCurves.Sort(c1);
                    res.BottomCurves.Sort(c1);
                    // A curve running against leftDir is reversed; one perpendicular to it is
                    // reversed only once an earlier curve in the sorted chain was, so it follows
                    // the curves before it. The bottom chain gets the same pass with the flag
                    // reset.
                    var reverseFound = false;
                    for (int i = 0; i < res.TopCurves.Count; i++) {
                        double val = res.TopCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (val.IsDoublesEqual(0)) {
                            if (reverseFound)
                                res.TopCurves[i] = res.TopCurves[i].ReverseCurve();
                        }
                        else if (val < 0) {
                            res.TopCurves[i] = res.TopCurves[i].ReverseCurve();
                            reverseFound = true;
                        }
                    }
                    reverseFound = false;
                    for (int i = 0; i < res.BottomCurves.Count; i++) {
                        double val = res.BottomCurves[i].GetVectorOfCurve().DotProduct(leftDir);
                        if (val.IsDoublesEqual(0)) {
                            if (reverseFound)
                                res.BottomCurves[i] = res.BottomCurves[i].ReverseCurve();
                        }
                        else if (val < 0) {
                            res.BottomCurves[i] = res.BottomCurves[i].ReverseCurve();
                            reverseFound = true;
                        }
                    }
                }
            }
            catch { }
            return res;
        }
        /// <summary>
        /// Returns bottomCurves itself when the profile and the profile with openings have equal
        /// curve counts. Otherwise it builds a new list, in ProfileWithOpenings order, of each
        /// opening-profile curve that Intersect reports Equal to, or that matches in either
        /// direction, a given curve; a curve matching several given curves is added once per match.
        /// An exception partway returns the partly filled new list.
        /// </summary>
        public static List<Curve> RecalculateProfileBottomCurves(HostObjectProfileInLayer wallsProfile, List<Curve> bottomCurves, Document doc) {
            List<Curve> res = bottomCurves;
            try {
                if (wallsProfile.Profile.Size != wallsProfile.ProfileWithOpenings.Size) {
                    res = new List<Curve>();
                    foreach (Curve c1 in wallsProfile.ProfileWithOpenings) {
                        foreach (Curve c2 in bottomCurves) {
                            SetComparisonResult sc = c1.Intersect(c2);
                            if (sc == SetComparisonResult.Equal || c1.IsCurvesEqualAnyDirection(c2)) {
                                res.Add(c1);
                            }
                        }
                    }
                }
            }
            catch { }
            return res;
        }
    }
}
