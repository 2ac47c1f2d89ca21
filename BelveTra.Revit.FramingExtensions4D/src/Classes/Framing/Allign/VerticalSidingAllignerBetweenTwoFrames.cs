using Autodesk.Revit.DB;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Utilities;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Allign
{
    /// <summary>
    /// Lines up the vertical siding of a second frame with a siding member of the first: the
    /// offset of the second frame's siding array is changed by the distance between the two
    /// members along the wall. The caller updates the second frame.
    /// </summary>
    public class VerticalSidingAllignerBetweenTwoFrames
    {
        private readonly FamilyInstance _sidingToAllignTo;
        private readonly FamilyInstance _sidingToAllign;
        private readonly TotalFrame _frameToAllign;

        public VerticalSidingAllignerBetweenTwoFrames(FamilyInstance sidingToAllignTo, TotalFrame frameToAllignTo, FamilyInstance sidingToAllign, TotalFrame frameToAllign)
        {
            _sidingToAllignTo = sidingToAllignTo;
            _sidingToAllign = sidingToAllign;
            _frameToAllign = frameToAllign;
        }

        /// <summary>
        /// False when the siding is already in line or its array is not found.
        /// </summary>
        public bool Allign()
        {
            var array = _frameToAllign.GetNoggingManagerByBeam(_sidingToAllign)?.Settings?.Settings?.Array1;
            if (array == null)
                return false;

            XYZ leftToRight = _frameToAllign.CommonWallFrameInfo.FrameV.LeftToRight;
            double delta = (_sidingToAllignTo.GetLocationCurveCurve().Evaluate(0.5, true) - _sidingToAllign.GetLocationCurveCurve().Evaluate(0.5, true)).DotProduct(leftToRight);
            if (DoubleUtilities.IsZero(delta))
                return false;

            // An array laid from the end moves the other way.
            bool fromEnd = array.ArrayDirection == ArrayFromTopBottom.FromTop || array.ArrayDirection == ArrayFromTopBottom.FromHigherElementInPairFromTop;
            array.Offset += fromEnd ? -delta : delta;
            return true;
        }
    }
}
