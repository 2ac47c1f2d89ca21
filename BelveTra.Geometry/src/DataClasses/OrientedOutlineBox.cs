/*
 * Builds an axis-aligned Outline around a set of points after moving them into a frame set by two
 * direction vectors, so boxes can be tested for overlap in that frame. The outline is computed on
 * first read and cached, and the overlap tests read it on both boxes. A box made from an existing
 * Outline skips this computation and has no points or directions.
 */
using Autodesk.Revit.DB;
using BelveTra.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.Geometry.DataClasses
{
    public class OrientedOutlineBox
    {
        private readonly XYZ _leftToRight;
        private readonly XYZ _bottomToTop;
        /// <summary>
        /// Cache for Outline; once it is filled it is not recomputed, so later changes to Points
        /// are not reflected.
        /// </summary>
        private Outline _outline;

        public List<XYZ> Points { get; set; }
        public Transform T { get; set; }

        public Outline Outline
        {
            get
            {
                if (_outline == null)
                {
                    // The frame comes from TransformUtils.GetTransformToXYPlane, built from the
                    // two stored directions.
                    var t = GetTransform();
                    var transformedPoints = GetTransformedPoints(t);
                    _outline = new Outline(PointUtils.GetXYZMinFromMany(transformedPoints), PointUtils.GetXYZMaxFromMany(transformedPoints));
                }

                return _outline;
            }
        }

        public OrientedOutlineBox(List<XYZ> points, XYZ leftToRight, XYZ bottomToTop)
        {
            _bottomToTop = bottomToTop;
            _leftToRight = leftToRight;
            Points = points;
        }

        public OrientedOutlineBox(Outline outline)
        {
            this._outline = outline;
        }

        public Transform GetTransform()
        {
            return TransformUtils.GetTransformToXYPlane(_leftToRight, _bottomToTop, null);
        }

        public List<XYZ> GetTransformedPoints(Transform t)
        {
            return Points.Select(t.OfPoint).ToList();
        }

        /// <summary>
        /// Delegates to Outline.Intersects with a small negative tolerance; a null other box or a
        /// null other outline gives false.
        /// </summary>
        public bool IsIntersecting(OrientedOutlineBox other)
        {
            if(other?.Outline != null)
            {
                return Outline.Intersects(other.Outline, -0.00001);
            }
            return false;
        }

        /// <summary>
        /// Two ranges overlap when an end of either one lies inside the other, as judged by
        /// DoubleUtilities.IsBetween. Y ranges 0..2 and 1..5 match on the other range's minimum 1;
        /// the last two checks catch the case where the other range fully contains this one.
        /// </summary>
        public bool IsOverlappingInY(OrientedOutlineBox other)
        {
            if(Outline != null && other?.Outline != null)
            {
                return DoubleUtilities.IsBetween(other.Outline.MinimumPoint.Y, Outline.MinimumPoint.Y, Outline.MaximumPoint.Y) ||
                    DoubleUtilities.IsBetween(other.Outline.MaximumPoint.Y, Outline.MinimumPoint.Y, Outline.MaximumPoint.Y) ||
                    DoubleUtilities.IsBetween(Outline.MinimumPoint.Y, other.Outline.MinimumPoint.Y, other.Outline.MaximumPoint.Y) ||
                    DoubleUtilities.IsBetween(Outline.MaximumPoint.Y, other.Outline.MinimumPoint.Y, other.Outline.MaximumPoint.Y);
            }
            return false;
        }

        /// <summary>
        /// The same four end-inside-range checks as IsOverlappingInY, applied to X.
        /// </summary>
        public bool IsOverlappingInX(OrientedOutlineBox other)
        {
            if (Outline != null && other?.Outline != null)
            {
                return DoubleUtilities.IsBetween(other.Outline.MinimumPoint.X, Outline.MinimumPoint.X, Outline.MaximumPoint.X) ||
                    DoubleUtilities.IsBetween(other.Outline.MaximumPoint.X, Outline.MinimumPoint.X, Outline.MaximumPoint.X) ||
                    DoubleUtilities.IsBetween(Outline.MinimumPoint.X, other.Outline.MinimumPoint.X, other.Outline.MaximumPoint.X) ||
                    DoubleUtilities.IsBetween(Outline.MaximumPoint.X, other.Outline.MinimumPoint.X, other.Outline.MaximumPoint.X);
            }
            return false;
        }
    }
}
