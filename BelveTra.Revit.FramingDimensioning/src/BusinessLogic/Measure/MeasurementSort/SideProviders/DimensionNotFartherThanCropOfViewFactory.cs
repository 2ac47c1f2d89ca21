/*
 * Builds functions that wrap a side provider so its anchor points stay inside a view's crop
 * region. Create(View) reads the crop bounds only when the crop box is active and hands them to
 * Create(bounds). Create(bounds) returns a function that wraps each provider in
 * SideNotFartherThanCropProvider. When bounds are missing or an exception occurs, the returned
 * function gives the provider back unchanged.
 */
using System;
using System.Collections.Generic;

using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders
{
    public static class DimensionNotFartherThanCropOfViewFactory
    {
        public static Func<IMeasurementSideProvider, bool, IMeasurementSideProvider> Create(HeightAndWidthBoundingPlanes bounds)
        {
            try
            {
                // The isVertical flag passed to the returned function decides which pair of
                // bounding planes the wrapper clamps against.
                return bounds != null ?
                    (IMeasurementSideProvider sideProvider, bool isVertical) => new SideNotFartherThanCropProvider(sideProvider, bounds, isVertical) :
                    new Func<IMeasurementSideProvider, bool, IMeasurementSideProvider>((sideProvider, isVertical) => sideProvider);
            }
            catch { }

            return new Func<IMeasurementSideProvider, bool, IMeasurementSideProvider>((sideProvider, isVertical) => sideProvider);
        }
        public static Func<IMeasurementSideProvider, bool, IMeasurementSideProvider> Create(View view)
        {
            try
            {
                // A null view or an inactive crop box falls through to the identity function.
                if (view?.CropBoxActive ?? false)
                {
                    var bounds = GetCropBounds(view);
                    // If GetCropBounds returned null, the provider is handed back unchanged.
                    return Create(bounds);
                }
            }
            catch { }

            return new Func<IMeasurementSideProvider, bool, IMeasurementSideProvider>((sideProvider, isVertical) => sideProvider);
        }

        public static HeightAndWidthBoundingPlanes GetCropBounds(View view)
        {
            try
            {
                var endPoints = new List<XYZ>();
                // Endpoints from all crop-shape loops are pooled and sorted into height and width
                // planes along the view's up and right directions; any failure returns null.
                var curveLoops = view.GetCropRegionShapeManager().GetCropShape();
                foreach (var curveLoop in curveLoops)
                {
                    endPoints.AddRange(new List<Curve>(curveLoop).GetEndPoints());
                }

                return endPoints.GetFromPointsByDirection(view.UpDirection, view.RightDirection);
            }
            catch { }

            return null;
        }
    }
}
