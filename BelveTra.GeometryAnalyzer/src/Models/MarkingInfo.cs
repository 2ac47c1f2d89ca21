/*
 * Describes where a mark goes on a beam face and builds that description from geometry. Each of
 * the two static factories finds a face of interest, either against bounding faces and planes or
 * by matching faces directly. Each rejects a Left or Right position and splits the face's edge
 * loop into curves perpendicular and parallel to the member line. Each then derives a centre curve
 * between the parallel edges. FindPropperFaceForMarking supplies the face and edge loop for the
 * plane-based factory, and both factories return null on any failure, including swallowed
 * exceptions.
 */
namespace BelveTra.GeometryAnalyzer.Models
{
    using System.Collections.Generic;
    using System.Linq;
    using BelveTra.Geometry;
    using BelveTra.Geometry.Extensions;
    using BelveTra.GeometryAnalyzer.Enums;
    using BelveTra.GeometryAnalyzer.GeometryParsers.BeamParsers.Interfaces;
    using BelveTra.GeometryAnalyzer.ValueObjects;
    using BelveTra.Utilities;
    using Autodesk.Revit.DB;

    public class MarkingInfo
    {
        public string MarkedUID { get; set; }

        /// <summary>
        /// Neither factory below sets MarkType, Point, Beam, MarkingDetailElement, BeamEndPosition,
        /// PerpedicularCurvesToLcFullWidth or CenterParallelCurve, so these keep their defaults
        /// until a caller assigns them.
        /// </summary>
        public MarkingInfoType MarkType { get; set; } = MarkingInfoType.Beam;

        public CutPosition Position = CutPosition.None;

        /// <summary>
        /// Stays true for results of the plane-based factory and is set to false by the
        /// face-on-face factory, so it records which path built the marking.
        /// </summary>
        public bool IsOnBounding = true;

        public XYZ Point { get; set; }

        public List<Curve> Loop { get; set; }

        public List<Curve> PerpedicularCurvesToLc { get; set; }

        public List<Curve> PerpedicularCurvesToLcFullWidth { get; set; }

        public List<Curve> ParallelCurvesToLc { get; set; }

        public Curve CenterCurvePerpedicularToLc { get; set; }

        public Curve CenterParallelCurve { get; set; }

        public IParsedBeam Beam { get; set; }

        public Element MarkingDetailElement { get; set; }

        public CutPosition BeamEndPosition { get; set; } = CutPosition.None;

