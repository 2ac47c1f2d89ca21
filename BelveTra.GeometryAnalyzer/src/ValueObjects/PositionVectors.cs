/*
 * Holds six signed directions, three axes each paired with its opposite, plus the transform last
 * applied to them. The alias properties share storage with the base ones. The vectors can be
 * transformed in place, reduced to a FrameVectorBase, swapped between the Top and Back axes, or
 * deep-copied.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.Models;
using BelveTra.Utilities.GenericUtils;

using Autodesk.Revit.DB;

namespace BelveTra.GeometryAnalyzer.ValueObjects
{
    public class PositionVectors
    {
        /// <summary>
        /// The transform that have been applied to the base all vectors system
        /// </summary>
        public Transform AppliedTransform { get; set; } = Transform.Identity;

        /// <summary>
        /// Points to the building thre fence side
        /// </summary>
        public XYZ Top { get; set; }

        /// <summary>
        /// Points outside the building, to the exterior
        /// </summary>
        public XYZ Bottom { get; set; }

        /// <summary>
        /// Points left
        /// </summary>
        public XYZ Left { get; set; }

        /// <summary>
        /// Points right
        /// </summary>
        public XYZ Right { get; set; }

        /// <summary>
        /// Points up the building
        /// </summary>
        public XYZ Front { get; set; }

        /// <summary>
        /// Points down the building
        /// </summary>
        public XYZ Back { get; set; }

        #region fence side vector backwords forwards

        /// <summary>
        /// None of the aliases has storage of its own, so TopSide and N both read and write Front.
        /// </summary>
        public XYZ FenceSide
        {
            get => Top;
            set => Top = value;
        }

        public XYZ FenceSideOp
        {
            get => Bottom;
            set => Bottom = value;
        }

        public XYZ TopSide
        {
            get => Front;
            set => Front = value;
        }

        public XYZ TableSide
        {
            get => Back;
            set => Back = value;
        }

        public XYZ N
        {
            get => Front;
            set => Front = value;
        }

        #endregion

        /// <summary>
        /// Maps each non-null vector in place. AppliedTransform is replaced, so repeated calls
        /// compound the vectors but record only the last transform.
        /// </summary>
        public void GetTransformTo(Transform linkedTransfom)
        {
            AppliedTransform = linkedTransfom;
            if (Left != null) Left = linkedTransfom.OfVector(Left);
            if (Right != null) Right = linkedTransfom.OfVector(Right);
            if (Bottom != null) Bottom = linkedTransfom.OfVector(Bottom);
            if (Top != null) Top = linkedTransfom.OfVector(Top);
            if (Back != null) Back = linkedTransfom.OfVector(Back);
            if (Front != null) Front = linkedTransfom.OfVector(Front);
        }

        /// <summary>
        /// Built anew on each read from Right, Top and Front. AppliedTransform is not carried over,
        /// so edits to the result leave this instance unchanged.
        /// </summary>
        public FrameVectorBase FrameVectorsBase => new FrameVectorBase
        {
            BottomToTop = Top,
            LeftToRight = Right,
            Normal = Front
        };

        /// <summary>
        /// Writes Top from fs and Back from ts after the swap, then resets Bottom and Front to
        /// their negations so each pair stays opposite. Left and Right are untouched.
        /// </summary>
        public void SwapSides()
        {
            var fs = FenceSide;
            var ts = TableSide;
            SwapUtills.Swap(ref fs, ref ts);
            FenceSide = fs;
            FenceSideOp = fs.Negate();
            TableSide = ts;
            TopSide = ts.Negate();
        }

        /// <summary>
        /// Creates new XYZ objects and a new Transform, so the clone shares no vector objects.
        /// Every vector must be non-null, because reading X from a null one throws.
        /// </summary>
        public PositionVectors Clone()
        {
            var pv = new PositionVectors();
            pv.Top = new XYZ(Top.X, Top.Y, Top.Z);
            pv.Bottom = new XYZ(Bottom.X, Bottom.Y, Bottom.Z);
            pv.Left = new XYZ(Left.X, Left.Y, Left.Z);
            pv.Right = new XYZ(Right.X, Right.Y, Right.Z);
            pv.Front = new XYZ(Front.X, Front.Y, Front.Z);
            pv.Back = new XYZ(Back.X, Back.Y, Back.Z);
            pv.AppliedTransform = new Transform(AppliedTransform);
            return pv;
        }
    }
}
