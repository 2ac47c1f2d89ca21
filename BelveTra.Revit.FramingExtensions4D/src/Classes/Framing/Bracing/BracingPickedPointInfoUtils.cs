/*
 * Works out where a brace started from a picked wall-frame member should end. It takes the picked
 * member's curve and first extends it slightly if it is a straight line. If the start member is
 * horizontal, it searches the frame's vertical studs; otherwise it searches the horizontal plates.
 * From the candidates whose lines cross the start curve, it keeps the one nearest the picked
 * point. It then stores that candidate's intersection point, the segment and a side vector in a
 * BracingPickedPointInfo.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using BelveTra.Geometry;
using BelveTra.Revit.Extentions;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing
{
    public static class BracingPickedPointInfoUtils
    {
        /// <summary>
        /// Passes the same 0.01 increment to LineUtils.LengthenLine for both ends, so the line
        /// grows symmetrically.
        /// </summary>
        public static Line LengthenBraceLine(Line line)
        {
            var inc = 0.01;
            return LineUtils.LengthenLine(line, inc, inc);
        }

        /// <summary>
        /// Returns null when startStudDummy is null or when construction of the result throws. A
        /// failure after construction returns whatever fields were already set.
        /// </summary>
        public static BracingPickedPointInfo GetBraceEndInfo(Document doc, XYZ startStudPickedPoint, TotalFrame frame, Curve startStudLc, bool isStartHorizontal, 
            Plane wallPlane, XYZ vectorBetweenPicked2D, LineBeamAndSegmentUID startStudDummy, BracingInfo braceSettings)
        {
            BracingPickedPointInfo braceEndInfo = null;

            try
            {
                if (startStudDummy != null)
                {
                    var selectedStudLc = startStudLc;
                    // Only straight lines are lengthened; any other curve type is tested for
                    // intersections exactly as given.
                    if (selectedStudLc is Line)
                    {
                        selectedStudLc = LengthenBraceLine(selectedStudLc as Line);
                    }

                    braceEndInfo = new BracingPickedPointInfo(startStudDummy);

                    // A horizontal start member can only end on a vertical stud, and a vertical
                    // one only on a horizontal plate.
                    if (isStartHorizontal)
                    {
                        braceEndInfo.PickedSegmentType = BracePickedType.Horizontal;

                        var vSegments = frame.GetVerticalLinesAndBeams(doc, null, null, true);

                        // A candidate counts as intersecting only if its line crosses the
                        // lengthened start curve at a point the intersection helper can return.
                        var intersectingSegments = vSegments.FindAll(x => x != null && x.SegmentLine != null && IntersectionUtils.GetCurvesIntersectionPoint(x.SegmentLine, selectedStudLc, null) != null);

                        var studsToSelect = new List<LineBeamAndSegmentUID>();
                        // Corner braces accept every intersecting stud. Other braces keep only
                        // studs lying in the direction of vectorBetweenPicked2D, after PickVector
                        // aligns the picked-point-to-stud vector with the frame's LeftToRight
                        // axis.
                        if (braceSettings.IsCornerBrace)
                        {
                            studsToSelect = intersectingSegments.FindAll(x => x.SegmentLine != null);
                        }
                        else
                        {
                            studsToSelect = intersectingSegments.FindAll(x => x.SegmentLine != null &&
                                VectorUtils.IsVectorsEqual(VectorUtils.PickVector(frame.CommonWallFrameInfo.FrameV.LeftToRight, VectorUtils.GetVectorOnPlane(startStudPickedPoint, x.SegmentLine.GetEndPoint(0), wallPlane)), vectorBetweenPicked2D));

                            // If nothing lies on the requested side, the same test is repeated
                            // with the reversed direction, so a brace picked the other way still
                            // finds a stud.
                            if (studsToSelect.Count == 0)
                            {
                                studsToSelect = intersectingSegments.FindAll(x => x.SegmentLine != null &&
                                    VectorUtils.IsVectorsEqual(VectorUtils.PickVector(frame.CommonWallFrameInfo.FrameV.LeftToRight, VectorUtils.GetVectorOnPlane(startStudPickedPoint, x.SegmentLine.GetEndPoint(0), wallPlane)), vectorBetweenPicked2D.Negate()));
                            }
                        }

                        // This fallback runs only when no vertical line crosses the curve at all.
                        // It then collects beams from the vertical segments whose bottom or top
                        // UID matches the picked segment. These beams are not checked for
                        // intersection, so the later IntersectionPoint can be null.
                        if (intersectingSegments.Count == 0)
                        {
                            var vsegSorted = frame.GetVerticalSegmentsSortedFromStart(doc, true, true, false, true, false, false);
                            var pickedStudSegments = vsegSorted.FindAll(x => x.BottomUID == startStudDummy.SegmentUID || x.TopUID == startStudDummy.SegmentUID);

                            var studsToIterate = pickedStudSegments;
                            // For non-corner braces the side filter uses each segment's profile
                            // start point rather than a segment line endpoint.
                            if (!braceSettings.IsCornerBrace)
                            {
                                studsToIterate = pickedStudSegments.FindAll(x => VectorUtils.IsVectorsEqual(VectorUtils.PickVector(frame.CommonWallFrameInfo.FrameV.LeftToRight, VectorUtils.GetVectorOnPlane(startStudPickedPoint, x.ProfileCurve.GetStartPoint(), wallPlane)), vectorBetweenPicked2D));
                            }

                            foreach (var sectionUID in studsToIterate)
                            {
                                // A segment whose beams cannot be read is skipped without stopping
                                // the search.
                                try
                                {
                                    var beams = sectionUID.GetAllBeams(doc);
                                    foreach (var beam in beams)
                                    {
                                        studsToSelect.Add(new LineBeamAndSegmentUID(LocationUtils.GetLocationCurveLine(beam), sectionUID.UID, beam, Mark.StudType.INVALID));
                                    }
                                }
                                catch { }
                            }
                        }

                        // Distance is measured in 2D from the picked point to the stud's first
                        // endpoint projected onto the wall plane. A strict less-than keeps the
                        // earlier stud on ties. For example, projected distances of 3 and 1 select
                        // the second stud.
                        var minDist = Double.MaxValue;
                        LineBeamAndSegmentUID closesSegment = null;
                        var commonVSformPlaneLeftToRight = XYZ.Zero;
                        foreach (var vStudSeg in studsToSelect)
                        {
                            if (vStudSeg.SegmentLine != null)
                            {
                                var dist = ProjectionUtils.PointProjectionOnPlane(wallPlane, vStudSeg.SegmentLine.GetEndPoint(0)).Get2DDistance(startStudPickedPoint);
                                if (dist < minDist)
                                {
                                    minDist = dist;
                                    closesSegment = vStudSeg;
                                    commonVSformPlaneLeftToRight = VectorUtils.PickVector(frame.CommonWallFrameInfo.FrameV.LeftToRight,
                                        VectorUtils.GetVectorOnPlane(startStudPickedPoint, vStudSeg.SegmentLine.GetEndPoint(0), wallPlane));
                                }
                            }
                        }

                        // Without a nearest stud, the result keeps only the picked segment and its
                        // Horizontal type.
                        if (closesSegment != null)
                        {
                            braceEndInfo.IntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(selectedStudLc, closesSegment.SegmentLine, null);
                            braceEndInfo.ClosestIntersectingSegment = closesSegment;
                            braceEndInfo.ClosestIntersectingSegmentType = BracePickedType.Vertical;
                            // The side vector is wrapped in the serializable XYZ type so it can be
                            // stored with the brace info.
                            braceEndInfo.VerticalStudPickedToSideVector = new Revit.Extentions.Serialization.XYZ(commonVSformPlaneLeftToRight);
                        }
                    }
                    else
                    {
                        braceEndInfo.PickedSegmentType = BracePickedType.Vertical;

                        List<LineBeamAndSegmentUID> hLinesAndBeams = frame.GetHorizontalLinesAndBeams(doc, true, true, false, true);
                        // Unlike the vertical branch, this branch has no side filter and no
                        // fallback; only plates that actually cross the curve are considered.
                        var intersectingHSegments = hLinesAndBeams.FindAll(x => x != null && x.SegmentLine != null && IntersectionUtils.GetCurvesIntersectionPoint(x.SegmentLine, selectedStudLc, null) != null);

                        var min2DDist = Double.MaxValue;
                        LineBeamAndSegmentUID closestHSegment = null;
                        var vectorToSelect = XYZ.Zero;

                        foreach (var seg in intersectingHSegments)
                        {
                            // Distance here is from the picked point to its projection on the
                            // plate line, which makes it a perpendicular offset rather than an
                            // endpoint distance.
                            var projInPlacePoint = ProjectionUtils.GetPointProjected(seg.SegmentLine, startStudPickedPoint);
                            var dist = projInPlacePoint.DistanceTo(startStudPickedPoint);
                            if (dist < min2DDist)
                            {
                                min2DDist = dist;
                                closestHSegment = seg;

                                // The direction from the picked point to its projection is aligned
                                // with the frame's BottomToTop axis, which records whether the
                                // chosen plate lies above or below.
                                vectorToSelect = VectorUtils.PickVector(frame.CommonWallFrameInfo.FrameV.BottomToTop, VectorUtils.GetVectorOnPlane(VectorUtils.GetVector(startStudPickedPoint, projInPlacePoint), wallPlane));
                            }
                        }

                        if (closestHSegment != null)
                        {
                            braceEndInfo.IntersectionPoint = IntersectionUtils.GetCurvesIntersectionPoint(selectedStudLc, closestHSegment.SegmentLine, null);
                            braceEndInfo.ClosestIntersectingSegment = closestHSegment;
                            braceEndInfo.ClosestIntersectingSegmentType = BracePickedType.Horizontal;
                            braceEndInfo.HorizontalPlatePickedToSideVector = new Revit.Extentions.Serialization.XYZ(vectorToSelect);
                        }
                    }
                }
            }
            catch { }

            // The caller receives null, a partly filled result when no target segment was found,
            // or a fully filled result.
            return braceEndInfo;
        }
    }
}
