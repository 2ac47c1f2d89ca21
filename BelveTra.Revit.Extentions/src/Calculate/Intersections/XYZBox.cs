/*
 * A box given by two corner points P1 and P2. Its curve test checks only the straight segment
 * between the curve's two end points against the box, discards the intersection point and returns
 * false on any exception.
 */
using Autodesk.Revit.DB;


using BelveTra.Geometry;

namespace BelveTra.Revit.Extentions.Calculate.Intersections {
    public class XYZBox {
		XYZ _p1;
		XYZ _p2;

		public XYZ P1 { get => _p1; set => _p1 = value; }
		public XYZ P2 { get => _p2; set => _p2 = value; }

		public XYZBox() {

		}

		public XYZBox(XYZ p1, XYZ p2) {
			_p1 = p1;
			_p2 = p2;
		}

		public virtual bool IsIntersecting(Curve curve, bool includeIntersectionsOnEdge = false) {
			try {
				XYZ intersectionPoint = null;

				return IntersectUtil.IsLineIntersectingBox(P1, P2, CurveUtils.GetEndPoint(curve, 0), CurveUtils.GetEndPoint(curve, 1), ref intersectionPoint, includeIntersectionsOnEdge);
			} catch { }

			return false;
		}
	}
}
