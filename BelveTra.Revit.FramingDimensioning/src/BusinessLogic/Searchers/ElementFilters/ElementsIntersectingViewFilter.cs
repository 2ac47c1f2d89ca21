/*
 * Accepts a face measure only when its height curve crosses the plane through the view origin
 * whose normal is the view direction; a measure without a height curve is rejected.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters
{
	public class ElementsIntersectingViewFilter : IFilter<ElementWithFaceMeasure>
	{
		private Plane _viewPlane;
		
		public string Name { get; set; }

		public string Guid { get; set; }

		public ElementsIntersectingViewFilter(IProvider<View> viewProvider)
		{
			// The view is read once here, so the plane stays fixed for the filter's lifetime and
			// Reset has nothing to clear.
			var view = viewProvider.Provide();
			_viewPlane = PlaneUtils.NewPlane(view.ViewDirection, view.Origin);
		}

		public bool Belongs(ElementWithFaceMeasure item)
		{
			return item.HeightCurve != null && item.HeightCurve.IsIntersectingPlane(_viewPlane);
		}
		
		public void Reset()
		{
			// Nothing to reset
		}
	}
}
