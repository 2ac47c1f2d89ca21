/*
 * Keeps anchor points from another side provider within crop bounds, and can project a center onto
 * a crop mid-plane. Provide first asks the wrapped provider. If the point lies outside the
 * relevant pair of planes, it is replaced by its projection onto the closer plane.
 */
using BelveTra.Geometry;
using BelveTra.WorkshopDrawings.Model;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public class SideNotFartherThanCropProvider : IMeasurementSideProvider
    {
        private readonly IMeasurementSideProvider _sideProvider;
        private readonly HeightAndWidthBoundingPlanes _boundingPlanes;
        private readonly bool _isVerticalMeasurement;

        public SideNotFartherThanCropProvider(IMeasurementSideProvider sideProvider, HeightAndWidthBoundingPlanes boundingPlanes, bool isVerticalMeasurement)
        {
            _isVerticalMeasurement = isVerticalMeasurement;
            _boundingPlanes = boundingPlanes;
            _sideProvider = sideProvider;
        }

        public XYZ Provide(Measurement measurement)
        {
            var currentSide = _sideProvider.Provide(measurement);

            // Vertical measurements are clamped between the Width planes and horizontal ones
            // between the Height planes. A point already between them is returned as is.
            if (_isVerticalMeasurement)
            {
                if (!_boundingPlanes.Width.IsPointBetweenBounds(currentSide, true))
                {
                    currentSide = _boundingPlanes.Width.ProjectOnCloserPlane(currentSide);
                }
            }
            else
            {
                if (!_boundingPlanes.Height.IsPointBetweenBounds(currentSide, true))
                {
                    currentSide = _boundingPlanes.Height.ProjectOnCloserPlane(currentSide);
                }
            }

            return currentSide;
        }

        /// <summary>
        /// Here a vertical measurement's center goes onto the mid-plane of the Height pair, and a
        /// horizontal one onto the Width pair's; null bounds leave the center unchanged.
        /// </summary>
        public static XYZ RecalculateCenterIfCropBoxActive(XYZ center, HeightAndWidthBoundingPlanes cropBounds, bool isVerticalMeasurement)
        {
            if (cropBounds != null)
            {
                var cropPlane = isVerticalMeasurement ? cropBounds.Height.GetMidPlane() : cropBounds.Width.GetMidPlane();
                return ProjectionUtils.PointProjectionOnPlane(cropPlane, center);
            }

            return center;
        }
    }
}
