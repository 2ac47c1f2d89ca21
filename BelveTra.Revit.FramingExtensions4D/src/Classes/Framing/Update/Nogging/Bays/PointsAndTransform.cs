using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BelveTra.GeometryAnalyzer.ValueObjects;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Framing.Update.Nogging.Bays
{
    /// <summary>
    /// The corner points of a member's box and the member's own coordinate system (origin at the
    /// start of its location line, axes along the line, its facing and the frame normal).
    /// </summary>
    public class PointsAndTransform
    {
        private readonly List<XYZ> _points;

        /// <summary>
        /// Local to model coordinates.
        /// </summary>
        public Transform T { get; }

        public PointsAndTransform(List<XYZ> points, Curve curve, FrameVectorBase fv)
        {
            _points = points;
            T = Transform.Identity;
            T.Origin = curve.GetEndPoint(0);
            T.BasisX = fv.LeftToRight.Normalize();
            T.BasisY = fv.BottomToTop.Normalize();
            T.BasisZ = fv.Normal.Normalize();
        }

        /// <summary>
        /// The points in the coordinates of t (t maps those coordinates to the model).
        /// </summary>
        public List<XYZ> GetTransformedPoints(Transform t)
        {
            var inverse = t.Inverse;
            return _points.Select(x => inverse.OfPoint(x)).ToList();
        }

        /// <summary>
        /// Whether the boxes of the two point sets overlap, measured in this box's coordinates;
        /// distance is the gap between them (0 when they overlap).
        /// </summary>
        public bool IsIntersecting(PointsAndTransform other, out double distance)
        {
            var mine = GetTransformedPoints(T);
            var others = other.GetTransformedPoints(T);
            double Gap(Func<XYZ, double> axis)
            {
                double gap1 = others.Min(axis) - mine.Max(axis), gap2 = mine.Min(axis) - others.Max(axis);
                return Math.Max(Math.Max(gap1, gap2), 0);
            }
            double gx = Gap(p => p.X), gy = Gap(p => p.Y), gz = Gap(p => p.Z);
            distance = Math.Sqrt(gx * gx + gy * gy + gz * gz);
            return distance <= 0;
        }
    }
}
