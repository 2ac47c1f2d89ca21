/*
 * Holds a right, up and normal vector triple for a glass frame and converts it between Revit
 * hosts, views, lines, transforms and stored vector data. The factory methods each build the
 * triple from one source. ToTransform and ToFlipedFrontViewTransform turn it into a Revit
 * Transform whose X, Y and Z bases are the three vectors. GetTransformTo and ApplyTransform rotate
 * the vectors in place and record the transform in AppliedTransform, while CreateTransformed
 * leaves the source untouched and returns a new instance. GetPV expands the triple into six signed
 * directions for PositionVectors.
 */
using BelveTra.ElementUtils;
using BelveTra.ElementUtils.StorageClasses;
using BelveTra.Geometry;

using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    /// <summary>
    /// This structure contains base vectors for the frame system
    /// </summary>
    public class FrameVectorBase
    {
        /// <summary>
        /// The transform that have been applied to the base vectors system
        /// </summary>
        public Transform AppliedTransform { get; set; } = Transform.Identity;

        /// <summary>
        /// The orientatation of the glass frame
        /// </summary>
        public XYZ LeftToRight;

        /// <summary>
        /// The vertical orientatation of the glass frame
        /// </summary>
        public XYZ BottomToTop;

        /// <summary>
        /// Usually the normal of the glass frame's host
        /// </summary>
        public XYZ Normal;

        /// <summary>
        /// Leaves all three vectors null, so callers such as the factory methods fill them through
        /// the public fields.
        /// </summary>
        public FrameVectorBase() { }

        /// <summary>
        /// Reads the normal, the up vector and the start-to-end direction from the host, then makes
        /// the up vector point upward.
        /// </summary>
        public FrameVectorBase(HostObject frameFrameHost)
        {
            Normal = frameFrameHost.GetHostObjectNormal();

            // the vertical orientatation of the glass frame
            BottomToTop = frameFrameHost.GetHostObjectBottomToTopVector();

            LeftToRight = HostObjectUtilities.GetHostObjectStartToEndDirectionFraming(frameFrameHost);

            // vectors pointing down
            if (VectorUtils.IsVectorPointingToSide(BottomToTop, XYZ.BasisZ.Negate(), 0))
            {
                BottomToTop = BottomToTop.Negate();
                LeftToRight = LeftToRight.Negate();
            }
        }

        /// <summary>
        /// Builds the vectors from the host object that owns the part.
        /// </summary>
        public static FrameVectorBase Get(Part part)
        {
            return new FrameVectorBase(part.GetParentHostObject());
        }

        /// <summary>
        /// Copies only the three vector references, so AppliedTransform stays identity and Fliped
        /// stays false in the copy.
        /// </summary>
        public FrameVectorBase(FrameVectorBase frameVectorBase)
        {
            Normal = frameVectorBase.Normal;
            BottomToTop = frameVectorBase.BottomToTop;
            LeftToRight = frameVectorBase.LeftToRight;
        }

        public bool Fliped { get; set; }
        /// <summary>
        /// Draws all three vectors from the same point, as a visual check of the basis.
        /// </summary>
        public void Draw(Document doc, XYZ point)
        {
            DrawUtils.DrawVector(doc, point, LeftToRight);
            DrawUtils.DrawVector(doc, point, BottomToTop);
            DrawUtils.DrawVector(doc, point, Normal);
        }

        /// <summary>
        /// Column X is LeftToRight, Y is BottomToTop and Z is Normal. The origin stays at zero from
        /// Transform.Identity, and the vectors are used as given, without normalizing.
        /// </summary>
        public Transform ToTransform()
        {
            Transform transform = Transform.Identity;
            transform.set_Basis(0, LeftToRight);
            transform.set_Basis(1, BottomToTop);
            transform.set_Basis(2, Normal);
            return transform;
        }

        /// <summary>
        /// Mirrors the frame left to right and rebuilds the normal so the basis stays right-handed.
        /// For example, with LeftToRight (1,0,0) and BottomToTop (0,0,1), the new X is (-1,0,0) and
        /// the new Z is (-1,0,0)×(0,0,1) = (0,1,0).
        /// </summary>
        public Transform ToFlipedFrontViewTransform()
        {
            Transform transform = ToTransform();
            XYZ leftToRight = LeftToRight.Negate();
            XYZ normal = leftToRight.CrossProduct(BottomToTop);
            transform.set_Basis(0, leftToRight);
            transform.set_Basis(1, BottomToTop);
            transform.set_Basis(2, normal);
            return transform;
        }

        /// <summary>
        /// Applies OfVector, which ignores the transform's origin, to each non-null vector in
        /// place. Calling it twice compounds the rotation, while AppliedTransform keeps only the
        /// last transform.
        /// </summary>
        public void GetTransformTo(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;
            if (LeftToRight != null) LeftToRight = linkedTransfom.OfVector(LeftToRight);
            if (BottomToTop != null) BottomToTop = linkedTransfom.OfVector(BottomToTop);
            if (Normal != null) Normal = linkedTransfom.OfVector(Normal);
        }

        /// <summary>
        /// Takes the view's right, up and view directions as the basis. A null view gives null.
        /// </summary>
        public static FrameVectorBase Create(View view)
        {
            if (view != null)
                return new FrameVectorBase()
                {
                    Normal = view.ViewDirection,
                    LeftToRight = view.RightDirection,
                    BottomToTop = view.UpDirection
                };
            return null;
        }

        /// <summary>
        /// Returns null when any of the three vectors is null or when the assignment throws.
        /// </summary>
        public static FrameVectorBase Create(XYZ n, XYZ leftToRight, XYZ bottomToTop)
        {
            try
            {
                FrameVectorBase frameVectorBase = new FrameVectorBase();
                frameVectorBase.Normal = n;
                frameVectorBase.BottomToTop = bottomToTop;
                frameVectorBase.LeftToRight = leftToRight;

                if (frameVectorBase.Normal != null && frameVectorBase.BottomToTop != null && frameVectorBase.LeftToRight != null)
                    return frameVectorBase;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Performs the same in-place update as GetTransformTo: each non-null vector goes through
        /// OfVector, and AppliedTransform is replaced rather than combined.
        /// </summary>
        public void ApplyTransform(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;
            if (LeftToRight != null) LeftToRight = linkedTransfom.OfVector(LeftToRight);
            if (BottomToTop != null) BottomToTop = linkedTransfom.OfVector(BottomToTop);
            if (Normal != null) Normal = linkedTransfom.OfVector(Normal);
        }

        /// <summary>
        /// Rebuilds the vectors from stored data by mapping LRV, BTV and NV through GetXYZ.
        /// AppliedTransform stays identity.
        /// </summary>
        public static FrameVectorBase CreateFrom(LayoutVectorsS serializableFrameVectors)
        {
            return new FrameVectorBase
            {
                LeftToRight = serializableFrameVectors.LRV.GetXYZ(),
                BottomToTop = serializableFrameVectors.BTV.GetXYZ(),
                Normal = serializableFrameVectors.NV.GetXYZ(),
            };
        }

        /// <summary>
        /// Builds the vectors from a transform's basis columns. isFlippedFront mirrors the result
        /// left to right.
        /// </summary>
        public static FrameVectorBase FromTransform(Transform t, bool isFlippedFront = false)
        {
            FrameVectorBase frameVectorBase = new FrameVectorBase();
            frameVectorBase.LeftToRight = t.BasisX;
            frameVectorBase.BottomToTop = t.BasisY;
            frameVectorBase.Normal = t.BasisZ;

            // The last assignments win, so BottomToTop ends as BasisZ and Normal as the negated
            // BasisY. For the identity transform the result is LeftToRight (1,0,0), BottomToTop
            // (0,0,1) and Normal (0,-1,0).
            frameVectorBase.BottomToTop = t.BasisZ;
            frameVectorBase.Normal = t.BasisY.Negate();

            // Mirrors LeftToRight and recomputes Normal from it. With the identity example this
            // gives LeftToRight (-1,0,0) and Normal (-1,0,0)×(0,0,1) = (0,1,0).
            if (isFlippedFront)
            {
                // fix mirrored vectors
                XYZ leftToRight = frameVectorBase.LeftToRight.Negate();
                XYZ normal = leftToRight.CrossProduct(frameVectorBase.BottomToTop);
                frameVectorBase.LeftToRight = leftToRight;
                frameVectorBase.Normal = normal;
            }

            return frameVectorBase;
        }

        /// <summary>
        /// Returns a new instance whose non-null vectors are mapped by OfVector. Null vectors stay
        /// null, and fv itself is not changed.
        /// </summary>
        public static FrameVectorBase CreateTransformed(FrameVectorBase fv, Transform t)
        {
            XYZ leftToRight = null;
            XYZ bottomToTop = null;
            XYZ normal = null;
            if (fv.LeftToRight != null)
                leftToRight = t.OfVector(fv.LeftToRight);
            if (fv.BottomToTop != null)
                bottomToTop = t.OfVector(fv.BottomToTop);
            if (fv.Normal != null)
                normal = t.OfVector(fv.Normal);
            return new FrameVectorBase()
            {
                AppliedTransform = t,
                Normal = normal,
                LeftToRight = leftToRight,
                BottomToTop = bottomToTop
            };
        }

        /// <summary>
        /// Calculates spin angle between vector and ground plane
        /// </summary>
        /// <returns></returns>
        public double GetBottomToTopSlopeWithGround()
        {
            // Measures, with AngleUtils.GetRealAngle, the angle between BottomToTop and the vector
            // that GetXYZWithZ(0) returns for it.
            return AngleUtils.GetRealAngle(BottomToTop.GetXYZWithZ(0), BottomToTop);
        }

        /// <summary>
        /// Left, Bottom and Back are the negations of Right, Top and Front. Front comes from the
        /// argument, not from this instance's Normal.
        /// </summary>
        public PositionVectors GetPV(XYZ normal)
        {
            return new PositionVectors()
            {
                Left = LeftToRight.Negate(),
                Right = LeftToRight,
                Bottom = BottomToTop.Negate(),
                Top = BottomToTop,
                Back = normal.Negate(),
                Front = normal
            };
        }

        /// <summary>
        /// LeftToRight is the line's direction and BottomToTop comes from VectorUtils for that
        /// line. Normal is their cross product, so LeftToRight × BottomToTop = Normal. A null line
        /// gives null.
        /// </summary>
        public static FrameVectorBase GetFormLine(Line line)
        {
            if (line != null)
            {
                XYZ bottomToTop = VectorUtils.GetPerpendicularVectorToCurveUp(line);
                XYZ leftToRight = line.Direction;
                XYZ frontVector = leftToRight.CrossProduct(bottomToTop);
                return new FrameVectorBase()
                {
                    BottomToTop = bottomToTop,
                    LeftToRight = leftToRight,
                    Normal = frontVector,
                };
            }
            return null;
        }
    }
}
