/*
 * Keeps the face measures not fully covered, as seen along the view direction, by measures already
 * kept. Measures are sorted in descending order of their front point, as the on-line comparer
 * ranks them along the view direction. Each measure's front rectangle is then tested against a
 * growing Shape of kept rectangles: a covered measure is dropped, an uncovered one is kept and its
 * rectangle added.
 */
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Geometry.Extensions;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Compasrison;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Shapes;
using BelveTra.Revit.FramingDimensioning.Common.Searching;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Searchers.ElementFilters
{
	public class VisibleElementsFilter : ISearcher<ElementWithFaceMeasure>
	{
		private XYZ _viewDirection;
		private IEqualityComparer<XYZ> _pointEqualityComparer;

		public VisibleElementsFilter(XYZ viewDirection)
		{
			_viewDirection = viewDirection;
			_pointEqualityComparer = new PointEqualityComparer();
		}

		public IEnumerable<ElementWithFaceMeasure> Search(IEnumerable<ElementWithFaceMeasure> items)
		{
			var orderedMeasures = OrderMeasurables(items);

			var visibles = new List<ElementWithFaceMeasure>();

			var set = new Shape();

			foreach (var measure in orderedMeasures)
			{
				var shape = GetFrontRect(measure);
				if (set.IsHiding(shape))
				{
					continue;
				}

				set.Add(shape);

				visibles.Add(measure);
			}

			return visibles;
		}

		private XYZ GetFrontPoint(ElementMeasureBase elementMeasure)
		{
			// The front point is the centre projected onto the plane whose normal is the view
			// direction and which passes through the point GetFarestPoint returns for that
			// direction.
			var facePlane = PlaneUtils.NewPlane(_viewDirection, elementMeasure.GetFarestPoint(_viewDirection));
			return facePlane.Project(elementMeasure.Center);
		}

		private Rect GetFrontRect(ElementMeasureBase elementMeasure)
		{
			// The width and length curve ends, taken from the centre, serve as half vectors;
			// combining them gives corners in order around the rectangle. Centre (0,0,0), half
			// length (2,0,0) and half width (0,1,0) give (-2,-1,0), (-2,1,0), (2,1,0) and
			// (2,-1,0).
			var halfCleanWidth = elementMeasure.WidthCurve.GetEndPoint(1) - elementMeasure.Center;
			var halfCleanLength = elementMeasure.LengthCurve.GetEndPoint(1) - elementMeasure.Center;

			var p1 = elementMeasure.Center - halfCleanLength - halfCleanWidth;
			var p2 = elementMeasure.Center - halfCleanLength + halfCleanWidth;
			var p3 = elementMeasure.Center + halfCleanLength + halfCleanWidth;
			var p4 = elementMeasure.Center + halfCleanLength - halfCleanWidth;

			var facePlane = PlaneUtils.NewPlane(_viewDirection, elementMeasure.GetFarestPoint(_viewDirection));
			return new Rect(facePlane.Project(p1),
							facePlane.Project(p2),
							facePlane.Project(p3),
							facePlane.Project(p4));
		}

		private IEnumerable<ElementWithFaceMeasure> OrderMeasurables(IEnumerable<ElementWithFaceMeasure> elementMeasures)
		{
			var comparer = new PointOrderComparerOnLine(XYZ.Zero, _viewDirection);
			return elementMeasures.Select(m => new { Measure = m, FrontPoint = GetFrontPoint(m) })
				.OrderByDescending(m => m.FrontPoint, comparer)
				.Select(m => m.Measure);
		}
	}
}
