/*
 * Picks one mitre strategy for a plate stud type and runs it over the bottom profile segments of a
 * frame's left side and then its right side, so neighbouring segments within each side get their
 * shared end planes. The two sides are handled independently.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.Plate.Segments;
using BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Ridges;
using BelveTra.Revit.FramingExtensions4D.Classes.Mark;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.TopBottomPlates.Services.Miter
{
    /// <summary>
    /// Fills the end planes (mitres) where adjacent bottom plate (or pad) segments of each side meet,
    /// with the plates' mitre strategy.
    /// </summary>
    public class BottomPlateEndPointMiter : PlatesEndPointMiterBase
    {
        private readonly Document _doc;
        private readonly RidgeBlock _externalRidgeBlock;
        private readonly bool _isOpeningProfile;
        private readonly bool _isSillFrame;

        public BottomPlateEndPointMiter(TotalFrame frame, Document doc, RidgeBlock externalRidgeBlock, bool isOpeningProfile, bool isSillFrame) : base(frame)
        {
            _doc = doc;
            _externalRidgeBlock = externalRidgeBlock;
            _isOpeningProfile = isOpeningProfile;
            _isSillFrame = isSillFrame;
        }

        /// <summary>
        /// Works only on the segment lists it is given; a null group or a group whose Segments is
        /// null is skipped, so a frame with a bottom profile on one side only still gets that side
        /// mitred.
        /// </summary>
        public void FillPlanes(LeftProfileSegmentGroup<BottomProfileSegment> left, RightProfileSegmentGroup<BottomProfileSegment> right, StudType plateType)
        {
            var miter = PlateMiterFactory.Create(dic, plateType);
            if (left?.Segments != null)
            {
                miter.Miter(left.Segments, false);
            }
            if (right?.Segments != null)
            {
                miter.Miter(right.Segments, false);
            }
        }
    }
}
