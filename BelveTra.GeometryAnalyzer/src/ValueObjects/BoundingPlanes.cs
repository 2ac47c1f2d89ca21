/*
 * Models a box as six oriented planes (Left, Right, Top, Bottom, Front, Back) in Revit geometry
 * and answers questions about it: which plane a normal, face, curve or point belongs to, where
 * curves cross or leave the box, and which planes border a given one. The static Create and
 * DefineBoundingPlanes methods build the planes along the axes of a FrameVectorBase, with each
 * normal along one of those axes, and IsPointInside treats a point as inside when it lies in front
 * of none of them. CalculateBoundingSideLines builds the four edge lines running from Left to
 * Right and two centre lines from plane intersections; these are read lazily and cached in private
 * fields, as are the centre line's projections onto the side planes. CutPosition and
 * BoundingPlanePosition values map onto the planes. ApplyTransform, TransformPlanes and
 * OffsetPlane replace planes without clearing those caches.
 */
namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    using BelveTra.Geometry;
    using BelveTra.Geometry.Extensions;
    using BelveTra.Utilities;
    using BelveTra.Utilities.Extensions;
    using System.Collections.Generic;
    using Enums;
    using System;
    using DrawUtils = BelveTra.Geometry.DrawUtils;
    using System.Linq;
    using static System.Diagnostics.Debug;
    using Autodesk.Revit.DB;
    using Models;
    using BelveTra.Geometry.Comparers;

    public class BoundingPlanes
    {
        #region Private Fields
        /// <summary>
        /// Edge lines between Left and Right, filled together by CalculateBoundingSideLines and
        /// read through the lazy properties below; they stay null while any needed intersection
        /// fails.
        /// </summary>
        Line _tableFenceL = null;
        Line _tableFenceOpositeL = null;
        Line _boardTopFenceL = null;
        Line _boardTopOpositeFenceL = null;

        /// <summary>
        /// Centre lines: CenterL joins the mean of the edges' Left ends to the mean of their Right
        /// ends, and CenterH joins the centres of the Top and Bottom corner sets. Both are set by
        /// CalculateBoundingSideLines.
        /// </summary>
        Curve _centerL = null;
        Curve _centerH = null;

        /// <summary>
        /// Caches for projections of CenterL onto Top, Bottom, Back and Front, each filled on the
        /// first read of its property.
        /// </summary>
        Curve _centerLOnFence = null;
        Curve _centerLOnFenceOp = null;
        Curve _centerLOnTable = null;
        Curve _centerLOnTop = null;
        #endregion

        /// <summary>
        /// Backing field; null means the getter answers with Left.
        /// </summary>
        Plane _startPlaneForDistance;
        /// <summary>
        /// Falls back to the current Left while nothing is set, so it follows later reassignments
        /// of Left. Once set, it keeps that Plane object, and setting null restores the fallback.
        /// SetStartPlaneAsLeft and SetStartPlaneAsRight set it together with EndPlaneForDistance.
        /// </summary>
        public Plane StartPlaneForDistance
        {
            get
            {
                if (_startPlaneForDistance == null) return Left;
                else return _startPlaneForDistance;
            }
            set
            {
                _startPlaneForDistance = value;
            }
        }

        Plane _endPlaneForDistance;
        /// <summary>
        /// Mirror of StartPlaneForDistance, falling back to the current Right while unset.
        /// </summary>
        public Plane EndPlaneForDistance
        {
            get
            {
                if (_endPlaneForDistance == null) return Right;
                else return _endPlaneForDistance;
            }
            set
            {
                _endPlaneForDistance = value;
            }
        }

        #region Properties
        /// <summary>
        /// The six bounding planes; any may be null, and most lookups below skip null ones.
        /// </summary>
        public Plane Left { get; set; }
        public Plane Right { get; set; }
        public Plane Top { get; set; }
        public Plane Bottom { get; set; }
        public Plane Front { get; set; }
        public Plane Back { get; set; }
        /// <summary>
        /// Top
        /// </summary>
        public Plane FenceSide => Top;
        /// <summary>
        /// Bottom
        /// </summary>
        public Plane FenceSideOp => Bottom;
        /// <summary>
        /// Front
        /// </summary>
        public Plane TopSide => Front;
        /// <summary>
        /// Back
        /// </summary>
        public Plane TableSide => Back;

        public XYZ BLP { get; set; }
        public XYZ BRP { get; set; }
        public XYZ TLP { get; set; }
        public XYZ TRP { get; set; }

        /// <summary>
        /// When true, FindLeftRightSidePlanesForCutPossition swaps the roles of the two planes it
        /// returns.
        /// </summary>
        public bool LeftRightPlanesByLeftSidePosition { get; set; }

        /// <summary>
        /// Last transform passed to ApplyTransform; TransformPlanes does not set it.
        /// </summary>
        public Transform AppliedTransform { get; set; }

        /// <summary>
        /// Builds a new list on each read in the fixed order Left, Right, Top, Bottom, Front, Back,
        /// leaving out null planes; FindNearestPlaneToPoint and IsPointInside iterate this order,
        /// and ties go to the later plane.
        /// </summary>
        public List<Plane> AllPlanes
        {
            get
            {
                var ret = new List<Plane>();
                if (Left != null) ret.Add(Left);
                if (Right != null) ret.Add(Right);
                if (Top != null) ret.Add(Top);
                if (Bottom != null) ret.Add(Bottom);
                if (Front != null) ret.Add(Front);
                if (Back != null) ret.Add(Back);
                return ret;
            }
        }

        /// <summary>
        /// Same as AllPlanes without Left and Right, in the order Top, Bottom, Front, Back.
        /// </summary>
        public List<Plane> SidePlanes
        {
            get
            {
                var ret = new List<Plane>();
                if (Top != null) ret.Add(Top);
                if (Bottom != null) ret.Add(Bottom);
                if (Front != null) ret.Add(Front);
                if (Back != null) ret.Add(Back);
                return ret;
            }
        }

        /// <summary>
        /// Top and Bottom, the planes for CutPosition.FenceSide and FenceOpSide.
        /// </summary>
        public List<Plane> FenceSidePlanes
        {
            get
            {
                var ret = new List<Plane>();
                if (Top != null) ret.Add(Top);
                if (Bottom != null) ret.Add(Bottom);
                return ret;
            }
        }

        /// <summary>
        /// Front and Back, the planes for CutPosition.TopSide and TableSide.
        /// </summary>
        public List<Plane> TableSidePlanes
        {
            get
            {
                var ret = new List<Plane>();
                if (Front != null) ret.Add(Front);
                if (Back != null) ret.Add(Back);
                return ret;
            }
        }

        /// <summary>
        /// Edge where Back meets Top, bounded by Left and Right. While the field is null, every
        /// read runs CalculateBoundingSideLines again, so a box whose edges can't be built repeats
        /// the intersection work on each access.
        /// </summary>
        public Line TableFenceL
        {
            get
            {
                if (_tableFenceL == null)
                {
                    CalculateBoundingSideLines();
                }

                return _tableFenceL;
            }

            private set
            {
                _tableFenceL = value;
            }
        }

        /// <summary>
        /// Edge where Back meets Bottom, computed lazily like TableFenceL.
        /// </summary>
        public Line TableFenceOpositeL
        {
            get
            {
                if (_tableFenceOpositeL == null)
                {
                    CalculateBoundingSideLines();
                }

                return _tableFenceOpositeL;
            }

            private set
            {
                _tableFenceOpositeL = value;
            }
        }

        /// <summary>
        /// Edge where Front meets Top, computed lazily like TableFenceL.
        /// </summary>
        public Line BoardTopFenceL
        {
            get
            {
                if (_boardTopFenceL == null)
                {
                    CalculateBoundingSideLines();
                }

                return _boardTopFenceL;
            }

            private set
            {
                _boardTopFenceL = value;
            }
        }

        /// <summary>
        /// Edge where Front meets Bottom, computed lazily like TableFenceL.
        /// </summary>
        public Line BoardTopOpositeFenceL
        {
            get
            {
                if (_boardTopOpositeFenceL == null)
                {
                    CalculateBoundingSideLines();
                }

                return _boardTopOpositeFenceL;
            }

            private set
            {
                _boardTopOpositeFenceL = value;
            }
        }


        /// <summary>
        /// Axis of the box from Left to Right, running through the centres of the Left and Right
        /// end rectangles.
        /// </summary>
        public Curve CenterL
        {
            get
            {
                if (_centerL == null)
                {
                    CalculateBoundingSideLines();
                }
                return _centerL;
            }

            private set => _centerL = value;
        }

        /// <summary>
        /// Line across the box from the centre of the four corners lying on Top to the centre of
        /// the four lying on Bottom.
        /// </summary>
        public Curve CenterH
        {
            get
            {
                if (_centerH == null)
                {
                    CalculateBoundingSideLines();
                }
                return _centerH;
            }

            private set => _centerH = value;
        }

        /// <summary>
        /// Projected on <see cref="FenceSide"/>
        /// </summary>
        public Curve CenterLOnFence
        {
            // Projects CenterL onto Top on first read and caches the result; the cache is kept
            // when planes are later replaced.
            get
            {
                if (_centerLOnFence == null)
                {
                    _centerLOnFence = ProjectionUtils.CurveProjectionOnPlane(CenterL, FenceSide);
                }
                return _centerLOnFence;
            }

            private set => _centerLOnFence = value;
        }

        /// <summary>
        /// Projected on <see cref="FenceSideOp"/>
        /// </summary>
        public Curve CenterLOnFenceOp
        {
            // Projects CenterL onto Bottom on first read and caches it, like CenterLOnFence.
            get
            {
                if (_centerLOnFenceOp == null)
                {
                    _centerLOnFenceOp = ProjectionUtils.CurveProjectionOnPlane(CenterL, FenceSideOp);
                }
                return _centerLOnFenceOp;
            }

            private set => _centerLOnFenceOp = value;
        }

        /// <summary>
        /// Projected on <see cref="TableSide"/>
        /// </summary>
        public Curve CenterLOnTable
        {
            // Projects CenterL onto Back on first read and caches it, like CenterLOnFence.
            get
            {
                if (_centerLOnTable == null)
                {
                    _centerLOnTable = ProjectionUtils.CurveProjectionOnPlane(CenterL, TableSide);
                }
                return _centerLOnTable;
            }

            private set => _centerLOnTable = value;
        }

        /// <summary>
        /// Projected on <see cref="TopSide"/>
        /// </summary>
        public Curve CenterLOnTop
        {
            // Projects CenterL onto Front on first read and caches it, like CenterLOnFence.
            get
            {
                if (_centerLOnTop == null)
                {
                    _centerLOnTop = ProjectionUtils.CurveProjectionOnPlane(CenterL, TopSide);
                }
                return _centerLOnTop;
            }

            private set => _centerLOnTop = value;
        }

        /// <summary>
        /// Returns the four edge lines in the order Back-Top, Back-Bottom, Front-Top, Front-Bottom.
        /// Each getter already triggers the calculation, and entries are null when the
        /// intersections fail.
        /// </summary>
        public List<Curve> BeamUncutedLines
        {
            get
            {
                if (TableFenceL == null && TableFenceOpositeL == null && BoardTopFenceL == null && BoardTopOpositeFenceL == null)
                {
                    CalculateBoundingSideLines();
                }

                return new List<Curve>
                {
                    TableFenceL,
                    TableFenceOpositeL,
                    BoardTopFenceL,
                    BoardTopOpositeFenceL,
                };
            }
        }

        /// <summary>
        /// True only when all six planes are set. TransformPlanes, DrawPlanes and
        /// CalculateBoundingSideLines read planes without null checks.
        /// </summary>
        public bool NotEmpty => Left != null && Right != null && Top != null
            && Bottom != null && Front != null && Back != null;
        #endregion

        #region Ctro
        public BoundingPlanes() { }

        /// <summary>
        /// Stores the planes in the slots given without any check; passing them in another order
        /// changes which plane each position maps to.
        /// </summary>
        public BoundingPlanes(Plane left, Plane right, Plane top, Plane bottom, Plane front, Plane back)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Front = front;
            Back = back;
        }
        #endregion

        #region Public metods
        /// <summary>
        /// Intersects Back and Front each with Top and Bottom to get four infinite lines, then cuts
        /// each line with Left and Right to get its two end points. If any of the four plane pairs
        /// fails to intersect (for example, parallel planes), nothing is assigned. Any exception,
        /// such as from a missing plane or end point, is swallowed, leaving the fields as they were
        /// or partly filled.
        /// </summary>
        public void CalculateBoundingSideLines()
        {
            try
            {
                var l1 = IntersectionUtils.PlanePlaneIntersection(Back, Top);
                var l2 = IntersectionUtils.PlanePlaneIntersection(Back, Bottom);
                var l3 = IntersectionUtils.PlanePlaneIntersection(Front, Top);
                var l4 = IntersectionUtils.PlanePlaneIntersection(Front, Bottom);

                // All four lines are needed because the centre lines average points from every one
                // of them.
                if (l1 != null && l2 != null && l3 != null && l4 != null)
                {
                    // Odd points p1, p3, p5 and p7 are the Left ends of the four lines; even
                    // points p2, p4, p6 and p8 are the Right ends.
                    var p1 = IntersectionUtils.CurvePlaneIntersection(l1, Left, true);
                    var p2 = IntersectionUtils.CurvePlaneIntersection(l1, Right, true);
                    _tableFenceL = LineUtils.NewLineBound(p1, p2);

                    var p3 = IntersectionUtils.CurvePlaneIntersection(l2, Left, true);
                    var p4 = IntersectionUtils.CurvePlaneIntersection(l2, Right, true);
                    _tableFenceOpositeL = LineUtils.NewLineBound(p3, p4);

                    var p5 = IntersectionUtils.CurvePlaneIntersection(l3, Left, true);
                    var p6 = IntersectionUtils.CurvePlaneIntersection(l3, Right, true);
                    _boardTopFenceL = LineUtils.NewLineBound(p5, p6);

                    var p7 = IntersectionUtils.CurvePlaneIntersection(l4, Left, true);
                    var p8 = IntersectionUtils.CurvePlaneIntersection(l4, Right, true);
                    _boardTopOpositeFenceL = LineUtils.NewLineBound(p7, p8);

                    // Averaging the four Left ends gives the centre of the Left face rectangle.
                    // For example, corners (0,0,0), (0,0,2), (0,4,0) and (0,4,2) give (0,2,1).
                    var l = PointUtils.GetMeanPoint(new List<XYZ> { p1, p3, p5, p7 });
                    var r = PointUtils.GetMeanPoint(new List<XYZ> { p2, p4, p6, p8 });
                    _centerL = LineUtils.NewLineBound(l, r);

                    // p1, p2, p5 and p6 come from the two lines lying in Top; p3, p4, p7 and p8
                    // come from those lying in Bottom. So CenterH runs from the centre of the Top
                    // face to the centre of the Bottom face.
                    var bot = PointUtils.GetMeanPoint(new List<XYZ> { p1, p2, p5, p6 });
                    var top = PointUtils.GetMeanPoint(new List<XYZ> { p3, p4, p7, p8 });
                    _centerH = LineUtils.NewLineBound(bot, top);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Debug drawing: for each plane, draws a vector from its origin along its normal with
        /// DrawUtils.DrawVector at the given offset, then regenerates the document so the drawn
        /// geometry is updated.
        /// </summary>
        public void DrawPlanes(Document doc, double offset = 0)
        {
            DrawUtils.DrawVector(doc, Left.Origin, Left.Normal, offset);
            DrawUtils.DrawVector(doc, Right.Origin, Right.Normal, offset);

            DrawUtils.DrawVector(doc, Right.Origin, Right.Normal, offset);

            DrawUtils.DrawVector(doc, TableSide.Origin, TableSide.Normal, offset);
            DrawUtils.DrawVector(doc, TableSide.Origin, TableSide.Normal, offset);
            DrawUtils.DrawVector(doc, TableSide.Origin, TableSide.Normal, offset);

            DrawUtils.DrawVector(doc, TopSide.Origin, TopSide.Normal, offset);
            DrawUtils.DrawVector(doc, TopSide.Origin, TopSide.Normal, offset);
            DrawUtils.DrawVector(doc, TopSide.Origin, TopSide.Normal, offset);
            DrawUtils.DrawVector(doc, TopSide.Origin, TopSide.Normal, offset);

            DrawUtils.DrawVector(doc, FenceSideOp.Origin, FenceSideOp.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSideOp.Origin, FenceSideOp.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSideOp.Origin, FenceSideOp.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSideOp.Origin, FenceSideOp.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSideOp.Origin, FenceSideOp.Normal, offset);

            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);
            DrawUtils.DrawVector(doc, FenceSide.Origin, FenceSide.Normal, offset);

            doc.Regenerate();
        }

        /// <summary>
        /// True when LineLiesOnThePlane reports the curve on any of the six planes within
        /// tolerance; the checks stop at the first hit in the order Left, Right, Back, Front,
        /// Bottom, Top.
        /// </summary>
        public bool LiesOnAnyPlane(Curve c, double tolerance = 0.001)
        {
            return PlaneUtils.LineLiesOnThePlane(Left, c, tolerance) || PlaneUtils.LineLiesOnThePlane(Right, c, tolerance)
                || PlaneUtils.LineLiesOnThePlane(Back, c, tolerance) || PlaneUtils.LineLiesOnThePlane(Front, c, tolerance)
                || PlaneUtils.LineLiesOnThePlane(Bottom, c, tolerance) || PlaneUtils.LineLiesOnThePlane(Top, c, tolerance);
        }


        /// <summary>
        /// Checks Left, Right, Bottom and Top with LineLiesOnThePlane's own default tolerance and
        /// never checks Front or Back. LineLiesOnSidePlane instead checks Back, Front, Bottom and
        /// Top.
        /// </summary>
        public bool LiesOnAnySidePlane(Curve c)
        {
            return PlaneUtils.LineLiesOnThePlane(Left, c) || PlaneUtils.LineLiesOnThePlane(Right, c)
                || PlaneUtils.LineLiesOnThePlane(Bottom, c) || PlaneUtils.LineLiesOnThePlane(Top, c);
        }

        /// <summary>
        /// Same six-plane scan as LiesOnAnyPlane, but each plane is tested with
        /// IsCurveOnPlaneByAtleasOneEndPoint.
        /// </summary>
        public bool LiesCompletely(Curve c, double tolerance = 0.001)
        {
            return PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Left, c, tolerance) 
                || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Right, c, tolerance)
                || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Back, c, tolerance) 
                || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Front, c, tolerance)
                || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Bottom, c, tolerance)
                || PlaneUtils.IsCurveOnPlaneByAtleasOneEndPoint(Top, c, tolerance);
        }

        /// <summary>
        /// Tests Left, Right, Bottom and Top with IsCurveOnPlane at a fixed 0.017 tolerance, the
        /// same value IsPointInside uses by default.
        /// </summary>
        public bool LiesCompletelyOnSidePlane(Curve c)
        {
            return PlaneUtils.IsCurveOnPlane(Left, c, 0.017) 
                || PlaneUtils.IsCurveOnPlane(Right, c, 0.017)
                || PlaneUtils.IsCurveOnPlane(Bottom, c, 0.017)
                || PlaneUtils.IsCurveOnPlane(Top, c, 0.017);
        }

        /// <summary>
        /// Clips a line to the pair of planes that FindLeftRightSidePlanesForCutPossition gives for
        /// onPlane. Returns null when l is null, either plane or intersection is missing, the new
        /// length is not above shortCurveTolerance, IsPointInside rejects either new end at a 0.017
        /// threshold, or anything throws. For example, with shortCurveTolerance 0.01, new ends
        /// 0.005 apart give null.
        /// </summary>
        public Line TrimCurveBySidePlanes(Line l, Plane onPlane, double shortCurveTolerance)
        {
            Line retVal = null;
            try
            {
                if (l != null)
                {
                    Plane left = null;
                    Plane right = null;

                    FindLeftRightSidePlanesForCutPossition(onPlane, ref left, ref right);

                    if (left != null && right != null)
                    {
                        var newP1 = IntersectionUtils.CurvePlaneIntersection(l, left, includeFacesOutSide: true);
                        var newP2 = IntersectionUtils.CurvePlaneIntersection(l, right, includeFacesOutSide: true);

                        if (newP1 != null && newP2 != null && newP1.DistanceTo(newP2) > shortCurveTolerance
                            && IsPointInside(newP1, treshold: 0.017)
                            && IsPointInside(newP2, treshold: 0.017))
                            retVal = LineUtils.NewLineBound(newP1, newP2);
                    }
                }
            }
            catch (Exception) { }

            return retVal;
        }

        /// <summary>
        /// Intersects the four edge lines Left-Bottom, Right-Bottom, Left-Top and Right-Top with
        /// mainPlane to get the corners of the section it cuts through the box. Corners are
        /// returned in the order left-bottom, left-top, right-top, right-bottom, going round the
        /// rectangle. Returns null if any edge or corner is missing, for example when mainPlane is
        /// parallel to those edges.
        /// </summary>
        public List<XYZ> GetCornerPointsOfPlanesIntersectingPlane(Plane mainPlane)
        {
            var leftBottom = IntersectionUtils.PlanePlaneIntersection(Left, Bottom);
            var rightBottom = IntersectionUtils.PlanePlaneIntersection(Right, Bottom);
            var leftTop = IntersectionUtils.PlanePlaneIntersection(Left, Top);
            var rightTop = IntersectionUtils.PlanePlaneIntersection(Right, Top);

            if (leftBottom != null && rightBottom != null && leftTop != null && rightTop != null)
            {
                var leftBottomP = IntersectionUtils.CurvePlaneIntersection(leftBottom, mainPlane, true);
                var rightBottomP = IntersectionUtils.CurvePlaneIntersection(rightBottom, mainPlane, true);
                var leftTopP = IntersectionUtils.CurvePlaneIntersection(leftTop, mainPlane, true);
                var rightTopP = IntersectionUtils.CurvePlaneIntersection(rightTop, mainPlane, true);

                if (leftBottomP != null && rightBottomP != null && leftTopP != null && rightTopP != null)
                {
                    return new List<XYZ>
                    {
                        leftBottomP, leftTopP, rightTopP, rightBottomP,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the plane whose normal equals normal and, through position, its CutPosition. The
        /// two lookups scan differently: FindPlaneByNormal returns the first match from Left to
        /// Back, while FindPositionByNormal keeps the last match. They can disagree only if two
        /// planes share a normal.
        /// </summary>
        public Plane FindPlaneByNormal(XYZ normal, ref CutPosition position)
        {
            position = FindPositionByNormal(normal);
            return FindPlaneByNormal(normal);
        }

        /// <summary>
        /// Compares each plane's normal with IsTwoPointsEqualByDoubleComparison, so direction
        /// matters; FindLeftRightSidePlanesForCutPossition negates a normal to reach the opposite
        /// plane. onlySide skips Left and Right. Returns null for a null normal or no match.
        /// </summary>
        public Plane FindPlaneByNormal(XYZ normal, bool onlySide = false)
        {
            if (normal != null)
            {
                if (!onlySide)
                {
                    if (Left != null && Left.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Left;
                    if (Right != null && Right.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Right;
                }

                if (Top != null && Top.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Top;
                if (Bottom != null && Bottom.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Bottom;
                if (Front != null && Front.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Front;
                if (Back != null && Back.Normal.IsTwoPointsEqualByDoubleComparison(normal)) return Back;
            }

            return null;
        }

        /// <summary>
        /// Gives the two planes across a cut position: Front and Back for the fence positions (Top
        /// and Bottom), and Top and Bottom for TopSide and TableSide (Front and Back). For Left,
        /// Right or None, both refs are left as passed in.
        /// </summary>
        public void GetCrossMessPlanes(CutPosition position, ref Plane p1, ref Plane p2)
        {
            if (position == CutPosition.FenceSide || position == CutPosition.FenceOpSide)
            {
                p1 = Front;
                p2 = Back;
            }
            else if (position == CutPosition.TopSide || position == CutPosition.TableSide)
            {
                p1 = Top;
                p2 = Bottom;
            }
        }

        /// <summary>
        /// Returns the first side plane, in the order Bottom, Top, Back, Front, that one of the
        /// faces sits on, along with the face, the plane and its CutPosition; Left and Right are
        /// not checked here. On no match, or if anything throws (for example, faces is null),
        /// returns false with fI and p null and position None.
        /// </summary>
        public bool FaceIsOnSidePlane(List<FaceInfo> faces, out FaceInfo fI, out Plane p, out CutPosition position)
        {
            fI = null;
            p = null;
            position = CutPosition.None;
            try
            {
                //bottom
                if (Bottom != null
                    && (faces.Any(x => x.F.IsFaceOnPlane(Bottom, false))
                    || faces.Any(x => x.C.IsPointInFrontOfPlaneByNormal(Bottom, false, 0.017))))
                {
                    // A plane qualifies when some face lies on it or some face's point C is in
                    // front of it within 0.017. A face lying on the plane is preferred. Otherwise
                    // the face also needs C within PlaneUtils.TRESHOLD of the plane; if none meets
                    // both tests, the search moves to the next plane.
                    fI = faces.Find(x => x.F.IsFaceOnPlane(Bottom, false));
                    if (fI == null)
                    {
                        fI = faces.Find(x => x.C.IsPointInFrontOfPlaneByNormal(Bottom, false, 0.017)
                            && ProjectionUtils.PointProjectionOnPlane(Bottom, x.C).DistanceTo(x.C) < PlaneUtils.TRESHOLD);
                    }

                    if (fI != null)
                    {
                        // Bottom maps to FenceOpSide, and the blocks below map Top to FenceSide,
                        // Back to TableSide and Front to TopSide, matching
                        // GetBoundingPlaneByPosition.
                        position = CutPosition.FenceOpSide;
                        p = Bottom;
                        return true;
                    }
                }

                if (Top != null
                    && (faces.Any(x => x.F.IsFaceOnPlane(Top, false))
                    || faces.Any(x => x.C.IsPointInFrontOfPlaneByNormal(Top, false, 0.017))))
                {
                    fI = faces.Find(x => x.F.IsFaceOnPlane(Top, false));

                    if (fI == null)
                    {
                        fI = faces.Find(x => x.C.IsPointInFrontOfPlaneByNormal(Top, false, 0.017)
                            && ProjectionUtils.PointProjectionOnPlane(Top, x.C).DistanceTo(x.C) < PlaneUtils.TRESHOLD);
                    }

                    if (fI != null)
                    {
                        position = CutPosition.FenceSide;
                        p = Top;
                        return true;
                    }
                }

                if (Back != null
                     && (faces.Any(x => x.F.IsFaceOnPlane(Back, false))
                     || faces.Any(x => x.C.IsPointInFrontOfPlaneByNormal(Back, false, 0.017))))
                {
                    fI = faces.Find(x => x.F.IsFaceOnPlane(Back, false));

                    if (fI == null)
                    {
                        fI = faces.Find(x => x.C.IsPointInFrontOfPlaneByNormal(Back, false, 0.017)
                            && ProjectionUtils.PointProjectionOnPlane(Back, x.C).DistanceTo(x.C) < PlaneUtils.TRESHOLD);
                    }

                    if (fI != null)
                    {
                        position = CutPosition.TableSide;
                        p = Back;
                        return true;
                    }
                }

                if (Front != null
                 && (faces.Any(x => x.F.IsFaceOnPlane(Front, false))
                 || faces.Any(x => x.C.IsPointInFrontOfPlaneByNormal(Front, false, 0.017))))
                {
                    fI = faces.Find(x => x.F.IsFaceOnPlane(Front, false));
                    if (fI == null)
                    {
                        fI = faces.Find(x => x.C.IsPointInFrontOfPlaneByNormal(Front, false, 0.017)
                            && ProjectionUtils.PointProjectionOnPlane(Front, x.C).DistanceTo(x.C) < PlaneUtils.TRESHOLD);
                    }

                    if (fI != null)
                    {
                        position = CutPosition.TopSide;
                        p = Front;
                        return true;
                    }
                }
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Single-face check against all six planes, Left and Right included, using only
        /// IsFaceOnPlane; returns false if f is null or a check throws.
        /// </summary>
        public bool FaceIsOnSidePlane(FaceInfo f)
        {
            try
            {
                //bottom
                if (Bottom != null && f.F.IsFaceOnPlane(Bottom, false)) return true;
                if (Top != null && f.F.IsFaceOnPlane(Top, false)) return true;
                if (Back != null && f.F.IsFaceOnPlane(Back, false)) return true;
                if (Front != null && f.F.IsFaceOnPlane(Front, false)) return true;

                if (Left != null && f.F.IsFaceOnPlane(Left, false)) return true;
                if (Right != null && f.F.IsFaceOnPlane(Right, false)) return true;
            }
            catch (Exception) { }

            return false;
        }

        /// <summary>
        /// Intersects hitTest with each set plane and returns (position, plane, point) tuples in
        /// the order Left, Right, Top, Bottom, Front, Back; onlySidePlanes drops Left and Right.
        /// With includeOnlyIntersectionsInsideBoundig, a hit is kept only if IsPointInside accepts
        /// it with checkOnPlane and a 0.017 threshold, which drops hits lying in front of another
        /// plane.
        /// </summary>
        public List<Tuple<CutPosition, Plane, XYZ>> FindIntersectingPlanes(Curve hitTest, bool includeOnlyIntersectionsInsideBoundig = false
            , bool checkOnPlane = true, bool onlySidePlanes = false)
        {
            var retVal = new List<Tuple<CutPosition, Plane, XYZ>>();

            if (!onlySidePlanes)
            {
                if (Left != null)
                {
                    // includeFacesOutSide is false here, unlike the end-point searches in
                    // CalculateBoundingSideLines and TrimCurveBySidePlanes.
                    var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Left, includeFacesOutSide: false);
                    if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                        || IsPointInside(pt, checkOnPlane, 0.017)))
                        retVal.Add(Tuple.Create(CutPosition.Left, Left, pt));
                }

                if (Right != null)
                {
                    var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Right, includeFacesOutSide: false);
                    if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                        || IsPointInside(pt, checkOnPlane, 0.017)))
                        retVal.Add(Tuple.Create(CutPosition.Right, Right, pt));
                }
            }

            if (Top != null)
            {
                var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Top, includeFacesOutSide: false);
                if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                    || IsPointInside(pt, checkOnPlane, 0.017)))
                    retVal.Add(Tuple.Create(CutPosition.FenceSide, Top, pt));
            }

            if (Bottom != null)
            {
                var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Bottom, includeFacesOutSide: false);
                if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                    || IsPointInside(pt, checkOnPlane, 0.017)))
                    retVal.Add(Tuple.Create(CutPosition.FenceOpSide, Bottom, pt));
            }

            if (Front != null)
            {
                var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Front, includeFacesOutSide: false);
                if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                    || IsPointInside(pt, checkOnPlane, 0.017)))
                    retVal.Add(Tuple.Create(CutPosition.TopSide, Front, pt));
            }

            if (Back != null)
            {
                var pt = IntersectionUtils.CurvePlaneIntersection(hitTest, Back, includeFacesOutSide: false);
                if (pt != null && (!includeOnlyIntersectionsInsideBoundig 
                    || IsPointInside(pt, checkOnPlane, 0.017)))
                    retVal.Add(Tuple.Create(CutPosition.TableSide, Back, pt));
            }

            return retVal;
        }

        /// <summary>
        /// Tests Back, Front, Bottom and Top, but not Left or Right, with IsCurveOnPlane at 0.017.
        /// </summary>
        public bool LineLiesOnSidePlane(Curve c)
        {
            return PlaneUtils.IsCurveOnPlane(Back, c, 0.017)
                || PlaneUtils.IsCurveOnPlane(Front, c, 0.017)
                || PlaneUtils.IsCurveOnPlane(Bottom, c, 0.017)
                || PlaneUtils.IsCurveOnPlane(Top, c, 0.017);
        }

        /// <summary>
        /// Returns the first curve lying on Left, else on Top, else on Right, else on Bottom; Front
        /// and Back are never tried. Within one plane, list order decides. Null means no curve lies
        /// on those four planes.
        /// </summary>
        public Curve FindOuterCurveByPriority(List<Curve> curves)
        {
            Curve retVal = curves.Find(x => PlaneUtils.LineLiesOnThePlane(Left, x));

            if (retVal == null)
            {
                retVal = curves.Find(x => PlaneUtils.LineLiesOnThePlane(Top, x));
                if (retVal == null)
                {
                    retVal = curves.Find(x => PlaneUtils.LineLiesOnThePlane(Right, x));
                    if (retVal == null)
                    {
                        retVal = curves.Find(x => PlaneUtils.LineLiesOnThePlane(Bottom, x));
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Takes c's crossing with Back or Front (Back's point wins if both exist), requires it to
        /// be in front of neither Top nor Bottom, then requires its distance to both to be at most
        /// distanceTolerance. If c crosses neither Back nor Front, the same test is made with its
        /// Top (preferred) or Bottom crossing against Back and Front. Returns false when c crosses
        /// none of the four.
        /// </summary>
        public bool LineIntersectsSidePlaneInBoundsOfPerpendicularPlanes(Document doc, Curve c, double distanceTolerance = 0)
        {
            var retVal = false;

            XYZ p = null;

            var pB = IntersectionUtils.CurvePlaneIntersection(c, Back);
            var pF = IntersectionUtils.CurvePlaneIntersection(c, Front);

            if (pB != null || pF != null)
            {
                p = pB != null ? pB : pF;
                retVal = !p.IsPointInFrontOfPlaneByNormal(Top)
                    && !p.IsPointInFrontOfPlaneByNormal(Bottom);

                if (retVal)
                {
                    retVal = ProjectionUtils.PointProjectionOnPlane(Top, p).DistanceTo(p).IsLessOrEqual(distanceTolerance)
                        && ProjectionUtils.PointProjectionOnPlane(Bottom, p).DistanceTo(p).IsLessOrEqual(distanceTolerance);
                }
            }
            else
            {
                var pBot = IntersectionUtils.CurvePlaneIntersection(c, Bottom);
                var pTop = IntersectionUtils.CurvePlaneIntersection(c, Top);

                if (pTop != null || pBot != null)
                {
                    p = pTop != null ? pTop : pBot;
                    retVal = !p.IsPointInFrontOfPlaneByNormal(Back)
                        && !p.IsPointInFrontOfPlaneByNormal(Front);

                    if (retVal)
                    {
                        retVal = ProjectionUtils.PointProjectionOnPlane(Back, p).DistanceTo(p).IsLessOrEqual(distanceTolerance)
                            && ProjectionUtils.PointProjectionOnPlane(Front, p).DistanceTo(p).IsLessOrEqual(distanceTolerance);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds a rotation about Front's normal through the left-bottom corner where the box
        /// meets Back, the first entry of GetCornerPointsOfPlanesIntersectingPlane. The angle is in
        /// radians, as Transform.CreateRotationAtPoint takes it. Nothing is caught, so a null
        /// corner list makes the indexing throw.
        /// </summary>
        public Transform CreateRotationTranformByLeftLowerCorner(double rotationAngle)
        {
            var points = GetCornerPointsOfPlanesIntersectingPlane(Back);
            return Transform.CreateRotationAtPoint(Front.Normal, rotationAngle, points[0]);
        }

        /// <summary>
        /// Replaces Left, Right, Bottom and Top with planes whose normal is mapped by OfVector
        /// (rotation only, no translation) and whose origin is mapped by OfPoint. Front and Back
        /// are left as they are, and AppliedTransform is not updated. A null among those four
        /// planes throws.
        /// </summary>
        public void TransformPlanes(Transform transform)
        {
            Left = PlaneUtils.NewPlane(transform.OfVector(Left.Normal), transform.OfPoint(Left.Origin));
            Right = PlaneUtils.NewPlane(transform.OfVector(Right.Normal), transform.OfPoint(Right.Origin));

            Bottom = PlaneUtils.NewPlane(transform.OfVector(Bottom.Normal), transform.OfPoint(Bottom.Origin));
            Top = PlaneUtils.NewPlane(transform.OfVector(Top.Normal), transform.OfPoint(Top.Origin));
        }

        /// <summary>
        /// Records the transform and replaces every set plane with its transformed copy from
        /// TransformUtils.GetPlaneTransformed; null planes stay null. Cached edge and centre lines
        /// are not recomputed.
        /// </summary>
        public void ApplyTransform(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;

            if (Left != null) Left = TransformUtils.GetPlaneTransformed(Left, linkedTransfom);
            if (Right != null) Right = TransformUtils.GetPlaneTransformed(Right, linkedTransfom);
            if (Top != null) Top = TransformUtils.GetPlaneTransformed(Top, linkedTransfom);
            if (Bottom != null) Bottom = TransformUtils.GetPlaneTransformed(Bottom, linkedTransfom);
            if (Front != null) Front = TransformUtils.GetPlaneTransformed(Front, linkedTransfom);
            if (Back != null) Back = TransformUtils.GetPlaneTransformed(Back, linkedTransfom);
        }

        /// <summary>
        /// Returns the first point in front of no plane, with checkOnPlane false and a 0.017
        /// threshold. Returns null when the list is null or empty, no point qualifies, or a check
        /// throws.
        /// </summary>
        public XYZ FindPointInsideBoundary(List<XYZ> points)
        {
            try
            {
                if (!points.IsNullOrEmptyIList())
                {
                    return points.Find(p => AllPlanes.All(plane => !p.IsPointInFrontOfPlaneByNormal(plane, false, 0.017)));
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// A point is inside when it is in front of none of the set planes, judged by
        /// IsPointInFrontOfPlaneByNormal with the given checkOnPlane and threshold. Null planes are
        /// simply left out, so with no planes at all every non-null point counts as inside. A null
        /// point or a thrown exception gives false.
        /// </summary>
        public bool IsPointInside(XYZ p, bool checkOnPlane = true, double treshold = 0.017)
        {
            try
            {
                if (p != null)
                {
                    return AllPlanes.All(plane => !p.IsPointInFrontOfPlaneByNormal(plane, checkOnPlane, treshold));
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Returns the plane at a quarter turn from cutPositionPlane when turning about Right's
        /// normal; null when Right is unset.
        /// </summary>
        public Plane FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(Plane cutPositionPlane)
        {
            return FindPlaneWith90DegAngleToPlaneInRegardsOfEndPlane(cutPositionPlane, Right?.Normal);
        }

        /// <summary>
        /// Same search turning about Left's normal. In planes from Create, Left's normal is the
        /// negation of Right's, so the turn runs the other way and finds the other neighbour.
        /// </summary>
        public Plane FindPlaneWith90DegAngleToPlaneInRegardsOfLeftPlane(Plane cutPositionPlane)
        {
            return FindPlaneWith90DegAngleToPlaneInRegardsOfEndPlane(cutPositionPlane, Left?.Normal);
        }

        /// <summary>
        /// Uses Revit's XYZ.AngleOnPlaneTo, which measures counterclockwise about angleOnNormal in
        /// the range 0 to 2π. Of the two planes perpendicular to the cut plane, only one is at π/2;
        /// the other is at 3π/2. For example, with the cut normal +Z and angleOnNormal +X, a normal
        /// of −Y gives π/2 and is returned, while +Y gives 3π/2. Candidates are tried in the order
        /// Top, Bottom, Front, Back; a null cutPositionPlane throws.
        /// </summary>
        public Plane FindPlaneWith90DegAngleToPlaneInRegardsOfEndPlane(Plane cutPositionPlane, XYZ angleOnNormal)
        {
            if (angleOnNormal != null)
            {
                if (Top != null && cutPositionPlane.Normal.AngleOnPlaneTo(Top.Normal, angleOnNormal)
                    .IsDoublesEqual(Math.PI / 2))
                    return Top;

                if (Bottom != null && cutPositionPlane.Normal.AngleOnPlaneTo(Bottom.Normal, angleOnNormal)
                    .IsDoublesEqual(Math.PI / 2))
                    return Bottom;

                if (Front != null && cutPositionPlane.Normal.AngleOnPlaneTo(Front.Normal, angleOnNormal)
                    .IsDoublesEqual(Math.PI / 2))
                    return Front;

                if (Back != null && cutPositionPlane.Normal.AngleOnPlaneTo(Back.Normal, angleOnNormal)
                    .IsDoublesEqual(Math.PI / 2))
                    return Back;
            }

            return null;
        }

        /// <summary>
        /// Maps each position to its plane; None and any other value give null.
        /// </summary>
        public Plane GetBoundingPlaneByPosition(CutPosition position)
        {
            if (position == CutPosition.FenceOpSide) return Bottom;
            else if (position == CutPosition.FenceSide) return Top;
            else if (position == CutPosition.TableSide) return Back;
            else if (position == CutPosition.TopSide) return Front;
            else if (position == CutPosition.Left) return Left;
            else if (position == CutPosition.Right) return Right;
            else return null;
        }

        /// <summary>
        /// Keeps the plane whose normal has the smallest GetSmallestAngle to basisX, scanning Left,
        /// Right, Top, Bottom, Front, Back. Left seeds the minimum without a comparison, and later
        /// planes win ties because the test is less-or-equal. Returns null when no plane is set.
        /// </summary>
        public Plane FindPlaneBySmallestAngleToDir(XYZ basisX)
        {
            Plane p = null;
            double minAngle = double.MaxValue;

            if (Left != null)
            {
                minAngle = basisX.GetSmallestAngle(Left.Normal);
                p = Left;
            }

            if (Right != null && basisX.GetSmallestAngle(Right.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Right.Normal);
                p = Right;
            }

            if (Top != null && basisX.GetSmallestAngle(Top.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Top.Normal);
                p = Top;
            }

            if (Bottom != null && basisX.GetSmallestAngle(Bottom.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Bottom.Normal);
                p = Bottom;
            }

            if (Front != null && basisX.GetSmallestAngle(Front.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Front.Normal);
                p = Front;
            }

            if (Back != null && basisX.GetSmallestAngle(Back.Normal).IsLessOrEqual(minAngle))
            {
                p = Back;
            }

            return p;
        }

        /// <summary>
        /// First tries an exact match for v via FindPlaneByNormal; that step ignores
        /// excludePositions. Otherwise compares angles from each candidate's normal to v, measured
        /// on the plane of Right's normal with getMinAngle passed through, skipping excluded
        /// positions, and reports the chosen CutPosition. Returns null with position None when
        /// Right is unset.
        /// </summary>
        public Plane FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(XYZ v, out CutPosition position
            , List<CutPosition> excludePositions = null, bool getMinAngle = true)
        {
            position = CutPosition.None;
            if (Right != null)
            {
                if (excludePositions == null)
                    excludePositions = new List<CutPosition>();

                var p = FindPlaneByNormal(v, ref position);
                if (p == null)
                {
                    double minAngle = double.MaxValue;

                    // Top, Bottom, Front and Back each replace the current pick when their angle
                    // is not larger, so ties go to the later plane.
                    if (excludePositions.All(pos => pos != CutPosition.FenceSide))
                    {
                        if (Top != null && Top.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle).IsLessOrEqual(minAngle))
                        {
                            minAngle = Top.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle);
                            p = Top;
                            position = CutPosition.FenceSide;
                        }
                    }

                    if (excludePositions.All(pos => pos != CutPosition.FenceOpSide))
                    {
                        if (Bottom != null && Bottom.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle).IsLessOrEqual(minAngle))
                        {
                            minAngle = Bottom.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle);
                            p = Bottom;
                            position = CutPosition.FenceOpSide;
                        }
                    }

                    if (excludePositions.All(pos => pos != CutPosition.TopSide))
                    {
                        if (Front != null && Front.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle).IsLessOrEqual(minAngle))
                        {
                            minAngle = Front.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle);
                            p = Front;
                            position = CutPosition.TopSide;
                        }
                    }

                    if (excludePositions.All(pos => pos != CutPosition.TableSide))
                    {
                        if (Back != null && Back.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle).IsLessOrEqual(minAngle))
                        {
                            p = Back;
                            position = CutPosition.TableSide;
                        }
                    }

                    if (excludePositions.All(pos => pos != CutPosition.Left))
                    {
                        if (Left != null)
                        {
                            minAngle = Left.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle);
                            p = Left;
                            position = CutPosition.Left;
                        }
                    }

                    if (excludePositions.All(pos => pos != CutPosition.Right))
                    {
                        if (Right != null && Right.Normal.GetAngleOnPlane(v, Right.Normal, getMinAngle).IsLessOrEqual(minAngle))
                        {
                            p = Right;
                            position = CutPosition.Right;
                        }
                    }
                }

                return p;
            }
            else
                return null;
        }


        #endregion

        #region Public static metods
        /// <summary>
        /// Create bounding planes like orientation<br/>
        /// Right hand orientation
        /// </summary>
        public static BoundingPlanes Create(List<XYZ> points, FrameVectorBase fv)
        {

            // Returns null for a null or empty list, or when any step throws, for example with a
            // null fv.
            try
            {
                if (!points.IsNullOrEmptyIList())
                {
                    points = points.GetDistinctPoints();

                    // Each plane passes through the point PointUtils.FindPoint returns for one
                    // frame direction, with its normal along a frame axis: Bottom along
                    // −BottomToTop, Up along BottomToTop, Left along −LeftToRight, Right along
                    // LeftToRight, Back along Normal and Front along −Normal.
                    var cBottom = PointUtils.FindPoint(points, fv.BottomToTop);
                    var pBottom = PlaneUtils.NewPlane(fv.BottomToTop.Negate(), cBottom);

                    var cUp = PointUtils.FindPoint(points, fv.BottomToTop.Negate());
                    var pUp = PlaneUtils.NewPlane(fv.BottomToTop, cUp);

                    var cLeft = PointUtils.FindPoint(points, fv.LeftToRight);
                    var pLeft = PlaneUtils.NewPlane(fv.LeftToRight.Negate(), cLeft);

                    var cRight = PointUtils.FindPoint(points, fv.LeftToRight.Negate());
                    var pRight = PlaneUtils.NewPlane(fv.LeftToRight, cRight);

                    var cBack = PointUtils.FindPoint(points, fv.Normal.Negate());
                    var pBack = PlaneUtils.NewPlane(fv.Normal, cBack);

                    var cFront = PointUtils.FindPoint(points, fv.Normal);
                    var pFront = PlaneUtils.NewPlane(fv.Normal.Negate(), cFront);

                    // The constructor's fifth and sixth slots are Front and Back, so pBack (normal
                    // fv.Normal) becomes Front and pFront becomes Back; DefineBoundingPlanes fills
                    // these slots the same way.
                    return new BoundingPlanes(pLeft, pRight, pUp, pBottom, pBack, pFront);
                }
            }
            catch (Exception) { }

            return null;
        }
        #endregion

        /// <summary>
        /// Resolves the cut position to its plane first; for None the refs are left untouched.
        /// </summary>
        public void FindLeftRightSidePlanesForCutPossition(CutPosition cutPosition, ref Plane leftPlane, ref Plane rightPlane)
        {
            try
            {
                var cutPositionPlane = GetBoundingPlaneByPosition(cutPosition);
                if (cutPositionPlane != null)
                {
                    FindLeftRightSidePlanesForCutPossition(cutPositionPlane, ref leftPlane, ref rightPlane);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets rightPlane to the plane at a quarter turn from the cut plane about Right's normal,
        /// and leftPlane to the plane with the opposite normal, giving the pair that brackets the
        /// cut plane. With LeftRightPlanesByLeftSidePosition set, rightPlane is first replaced by
        /// its opposite, so the roles swap. If the quarter-turn plane is not found, both refs stay
        /// as passed. If no plane has the opposite normal, leftPlane ends null; with the flag set,
        /// rightPlane ends null instead and leftPlane keeps its value.
        /// </summary>
        public void FindLeftRightSidePlanesForCutPossition(Plane cutPositionPlane, ref Plane leftPlane, ref Plane rightPlane)
        {
            try
            {
                rightPlane = FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(cutPositionPlane);
                if (rightPlane != null)
                {
                    if (LeftRightPlanesByLeftSidePosition)
                    {
                        rightPlane = FindPlaneByNormal(rightPlane.Normal.Negate(), onlySide: false);
                    }

                    leftPlane = FindPlaneByNormal(rightPlane.Normal.Negate(), onlySide: false);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds planes from the points CurveUtils.GetPointsOfCurves takes from the curves, using
        /// the frame vectors held by pv.
        /// </summary>
        public static BoundingPlanes Create(List<Curve> curves, PositionVectors pv)
        {
            return Create(CurveUtils.GetPointsOfCurves(curves, true, true, false, false), pv.FrameVectorsBase);
        }

        #region Position conversions

        /// <summary>
        /// Unlike FindPlaneByNormal, checks every plane and keeps the last match, so Back wins over
        /// Front, Front over Bottom, and so on, if normals coincide. Returns None when nothing
        /// matches or normal is null.
        /// </summary>
        public CutPosition FindPositionByNormal(XYZ normal)
        {
            CutPosition retVal = CutPosition.None;
            if (normal != null)
            {
                if (Left != null && Left.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.Left;
                if (Right != null && Right.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.Right;
                if (Top != null && Top.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.FenceSide;
                if (Bottom != null && Bottom.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.FenceOpSide;
                if (Front != null && Front.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.TopSide;
                if (Back != null && Back.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = CutPosition.TableSide;
            }

            return retVal;
        }

        /// <summary>
        /// Measures the distance from p to its projection on each plane, which is the unsigned
        /// perpendicular distance. Ties go to the later plane in AllPlanes order; returns null when
        /// no plane is set.
        /// </summary>
        public Plane FindNearestPlaneToPoint(XYZ p)
        {
            Plane retVal = null;
            double minDist = double.MaxValue;

            foreach (var item in AllPlanes)
            {
                var d = p.DistanceTo(ProjectionUtils.PointProjectionOnPlane(item, p));
                if (d.IsLessOrEqual(minDist))
                {
                    minDist = d;
                    retVal = item;
                }
            }

            return retVal;
        }
        /// <summary>
        /// Same nearest-plane search restricted to SidePlanes (Top, Bottom, Front, Back).
        /// </summary>
        public Plane FindNearestSidePlaneToPoint(XYZ p)
        {
            Plane retVal = null;
            double minDist = double.MaxValue;

            foreach (var item in SidePlanes)
            {
                var d = p.DistanceTo(ProjectionUtils.PointProjectionOnPlane(item, p));
                if (d.IsLessOrEqual(minDist))
                {
                    minDist = d;
                    retVal = item;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Smallest GetSmallestAngle over Top, Bottom, Front and Back only; later planes win ties.
        /// </summary>
        public Plane FindSidePlaneBySmallestAngleToDir(XYZ basisX)
        {
            Plane p = null;
            double minAngle = double.MaxValue;

            if (Top != null && basisX.GetSmallestAngle(Top.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Top.Normal);
                p = Top;
            }

            if (Bottom != null && basisX.GetSmallestAngle(Bottom.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Bottom.Normal);
                p = Bottom;
            }

            if (Front != null && basisX.GetSmallestAngle(Front.Normal).IsLessOrEqual(minAngle))
            {
                minAngle = basisX.GetSmallestAngle(Front.Normal);
                p = Front;
            }

            if (Back != null && basisX.GetSmallestAngle(Back.Normal).IsLessOrEqual(minAngle))
            {
                p = Back;
            }

            return p;
        }

        /// <summary>
        /// Searches in three stages. It first tries an exact normal match for basisX among the side
        /// planes. It then takes the vector VectorUtils.GetVectorOnPlane gives for basisX on the
        /// plane through the origin with the given normal, normalizes it and tries an exact match
        /// again. Finally it falls back to the smallest GetSmallestAngleOnPlane measured about
        /// normal, with later planes winning ties.
        /// </summary>
        public Plane FindSidePlaneBySmallestAngleToDir(XYZ basisX, XYZ normal)
        {
            var p = FindPlaneByNormal(basisX, onlySide: true);

            if (p == null)
            {
                var plane = PlaneUtils.NewPlane(normal, XYZ.Zero);
                // The null-conditional skips Normalize when no vector comes back, leaving the
                // angle search as the fallback.
                var v = VectorUtils.GetVectorOnPlane(basisX, plane)?.Normalize();

                if(v != null)
                {
                    p = FindPlaneByNormal(v, onlySide: true);
                }

                if (p == null)
                {
                    double minAngle = double.MaxValue;

                    if (Top != null && basisX.GetSmallestAngleOnPlane(Top.Normal, normal).IsLessOrEqual(minAngle))
                    {
                        minAngle = basisX.GetSmallestAngleOnPlane(Top.Normal, normal);
                        p = Top;
                    }

                    if (Bottom != null && basisX.GetSmallestAngleOnPlane(Bottom.Normal, normal).IsLessOrEqual(minAngle))
                    {
                        minAngle = basisX.GetSmallestAngleOnPlane(Bottom.Normal, normal);
                        p = Bottom;
                    }

                    if (Front != null && basisX.GetSmallestAngleOnPlane(Front.Normal, normal).IsLessOrEqual(minAngle))
                    {
                        minAngle = basisX.GetSmallestAngleOnPlane(Front.Normal, normal);
                        p = Front;
                    }

                    if (Back != null && basisX.GetSmallestAngleOnPlane(Back.Normal, normal).IsLessOrEqual(minAngle))
                    {
                        p = Back;
                    }
                }
            }

            return p;
        }

        /// <summary>
        /// Measures GetAngleOnPlane from each side normal to the given direction on the Left plane.
        /// Keeps the plane whose angle passes IsLessAndNotEqual against the running minimum and
        /// zero, with later planes winning. The sibling method below measures from the direction to
        /// each normal instead, so the two can pick different planes.
        /// </summary>
        public Plane FindSidePlaneBySmallestAngleFromPlaneToDirAndNotEqual0(XYZ normal)
        {
            Plane p = null;
            double minAngle = double.MaxValue;

            if (Top != null && Top.Normal.GetAngleOnPlane(normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = Top.Normal.GetAngleOnPlane(normal, Left);
                p = Top;
            }

            if (Bottom != null && Bottom.Normal.GetAngleOnPlane(normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = Bottom.Normal.GetAngleOnPlane(normal, Left);
                p = Bottom;
            }

            if (Front != null && Front.Normal.GetAngleOnPlane(normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = Front.Normal.GetAngleOnPlane(normal, Left);
                p = Front;
            }

            if (Back != null && Back.Normal.GetAngleOnPlane(normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                p = Back;
            }

            return p;
        }

        /// <summary>
        /// Counterpart of the method above, taking the angle from normal to each side normal on the
        /// Left plane.
        /// </summary>
        public Plane FindSidePlaneBySmallestAngleFromDirToPlaneAndNotEqual0(XYZ normal)
        {
            Plane p = null;
            double minAngle = double.MaxValue;

            if (Top != null && normal.GetAngleOnPlane(Top.Normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = normal.GetAngleOnPlane(Top.Normal, Left);
                p = Top;
            }

            if (Bottom != null && normal.GetAngleOnPlane(Bottom.Normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = normal.GetAngleOnPlane(Bottom.Normal, Left);
                p = Bottom;
            }

            if (Front != null && normal.GetAngleOnPlane(Front.Normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                minAngle = normal.GetAngleOnPlane(Front.Normal, Left);
                p = Front;
            }

            if (Back != null && normal.GetAngleOnPlane(Back.Normal, Left)
                .IsLessAndNotEqual(minAngle, 0))
            {
                p = Back;
            }

            return p;
        }

        /// <summary>
        /// Sets the distance planes explicitly to the current Left and Right objects, which then no
        /// longer follow later reassignment of those planes.
        /// </summary>
        public static void SetStartPlaneAsLeft(BoundingPlanes bp)
        {
            bp.StartPlaneForDistance = bp.Left;
            bp.EndPlaneForDistance = bp.Right;
        }

        /// <summary>
        /// Reverses the distance direction: start at Right, end at Left.
        /// </summary>
        public static void SetStartPlaneAsRight(BoundingPlanes bp)
        {
            bp.StartPlaneForDistance = bp.Right;
            bp.EndPlaneForDistance = bp.Left;
        }

        /// <summary>
        /// Uses the angle from cutPositionPlane to Left measured on anlgeOnPlane. Exactly π/2 gives
        /// Left as the front plane and Right as the end plane; any other angle gives the reverse.
        /// If the angle can't be computed, the exception is swallowed and both refs keep their
        /// values.
        /// </summary>
        public void FindEndSidePlanesForCutPossition(Plane cutPositionPlane, Plane anlgeOnPlane, ref Plane fronSidePlane, 
            ref Plane endSidePlane)
        {
            try
            {
                var angle = cutPositionPlane.GetAngleOnPlane(Left, anlgeOnPlane);
                if (angle.IsDoubleEqual(Math.PI / 2))
                {
                    fronSidePlane = Left;
                    endSidePlane = Right;
                }
                else
                {
                    fronSidePlane = Right;
                    endSidePlane = Left;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Moves every plane whose normal AreEqual normal along that normal by offset, keeping the
        /// normal. For example, a Top with origin (0,0,3), normal (0,0,1) and offset 0.5 moves to
        /// origin (0,0,3.5), and a negative offset moves it the other way. Planes are replaced by
        /// new ones, and cached lines are not refreshed.
        /// </summary>
        public void OffsetPlane(XYZ normal, double offset)
        {
            if (Left != null && Left.Normal.AreEqual(normal))
            {
                Left = PlaneUtils.NewPlane(Left.Normal, Left.Origin + Left.Normal * offset);
            }

            if (Right != null && Right.Normal.AreEqual(normal))
            {
                Right = PlaneUtils.NewPlane(Right.Normal, Right.Origin + Right.Normal * offset);
            }

            if (Top != null && Top.Normal.AreEqual(normal))
            {
                Top = PlaneUtils.NewPlane(Top.Normal, Top.Origin + Top.Normal * offset);
            }

            if (Bottom != null && Bottom.Normal.AreEqual(normal))
            {
                Bottom = PlaneUtils.NewPlane(Bottom.Normal, Bottom.Origin + Bottom.Normal * offset);
            }

            if (Front != null && Front.Normal.AreEqual(normal))
            {
                Front = PlaneUtils.NewPlane(Front.Normal, Front.Origin + Front.Normal * offset);
            }

            if (Back != null && Back.Normal.AreEqual(normal))
            {
                Back = PlaneUtils.NewPlane(Back.Normal, Back.Origin + Back.Normal * offset);
            }
        }

        /// <summary>
        /// Finds the quarter-turn neighbour of pOnRight about Right's normal and returns the plane
        /// opposite it. Returns null when either plane is missing or a step throws.
        /// </summary>
        public Plane FindSideCutPositionByPlaneOnRight(Plane pOnRight)
        {
            try
            {
                var vertical = FindPlaneWith90DegAngleToPlaneInRegardsOfRightPlane(pOnRight);
                if (vertical != null)
                {
                    return FindPlaneByNormal(vertical.Normal.Negate());
                }
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Among all planes parallel to plane in either direction, returns the one whose origin is
        /// nearest to plane and sets bpSide from that plane's normal. When none is parallel,
        /// returns null and leaves bpSide unchanged; a null plane is swallowed the same way.
        /// </summary>
        public Plane FindNearestParallelPlaneToPlane(Plane plane, ref BoundingPlanePosition bpSide)
        {
            Plane p = null;
            try
            {
                // AreEqualInAnyDirection also matches opposite normals, so both a plane and the
                // opposite side of the box are candidates.
                var sameNormalPlanes = AllPlanes.FindAll(x => x.Normal.AreEqualInAnyDirection(plane.Normal));
                if (!sameNormalPlanes.IsNullOrEmptyIList())
                {
                    p = sameNormalPlanes.OrderBy(x => x.Origin.DistanceTo(plane))
                        .FirstOrDefault();
                    bpSide = FindBoundingPlanePosition(p.Normal);
                }
            }
            catch (Exception) { }

            return p;
        }

        /// <summary>
        /// Last match wins, as in FindPositionByNormal; None when nothing matches or normal is
        /// null.
        /// </summary>
        public BoundingPlanePosition FindBoundingPlanePosition(XYZ normal)
        {
            BoundingPlanePosition retVal = BoundingPlanePosition.None;
            if (normal != null)
            {
                if (Left != null && Left.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Left;
                if (Right != null && Right.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Right;
                if (Top != null && Top.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Top;
                if (Bottom != null && Bottom.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Bottom;
                if (Front != null && Front.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Front;
                if (Back != null && Back.Normal.IsTwoPointsEqualByDoubleComparison(normal)) retVal = BoundingPlanePosition.Back;
            }

            return retVal;
        }

        /// <summary>
        /// Direct mapping from position to plane; None gives null.
        /// </summary>
        public Plane FindPlaneByBoundingPosition(BoundingPlanePosition boundingPosition)
        {
            Plane p = null;
            if (boundingPosition != BoundingPlanePosition.None)
            {
                if (boundingPosition == BoundingPlanePosition.Left) p = Left;
                if (boundingPosition == BoundingPlanePosition.Right) p = Right;
                if (boundingPosition == BoundingPlanePosition.Top) p = Top;
                if (boundingPosition == BoundingPlanePosition.Bottom) p = Bottom;
                if (boundingPosition == BoundingPlanePosition.Front) p = Front;
                if (boundingPosition == BoundingPlanePosition.Back) p = Back;
            }

            return p;
        }

        /// <summary>
        /// Collects the end points of the edge lines in the order Back-Top, Front-Top, Back-Bottom,
        /// Front-Bottom. If a line can't be built, the exception goes to Debug.WriteLine, which
        /// only runs in debug builds, and the points gathered so far are returned.
        /// </summary>
        public List<XYZ> EndPoints()
        {
            var retVal = new List<XYZ>();
            try
            {
                retVal.AddRange(TableFenceL.EndPoints());
                retVal.AddRange(BoardTopFenceL.EndPoints());
                retVal.AddRange(TableFenceOpositeL.EndPoints());
                retVal.AddRange(BoardTopOpositeFenceL.EndPoints());
            }
            catch (Exception ex)
            {
                WriteLine(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Merges several boxes into one by pooling every plane of every input and grouping them by
        /// normal along the frame axes. For each direction, it sorts origins with
        /// XYZ_ByDirectionComparer and takes the first, with opposite sides sorted along opposite
        /// directions (Left with LeftToRight, Right with its negation, and so on). A direction with
        /// no plane leaves that slot null; a null input throws and is swallowed, giving null.
        /// </summary>
        public static BoundingPlanes DefineBoundingPlanes(FrameVectorBase frameVectors, List<BoundingPlanes> availableBoundingPlanes)
        {
            BoundingPlanes defBoundingPlanes = null;

            try
            {
                var allPlanes = availableBoundingPlanes.SelectMany(x => x.AllPlanes)
                    .ToList();
                var leftPlanes = allPlanes.FindAll(plane => plane.Normal
                    .AreEqual((frameVectors.LeftToRight).Negate()));
                var leftPlane = leftPlanes
                    .OrderBy(x => x.Origin, new XYZ_ByDirectionComparer(frameVectors.LeftToRight))
                    .FirstOrDefault();

                var rightPlanes = allPlanes.FindAll(plane => plane.Normal
                        .AreEqual(frameVectors.LeftToRight));
                var rightPlane = rightPlanes.OrderBy(x => x.Origin,
                    new XYZ_ByDirectionComparer(frameVectors.LeftToRight.Negate())).FirstOrDefault();

                var fencePlanes = allPlanes.FindAll(plane => plane.Normal
                    .AreEqual(frameVectors.Normal.Negate()));
                var fencePlane = fencePlanes.OrderBy(x => x.Origin,
                    new XYZ_ByDirectionComparer(frameVectors.Normal.Negate())).FirstOrDefault();

                var backPlanes = allPlanes.FindAll(plane => plane.Normal
                        .AreEqual(frameVectors.Normal));
                var backPlane = backPlanes.OrderBy(x => x.Origin,
                    new XYZ_ByDirectionComparer(frameVectors.Normal)).FirstOrDefault();

                var bottomPlanes = allPlanes.FindAll(plane => plane.Normal
                    .AreEqual(frameVectors.BottomToTop.Negate()));
                var bottomPlane = bottomPlanes.OrderBy(x => x.Origin,
                    new XYZ_ByDirectionComparer(frameVectors.BottomToTop)).FirstOrDefault();

                var topPlanes = allPlanes.FindAll(plane => plane.Normal
                        .AreEqual(frameVectors.BottomToTop));
                var topPlane = topPlanes.OrderBy(x => x.Origin,
                    new XYZ_ByDirectionComparer(frameVectors.BottomToTop.Negate())).FirstOrDefault();

                // As in Create, the plane whose normal is frameVectors.Normal fills the Front slot
                // and the one with its negation fills the Back slot.
                defBoundingPlanes = new BoundingPlanes(leftPlane, rightPlane,
                    topPlane, bottomPlane, backPlane,
                       fencePlane);
            }
            catch (Exception) { }

            return defBoundingPlanes;
        }

        /// <summary>
        /// Clips each curve to the box. A curve is dropped before trimming when none of the points
        /// from GetNumberOfPointsFromCurve(10) is inside, and null results are removed afterwards.
        /// If anything throws, the original list is returned instead of a partial result.
        /// </summary>
        public List<Curve> TrimCurves(List<Curve> curves)
        {
            var retVal = new List<Curve>();
            try
            {
                foreach (var c in curves)
                {
                    var points = c.GetNumberOfPointsFromCurve(10);
                    if (!points.Any(p => IsPointInside(p)))
                    {
                        continue;
                    }

                    retVal.Add(TrimCurve(c));
                }

                retVal.RemoveAll(x => x == null);
            }
            catch (Exception)
            {
                return curves;
            }

            return retVal;
        }

        /// <summary>
        /// Works on a clone, so the caller's curve is not modified. For each plane the curve
        /// crosses but does not lie on (within 0.0001), it splits the current curve at the crossing
        /// and keeps the piece whose far end is not in front of that plane. Cuts accumulate, so
        /// later planes act on the already shortened curve, and a split that doesn't give exactly
        /// two pieces leaves it as it is. On an exception, the curve trimmed so far is returned.
        /// </summary>
        public Curve TrimCurve(Curve c)
        {
            var curve = c.Clone();

            try
            {
                foreach (var item in AllPlanes)
                {
                    if (!item.IsOnPlane(curve, 0.0001))
                    {
                        var intersection = item.Intersect(curve, projection: false);
                        if (intersection != null)
                        {
                            var cut = curve.SplitCurve(intersection, shortCurveTolerance: Constants.DefaultShortCurveTolerance);
                            if (!cut.IsNullOrEmptyIList() && cut.Count == 2)
                            {
                                // If both pieces pass the test, the second one is kept.
                                foreach (var piece in cut)
                                {
                                    var p = piece.OppositeEndPoint(intersection);
                                    if (p != null && !p.IsPointInFrontOfPlane(item))
                                    {
                                        curve = piece;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return curve;
        }
        #endregion
    }
}
