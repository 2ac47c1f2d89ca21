/*
 * Decides, for each top or bottom plate segment of a frame, whether a diagonal array of noggings
 * is placed along it, and computes those noggings. CalculateNeededNoggings first narrows the plate
 * segments with FilterOutSegments, IsBayLimitsAllowing and IsSegmentAllowed. For each segment that
 * is kept, it sets the shared per-segment fields (directions, lowest and highest points, bounding
 * planes) and then calls GetArrayLimit and the two-argument CalculateNeededNoggings overload. That
 * order matters, because GetArrayLimit and the GetBoundingPlanesOfPlateIfDiagonal override only
 * read whatever the last segment stored. Results from all segments are merged and numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Nogging;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.Bounding;
using BelveTra.WorkshopDrawings.Model;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging
{
    public class DiagonalTwoArrayNoggingsManager : TwoArrayNoggingsManager
    {
        /// <summary>
        /// Bounding planes of the plate segment currently being processed. They are replaced on
        /// every loop pass and may be null when CalculateBouningPlanesOfPlateLine returns null.
        /// </summary>
        private TwoBoundingPlanes _currentPlateBoundingPlanes;

        public DiagonalTwoArrayNoggingsManager(NoggingsManager nm, FramingHost frameHost, FramePolygon framePolygon,
            TotalFrame frame, DataClasses.DefaultConfig.Config.ConfigurationType ct) : base(nm, frameHost, framePolygon,
            frame, ct)
        {
        }

        /// <summary>
        /// Fills the per-segment fields that GetArrayLimit and the overload read later. The
        /// placement vector becomes the array's bottom-to-top direction. The lowest point starts at
        /// the middle of the plate line, and the highest point is chosen from the calculated
        /// extremes. FixLowestHighest may then move both points.
        /// </summary>
        private void CalculateDirectionAndLocationIntermediateValues(Line noggingsParallelToLine,XYZ palcementVector, ArrayNoggings currentArray)
        {
            this._frameHostSlope = Math.Abs(BeamCreator.GetAnglePerpendicularyWithGround(Frame.CommonWallFrameInfo.FrameV,
                noggingsParallelToLine.GetVectorOfCurve()));
            this._frameBottomToTopDirection = _frameManager.DatumPlane.BottomToTop;
            this._neededCurveDirection = noggingsParallelToLine.GetVectorOfCurve();
            _arrayBottomToTopDirection = palcementVector;
            // Unlike _frameHostSlope, this angle is not made absolute, so GetOffset receives the
            // signed value.
            double zeroSegmentAngle = BeamCreator.GetAnglePerpendicularyWithGround(Frame.CommonWallFrameInfo.FrameV,
                _neededCurveDirection);
            _currentArrayOffset = GetOffset(currentArray, zeroSegmentAngle);
            var comparer = new XYZ_ByDirectionComparer(palcementVector);
            _lowestP = noggingsParallelToLine.GetMiddlePointOfCurve();
            var lowest = _calculated.GetLowestPoint(_frameHost.Document, _arrayBottomToTopDirection);
            var hightest = _calculated.GetHighestPoint(_frameHost.Document, _arrayBottomToTopDirection);
            // The calculated "lowest" and "highest" points are compared along the placement
            // vector, and whichever the comparer ranks greater becomes _highestP. The result
            // therefore follows the array's direction rather than the names.
            if (comparer.IsGreater(lowest, hightest))
            {
                this._highestP = lowest;
            }
            else
            {
                _highestP =  hightest;
            }
            // Both planes pass through the chosen highest point; the second is built from the
            // frame's start-to-end and datum bottom-to-top directions.
            _tspPlane = PlaneUtils.NewPlane(_neededCurveDirection, this._highestP);
            _tspPlane2 = PlaneUtils.NewPlane(this.Frame.CommonWallFrameInfo.StartToEndDirection.GetXYZ(),
                _frameManager.DatumPlane.BottomToTop, _highestP);
            // Both points are passed by ref, so their values after this call can differ from the
            // ones set above.
            DistanceToPlaneUtils.FixLowestHighest(_arrayBottomToTopDirection, ref _lowestP, ref _highestP, _tspPlane, _tspPlane2);
        }

        private void CalculateArrayLimitsIfSetFromBothSides()
        {
        }

        /// <summary>
        /// Only FromTop and FromBottom arrays produce noggings here; every other direction returns
        /// an empty list. Any exception is swallowed, and the segments gathered so far are returned
        /// unnumbered.
        /// </summary>
        public override List<HorizontalFrameSegment> CalculateNeededNoggings(ArrayNoggings currentArray, int arrayNumber = -1)
        {
            List<HorizontalFrameSegment> segments = new List<HorizontalFrameSegment>();
            try
            {
                // When all noggings are skipped, a new empty list is returned without touching any
                // plate segment.
                if (_skipAllNoggings)
                {
                    return new List<HorizontalFrameSegment>();
                }
                // We need to calculate nogging plane and center for every segment that is allowed after filtering
                if (currentArray.ArrayDirection == ArrayFromTopBottom.FromTop)
                {
                    List<ProfileSegment> topArraySegments = Frame.GetTopPlateSegments();
                    topArraySegments = FilterOutSegments(currentArray, topArraySegments);
                    foreach (var segment in topArraySegments)
                    {
                        if (IsBayLimitsAllowing(segment, topArraySegments))
                        {
                            Curve segmentZeroCurveWithOffset = GetTopProfileCurve(segment);
                            if (IsSegmentAllowed(segmentZeroCurveWithOffset, _noggingInfo, currentArray))
                            {
                                 // The placement vector is the plate line direction crossed with
                                 // the frame normal. The bottom branch negates the same product,
                                 // so its direction is reversed relative to the top branch.
                                 CalculateDirectionAndLocationIntermediateValues(segmentZeroCurveWithOffset as Line,
                                    segmentZeroCurveWithOffset.GetVectorOfCurve().CrossProduct(Frame.CommonWallFrameInfo.FrameV.Normal),
                                    currentArray);
                                 // Bounding planes must be stored before the overload runs, since
                                 // GetBoundingPlanesOfPlateIfDiagonal only returns the stored
                                 // value.
                                 SeBoundingPlanesOfPlate(CalculateBouningPlanesOfPlateLine(segmentZeroCurveWithOffset as Line));
                                ArrayNoggingsLimits limit = GetArrayLimit(currentArray);
                                List<HorizontalFrameSegment> currentSegments =
                                    CalculateNeededNoggings(currentArray, limit);
                                segments.AddRange(currentSegments);
                            }
                        }
                    }
                }
                if (currentArray.ArrayDirection == ArrayFromTopBottom.FromBottom)
                {
                    List<ProfileSegment> bottomArraySegments = Frame.GetBottomPlateSegments(true);
                    bottomArraySegments = FilterOutSegments(currentArray, bottomArraySegments);
                    foreach (var segment in bottomArraySegments)
                    {
                        if (IsBayLimitsAllowing(segment, bottomArraySegments))
                        {
                            var segmentZeroCurveWithOffset = GetBottomProfileCurve(segment);
                            if (IsSegmentAllowed(segmentZeroCurveWithOffset, _noggingInfo, currentArray))
                            {
                                CalculateDirectionAndLocationIntermediateValues(
                                    segmentZeroCurveWithOffset as Line, segmentZeroCurveWithOffset.GetVectorOfCurve().CrossProduct(Frame.CommonWallFrameInfo.FrameV.Normal).Negate(),
                                    currentArray);
                                SeBoundingPlanesOfPlate(CalculateBouningPlanesOfPlateLine(segmentZeroCurveWithOffset as Line));
                                ArrayNoggingsLimits limit = GetArrayLimit(currentArray);
                                List<HorizontalFrameSegment> currentSegments =
                                    CalculateNeededNoggings(currentArray, limit);
                                segments.AddRange(currentSegments);
                            }
                        }
                    }
                }
                // Numbering runs 1..n over the combined top and bottom results in the order they
                // were added.
                int number = 1;
                segments.ForEach(x => x.Number = number++);
                return segments;
            }
            catch
            {
                // ignored
            }

            return segments;
        }

        private Curve GetBottomProfileCurve(ProfileSegment segment)
        {
            Curve segmentZeroCurveWithOffset = TotalFrame.GetBottomSegmentLineForNoggingsNoBeams(_frameManager,
                _frameHost.Document,
                segment,
                Frame, _frameManager.DatumPlane, true);
            return segmentZeroCurveWithOffset;
        }
        private Curve GetTopProfileCurve(ProfileSegment segment)
        {
            Curve segmentZeroCurveWithOffset = TotalFrame.GetTopSegmentLineForNoggingsNoBeams(_frameManager,
                _frameHost.Document,
                segment,
                Frame, _frameManager.DatumPlane, true);
            return segmentZeroCurveWithOffset;
        }

        /// <summary>
        /// When IsOnlyHorizontalToMostDistantPlate holds, the list is cut down to at most one
        /// segment. That is the horizontal segment whose middle matches the point of all segment
        /// curves lying farthest up (top plate) or farthest down (bottom plate). Otherwise the same
        /// list instance comes back unchanged.
        /// </summary>
        private  List<T> FilterOutSegments<T>(ArrayNoggings currentArray,  List<T> profileSegments) where T : ProfileSegment
        {
            if (IsOnlyHorizontalToMostDistantPlate(currentArray))
            {
                if (currentArray.ArrayDirection.IsFromTop())
                {
                    
                    var curves = profileSegments
                        .Select(seg => new { Segment = seg, Curve = GetTopProfileCurve(seg) })
                        .ToList();
                    XYZ vector = Frame.CommonWallFrameInfo.FrameV.BottomToTop;
                    XYZ mostTopPoint =
                        BelveTra.Geometry.CurveUtils.GetMostDistantPoint(curves.Select(x => x.Curve), vector);
                    var mostTopSegment = curves
                        .Where(seg => IsHorizontal(seg.Curve))
                        .FirstOrDefault(curve =>
                            mostTopPoint.IsPointsEqualInVector(curve.Curve.GetMiddlePointOfCurve(), vector));
                    var toReturnSegment = new List<T>();
                    if (mostTopSegment!=null)
                    {
                        toReturnSegment.Add(mostTopSegment.Segment);
                    }
                    
                    return toReturnSegment;

                }
                else
                {
                    var curves = profileSegments
                        .Select(seg => new { Segment = seg, Curve = GetBottomProfileCurve(seg) })
                        .ToList();
                    // The direction is flipped so that the farthest point below the frame is found
                    // for the bottom plate.
                    XYZ vector = Frame.CommonWallFrameInfo.FrameV.BottomToTop.Negate();
                    XYZ mostTopPoint =
                        BelveTra.Geometry.CurveUtils.GetMostDistantPoint(curves.Select(x => x.Curve), vector);
                    var mostTopSegment = curves
                        .Where(seg => IsHorizontal(seg.Curve))
                        .FirstOrDefault(curve =>
                            mostTopPoint.IsPointsEqualInVector(curve.Curve.GetMiddlePointOfCurve(), vector));
                    var toReturnSegment = new List<T>();
                    if (mostTopSegment!=null)
                    {
                        toReturnSegment.Add(mostTopSegment.Segment);
                    }
                    
                    return toReturnSegment;

                }
            }
            return profileSegments;
        }

        /// <summary>
        /// True only when the array attaches to the plate side and no diagonal placement type is
        /// set.
        /// </summary>
        private bool IsOnlyHorizontalToMostDistantPlate(ArrayNoggings currentArray)
        {
            return currentArray.AttachToTopBottomPlateSide && _noggingInfo.DiagonalSettings.PlacementType==DiagonalNoggingPlacementType.None;
        }

        /// <summary>
        /// StartSide keeps only the first segment of the list and EndSide only the last; any other
        /// setting keeps all of them. The list is the filtered one, so a single remaining segment
        /// counts as both first and last. Segments are matched by reference, not by value.
        /// </summary>
        private bool IsBayLimitsAllowing<T>(ProfileSegment segment, List<T> allSegments) where T : ProfileSegment
        {
            if (_noggingInfo.BayPossition == BaysPossitionType.StartSide)
            {
                return allSegments.FindIndex(x => (object)x == (object)segment) == 0;
            }
            else if (_noggingInfo.BayPossition == BaysPossitionType.EndSide)
            {
                return allSegments.FindIndex(x => (object)x == (object)segment) == allSegments.Count-1;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns null when CrossTopBottomToStud is set and the diagonal placement type is None.
        /// Otherwise one plane sits at each end of the line, pushed just outside it. Example: a
        /// line from (0,0,0) to (2,0,0) gives Plane1 at (-0.01,0,0) and Plane2 at (2.01,0,0). The
        /// two planes use opposite left-to-right vectors.
        /// </summary>
        private TwoBoundingPlanes CalculateBouningPlanesOfPlateLine(Line plateLine)
        {
            if (!_noggingInfo.CrossTopBottomToStud || _noggingInfo.DiagonalSettings.PlacementType!=DiagonalNoggingPlacementType.None)
            {
                TwoBoundingPlanes bp = new TwoBoundingPlanes();
                //in order not to include the start and end point of the curves
                double offset = 0.01; 
                bp.Plane1 =
                    PlaneUtils.NewPlane(_frameHost.Fv.LeftToRight, plateLine.GetEndPoint(0) + plateLine.Direction.Negate()*offset);
                bp.Plane2 =
                    PlaneUtils.NewPlane(_frameHost.Fv.LeftToRight.Negate(), plateLine.GetEndPoint(1) + plateLine.Direction*offset);
                return bp;
            }
            return null;
        }

        /// <summary>
        /// Returns the planes stored by the most recent SeBoundingPlanesOfPlate call, which may be
        /// null.
        /// </summary>
        protected override TwoBoundingPlanes GetBoundingPlanesOfPlateIfDiagonal()
        {
           return _currentPlateBoundingPlanes;
        }

        private void SeBoundingPlanesOfPlate(TwoBoundingPlanes bp)
        {
            _currentPlateBoundingPlanes = bp;
        }
        

        /// <summary>
        /// All accepts every segment, OnlyHorizontal accepts horizontal ones and OnlySloped accepts
        /// sloped ones. Any other non-None value falls through to
        /// IsOnlyHorizontalToMostDistantPlate, which then returns false. With None, the result
        /// depends only on AttachToTopBottomPlateSide. Exceptions yield false.
        /// </summary>
        private bool IsSegmentAllowed(Curve segmentZeroCurveWithOffset, NoggingInfo noggingInfo, ArrayNoggings currentArray)
        {

            try
            {
                if (noggingInfo.DiagonalSettings.PlacementType != DiagonalNoggingPlacementType.None)
                {
                    if (noggingInfo.DiagonalSettings.PlacementType == DiagonalNoggingPlacementType.All)
                        return true;

                    bool isHorizontal = IsHorizontal(segmentZeroCurveWithOffset);

                    if (noggingInfo.DiagonalSettings.PlacementType ==
                        DiagonalNoggingPlacementType.OnlyHorizontal)
                        return isHorizontal;
                    if (noggingInfo.DiagonalSettings.PlacementType ==
                         DiagonalNoggingPlacementType.OnlySloped)
                        return !isHorizontal;
                }
                return IsOnlyHorizontalToMostDistantPlate(currentArray);
            }
            catch
            {
                
            }
            return false;
        }

        /// <summary>
        /// A segment counts as horizontal when its direction matches the frame's left-to-right
        /// vector in either sense.
        /// </summary>
        private bool IsHorizontal(Curve segmentZeroCurveWithOffset)
        {
            return VectorUtils.IsVectorsEqualAnySide(Frame.CommonWallFrameInfo.FrameV.LeftToRight,
                VectorUtils.GetVectorOfCurve(segmentZeroCurveWithOffset));
        }

        /// <summary>
        /// For None all four vectors are XYZ.Zero. The five listed directions build their limits
        /// from the fields set by CalculateDirectionAndLocationIntermediateValues, so that method
        /// must run first. Any other direction value returns null.
        /// </summary>
        protected override ArrayNoggingsLimits GetArrayLimit(ArrayNoggings currentArray)
        {
            ArrayNoggingsLimits limits = null;
            // This flag is computed once and passed unchanged to every case.
            bool def = currentArray.ArrayDirection.IsFromBottomWithCenter();
            switch (currentArray.ArrayDirection)
            {
                case ArrayFromTopBottom.None:
                    limits = new ArrayNoggingsLimits(XYZ.Zero, XYZ.Zero, XYZ.Zero, XYZ.Zero,
                        def);
                    break;
                case ArrayFromTopBottom.FromTop:
                case ArrayFromTopBottom.FromTopCenter:
                case ArrayFromTopBottom.FromBottom:
                case ArrayFromTopBottom.FromBottomCenter:
                case ArrayFromTopBottom.FromAbove:
                    limits = new ArrayNoggingsLimits(this._lowestP, this._highestP, _arrayBottomToTopDirection,
                        _frameBottomToTopDirection,
                        def);
                    break;
            }

            return limits;
        }
    }
}
