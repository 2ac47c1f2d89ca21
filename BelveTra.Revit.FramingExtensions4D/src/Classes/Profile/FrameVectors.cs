/*
 * Holds a frame's three orienting vectors (normal, left-to-right, bottom-to-top) through
 * FrameVectorBase and adds helpers on them. It offers a factory that returns null when the base
 * cannot build a set, and a choice between the normal and its opposite for placing added elements.
 * It also builds a transform between two frames, which depends on the global frame host type at
 * call time, and a vector-by-vector equality check.
 */
using BelveTra.Geometry;
using BelveTra.GeometryAnalyzer.ValueObjects;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Bracing.Brace;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.FramingServices;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Profile
{
    public class FrameVectors : FrameVectorBase
    {
        public FrameVectors() : base() { }
        
        public FrameVectors(HostObject frameFrameHost) : base(frameFrameHost) { }

        public FrameVectors(FramingHost frameFrameHost) : base(frameFrameHost.Fv) { }
        public FrameVectors(FrameVectorBase frameVectorBase) : base(frameVectorBase) { }

        /// <summary>
        /// Returns null when the base factory cannot build a vector set, so callers must check the
        /// result.
        /// </summary>
        public static FrameVectors Create(XYZ n, XYZ leftToRight, XYZ bottomToTop)
        {
            var fv = FrameVectorBase.Create(n, leftToRight, bottomToTop);
            if (fv != null)
                return new FrameVectors(fv);
            return null;
        }

        /// <summary>
        /// Starts from Normal, negated when Rotate180 is set. A possition other than NONE overrides
        /// the side from the nogging settings before the overload below picks the final sign.
        /// </summary>
        public XYZ PickInternalExternal(AdditionalElementCreateData createData, BraceAddPossiton possition = BraceAddPossiton.NONE)
        {
            var externalV = this.Normal;

            if (createData.Rotate180)
                externalV = externalV.Negate();

            var selection = createData.NoggingSettings.Settings.AddToSide;
            if (possition != BraceAddPossiton.NONE)
                selection = possition;


            externalV = PickInternalExternal(selection, externalV);


            return externalV;
        }

        /// <summary>
        /// ToInternalSide negates the vector; ToExternalSide and every other value, NONE included,
        /// return it unchanged.
        /// </summary>
        public XYZ PickInternalExternal(BraceAddPossiton possition, XYZ externalVector)
        {
            switch (possition)
            {
                case BraceAddPossiton.ToExternalSide:
                    break;

                case BraceAddPossiton.ToInternalSide:
                    externalVector = externalVector.Negate();
                    break;

                default:
                    break;
            }

            return externalVector;
        }

        /// <summary>
        /// Wall frames pass Normal as the second axis and BottomToTop as the third, while other
        /// host types swap them.
        /// </summary>
        public Transform GetTransformTo(FrameVectors to, XYZ origin)
        {
            if (GLOBAL_STATE.FRAME_HOST_TYPE == FrameHostType.WallFrame)
                return Geometry.TransformUtils.GetTransformToXYZPlane(this.LeftToRight, this.Normal, this.BottomToTop,
                    to.LeftToRight, to.Normal, to.BottomToTop, origin);

            return Geometry.TransformUtils.GetTransformToXYZPlane(this.LeftToRight, this.BottomToTop, this.Normal,
                to.LeftToRight, to.BottomToTop, to.Normal, origin);
        }

        /// <summary>
        /// All three vectors must match within VectorUtils tolerance; a null other gives false.
        /// </summary>
        public bool IsEqualTo(FrameVectors other)
        {
            if (other != null)
            {
                return
                    VectorUtils.IsVectorsEqual(this.Normal, other.Normal) &&
                    VectorUtils.IsVectorsEqual(this.LeftToRight, other.LeftToRight) &&
                    VectorUtils.IsVectorsEqual(this.BottomToTop, other.BottomToTop);
            }
            return false;
        }
    }
}
