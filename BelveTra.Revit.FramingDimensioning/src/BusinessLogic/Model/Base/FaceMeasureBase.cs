using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Comparers.Equality;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.Combination;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base
{
    /// <summary>
    /// Base of face measures: the points of the face edges with their references, in model
    /// coordinates, and the outermost of them along the view's right (Left, Right) and up (Bottom,
    /// Top).
    /// </summary>
    public abstract class FaceMeasureBase
    {
        protected Dictionary<XYZ, Reference> _lengthPointReferences;
        protected Dictionary<XYZ, Reference> _heightPointReferences;
        protected Dictionary<XYZ, Reference> _allReferences;
        /// <summary>
        /// Edge end point, then the edge's direction from that point, then the edge.
        /// </summary>
        protected Dictionary<XYZ, Dictionary<XYZ, EdgeOrVirtualEdge>> _pointEdges;
        protected PointOnPlanesEqualityComparer _lengthPointOnPlanesEqualityComparer;

        protected FaceMeasureBase(XYZ xView, XYZ yView)
        {
            RightDirection = xView.Normalize();
            UpDirection = yView.Normalize();
            _lengthPointOnPlanesEqualityComparer = new PointOnPlanesEqualityComparer(new[] { Plane.CreateByNormalAndOrigin(RightDirection, XYZ.Zero) });
            _lengthPointReferences = new Dictionary<XYZ, Reference>(new PointEqualityComparer());
            _heightPointReferences = new Dictionary<XYZ, Reference>(new PointEqualityComparer());
            _allReferences = new Dictionary<XYZ, Reference>(new PointEqualityComparer());
            _pointEdges = new Dictionary<XYZ, Dictionary<XYZ, EdgeOrVirtualEdge>>(new PointEqualityComparer());
        }

        public XYZ RightDirection { get; protected set; }
        public XYZ UpDirection { get; protected set; }
        public XYZ ViewDirection => RightDirection.CrossProduct(UpDirection);

        public XYZ Left { get; protected set; }
        public XYZ Right { get; protected set; }
        public XYZ Top { get; protected set; }
        public XYZ Bottom { get; protected set; }

        public IReadOnlyDictionary<XYZ, Reference> LengthPointReferences => _lengthPointReferences;
        public IReadOnlyDictionary<XYZ, Reference> HeightPointReferences => _heightPointReferences;
        public IReadOnlyDictionary<XYZ, Reference> AllReferences => _allReferences;
        public IReadOnlyDictionary<XYZ, Dictionary<XYZ, EdgeOrVirtualEdge>> PointEdges => _pointEdges;

        /// <summary>
        /// Number of points that carry a reference.
        /// </summary>
        public int Count => _allReferences.Count;

        /// <summary>
        /// Plane across the length (normal to the view's right) through the left point.
        /// </summary>
        public Plane LengthPlane => Plane.CreateByNormalAndOrigin(RightDirection, Left ?? XYZ.Zero);

        /// <summary>
        /// Plane across the width (normal to the view's up) through the bottom point.
        /// </summary>
        public Plane WidthPlane => Plane.CreateByNormalAndOrigin(UpDirection, Bottom ?? XYZ.Zero);

        public abstract Measurement GetLengthMeasurement();
        public abstract IEnumerable<Measurement> GetJoinedLengthMeasurement(IMeasureJoinRule joinRule);
        public abstract IEnumerable<EdgeWithTransform> GetEdgesWithTransform();
        protected abstract IEnumerable<Tuple<XYZ, Reference>> GetLengthPointReferences();
        protected abstract IEnumerable<Tuple<XYZ, Reference>> GetHeightPointReferences();
        protected abstract IEnumerable<Tuple<XYZ, Reference>> GetAllReferences();

        /// <summary>
        /// Fills the point references and the outermost points; a point met twice keeps its first
        /// reference.
        /// </summary>
        protected void Initialize()
        {
            Fill(_lengthPointReferences, GetLengthPointReferences());
            Fill(_heightPointReferences, GetHeightPointReferences());
            Fill(_allReferences, GetAllReferences());
            _pointEdges.Clear();
            foreach (EdgeWithTransform edge in GetEdgesWithTransform())
            {
                Curve curve = edge.Edge.AsCurve();
                if (!(curve is Line))
                {
                    continue;
                }
                XYZ start = edge.Transform.OfPoint(curve.GetEndPoint(0));
                XYZ end = edge.Transform.OfPoint(curve.GetEndPoint(1));
                AddPointEdge(start, (end - start).Normalize(), edge.Edge);
                AddPointEdge(end, (start - end).Normalize(), edge.Edge);
            }

            Left = GetFarestPoint(_lengthPointReferences.Keys, -RightDirection);
            Right = GetFarestPoint(_lengthPointReferences.Keys, RightDirection);
            Top = GetFarestPoint(_heightPointReferences.Keys, UpDirection);
            Bottom = GetFarestPoint(_heightPointReferences.Keys, -UpDirection);
        }

        public XYZ GetFarestSide(XYZ direction)
        {
            return GetFarestPoint(_allReferences.Keys, direction);
        }

        /// <summary>
        /// Reference of the edge that leaves the point in the direction, if any.
        /// </summary>
        public virtual Reference GetEdgeReference(XYZ point, XYZ direction)
        {
            if (point != null && _pointEdges.TryGetValue(point, out var edges))
            {
                foreach (var edge in edges)
                {
                    if (edge.Key.IsAlmostEqualTo(direction))
                    {
                        return edge.Value.Reference;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reference at the point; for a point that holds none, the reference of the nearest point.
        /// </summary>
        public Reference GetPointReference(XYZ point)
        {
            return GetReference(_allReferences, point);
        }

        /// <summary>
        /// Reference of the edge that leaves the point in the direction, else the point's.
        /// </summary>
        public Reference GetReference(XYZ point, XYZ direction)
        {
            return GetEdgeReference(point, direction) ?? GetPointReference(point);
        }

        public Reference GetReference(IReadOnlyDictionary<XYZ, Reference> references, XYZ point)
        {
            if (point == null)
            {
                return null;
            }
            if (references.TryGetValue(point, out var reference) && reference != null)
            {
                return reference;
            }
            return _allReferences
                .Where(r => r.Value != null)
                .OrderBy(r => r.Key.DistanceTo(point))
                .Select(r => r.Value)
                .FirstOrDefault();
        }

        private void AddPointEdge(XYZ point, XYZ direction, EdgeOrVirtualEdge edge)
        {
            if (!_pointEdges.TryGetValue(point, out var edges))
            {
                edges = new Dictionary<XYZ, EdgeOrVirtualEdge>(new PointEqualityComparer());
                _pointEdges.Add(point, edges);
            }
            if (!edges.ContainsKey(direction))
            {
                edges.Add(direction, edge);
            }
        }

        private static void Fill(Dictionary<XYZ, Reference> target, IEnumerable<Tuple<XYZ, Reference>> references)
        {
            target.Clear();
            foreach (var reference in references)
            {
                if (!target.ContainsKey(reference.Item1))
                {
                    target.Add(reference.Item1, reference.Item2);
                }
            }
        }

        private static XYZ GetFarestPoint(IEnumerable<XYZ> points, XYZ direction)
        {
            return points.OrderByDescending(p => p.DotProduct(direction)).FirstOrDefault();
        }
    }
}