        /// <summary>
        /// Returns null when no face is found, when the position is Left or Right, or when anything
        /// throws. Perpendicular edges are ordered along bp.Right's normal and parallel edges along
        /// bp.FenceSide's normal. A centre curve joins the midpoints of the parallel edges only
        /// when there are exactly two of them and the midpoints are at least shortCurveTolerance
        /// apart. For example, midpoints (0,0,0) and (0,0.5,0) are 0.5 apart, so a line is made,
        /// while three parallel edges leave the centre curve null.
        /// </summary>
        public static MarkingInfo GeneratePositionMarkingForFaceByPlanes(string markingElementUid, BoundingFaces bf, BoundingPlanes bp, Curve memberLC, List<FaceInfo> facesOfInterest, double shortCurveTolerance = 0.0001)
        {
            try
            {
                FaceInfo fi = null;
                CutPosition position = CutPosition.None;
                List<Curve> curveLoop = null;

                if (MarkingInfo.FindPropperFaceForMarking(bf, bp, facesOfInterest, out fi, out position, out curveLoop))
                {
                    if (position != CutPosition.Left
                        && position != CutPosition.Right)
                    {
                        List<Curve> perpedicularCurves = curveLoop.FindAll(x => x.IsLinesPerpendicular(memberLC));

                        perpedicularCurves = perpedicularCurves.OrderCurvesByDirection(bp.Right.Normal);

                        List<Curve> parallelCurves = curveLoop.FindAll(x => x.AreParallel(memberLC));

                        parallelCurves = parallelCurves.OrderCurvesByDirection(bp.FenceSide.Normal);
                        Curve centerCurve = null;

                        if (!parallelCurves.IsNullOrEmptyIList() && parallelCurves.Count == 2)
                        {
                            XYZ midPoint1 = parallelCurves[0].GetMiddlePointOfCurve();
                            XYZ midPoint2 = parallelCurves[1].GetMiddlePointOfCurve();

                            if (midPoint1.DistanceTo(midPoint2).IsMoreOrEqual(shortCurveTolerance))
                            {
                                centerCurve = LineUtils.NewLineBound(midPoint1, midPoint2);
                            }
                        }

                        return new MarkingInfo
                        {
                            MarkedUID = markingElementUid,
                            Position = position,
                            Loop = curveLoop,
                            PerpedicularCurvesToLc = perpedicularCurves,
                            ParallelCurvesToLc = parallelCurves,
                            CenterCurvePerpedicularToLc = centerCurve

                        };
                    }
                }

            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Takes the first entry in faces whose F IsOnFace-matches any face of interest. It then
        /// calls FindPlaneBySmallestAngleToDirInRegardsOfRightPlane on bp with that entry's N and
        /// getMinAngle set, which also yields the position. It returns null if no face matches, no
        /// plane comes back, the position is Left or Right, the face has no edges, or anything
        /// throws. The curve split and centre curve follow the same rules as the plane-based
        /// factory.
        /// </summary>
        public static MarkingInfo GeneratePositionMarkingForFaceByFaceOnFace(string markingElementUid, List<FaceInfo> faces, BoundingPlanes bp, Line memberLC, List<FaceInfo> facesOfInterest, double shortCurveTolerance = 0.0001)
        {
            try
            {
                CutPosition position = CutPosition.None;
                var faceInfo = faces.Find(x => facesOfInterest.Any(f => f.F.IsOnFace(x.F)));

                if (faceInfo != null)
                {
                    Plane plane = bp.FindPlaneBySmallestAngleToDirInRegardsOfRightPlane(faceInfo.N, out position, getMinAngle: true);

                    if (plane != null && position != CutPosition.Left && position != CutPosition.Right)
                    {
                        List<Curve> curveLoop = faceInfo.F.GetEdgesAsCurves().ToList();

                        if (!curveLoop.IsNullOrEmptyIList())
                        {
                            List<Curve> perpedicularCurves = curveLoop.FindAll(x => x.IsLinesPerpendicular(memberLC));

                            perpedicularCurves = perpedicularCurves.OrderCurvesByDirection(bp.Right.Normal);

                            List<Curve> parallelCurves = curveLoop.FindAll(x => x.AreParallel(memberLC));

                            parallelCurves = parallelCurves.OrderCurvesByDirection(bp.FenceSide.Normal);
                            Curve centerCurve = null;

                            if (!parallelCurves.IsNullOrEmptyIList() && parallelCurves.Count == 2)
                            {
                                XYZ midPoint1 = parallelCurves[0].GetMiddlePointOfCurve();
                                XYZ midPoint2 = parallelCurves[1].GetMiddlePointOfCurve();

                                if (midPoint1.DistanceTo(midPoint2).IsMoreOrEqual(shortCurveTolerance))
                                {
                                    centerCurve = LineUtils.NewLineBound(midPoint1, midPoint2);
                                }
                            }

                            return new MarkingInfo
                            {
                                IsOnBounding = false,
                                MarkedUID = markingElementUid,
                                Position = position,
                                Loop = curveLoop,
                                PerpedicularCurvesToLc = perpedicularCurves,
                                ParallelCurvesToLc = parallelCurves,
                                CenterCurvePerpedicularToLc = centerCurve

                            };
                        }
                    }

                }

            }
            catch
            {

            }

            return null;
        }

        /// <summary>
        /// Side faces are tried first, and the side-plane route runs only when FaceIsOnSideFace
        /// returns false. If that check succeeds but the face has no edges, the method returns
        /// false without trying planes. On the plane route each edge is projected onto the returned
        /// plane, and the projected curves must pass CurvesAreOnSideFace. The out values come from
        /// these calls even when the result is false, so rely on them only when it returns true.
        /// </summary>
        public static bool FindPropperFaceForMarking(BoundingFaces bf, BoundingPlanes bp, List<FaceInfo> faces, out FaceInfo fI, out CutPosition positionL, out List<Curve> markingCurves)
        {
            fI = null;
            positionL = CutPosition.None;
            markingCurves = null;
            Plane pL = null;

            if (bf.FaceIsOnSideFace(faces, out fI, out positionL))
            {
                if (fI != null)
                {
                    markingCurves = fI.F.GetEdgesAsCurves().ToList();

                    if (!markingCurves.IsNullOrEmptyIList())
                    {
                        return true;
                    }
                }
            }
            else if (bp.FaceIsOnSidePlane(faces, out fI, out pL, out positionL))
            {
                if (fI != null)
                {
                    List<Curve> crvs = fI.F.GetEdgesAsCurves().ToList();
                    markingCurves = crvs.Select(c => c.CurveProjectionOnPlane(pL)).ToList();
                    if (!markingCurves.IsNullOrEmptyIList() && bf.CurvesAreOnSideFace(markingCurves))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
