/*
 * Tests whether curves or points fall inside a planar polygon built from boundary curves and two
 * in-plane vectors. When no polygon curves were given, it falls back to the inherited oriented box
 * test. Init stores the curves, builds an AcPolygon from them and fits a plane through the first
 * curve's start point. Curves and points are projected onto that plane before being tested against
 * the polygon.
 */
using System.Collections.Generic;
using System.Linq;

using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.DataClasses;

using Autodesk.Revit.DB;

namespace BelveTra.Revit.Extentions.Calculate.Intersections {
	public class PolygonBoxXYZ : OrientedXYZBox {
		AcPolygon _polygon;
		List<Curve> _polygonCurves;
		/// <summary>
		/// Left null when there are no curves or when creating the plane throws; the tests then
		/// skip projection.
		/// </summary>
		Plane _polygonPlane;

		public PolygonBoxXYZ() : base() { }

		public PolygonBoxXYZ(XYZ p1, XYZ p2, XYZ p3, XYZ p4, XYZ facingDirection, XYZ widthDirection, bool isNotVerticalElement = false)
			: base(p1, p2, p3, p4, facingDirection, widthDirection, isNotVerticalElement) { }

		public PolygonBoxXYZ(List<Curve> polygonCurves, XYZ xVector, XYZ yVector, XYZ p1, XYZ p2, XYZ p3, XYZ p4, XYZ facingDirection, XYZ widthDirection, bool isNotVerticalElement = false)
			: base(p1, p2, p3, p4, facingDirection, widthDirection, isNotVerticalElement) { Init(polygonCurves, xVector, yVector); }

		public PolygonBoxXYZ(List<Curve> polygonCurves, XYZ xVector, XYZ yVector, List<XYZ> points, XYZ facingDirection, XYZ widthDirection, double thickness)
			: base(points, facingDirection, widthDirection, thickness) { Init(polygonCurves, xVector, yVector); }

		public PolygonBoxXYZ(List<Curve> polygonCurves, XYZ xVector, XYZ yVector) {
			Init(polygonCurves, xVector, yVector);
		}

		void Init(List<Curve> polygonCurves, XYZ xVector, XYZ yVector) {
			_polygonCurves = polygonCurves;

			_polygon = new AcPolygon(polygonCurves, xVector, yVector);

			if(_polygonCurves != null && _polygonCurves.Any()) {
				try {
					_polygonPlane = PlaneUtils.NewPlane(xVector, yVector, _polygonCurves[0].GetEndPoint(0));
				} catch { }
			}			
		}

		/// <summary>
		/// After projection, a curve counts as intersecting if it touches any polygon edge, or else
		/// if either of its end points lies inside the polygon, which catches curves lying wholly
		/// inside. addZ is only passed to the base test, and any exception gives false.
		/// </summary>
		public override bool IsIntersecting(Curve curve, bool addZ, bool includeIntersectionsOnEdge = true) {
			try {
				if(_polygonCurves == null) return base.IsIntersecting(curve, addZ, includeIntersectionsOnEdge);

				var testCurve = curve;

				if(_polygonPlane != null) {
					testCurve = ProjectionUtils.CurveProjectionOnPlane(curve, _polygonPlane);
				}

				if(_polygonCurves.Any(x => IntersectionUtils.IsCurvesIntersectingInAnyWay(x, testCurve))) return true;

				// Unbound curves have no end points, so only edge contact counts for them.
				if(testCurve.IsBound) {
					return _polygon.IsPointInPolygon(testCurve.GetEndPoint(0), includeIntersectionsOnEdge, true, true) ||
						   _polygon.IsPointInPolygon(testCurve.GetEndPoint(1), includeIntersectionsOnEdge, true, true);
				}
			} catch { }

			return false;
		}

		/// <summary>
		/// Projects the point onto the polygon plane first, so its height off the plane is ignored;
		/// returns false for a null point or when there is no polygon.
		/// </summary>
		public bool IsPointInside(XYZ point, bool includeIntersectionsOnEdge) {
			if(_polygon != null && point != null) {
				if(_polygonPlane != null) {
					point = ProjectionUtils.PointProjectionOnPlane(_polygonPlane, point);
				}

				return _polygon.IsPointInPolygon(point, includeIntersectionsOnEdge, true, true);
			}

			return false;
		}

		public override bool IsIntersecting(Curve curve, bool includeIntersectionsOnEdge = true) {
			if(_polygonCurves == null) return base.IsIntersecting(curve, includeIntersectionsOnEdge);

			return IsIntersecting(curve, false, includeIntersectionsOnEdge);
		}

		/// <summary>
		/// Draws nothing and skips regeneration when no polygon curves were set.
		/// </summary>
		public void Draw(Document doc) {
			if(_polygonCurves != null) {
				_polygonCurves.ForEach(x => DrawUtils.DrawCurve(doc, x));

				DocumentRefreshUtils.RegenerateWithRefreshActiveView(doc);
			}
		}
	}	
}
