/*
 * Represents a box that may be rotated in the world, stored as four world-space corners P1 to P4
 * plus a transform t that maps its local frame to the world. Each intersection test converts
 * points into the local frame with t.Inverse and takes the axis-aligned min and max of the corners
 * there. It then hands them to IntersectUtil.IsLineIntersectingBox. The transform comes from
 * CalculateTransform in the constructors or from SetTransform, and the intersection tests need it
 * to be set. Helpers measure the offset from the box to a line, list and average the corners, and
 * draw lines between them.
 */
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.Extentions.Calculate.Intersections
{
    public class OrientedXYZBox : XYZBox
    {
        public string Tag;
        private XYZ _p3, _p4;
        public XYZ P3
        {
            get => _p3;
            set => _p3 = value;
        }

        public XYZ P4
        {
            get => _p4;
            set => _p4 = value;
        }

        public bool IsGap = false;
        public string OpeningUID = "";
        public string ElemenUid = "";
        /// <summary>
        /// Maps local coordinates to world coordinates; it stays null for a box made with the
        /// parameterless constructor until SetTransform is called.
        /// </summary>
        private Transform t = null;
        public OrientedXYZBox() { }
        /// <summary>
        /// t must be set first because GetPointsTransformedToXY reads it. The points' local min and
        /// max become P1 and P2, mapped back to world space. P3 and P4 are those corners pushed by
        /// thickness along facingDirection and against it.
        /// </summary>
        public OrientedXYZBox(List<XYZ> points, XYZ facingDirection, XYZ widthDirection, double thickness)
        {
            t = CalculateTransform(facingDirection, widthDirection);
            var pointsTransformed = GetPointsTransformedToXY(points);
            var minXyz = PointUtils.GetXYZMinFromMany(pointsTransformed);
            var orthoMaxXYZ = PointUtils.GetXYZMaxFromMany(pointsTransformed);
            P1 = t.OfPoint(minXyz);
            P2 = t.OfPoint(orthoMaxXYZ);
            P3 = P1.Add(facingDirection * thickness);
            P4 = P2.Add(facingDirection.Negate() * thickness);
        }

        /// <summary>
        /// Takes the corners as given; only the transform is computed.
        /// </summary>
        public OrientedXYZBox(XYZ p1, XYZ p2, XYZ p3, XYZ p4, XYZ facingDirection, XYZ widthDirection,
            bool isNotVerticalElement = false) : base(p1, p2)
        {
            _p3 = p3;
            _p4 = p4;
            t = CalculateTransform(facingDirection, widthDirection);
        }

        /// <summary>
        /// When the facing direction is vertical, up or down, the frame is a rotation about Z by
        /// the angle from the X axis to widthDirection; e.g. a widthDirection along Y gives a
        /// quarter turn. Otherwise it is the inverse of the TransformUtils transform to the XY
        /// plane. Any exception leaves the identity.
        /// </summary>
        public static Transform CalculateTransform(XYZ facingDirection, XYZ widthDirection)
        {
            var t = Transform.Identity;
            try
            {
                var baseAxis = new XYZ(0, -1, 0);
                if (VectorUtils.IsVectorsEqualAnySide(facingDirection, XYZ.BasisZ))
                {
                    baseAxis          = new XYZ(1,  0, 0);
                    var angleOnPlaneTo = baseAxis.AngleOnPlaneTo(widthDirection, XYZ.BasisZ);
                    t = Transform.CreateRotationAtPoint(XYZ.BasisZ, angleOnPlaneTo, XYZ.Zero);
                }
                else
                {
                    t = TransformUtils
                        .GetTransformToXYPlane(widthDirection, facingDirection, null).Inverse;
                }
            }
            catch
            {
            }
            return t;
        }

        /// <summary>
        /// The curve is reduced to the straight segment between its endpoints. addZ widens the
        /// local box by 20 below and above, so a segment passing over or under it can still count.
        /// includeIntersectionsOnEdge is passed as checkForIsEqual, so true counts surface contact.
        /// </summary>
        public virtual bool IsIntersecting(Curve curve, bool addZ, bool includeIntersectionsOnEdge = true)
        {
            try
            {
                var t = this.t.Inverse;
                XYZ c1 = t.OfPoint(CurveUtils.GetEndPoint(curve, 0));
                XYZ c2 = t.OfPoint(CurveUtils.GetEndPoint(curve, 1));
                XYZ point = null;

                var p1 = t.OfPoint(P1);
                var p2 = t.OfPoint(P2);
                var p3 = t.OfPoint(P3);
                var p4 = t.OfPoint(P4);

                var min = PointUtils.GetXYZMinFromMany(p1, p2, p3, p4);
                var max = PointUtils.GetXYZMaxFromMany(p1, p2, p3, p4);

                if (addZ)
                {
                    min = PointUtils.GetXYZWithZ(min, min.Z - 20);
                    max = PointUtils.GetXYZWithZ(max, max.Z + 20);
                }

                return IntersectUtil.IsLineIntersectingBox(min, max, c1, c2, ref point, includeIntersectionsOnEdge);
            }
            catch
            {
            }
            
            return false;
        }
        /// <summary>
        /// Same test without the Z padding; any exception, including one caused by a missing
        /// transform, gives false.
        /// </summary>
        public override bool IsIntersecting(Curve curve, bool includeIntersectionsOnEdge = true)
        {
            try
            {
                XYZ point = null;
                GetPointsTransformed(out XYZ c1, curve, out XYZ c2, out XYZ _p1, out XYZ _p2);
                
                return IntersectUtil.IsLineIntersectingBox(_p1, _p2, c1, c2, ref point, includeIntersectionsOnEdge);
            }
            catch
            {
            }
            
            return false;
        }

        private void GetPointsTransformed(out XYZ curveStartPoint, Curve curve, out XYZ curveEndPoint, out XYZ PPP1, out XYZ PPP2)
        {
            GetCurvePointsTransformed(out curveStartPoint, curve, out curveEndPoint);

            GetBoxPointsTransformed(out PPP1, out PPP2);
        }

        private void GetCurvePointsTransformed(out XYZ curveStartPoint, Curve curve, out XYZ curveEndPoint)
        {
            var t = this.t.Inverse;
            curveStartPoint = t.OfPoint(CurveUtils.GetEndPoint(curve, 0));
            curveEndPoint = t.OfPoint(CurveUtils.GetEndPoint(curve, 1));
        }
        /// <summary>
        /// Local-frame bounding corners of the four points. A box whose edges do not run along the
        /// local axes is therefore tested as its enclosing axis-aligned box in that frame.
        /// </summary>
        public void GetBoxPointsTransformed(out XYZ PPP1, out XYZ PPP2)
        {
            var t = this.t.Inverse;
            var p1 = t.OfPoint(P1);
            var p2 = t.OfPoint(P2);
            var p3 = t.OfPoint(P3);
            var p4 = t.OfPoint(P4);

            PPP1 = PointUtils.GetXYZMinFromMany(p1, p2, p3, p4);
            PPP2 = PointUtils.GetXYZMaxFromMany(p1, p2, p3, p4);
        }
        /// <summary>
        /// Each box converts its corners with its own transform. First, segments 999 long are
        /// dropped downward from the other box's local min and max corners and tested against this
        /// box, with contact not counting. If neither hits, a segment 999 long rising from this
        /// box's centre is tested against the other box. E.g. with this box spanning z 0 to 3 and
        /// the other's min corner at z 5, the downward segment reaches z -994 and passes through.
        /// </summary>
        public bool IsPassedBoxAbove(OrientedXYZBox box)
        {
            var isIntersecting = false;
            try
            {
                box.GetBoxPointsTransformed(out XYZ b1, out XYZ b2);
                GetBoxPointsTransformed(out XYZ _p1, out XYZ _p2);
                XYZ point = null;
                isIntersecting = IntersectUtil.IsLineIntersectingBox( _p1, _p2, b1, b1 + XYZ.BasisZ.Negate() * 999, ref point, false)
                                 || IntersectUtil.IsLineIntersectingBox( _p1, _p2, b2, b2 + XYZ.BasisZ.Negate() * 999, ref point, false);
                if (!isIntersecting)
                {
                    var middlePoint = PointUtils.GetMiddlePoint(_p1, _p2);
                    isIntersecting = IntersectUtil.IsLineIntersectingBox( b1, b2, middlePoint, middlePoint + XYZ.BasisZ * 999,
                        ref point, false);
                }
            }
            catch {}
            return isIntersecting;
        }
        /// <summary>
        /// Projects the four corners onto the plane through the curve's start with normal
        /// frameNormal, then onto the curve's unbounded line. Returns the shortest corner-to-line
        /// distance, paired with the VectorUtils.GetVector result from that corner to its foot. If
        /// no projection is available, deltas[0] throws and the default of 0 and the zero vector is
        /// returned.
        /// </summary>
        public static Tuple<double, XYZ> GetDeltaBetweenBoxAndCurve(Curve curve, OrientedXYZBox box,XYZ frameNormal)
        {
            var delta = new Tuple<double, XYZ>(0, XYZ.Zero);
            try
            {
                var plane = PlaneUtils.NewPlane(frameNormal,CurveUtils.GetEndPoint(curve, 0));
                var line = LineUtils.MakeLineUnbound(curve as Line);

                var projectedP1 = ProjectionUtils.PointProjectionOnPlane(plane,box.P1);
                var projectedP2 = ProjectionUtils.PointProjectionOnPlane(plane,box.P2);
                var projectedP3 = ProjectionUtils.PointProjectionOnPlane(plane,box.P3);
                var projectedP4 = ProjectionUtils.PointProjectionOnPlane(plane,box.P4);

                var projectedOnCurveP1 = ProjectionUtils.GetPointProjected(line,projectedP1);
                var projectedOnCurveP2 = ProjectionUtils.GetPointProjected(line,projectedP2);
                var projectedOnCurveP3 = ProjectionUtils.GetPointProjected(line,projectedP3);
                var projectedOnCurveP4 = ProjectionUtils.GetPointProjected(line,projectedP4);

                var deltas = new List<Tuple<double, XYZ>>();
                if (projectedOnCurveP1 is not null)
                {
                    deltas.Add(new Tuple<double, XYZ>(projectedOnCurveP1.DistanceTo(projectedP1), VectorUtils.GetVector(projectedP1,projectedOnCurveP1)));
                }
                if (projectedOnCurveP2 is not null)
                {
                    deltas.Add(new Tuple<double, XYZ>(projectedOnCurveP2.DistanceTo(projectedP2), VectorUtils.GetVector(projectedP2,projectedOnCurveP2)));
                }
                if (projectedOnCurveP3 is not null)
                {
                    deltas.Add(new Tuple<double, XYZ>(projectedOnCurveP3.DistanceTo(projectedP3), VectorUtils.GetVector(projectedP3,projectedOnCurveP3)));
                }
                if (projectedOnCurveP4 is not null)
                {
                    deltas.Add(new Tuple<double, XYZ>(projectedOnCurveP4.DistanceTo(projectedP4), VectorUtils.GetVector(projectedP4,projectedOnCurveP4)));
                }

                deltas = deltas.OrderBy(x => x.Item1).ToList();
                delta = deltas[0];
            }
            catch
            {
            }

            return delta;
        }
        public Transform GetTransform()
        {
            return t;
        }

        public void SetTransform(Transform transform)
        {
            t = transform;
        }
        /// <summary>
        /// Corners in the local frame; without a transform the identity is used, so the world
        /// coordinates come back unchanged.
        /// </summary>
        public List<XYZ> GetPointsTransformedToXY()
        {
            var transform = t?.Inverse ?? Transform.Identity;
            return new List<XYZ>() { transform.OfPoint(P1),transform.OfPoint(P2),transform.OfPoint(P3),transform.OfPoint(P4)};
        }
        /// <summary>
        /// With an identity transform, the input list itself is returned rather than a copy.
        /// </summary>
        public List<XYZ> GetPointsTransformedToXY(List<XYZ> points)
        {
            var transform = t?.Inverse;
            if (transform is null)
                transform = Transform.Identity;

            if (transform.IsIdentity == false)
            {
                return points.Select(x => transform.OfPoint(x)).ToList();
            }
            return points;
        }
        public List<XYZ> GetPoints()
        {
            return new List<XYZ> { P1, P2,P3, P4 };
        }
        public XYZ GetMidPoint()
        {
            return PointUtils.GetMiddlePoint(P1, P2, P3, P4);
        }
        /// <summary>
        /// Draws all six lines between the four corners, then regenerates and refreshes the active
        /// view so they appear.
        /// </summary>
        public void DrawBox(Document doc)
        {
            DrawUtils.DrawLine(doc,P1,P2);
            DrawUtils.DrawLine(doc,P1,P3);
            DrawUtils.DrawLine(doc,P1,P4);
            DrawUtils.DrawLine(doc,P2,P3);
            DrawUtils.DrawLine(doc,P2,P4);
            DrawUtils.DrawLine(doc,P3,P4);
            
            DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);
        }
    }
}
