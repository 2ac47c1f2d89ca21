/*
 * Face measure for rebar, whose edges come either from a face or from the rebar's own lines in the
 * given view. GetEdgesWithTransform yields the face edges when a face exists and the static
 * takeFromFace switch is on, otherwise every line of the rebar geometry as a virtual edge.
 * GetEdgeReference looks up the edge stored at a point for a direction; with no exact match it
 * searches the stored points in order of distance and takes the first that has an edge in that
 * direction or its negation.
 */
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure
{
    public class RebarFaceMeasure : FaceMeasure
    {
        private View _view;
        private Element _rebar;
        /// <summary>
        /// Static, so changing it affects every RebarFaceMeasure at once.
        /// </summary>
        public static bool takeFromFace = true;
        public RebarFaceMeasure(Element rebar, View view, Face face, Transform transform, XYZ xView, XYZ yView) : base(face, transform, xView, yView, true)
        {
            _rebar = rebar;
            _view = view;
            Initialize();
        }

        public override IEnumerable<EdgeWithTransform> GetEdgesWithTransform()
        {
            //REvit wrongly may return an edge with not valid loaction like (displacement is close to zero) 
            //so get only visible edges. Nonvisible edges are alwayes a bit displaced or not in the central line of a rebar
            if (_rebar != null && _view != null)
            {

                // Nothing is yielded unless both the rebar and the view are set.
                var oGeometry = _rebar.GetGeometryElement(null, true, true, ViewDetailLevel.Fine, _view);
                var hasSolid = oGeometry.Any(x => x is Solid);
                if (Face != null && takeFromFace)
                {
                    foreach (var faceEdgeWithTransform in base.GetEdgesWithTransform())
                    {
                        yield return faceEdgeWithTransform;
                    }
                    yield break;
                };


                // Reached when there is no face or takeFromFace is off; each line is wrapped as a
                // virtual edge with FaceTransform.
                var lines = LineUtils.GetLinesAntTransformsAll(_rebar, out Transform t, true, this._view);

                foreach (var l in lines)

                    yield return new EdgeWithTransform(new EdgeOrVirtualEdge(l.Item1), FaceTransform);
            }
        }
        public override Reference GetEdgeReference(XYZ point, XYZ direction)
        {

            Dictionary<XYZ, Base.EdgeOrVirtualEdge> dic = null;
            _pointEdges.TryGetValue(point, out dic);
            if (dic == null || !dic.ContainsKey(direction))
            {


                // The search direction lies in the view plane, perpendicular to the dimension
                // direction.
                var searcDir = direction.CrossProduct(_view.ViewDirection).Normalize();

                var result = _pointEdges.Select(x => new { Distance = point.GetDistance(x.Key, searcDir, 0), DirectionEdgeDic = x.Value })
                    .OrderBy(x => x.Distance);
                foreach (var kvp in result)
                {
                    // A point qualifies with an edge in either sense, but the lookup after the
                    // loop uses only the exact direction, so a point matched only through the
                    // negated direction returns null.
                    if (kvp.DirectionEdgeDic.ContainsKey(direction) || kvp.DirectionEdgeDic.ContainsKey(direction.Negate()))
                    {
                        dic = kvp.DirectionEdgeDic;
                        break;
                    }
                }
            }

            if (dic == null)
                return null;

            dic.TryGetValue(direction, out var edge);

            return edge?.Reference;
        }

        protected override IEnumerable<Tuple<XYZ, Reference>> GetPointReferences(EdgeOrVirtualEdge edge)
        {

            // Only the two end points of the edge curve are offered as point references.
            Curve curve = edge.AsCurve();
            yield return GetEndPointReference(edge, curve, 0);
            yield return GetEndPointReference(edge, curve, 1);
        }
    }
}
