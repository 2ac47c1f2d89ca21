/*
 * Static helpers for working with Revit Transform objects. They apply a transform to points,
 * lines, planes and curve collections, and read the transform of the first GeometryInstance in an
 * element's geometry. They also build rotations that bring given direction vectors onto the model
 * axes and permute basis vectors for view orientations. The alignment builders rotate one vector
 * at a time about the cross product of target and current vector, then compose the steps as t2 *
 * t1 so the first rotation is applied first. The RotateTo methods also rotate a document element,
 * so they must run where the document may be modified. Most methods swallow exceptions and return
 * null, Identity or their input instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelveTra.Utilities;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
namespace BelveTra.Geometry
{
    public static class TransformUtils
    {
        // http://forums.autodesk.com/t5/API/Rotate-Point-Angle-and-Origin/qaq-p/5897113#U5897113
        // set the origin to 0,0,0 if rotate around global axis at base point
        public static XYZ GetPointRotated(XYZ point, XYZ origin, XYZ axis, double angle)
        {
            // The angle is in radians about an axis through origin; any exception is swallowed and
            // null is returned, so callers must check the result.
            try
            {
                Transform transform = Transform.CreateRotationAtPoint(axis, angle, origin);
                return transform.OfPoint(point);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Applies the transform by hand: each output coordinate is the basis vectors weighted by
        /// the point's coordinates plus the translation. For example, BasisX (0,1,0), BasisY
        /// (-1,0,0), BasisZ (0,0,1), origin (10,0,0) and point (1,2,3) give x = -2 + 10 = 8, y = 1,
        /// z = 3, so (8,1,3).
        /// </summary>
        public static XYZ GetBasis(XYZ point, Transform transform)
        {
            double xNew = point.X;
            double yNew = point.Y;
            double zNew = point.Z;
            double xO = 0;
            double yO = 0;
            double zO = 0;

            XYZ BasisX = transform.get_Basis(0);
            XYZ BasisY = transform.get_Basis(1);
            XYZ BasisZ = transform.get_Basis(2);
            XYZ translation = transform.Origin;

            xO = xNew * BasisX.X + yNew * BasisY.X + zNew * BasisZ.X + translation.X;
            yO = xNew * BasisX.Y + yNew * BasisY.Y + zNew * BasisZ.Y + translation.Y;
            zO = xNew * BasisX.Z + yNew * BasisY.Z + zNew * BasisZ.Z + translation.Z;
            return new XYZ(xO, yO, zO);
        }
        /// <summary>
        /// Extension method that rebuilds the line from its two transformed endpoints rather than
        /// transforming the curve; any failure while reading or building yields null.
        /// </summary>
        public static Line GetLineTransformed(this Transform transform, Line line)
        {
            try
            {
                XYZ start = LineUtils.GetEndPoint(line, 0);
                XYZ end = LineUtils.GetEndPoint(line, 1);
                XYZ startTemp = transform.OfPoint(start);
                XYZ endTemp = transform.OfPoint(end);
                return LineUtils.NewLineBound(startTemp, endTemp);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Endpoints are transformed first and only then get Z set to 0, so a transform that tilts
        /// the line still changes the flattened X and Y values; failure yields null.
        /// </summary>
        public static Line GetLineTransformedResetZ(Transform transform, Line line)
        {
            try
            {
                XYZ start = LineUtils.GetEndPoint(line, 0);
                XYZ end = LineUtils.GetEndPoint(line, 1);
                XYZ startTemp = PointUtils.GetXYZWithZ(transform.OfPoint(start), 0);
                XYZ endTemp = PointUtils.GetXYZWithZ(transform.OfPoint(end), 0);
                return LineUtils.NewLineBound(startTemp, endTemp);
            }
            catch (Exception)
            {
            }
            return null;
        }
        public static XYZ GetPointTransformed(Transform transform, XYZ point)
        {
            try
            {
                return transform.OfPoint(point);
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Only the top-level objects of the element's geometry are scanned, and the Transform of
        /// the first GeometryInstance found is returned; elements without one give null.
        /// </summary>
        public static Transform GetInstanceTransform(Element oElement)
        {
            GeometryElement gelm = GeometryObjectUtils.GetGeometryElement(oElement, null);
            if (gelm != null)
            {
                foreach (GeometryObject c in gelm)
                {
                    if (c != null)
                    {
                        if (c is GeometryInstance)
                        {
                            GeometryInstance inst = c as GeometryInstance;
                            if (inst != null)
                            {
                                Transform trf = inst.Transform;
                                if (trf != null)
                                {
                                    return trf;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same scan as GetInstanceTransform but returns only the Origin of the first
        /// GeometryInstance's Transform, or null when there is none.
        /// </summary>
        public static XYZ GetInstanceTransformOrigin(Element oElement)
        {
            GeometryElement gelm = GeometryObjectUtils.GetGeometryElement(oElement, null);
            if (gelm != null)
            {
                foreach (GeometryObject c in gelm)
                {
                    if (c != null)
                    {
                        if (c is GeometryInstance)
                        {
                            GeometryInstance inst = c as GeometryInstance;
                            if (inst != null)
                            {
                                Transform trf = inst.Transform;
                                if (trf != null)
                                {
                                    return trf.Origin;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Each endpoint goes through trans1, then trans2, then trans3, which equals applying
        /// trans3 * trans2 * trans1; swapping the order changes the result for non-commuting
        /// transforms. No exception handling here.
        /// </summary>
        public static Line TransformLine(Autodesk.Revit.ApplicationServices.Application oApplication, Line line, Transform trans1, Transform trans2, Transform trans3)
        {
            XYZ start = trans3.OfPoint(trans2.OfPoint(trans1.OfPoint(LineUtils.GetEndPoint(line, 0))));
            XYZ end = trans3.OfPoint(trans2.OfPoint(trans1.OfPoint(LineUtils.GetEndPoint(line, 1))));
            return LineUtils.NewLineBound(start, end);
        }
        /// <summary>
        /// Basis vectors are always compared; origins only when includeOriginToCompare is true. A
        /// null transform or any exception from the comparisons yields false.
        /// </summary>
        public static bool IsTwoTransformsEqual(Transform t1, Transform t2, bool includeOriginToCompare=  false)
        {
            try
            {
                if (t1 != null && t2 != null)
                {
                    if (VectorUtils.IsVectorsEqual(t1.BasisX, t2.BasisX) && VectorUtils.IsVectorsEqual(t1.BasisY, t2.BasisY) && VectorUtils.IsVectorsEqual(t1.BasisZ, t2.BasisZ))
                    {
                        if (includeOriginToCompare == false)
                        {
                            return true;
                        }
                        else
                        {
                            if(PointUtils.IsTwoPointsEqual(t1.Origin, t2.Origin))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        /// <summary>
        /// Builds a rotation that turns xVector onto the global X direction. The axis is BasisX ×
        /// xVector, which is zero when xVector is parallel or antiparallel to X, so BasisZ is used
        /// instead. AngleOnPlaneTo gives the counterclockwise angle from xVector to BasisX about
        /// that axis: for xVector (0,1,0) the axis is Z and the angle 3π/2, which turns Y onto X. A
        /// zero angle returns Identity directly.
        /// </summary>
        public static Transform GetTransformToXPlane(XYZ xVector, XYZ origin = null)
        {
            if (origin == null)
            {
                origin = XYZ.Zero;
            }
            XYZ axis = XYZ.BasisX.CrossProduct(xVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis, XYZ.Zero))
            {
                axis = XYZ.BasisZ;
            }
            double angle = xVector.AngleOnPlaneTo(XYZ.BasisX, axis);
            if (DoubleUtilities.IsDoublesEqual(angle, 0))
            {
                return Transform.Identity;
            }
            return Transform.CreateRotationAtPoint(axis, angle, origin);
        }
        /// <summary>
        /// Two-step alignment: t1 turns xVector onto X as in GetTransformToXPlane, then yVector is
        /// carried through t1 and rotated onto Y about BasisY × yVector. When xVector and yVector
        /// are perpendicular, the carried yVector lies in the YZ plane, so that axis runs along X
        /// and the second rotation leaves the aligned x direction in place. The result t2 * t1
        /// applies t1 first.
        /// </summary>
        public static Transform GetTransformToXYPlane(XYZ xVector, XYZ yVector, XYZ origin = null)
        {
            if (origin == null)
            {
                origin = XYZ.Zero;
            }
            XYZ axis = XYZ.BasisX.CrossProduct(xVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis, XYZ.Zero))
            {
                axis = XYZ.BasisZ;
            }
            double angle = xVector.AngleOnPlaneTo(XYZ.BasisX, axis);
            Transform t1 = Transform.CreateRotationAtPoint(axis, angle, origin);
            xVector = t1.OfVector(xVector);
            yVector = t1.OfVector(yVector);
            XYZ axis_Y = XYZ.BasisY.CrossProduct(yVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis_Y, XYZ.Zero))
            {
                axis_Y = XYZ.BasisY;
            }
            angle = yVector.AngleOnPlaneTo(XYZ.BasisY, axis_Y);
            Transform t2 = Transform.CreateRotationAtPoint(axis_Y, angle, origin);
            return t2 * t1;
        }
        /// <summary>
        /// Convenience overload that aligns the three vectors with the global axes about the global
        /// origin.
        /// </summary>
        public static Transform GetTransformToXYZPlane(XYZ xVector, XYZ yVector, XYZ zVector)
        {
            return GetTransformToXYZPlane(xVector, yVector, zVector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ, XYZ.Zero);
        }
        /// <summary>
        /// The first two vectors are aligned through the six-argument GetTransformToXYPlane, then
        /// zVector is carried through that result and rotated onto zVectorOfModel about their cross
        /// product, falling back to xVectorOfModel when they are parallel. Unlike most helpers
        /// here, a failure returns Identity rather than null.
        /// </summary>
        public static Transform GetTransformToXYZPlane(XYZ xVector, XYZ yVector, XYZ zVector,
            XYZ xVectorOfModel, XYZ yVectorOfModel, XYZ zVectorOfModel, XYZ origin)
        {
            Transform t1;
            XYZ axis_Z;
            double angle;
            Transform t2;
            Transform t3;
            try
            {
                t1 = GetTransformToXYPlane(xVector, yVector, xVectorOfModel, yVectorOfModel, zVectorOfModel, origin);
                zVector = t1.OfVector(zVector);
                axis_Z = zVectorOfModel.CrossProduct(zVector).Normalize();
                if (VectorUtils.IsVectorsEqual(axis_Z, XYZ.Zero))
                {
                    axis_Z = xVectorOfModel;
                }
                angle = AngleUtils.GetAngleOnPlane(zVector, zVectorOfModel, axis_Z);
                t2 = Transform.CreateRotationAtPoint(axis_Z, angle, origin);
                t3 = t2 * t1;
                return t3;
            }
            catch
            {
            }
            return Transform.Identity;
        }
        /// <summary>
        /// t1 turns xVector onto X, then zVector is carried through t1 and rotated onto Z about
        /// BasisZ × zVector, with BasisX as the fallback axis when they are parallel; t2 * t1
        /// applies t1 first.
        /// </summary>
        public static Transform GetTransformToXZPlane(XYZ xVector, XYZ zVector, XYZ origin = null)
        {
            if (origin == null)
            {
                origin = XYZ.Zero;
            }
            Transform t1 = GetTransformToXPlane(xVector);
            zVector = t1.OfVector(zVector);
            XYZ axis_Z = XYZ.BasisZ.CrossProduct(zVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis_Z, XYZ.Zero))
            {
                axis_Z = XYZ.BasisX;
            }
            double angle = zVector.AngleOnPlaneTo(XYZ.BasisZ, axis_Z);
            Transform t2 = Transform.CreateRotationAtPoint(axis_Z, angle, origin);
            return t2 * t1;
        }
        /// <summary>
        /// Rotates the element itself. The first two alignment rotations happen inside
        /// RotateToXYPlane, then zVector, carried through the returned transform, is brought onto
        /// zVectorOfModel by a third rotation. Angles that equal 0 or 2π within DoubleUtilities
        /// tolerance cause no rotation. The document is regenerated after each rotation so later
        /// reads see the new geometry. Exceptions are swallowed, so rotations already applied stay
        /// applied when a later step fails.
        /// </summary>
        public static void RotateToXYZPlane(Element element, XYZ xVector, XYZ yVector, XYZ zVector,
            XYZ xVectorOfModel, XYZ yVectorOfModel, XYZ zVectorOfModel, XYZ origin)
        {
            try
            {
                Transform t1 = RotateToXYPlane(element, xVector, yVector, xVectorOfModel, yVectorOfModel, zVectorOfModel, origin);
                zVector = t1.OfVector(zVector);
                XYZ axis_Z = zVectorOfModel.CrossProduct(zVector).Normalize();
                if (VectorUtils.IsVectorsEqual(axis_Z, XYZ.Zero))
                {
                    axis_Z = xVectorOfModel;
                }
                double angle = zVector.AngleOnPlaneTo(zVectorOfModel, axis_Z);
                if (DoubleUtilities.IsDoublesEqual(angle, 0) == false && DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI) == false)
                {
                    ElementTransformUtils.RotateElement(element.Document, element.Id, LineUtils.NewLineUnbound(origin, axis_Z), angle);
                    element.Document.Regenerate();
                }
                Transform t2 = Transform.CreateRotationAtPoint(axis_Z, angle, origin);
                Transform t3 = t2 * t1;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same vector steps as the six-argument GetTransformToXYPlane, but each nonzero angle is
        /// also applied to the element. The rotation is about a line through origin along the
        /// step's axis, followed by Regenerate. Returns the composed t2 * t1 describing both
        /// rotations, or null if anything throws.
        /// </summary>
        public static Transform RotateToXYPlane(Element element, XYZ xVector, XYZ yVector,
            XYZ xVectorOfModel, XYZ yVectorOfModel, XYZ zVectorOfModel, XYZ origin)
        {
            XYZ axis_Z;
            double angle;
            Transform t1;
            XYZ axis_Y;
            Transform t2;
            Transform t3;
            try
            {
                // When xVector already lies along xVectorOfModel the cross product is zero and
                // zVectorOfModel serves as the rotation axis.
                axis_Z = xVectorOfModel.CrossProduct(xVector).Normalize();
                if (VectorUtils.IsVectorsEqual(axis_Z, XYZ.Zero))
                {
                    axis_Z = zVectorOfModel;
                }
                angle = xVector.AngleOnPlaneTo(xVectorOfModel, axis_Z);
                if (DoubleUtilities.IsDoublesEqual(angle, 0) == false && DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI) == false)
                {
                    ElementTransformUtils.RotateElement(element.Document, element.Id, LineUtils.NewLineUnbound(origin, axis_Z), angle);
                    element.Document.Regenerate();
                }
                t1 = Transform.CreateRotationAtPoint(axis_Z, angle, origin);
                // yVector must be carried through the first rotation before its own angle is
                // measured, since the element has already been turned by t1.
                yVector = t1.OfVector(yVector);
                axis_Y = yVectorOfModel.CrossProduct(yVector).Normalize();
                if (VectorUtils.IsVectorsEqual(axis_Y, XYZ.Zero))
                {
                    axis_Y = zVectorOfModel;
                }
                angle = yVector.AngleOnPlaneTo(yVectorOfModel, axis_Y);
                if (DoubleUtilities.IsDoublesEqual(angle, 0) == false && DoubleUtilities.IsDoublesEqual(angle, 2 * Math.PI) == false)
                {
                    ElementTransformUtils.RotateElement(element.Document, element.Id, LineUtils.NewLineUnbound(origin, axis_Y), angle);
                    element.Document.Regenerate();
                }
                t2 = Transform.CreateRotationAtPoint(axis_Y, angle, origin);
                t3 = t2 * t1;
                return t3;
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Generalises GetTransformToXYPlane to arbitrary model axes. xVector is rotated onto
        /// xVectorOfModel about their cross product, with zVectorOfModel as the axis when they are
        /// parallel. The carried yVector is then rotated onto yVectorOfModel the same way, and t2 *
        /// t1 is returned. No exception handling here.
        /// </summary>
        public static Transform GetTransformToXYPlane(XYZ xVector, XYZ yVector,
            XYZ xVectorOfModel, XYZ yVectorOfModel, XYZ zVectorOfModel, XYZ origin)
        {
            XYZ axis_Z = xVectorOfModel.CrossProduct(xVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis_Z, XYZ.Zero))
            {
                axis_Z = zVectorOfModel;
            }
            double angle = xVector.AngleOnPlaneTo(xVectorOfModel, axis_Z);
            Transform t1 = Transform.CreateRotationAtPoint(axis_Z, angle, origin);
            yVector = t1.OfVector(yVector);
            XYZ axis_Y = yVectorOfModel.CrossProduct(yVector).Normalize();
            if (VectorUtils.IsVectorsEqual(axis_Y, XYZ.Zero))
            {
                axis_Y = zVectorOfModel;
            }
            angle = yVector.AngleOnPlaneTo(yVectorOfModel, axis_Y);
            Transform t2 = Transform.CreateRotationAtPoint(axis_Y, angle, origin);
            return t2 * t1;
        }
        /// <summary>
        /// The normal goes through OfVector so the translation is not applied to a direction, while
        /// the origin goes through OfPoint and is moved.
        /// </summary>
        public static Plane GetPlaneTransformed(Plane p, Transform linkedTransfom)
        {
            return PlaneUtils.NewPlane(linkedTransfom.OfVector(p.Normal), linkedTransfom.OfPoint(p.Origin));
        }
        /// <summary>
        /// Each FromGizmoTo... method reorders and negates the gizmo's basis vectors into a new
        /// transform whose Origin stays at zero from Identity. The gizmo's origin is not copied.
        /// For a right-handed gizmo the result stays right-handed: here BasisX × gizmo Z = -gizmo
        /// Y, which is the new BasisZ.
        /// </summary>
        public static Transform FromGizmoToFrontView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX;
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisY.Negate();
            return t;
        }
        /// <summary>
        /// Back view turns X around and keeps gizmo Z as up; (-X) × Z = Y, matching the new BasisZ.
        /// </summary>
        public static Transform FromGizmoToBackView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX.Negate();
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisY;
            return t;
        }
        /// <summary>
        /// Copies the three basis vectors unchanged, dropping only the gizmo's origin.
        /// </summary>
        public static Transform FromGizmoToTopView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX;
            t.BasisY = gizmo.BasisY;
            t.BasisZ = gizmo.BasisZ;
            return t;
        }
        /// <summary>
        /// Keeps X and negates Y and Z, a half turn about X; X × (-Y) = -Z.
        /// </summary>
        public static Transform FromGizmoToBottomView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX;
            t.BasisY = gizmo.BasisY.Negate();
            t.BasisZ = gizmo.BasisZ.Negate();
            return t;
        }
        /// <summary>
        /// Side view with gizmo Z as up and -gizmo Y as the horizontal axis; (-Y) × Z = -X.
        /// </summary>
        public static Transform FromGizmoToLeftView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisY.Negate();
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisX.Negate();
            return t;
        }
        /// <summary>
        /// Side view with gizmo Y as the horizontal axis and gizmo Z as up; Y × Z = X.
        /// </summary>
        public static Transform FromGizmoToRightView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisY;
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisX;
            return t;
        }
        /// <summary>
        /// Produces the same basis as FromGizmoToLeftView.
        /// </summary>
        public static Transform FromGizmoToRightFlippedView(Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisY.Negate();
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisX.Negate();
            return t;
        }
        /// <summary>
        /// The FromFrontTo... extension methods take a front-view transform and permute its basis
        /// the same way, again leaving Origin at zero. Back view negates X and Z, a half turn about
        /// the up axis Y.
        /// </summary>
        public static Transform FromFrontToBackView(this Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX.Negate();
            t.BasisY = gizmo.BasisY;
            t.BasisZ = gizmo.BasisZ.Negate();
            return t;
        }
        /// <summary>
        /// Top view keeps X, uses -Z as BasisY and Y as BasisZ; X × (-Z) = Y.
        /// </summary>
        public static Transform FromFrontToTopView(this Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX;
            t.BasisY = gizmo.BasisZ.Negate();
            t.BasisZ = gizmo.BasisY;
            return t;
        }
        /// <summary>
        /// Bottom view keeps X, uses Z as BasisY and -Y as BasisZ; X × Z = -Y.
        /// </summary>
        public static Transform FromFrontToBottomView(this Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisX;
            t.BasisY = gizmo.BasisZ;
            t.BasisZ = gizmo.BasisY.Negate();
            return t;
        }
        /// <summary>
        /// Left view uses Z, Y, -X; Z × Y = -X, so the basis stays right-handed.
        /// </summary>
        public static Transform FromFrontToLeftView(this Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisZ;
            t.BasisY = gizmo.BasisY;
            t.BasisZ = gizmo.BasisX.Negate();
            return t;
        }
        /// <summary>
        /// Right view uses -Z, Y, X; (-Z) × Y = X.
        /// </summary>
        public static Transform FromFrontToRightView(this Transform gizmo)
        {
            Transform t = Transform.Identity;
            t.BasisX = gizmo.BasisZ.Negate();
            t.BasisY = gizmo.BasisY;
            t.BasisZ = gizmo.BasisX;
            return t;
        }
		
        /// <summary>
        /// Output order matches input order; a null list throws because ForEach is called on it
        /// directly.
        /// </summary>
        public static List<XYZ> GetPointsTransformed(Transform transform, List<XYZ> allPoints)
        {
            List<XYZ> transformedPoints = new List<XYZ>();
            allPoints.ForEach(p => transformedPoints.Add(transform.OfPoint(p)));
            return transformedPoints;
        }
        /// <summary>
        /// CreateTransformed returns a transformed copy of each curve, so the input curves are left
        /// as they are; a null or empty list gives an empty list.
        /// </summary>
        public static List<Curve> GetCurvesTransformed(this List<Curve> curves, Transform t)
        {
            List<Curve> transformed = new List<Curve>();
            if (curves.IsNullOrEmptyIList() == false)
            {
                curves.ForEach(x => transformed.Add(x.CreateTransformed(t)));
            }
            return transformed;
        }
        /// <summary>
        /// Null or empty CurveArrays are skipped, so the output can have fewer entries than the
        /// input and its indexes need not line up with it.
        /// </summary>
        public static List<CurveArray> GetCurvesTransformed(List<CurveArray> curves, Transform t)
        {
            List<CurveArray> transformed = new List<CurveArray>();
            if(curves?.Count > 0)
            {
                foreach (CurveArray ca in curves)
                {
                    if(ca?.Size > 0)
                    {
                        transformed.Add(GetCurvesTransformed(ca, t));
                    }
                }
            }
            return transformed;
        }
        /// <summary>
        /// A null or empty array gives a new empty CurveArray.
        /// </summary>
        public static CurveArray GetCurvesTransformed(CurveArray curves , Transform t)
        {
            CurveArray transformed = new CurveArray();
            if (curves?.Size > 0)
            {
                foreach (Curve ca in curves)
                {
                    transformed.Append(ca.CreateTransformed(t));
                }
            }
            return transformed;
        }
        /// <summary>
        /// Only the rotation part of appliedTransform is applied, to each basis vector. The new
        /// Origin stays at zero from Identity and is not derived from input. If either argument is
        /// null, input is returned as it is.
        /// </summary>
        public static Transform TransformTransform(Transform input, Transform appliedTransform)
        {
            if(input != null && appliedTransform != null)
            {
                Transform newTransform = new Transform(Transform.Identity);
                newTransform.BasisX = appliedTransform.OfVector(input.BasisX);
                newTransform.BasisY = appliedTransform.OfVector(input.BasisY);
                newTransform.BasisZ = appliedTransform.OfVector(input.BasisZ);
                return newTransform;
            }
            return input;
        }
        /// <summary>
        /// Builds the project-location transform from the ProjectPosition at the internal origin: a
        /// rotation about Z by position.Angle, then a translation by (EastWest, NorthSouth,
        /// Elevation). t2.Multiply(t1) applies the rotation first. For example, angle π/2 and
        /// offset (100,0,0) send (1,0,0) to (0,1,0) and then to (100,1,0); inverseTransform maps
        /// (100,1,0) back to (1,0,0). Any exception returns the point unchanged.
        /// </summary>
        public static XYZ TransformPointByProjectLocation(XYZ point, Document doc, bool inverseTransform = false)
        {
            try
            {
                ProjectPosition position = LocationUtils.GetProjectPositionForPoint(doc, XYZ.Zero);
                double angle = position.Angle;
                double eastWest = position.EastWest;
                double southNorth = position.NorthSouth;
                double elevation = position.Elevation;
                Transform t1 = Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, XYZ.Zero);
                XYZ offsetValue = new XYZ(position.EastWest, position.NorthSouth, position.Elevation);
                Transform t2 = Transform.CreateTranslation(offsetValue);
                Transform tMove = t2.Multiply(t1);
                if(inverseTransform)
                {
                    return tMove.Inverse.OfPoint(point);
                }
                return tMove.OfPoint(point);
            }
            catch
            {
                return point;
            }
        }
        /// <summary>
        /// Returns the Transform of the first top-level GeometryInstance in the DirectShape's
        /// geometry, or null when ds is null, none is found, or an exception occurs.
        /// </summary>
        public static Transform GetTransformForDirectShape(DirectShape ds)
        {
            try
            {
                if(ds != null)
                {
                    GeometryElement gelm = GeometryObjectUtils.GetGeometryElement(ds, null);
                    if (gelm != null)
                    {
                        foreach (GeometryObject c in gelm)
                        {
                            if (c is GeometryInstance)
                            {
                                GeometryInstance inst = c as GeometryInstance;
                                return inst.Transform;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>True when both transforms match within Revit's tolerance.</summary>
        public static bool IsEqual(this Transform t1, Transform t2) => t1.AlmostEqual(t2);
    }
}
