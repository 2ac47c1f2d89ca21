using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelveTra.Geometry;
using BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.DefaultConfig.ViewModel.Noggings;
using BelveTra.Revit.FramingExtensions4D.Classes.Profile;

namespace BelveTra.Revit.FramingExtensions4D.Classes.DataClasses.AdditionalElement.Horizontal.AddExternalAsAdditonal
{
    /// <summary>
    /// Sets the offset of an additional horizontal element from a picked line-based element, as
    /// the stud split does for its splits.
    /// </summary>
    public class AdditionalHorizontalPickElementRecalculateOffset
    {
        private readonly FrameVectors _fv;
        private readonly AdditionalElementCreateData _data;

        public AdditionalHorizontalPickElementRecalculateOffset(FrameVectors fv, AdditionalElementCreateData data, UIDocument uiDoc, TotalFrame frame)
        {
            _fv = fv;
            _data = data;
        }

        /// <summary>
        /// The first array's offset becomes the signed distance, upwards (downwards for an array
        /// measured from the top), from the measure base point to the picked line, plus the offset
        /// from the selected element. The base point is the start of the measure segment, or else
        /// the lower (upper) end of the start member. Nothing changes without a base point.
        /// </summary>
        public void RecalculateOffset(Line selectedLine)
        {
            var array = _data.NoggingSettings.Settings.Array1;
            var up = ArrayFromTopBottomUtils.IsFromTop(array.ArrayDirection) ? _fv.BottomToTop.Negate() : _fv.BottomToTop;
            XYZ basePoint = _data.MeasureFromSegment?.SegmentLine?.GetEndPoint(0);
            var startLine = _data.StartSegment?.SegmentLine;
            if (basePoint == null && startLine != null)
            {
                basePoint = (startLine.GetEndPoint(1) - startLine.GetEndPoint(0)).DotProduct(up) >= 0
                    ? startLine.GetEndPoint(0)
                    : startLine.GetEndPoint(1);
            }
            if (basePoint == null || selectedLine == null)
            {
                return;
            }

            var onLine = ProjectionUtils.GetPointProjected(LineUtils.MakeLineUnbound(selectedLine), basePoint);
            array.Offset = PointUtils.GetDistanceInVerctorWithSign(basePoint, onLine, up) + _data.OffsetFromSelectedElement;
        }
    }
}
