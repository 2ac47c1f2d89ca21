/*
 * Measures Revit openings and finds the openings that belong to a host element. Rectangular
 * openings are read from the two corners of BoundaryRect. Other openings are measured from the end
 * points of their boundary curves, sorted along frame directions, and GetLocationPoint reuses that
 * measuring helper to shift the centre of shaft-like openings whose boundary lies at one height.
 * The public methods except GetOutline catch their own exceptions and return zero sizes, null
 * points or partial lists instead of throwing.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Geometry.Comparers;
using BelveTra.Utilities;
using BelveTra.Utilities.Comparers;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using Plane = Autodesk.Revit.DB.Plane;

namespace BelveTra.ElementUtils.SystemOpeningUtils {
    public class SystemOpeningUtilities {
        /// <summary>
        /// Outputs are reset to 0 first, so a null, non-rectangular or failing opening reports 0 by
        /// 0. Height is the vertical rise between the two corners and width their horizontal
        /// distance; corners (0,0,0) and (3,4,2) give height 2 and width 5.
        /// </summary>
        public static void GetWidthAndHeight(Autodesk.Revit.DB.Opening opening,
            ref double Width, ref double Height) {
            Width = 0;
            Height = 0;

            try {
                if (opening != null) {
                    if (opening.IsRectBoundary) {
                        var p1 = opening.BoundaryRect[0];
                        var p2 = opening.BoundaryRect[1];

                        Height = p2.Z - p1.Z;
                        var xy = (p2 - p1).GetXYZWithZ(0);
                        Width = xy.GetLength();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Walls are measured in world axes, as in the simpler overload. For other hosts, the
        /// corners are mapped through the inverse of the transform
        /// FloorUtils.GetFloorTransformToWallPossiton builds from the two frame vectors, and then
        /// read the same way: height from Z and width from the horizontal distance.
        /// </summary>
        public static void GetWidthAndHeight(Autodesk.Revit.DB.Opening opening, HostObject frameHost,
            ref double Width, ref double Height,
            XYZ frameBottomToTopVector, XYZ frameLeftToRight) {
            Width = 0;
            Height = 0;

            try {
                if (opening != null) {
                    if (opening.IsRectBoundary) {
                        if (frameHost is Autodesk.Revit.DB.Wall) {
                            var p1 = opening.BoundaryRect[0];
                            var p2 = opening.BoundaryRect[1];

                            Height = p2.Z - p1.Z;
                            var xy = (p2 - p1).GetXYZWithZ(0);
                            Width = xy.GetLength();
                        }
                        else //planar hosted family
                          {
                            var tr = FloorUtils.GetFloorTransformToWallPossiton(
                                frameBottomToTopVector, frameLeftToRight);

                            var tP1 = tr.Inverse.OfPoint(opening.BoundaryRect[0]);
                            var tP2 = tr.Inverse.OfPoint(opening.BoundaryRect[1]);

                            // FixBBoxMinMax reorders the two mapped corners, and Math.Abs keeps
                            // both sizes positive whichever corner ends up first.
                            BoundingBoxUtils.FixBBoxMinMax(ref tP2, ref tP1);

                            Height = Math.Abs(tP1.Z - tP2.Z);

                            var diffLeftToRight = (tP1 - tP2).GetXYZWithZ(0);
                            Width = Math.Abs(diffLeftToRight.GetLength());
                        }
                    }
                    else {
                        // Non-rectangular boundaries are measured along the frame vectors; for a
                        // wall host, the height is then replaced by the full vertical extent of
                        // the boundary end points.
                        GetWidthHeigthtForNorRectBound(opening, frameBottomToTopVector, frameLeftToRight, ref Width, ref Height);
                        if (frameHost is Autodesk.Revit.DB.Wall) {
                            var zs = opening.BoundaryCurves.ToList().SelectMany(x => x.GetEndPoints()).Select(x => x.Z).ToList();
                            Height = zs.Max() - zs.Min();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sorts all boundary end points with the direction comparer, takes the first and last as
        /// the extremes and measures between them with PointUtils.GetDistance along the horizontal
        /// unit form of the direction. The result is divided by the dot product of that unit vector
        /// with the original vector: for a direction (0, 0.6, 0.8) the dot is 0.6, so a measured 3
        /// becomes 5, while a horizontal unit direction leaves the value unchanged. Width is then
        /// found the same way with frameLeftToRight on the same list.
        /// </summary>
        private static void GetWidthHeigthtForNorRectBound(Autodesk.Revit.DB.Opening opening, XYZ frameBottomToTopVector, XYZ frameLeftToRight, ref double width, ref double height) {
            var equalPoints = opening.BoundaryCurves.ToList().SelectMany(x => x.GetEndPoints()).ToList();

            var compare = new XYZ_ByDirectionComparer(frameBottomToTopVector);

            equalPoints.Sort(compare);

            height = PointUtils.GetDistance(equalPoints.FirstOrDefault(), equalPoints.LastOrDefault(),
                    frameBottomToTopVector.GetXYZWithZ(0).Normalize(), 0) / frameBottomToTopVector.GetXYZWithZ(0).Normalize().DotProduct(frameBottomToTopVector);

            compare = new XYZ_ByDirectionComparer(frameLeftToRight);

            equalPoints.Sort(compare);
            width = PointUtils.GetDistance(equalPoints.FirstOrDefault(), equalPoints.LastOrDefault(),
                    frameLeftToRight.GetXYZWithZ(0).Normalize(), 0) / frameLeftToRight.GetXYZWithZ(0).Normalize().DotProduct(frameLeftToRight);
        }

        /// <summary>
        /// Rectangular openings give the first corner moved by half the horizontal diagonal,
        /// keeping that corner's Z; corners (0,0,0) and (4,2,3) give (2,1,0). Null is returned for
        /// a null opening or on failure.
        /// </summary>
        public static XYZ GetLocationPoint(Autodesk.Revit.DB.Opening opening, XYZ widthDirection = null, XYZ heightDirection = null) {
            XYZ p = null;

            try {
                if (opening != null) {
                    if (opening.IsRectBoundary) {
                        var p1 = opening.BoundaryRect[0];
                        var p2 = opening.BoundaryRect[1];
                        var xy = (p2 - p1).GetXYZWithZ(0);
                        p = p1 + xy.Divide(2);
                    }
                    else {
                        // Other openings start at the middle of their boundary end points. When
                        // both directions are given, the point is recomputed by the list overload,
                        // and for shaft-like openings it is moved half the height along
                        // heightDirection, then back by half the height measured with the
                        // horizontal unit directions.
                        var equalPoints = opening.BoundaryCurves.ToList().SelectMany(x => x.GetEndPoints()).ToList();
                        p = equalPoints.GetMiddlePoint();

                        double width = 0;
                        double height = 0;
                        if (widthDirection != null && heightDirection != null) {
                            p = GetLocationPoint(equalPoints, heightDirection, widthDirection);

                            if (IsShaftLikeOpening(opening)) {
                                GetWidthHeigthtForNorRectBound(opening, heightDirection, widthDirection, ref width, ref height);

                                p += heightDirection * height / 2;

                                heightDirection = heightDirection.GetXYZWithZ(0).Normalize();
                                widthDirection = widthDirection.GetXYZWithZ(0).Normalize();

                                GetWidthHeigthtForNorRectBound(opening, heightDirection, widthDirection, ref width, ref height);

                                p += heightDirection.Negate() * height / 2;
                            }
                        }
                    }
                }
            }
            catch { }

            return p;
        }

        /// <summary>
        /// Sorts the points in place along heightVec and draws an unbounded line along widthVec
        /// through the first one. The extremes along widthVec are projected onto that line and
        /// their midpoint is returned. The caller's list is reordered, and an empty list or any
        /// failure yields null.
        /// </summary>
        public static XYZ GetLocationPoint(List<XYZ> points, XYZ heightVec, XYZ widthVec) {
            XYZ rez = null;
            try {
                var compare = new XYZ_ByDirectionComparer(heightVec);

                points.Sort(compare);

                var p1 = points.First();

                Line line = LineUtils.NewLineUnbound(p1, widthVec);

                compare = new XYZ_ByDirectionComparer(widthVec);

                points.Sort(compare);

                rez = line.GetPointProjected(points.First()).GetMiddlePoint(line.GetPointProjected(points.Last()));
            }
            catch { }

            return rez;
        }

        /// <summary>
        /// True only when every boundary end point has the same Z within the comparer's tolerance.
        /// An empty curve set gives a count of 0 and so false, as do null curves or errors.
        /// </summary>
        public static bool IsShaftLikeOpening(Opening opening) {
            try {
                if (opening != null) {
                    if (opening.BoundaryCurves != null) {
                        return opening.BoundaryCurves.ToList()
                               .SelectMany(x => x.GetEndPoints())
                               .Select(x => x.Z)
                               .Distinct(new DoubleEqualityComparerWithTolerance())
                               .Count() == 1;
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Collects non-type elements whose bounding box meets the host's outline. From these it
        /// keeps openings whose host, as returned by getHostElementCS, has the host's id, plus
        /// shaft openings whose own box intersects the host's box with zero tolerance. A null host
        /// outline returns null, while other failures return the openings gathered so far.
        /// </summary>
        public static List<Opening> GetHostedSystemOpenings(Element hostElement,
            Func<Element, Element> getHostElementCS) {
            var rez = new List<Opening>();
            try {
                var outline = hostElement.get_BoundingBox(null).GetOutline();

                if (outline == null) {
                    return null;
                }

                var filter = new BoundingBoxIntersectsFilter(outline);

                FilteredElementCollector collector = new
                          FilteredElementCollector(hostElement.Document)
                                   .WhereElementIsNotElementType();
                collector.WherePasses(filter);

                foreach (var elementsInTheWorld in collector) {
                    try {
                        if (elementsInTheWorld is Opening) {
                            var element = getHostElementCS(elementsInTheWorld);
                            if (element != null && element.Id == hostElement.Id) {
                                rez.Add(elementsInTheWorld as Opening);
                            }
                            else if (elementsInTheWorld.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ShaftOpening) {
                                var eleBB = elementsInTheWorld.GetBoundingBox(null).GetOutline();
                                var hostBB = hostElement.GetBoundingBox(null).GetOutline();

                                if (eleBB != null && hostBB != null) {
                                    if (hostBB.Intersects(eleBB, 0)) {
                                        rez.Add(elementsInTheWorld as Opening);
                                    }
                                }
                            }
                        }
                    }
                    catch { continue; }
                }
            }
            catch { }

            return rez;
        }

        /// <summary>
        /// BeamUtils sizes are used when either is non-zero. Otherwise a round size is read from
        /// parameter d and then D, with D winning when both hold doubles, and twice Cut Offset is
        /// added to each side; D of 0.5 with Cut Offset 0.1 gives 0.7 by 0.7.
        /// </summary>
        public static void GetWidthAndHeight(FamilyInstance oFamilyInstance, ref double width, ref double height) {
            width = 0;
            height = 0;

            try {
                BeamUtils.GetWidthAndHeight(oFamilyInstance, ref width, ref height);

                if (DoubleUtilities.IsDoublesEqual(width, 0) && DoubleUtilities.IsDoublesEqual(height, 0)) {
                    var d = oFamilyInstance.GetParameter("d");
                    if (d != null && d.HasValue && d.StorageType == StorageType.Double) {
                        width = height = d.AsDouble();
                    }

                    d = oFamilyInstance.GetParameter("D");
                    if (d != null && d.HasValue && d.StorageType == StorageType.Double) {
                        width = height = d.AsDouble();
                    }

                    var cutOffset = oFamilyInstance.GetParameter("Cut Offset");

                    if (cutOffset != null && cutOffset.HasValue && cutOffset.StorageType == StorageType.Double) {
                        width = width + (cutOffset.AsDouble() * 2);
                        height = height + (cutOffset.AsDouble() * 2);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Unlike the other helpers this has no try, so a null opening or a failing boundary read
        /// reaches the caller.
        /// </summary>
        public static Outline GetOutline(Opening opening) {
            if (opening.IsRectBoundary) {
                return new Outline(opening.BoundaryRect[0], opening.BoundaryRect[1]);
            }
            else {
                return opening.BoundaryCurves.ToList().GetOutline();
            }
        }
    }
}
