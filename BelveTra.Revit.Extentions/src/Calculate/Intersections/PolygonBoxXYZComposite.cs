/*
 * Treats a list of polygon boxes as one box: its three-argument intersection test passes when any
 * member box reports an intersection, and an empty list gives false.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;
using System.Linq;

using BelveTra.ElementUtils;

namespace BelveTra.Revit.Extentions.Calculate.Intersections {
    public class PolygonBoxXYZComposite : PolygonBoxXYZ {
        List<PolygonBoxXYZ> _boxes;

        public override bool IsIntersecting(Curve curve, bool addZ, bool includeIntersectionsOnEdge = true) {
            return _boxes.Any(x => x.IsIntersecting(curve, addZ, includeIntersectionsOnEdge));
        }

        public PolygonBoxXYZComposite(List<PolygonBoxXYZ> boxes) {
			_boxes = boxes;
		}
	}
}
