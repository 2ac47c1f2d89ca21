/*
 * Adjusts the profile segments of a wall's top or bottom plates to fit a sloped face the wall is
 * attached to, storing a roof slope on each segment and moving its curve vertically.
 * FillSlopeForAttachedTopWall is the entry point: it checks the attachment, collects the matching
 * faces of the wall, then runs FillSlopeForSegmentGroup on the left and right groups. The
 * _isTopPlates flag is fixed at construction and switches every step between the top and bottom
 * cases: which attachment is tested, which faces are searched, which way is up and which sign the
 * slope gets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;

using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.ElementUtils;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.CompoundStructureExtensions.Classes;
using BelveTra.Utilities;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Profile
{
    class AttachedToRoofHelper
    {
        /// <summary>
        /// Supplies the bottom-to-top direction used to search for faces, and whether the host is a
        /// part, which zeroes the core offset.
        /// </summary>
        protected readonly FramingHost _frameHost;

        /// <summary>
        /// Core layer whose external-to-center distance and width set how far each segment is
        /// shifted; when it is null no segment is changed.
        /// </summary>
        private readonly CompoundStructureLayerInfo _coreLayerInfo;
        
        /// <summary>
        /// True for top plates and false for bottom plates; every private helper branches on it.
        /// </summary>
        private readonly bool _isTopPlates;

        public AttachedToRoofHelper(FramingHost frameHost, CompoundStructureLayerInfo coreLayerInfo, bool isTopPlates)
        {
            _isTopPlates = isTopPlates;
            _frameHost = frameHost;
            _coreLayerInfo = coreLayerInfo;
        }

        public void FillSlopeForAttachedTopWall<T>(Wall wall, LeftProfileSegmentGroup<T> leftSegmentGroup, RightProfileSegmentGroup<T> rightSegmentGroup, bool rotatePlateWhenExterior, bool rotatePlateWhenInterior)
            where T : ProfileSegment
        {
            try
            {
                // Nothing changes unless the wall's top (for top plates) or bottom (for bottom
                // plates) is attached.
                if (IsAttached<T>(wall))
                {
                    WallFunction wallFunction = WallUtilities.GetFunction(wall);
                    List<PlanarFace> topPlanarFaces = GetFaces<T>(wall);

                    if (topPlanarFaces != null && _coreLayerInfo != null)
                    {
                        if (leftSegmentGroup != null)
                        {
                            // Both groups get the same face list and flags;
                            // FillSlopeForSegmentGroup catches its own exceptions, so an error in
                            // the left group does not stop the right one.
                            FillSlopeForSegmentGroup(wall, _coreLayerInfo, topPlanarFaces, leftSegmentGroup, wallFunction, rotatePlateWhenExterior, rotatePlateWhenInterior);
                        }

                        if (rightSegmentGroup != null)
                        {
                            FillSlopeForSegmentGroup(wall, _coreLayerInfo, topPlanarFaces, rightSegmentGroup, wallFunction, rotatePlateWhenExterior, rotatePlateWhenInterior);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private List<PlanarFace> GetFaces<T>(Wall wall) where T : ProfileSegment
        {
            if (!_isTopPlates)
            {
                return WallFacesUtilties.GetBottomFaces(wall);
            }
            else
            {
                return WallFacesUtilties.GetTopFaces(wall);
            }
        }

        private bool IsAttached<T>(Wall wall) where T : ProfileSegment
        {
            if (!_isTopPlates)
            {
                return WallUtilities.IsWallBottomAttached(wall);
            }
            else
            {
                return WallUtilities.IsWallTopAttached(wall);
            }
        }

        private void FillSlopeForSegmentGroup<T>(Wall wall, CompoundStructureLayerInfo coreLayerInfo, List<PlanarFace> topPlanarFaces, ProfileSegmentGroup<T> segmentGroup, WallFunction wallFunction, bool rotateTopPlateWhenExterior, bool rotateTopPlateWhenInterior)
            where T : ProfileSegment
        {
            try
            {
                // An exception on one segment ends the loop for the rest of the group, while
                // segments already processed keep their changes.
                for (int ii = 0; ii < segmentGroup.Segments.Count; ii++)
                {
                    Line segment = segmentGroup.Segments[ii].ProfileCurve.GetLine();
                    XYZ vect = GetUpDirection();
                    // The test line is built from a point one unit back from the segment midpoint,
                    // against the up direction, and runs along the up direction.
                    XYZ middlePoint = CurveUtils.GetMiddlePointOfCurve(segment) + vect.Negate() * 1;
                    Line tstLine = LineUtils.NewLineUnbound(middlePoint, vect);

                    // Of the faces the test line overlaps, they are ordered by origin with a
                    // comparer on the reversed up direction and the first is taken; a segment that
                    // meets no face is left as it is.
                    Face neededFace = topPlanarFaces.FindAll(x => x.Intersect(tstLine) == SetComparisonResult.Overlap)
                        .OrderBy(x => x.Origin, new XYZ_ByDirectionComparer(vect.Negate())).FirstOrDefault();

                    if (neededFace != null)
                    {
                        PlanarFace neededPlanarFace = neededFace as PlanarFace;

                        // The slope is how far the angle between wall normal and face normal
                        // departs from a right angle: if GetMinAngle returns π/3, minAngle is |π/3
                        // − π/2| = π/6, while a face normal at π/2 to the wall normal gives 0 and
                        // no slope.
                        double minAngle = AngleUtils.GetMinAngle(VectorUtils.GetWallNormal(wall, false), neededPlanarFace.FaceNormal) - Math.PI / 2;
                        minAngle = Math.Abs(minAngle);
                        double angleToKeep = minAngle;
                        bool wallExtriorPointsToIncrasingRoofSlopeSide = false;

                        // Only a nonzero slope gets a sign: it turns negative for top plates when
                        // the wall exterior points to the side where the roof slope increases, and
                        // for bottom plates when it does not.
                        if (!DoubleUtilities.IsZero(minAngle))
                        {
                            XYZ wallNormal = VectorUtils.GetWallNormal(wall, false);

                            wallExtriorPointsToIncrasingRoofSlopeSide = WallExtriorPointsToIncrasingRoofSlopeSide(neededPlanarFace, wallNormal);

                            if (wallExtriorPointsToIncrasingRoofSlopeSide)
                            {
                                if (_isTopPlates)
                                {
                                    minAngle = -minAngle;
                                    angleToKeep = -angleToKeep;
                                }
                            }
                            else
                            {
                                if (!_isTopPlates)
                                {
                                    minAngle = -minAngle;
                                    angleToKeep = -angleToKeep;
                                }
                            }
                        }

                        double distance = coreLayerInfo.DistanceFromExternalToCenter;

                        // For a part the core offset is dropped, so only the layer-width terms
                        // below remain.
                        if (_frameHost.IsPart())
                        {
                            distance = 0;
                        }

                        double pushUpDownDistance = 0;

                        // Interior walls follow rotateTopPlateWhenInterior; every other wall
                        // function follows rotateTopPlateWhenExterior.
                        bool rotateByCalculatedAngle = ((wallFunction == WallFunction.Interior) && rotateTopPlateWhenInterior) || ((wallFunction != WallFunction.Interior) && rotateTopPlateWhenExterior);
                        if (rotateByCalculatedAngle)
                        {
                            try
                            {
                                // With rotation the shift is measured to the middle of the core
                                // layer: distance 0.2, width 0.3 and minAngle π/6 give (0.2 +
                                // 0.15) × tan(π/6) ≈ 0.202.
                                distance = distance + coreLayerInfo.Layer.Width / 2;
                                pushUpDownDistance = distance * Math.Tan(minAngle);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // Without rotation, the full core width is added when the exterior
                            // faces the rising side; otherwise only the external-to-center
                            // distance is used.
                            if (wallExtriorPointsToIncrasingRoofSlopeSide)
                            {
                                distance = distance + coreLayerInfo.Layer.Width;
                                pushUpDownDistance = distance * Math.Tan(minAngle);
                            }
                            else
                            {
                                pushUpDownDistance = distance * Math.Tan(minAngle);
                            }
                        }

                        // The signed slope is kept only when the plate is rotated; otherwise
                        // RoofSlope is reset to 0 and the segment is only moved.
                        segmentGroup.Segments[ii].RoofSlope = angleToKeep;
                        if (!rotateByCalculatedAngle)
                        {
                            segmentGroup.Segments[ii].RoofSlope = 0;
                        }

                        // The segment line moves along the global Z axis by pushUpDownDistance,
                        // whose sign follows minAngle.
                        segmentGroup.Segments[ii].ProfileCurve.SetCurve(LineUtils.MoveLine(segment, GetMoveTransform(pushUpDownDistance)));
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds a pure global-Z offset, whatever the frame's up direction is.
        /// </summary>
        private XYZ GetMoveTransform(double pushUpDownDistance)
        {
            return new XYZ(0, 0, pushUpDownDistance);
        }

        /// <summary>
        /// Passes the face normal and the reversed wall normal to
        /// VectorUtils.IsVectorPointingToSide, with 0 as its last argument.
        /// </summary>
        private bool WallExtriorPointsToIncrasingRoofSlopeSide(PlanarFace neededPlanarFace, XYZ normal)
        {
            return VectorUtils.IsVectorPointingToSide(neededPlanarFace.FaceNormal, normal.Negate(), 0);
        }

        /// <summary>
        /// For bottom plates the frame's bottom-to-top vector is reversed, so the search runs
        /// downward from bottom plates and upward from top plates.
        /// </summary>
        private XYZ GetUpDirection()
        {
            if (!_isTopPlates)
            {
                return _frameHost.Fv.BottomToTop.Negate();
            }
            else
            {
                return _frameHost.Fv.BottomToTop;
            }
        }
    }
}
