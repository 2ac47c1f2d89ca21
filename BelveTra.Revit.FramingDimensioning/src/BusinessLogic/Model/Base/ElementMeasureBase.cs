using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.ModelInterfaces;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base
{
    /// <summary>
    /// Base of everything that is measured in a view: one element or a group of them. Its extents
    /// are taken from the vertexes that the derived class gives, along the view's right (length),
    /// up (width) and view direction (height); its totals are measurements between the farthest
    /// references along right and up.
    /// </summary>
    public abstract class ElementMeasureBase : IMeasurable
    {
        protected ElementMeasureBase(XYZ viewX, XYZ viewY)
        {
            RightDirection = viewX.Normalize();
            UpDirection = viewY.Normalize();
            ConstructorInit();
        }

        public XYZ RightDirection { get; protected set; }
        public XYZ UpDirection { get; protected set; }
        public XYZ ViewDirection => RightDirection.CrossProduct(UpDirection);

        public Line LengthCurve { get; protected set; }
        public Line WidthCurve { get; protected set; }
        public Line HeightCurve { get; protected set; }
        public XYZ Center { get; protected set; }

        public ElementWithFaceMeasure Left => GetFarestSide(-RightDirection);
        public ElementWithFaceMeasure Right => GetFarestSide(RightDirection);
        public ElementWithFaceMeasure Top => GetFarestSide(UpDirection);
        public ElementWithFaceMeasure Bottom => GetFarestSide(-UpDirection);

        /// <summary>
        /// Clears the extents, so that Initialize measures them anew from all vertexes.
        /// </summary>
        protected void ConstructorInit()
        {
            LengthCurve = null;
            WidthCurve = null;
            HeightCurve = null;
            Center = null;
        }

        protected void Initialize()
        {
            var length = GetLengthVertexes().ToList();
            var width = GetWidthVertexes().ToList();
            var height = GetHeightVertexes().ToList();
            var all = length.Concat(width).Concat(height).ToList();
            if (all.Count == 0)
            {
                // Without faces (a grid, a level) only the middle of the location line, if any, is known.
                Center = GetLocationCurve()?.Evaluate(0.5, true);
                return;
            }
            Center = GetCenter(all);
            LengthCurve = GetExtent(length, RightDirection);
            WidthCurve = GetExtent(width, UpDirection);
            HeightCurve = GetExtent(height, ViewDirection);
        }

        public virtual IEnumerable<ElementMeasure> GetInnerMeasurables()
        {
            yield break;
        }

        public virtual Curve GetLocationCurve()
        {
            return LengthCurve;
        }

        public virtual ElementWithFaceMeasure GetFarestSide(XYZ direction)
        {
            return null;
        }

        public virtual XYZ GetFarestPoint(XYZ direction)
        {
            return GetAllVertexes().OrderByDescending(p => p.DotProduct(direction)).FirstOrDefault();
        }

        public virtual IEnumerable<XYZ> GetAllVertexes()
        {
            return GetAllReferences().Keys;
        }

        public virtual IReadOnlyDictionary<XYZ, Reference> GetAllReferences()
        {
            return new Dictionary<XYZ, Reference>();
        }

        public virtual Measurement GetOpeningMeasurements()
        {
            return null;
        }

        protected virtual IEnumerable<XYZ> GetHeightVertexes()
        {
            return GetAllVertexes();
        }

        protected virtual IEnumerable<XYZ> GetLengthVertexes()
        {
            return GetAllVertexes();
        }

        protected virtual IEnumerable<XYZ> GetWidthVertexes()
        {
            return GetAllVertexes();
        }

        /// <summary>
        /// True when there are points to measure.
        /// </summary>
        public bool HasMeasures => GetAllVertexes().Any();

        /// <summary>
        /// The location line moved into the plane of the view through the center; null for an
        /// element without a location line.
        /// </summary>
        public Line LocationLineProjected
        {
            get
            {
                if (!(GetLocationCurve() is Line line) || Center == null)
                {
                    return null;
                }
                XYZ p0 = ProjectOnViewPlane(line.GetEndPoint(0)), p1 = ProjectOnViewPlane(line.GetEndPoint(1));
                return p0.DistanceTo(p1) < 1e-9 ? null : Line.CreateBound(p0, p1);
            }
        }

        /// <summary>
        /// Length, width or height line that runs along the direction, in either sense; null when
        /// none does.
        /// </summary>
        public Line ParallelDimensionLineToDirection(XYZ direction)
        {
            return new[] { LengthCurve, WidthCurve, HeightCurve }
                .FirstOrDefault(l => l != null && l.Direction.CrossProduct(direction).GetLength() < 1e-6);
        }

        /// <summary>
        /// Measurement along the view's right between the references nearest to the point on each
        /// side of it.
        /// </summary>
        public Measurement GetHorizontalClosestToPoint(XYZ point)
        {
            var measurement = new Measurement(RightDirection, UpDirection);
            if (point == null)
            {
                return measurement;
            }
            double at = point.DotProduct(RightDirection);
            var references = GetAllReferences().Where(r => r.Value != null).ToList();
            var left = references.Where(r => r.Key.DotProduct(RightDirection) <= at).OrderByDescending(r => r.Key.DotProduct(RightDirection)).ToList();
            var right = references.Where(r => r.Key.DotProduct(RightDirection) >= at).OrderBy(r => r.Key.DotProduct(RightDirection)).ToList();
            if (left.Count > 0 && right.Count > 0)
            {
                measurement.Add(left[0].Key, left[0].Value);
                measurement.Add(right[0].Key, right[0].Value);
            }
            return measurement;
        }

        private XYZ ProjectOnViewPlane(XYZ point)
        {
            return point - ViewDirection * (point - Center).DotProduct(ViewDirection);
        }

        /// <summary>
        /// The other sides than Left, each element once.
        /// </summary>
        public IEnumerable<ElementWithFaceMeasure> GetSideElements()
        {
            return new[] { Right, Top, Bottom }.Where(s => s != null).Distinct();
        }

        /// <summary>
        /// Reference of the vertex that lies farthest along orderDirection.
        /// </summary>
        public Reference GetFarestReference(XYZ orderDirection, XYZ measureDirection)
        {
            return GetAllReferences()
                .Where(r => r.Value != null)
                .OrderByDescending(r => r.Key.DotProduct(orderDirection))
                .Select(r => r.Value)
                .FirstOrDefault();
        }

        /// <summary>
        /// Measurement along the view's right between the two outermost references.
        /// </summary>
        public Measurement GetHorizontalTotal(View view = null)
        {
            return GetTotal(RightDirection, UpDirection);
        }

        /// <summary>
        /// Measurement along the view's up between the two outermost references.
        /// </summary>
        public Measurement GetVerticalTotal(View view = null)
        {
            return GetTotal(UpDirection, RightDirection);
        }

        private Measurement GetTotal(XYZ orderDirection, XYZ direction)
        {
            var measurement = new Measurement(orderDirection, direction);
            var references = GetAllReferences().Where(r => r.Value != null).ToList();
            if (references.Count == 0)
            {
                return measurement;
            }
            var first = references.OrderBy(r => r.Key.DotProduct(orderDirection)).First();
            var last = references.OrderByDescending(r => r.Key.DotProduct(orderDirection)).First();
            measurement.Add(first.Key, first.Value);
            measurement.Add(last.Key, last.Value);
            return measurement;
        }

        private XYZ GetCenter(IList<XYZ> points)
        {
            double x = Mid(points, RightDirection), y = Mid(points, UpDirection), z = Mid(points, ViewDirection);
            return RightDirection * x + UpDirection * y + ViewDirection * z;
        }

        private static double Mid(IEnumerable<XYZ> points, XYZ axis)
        {
            var values = points.Select(p => p.DotProduct(axis)).ToList();
            return (values.Min() + values.Max()) / 2;
        }

        /// <summary>
        /// Line through the center along the axis, as long as the points reach along it; null when
        /// they have no extent there.
        /// </summary>
        private Line GetExtent(IList<XYZ> points, XYZ axis)
        {
            if (points.Count == 0)
            {
                return null;
            }
            var values = points.Select(p => p.DotProduct(axis)).ToList();
            double half = (values.Max() - values.Min()) / 2;
            if (half < 1e-9)
            {
                return null;
            }
            return Line.CreateBound(Center - axis * half, Center + axis * half);
        }
    }
}
