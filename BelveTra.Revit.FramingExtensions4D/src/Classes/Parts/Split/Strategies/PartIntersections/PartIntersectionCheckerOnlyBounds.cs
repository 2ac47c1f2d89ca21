/*
 * Builds a rectangular box around a part's profile in its view frame when the object is
 * constructed, then tests lines and curves against that box. Init takes the profile's end points
 * and finds the extreme left, right, bottom and top points along the frame's LeftToRight and
 * BottomToTop vectors. It turns each pair of extremes into two bounding planes. The queries
 * compare only against these four planes and never against the profile curves, so a
 * non-rectangular outline is handled as if it were its bounding box.
 */
using BelveTra.ElementUtils.GeometryUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using BelveTra.GeometryAnalyzer.Analyzers;
using BelveTra.WorkshopDrawings.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingExtensions4D.Classes.Parts.Split.Strategies.PartIntersections
{
    public class PartIntersectionCheckerOnlyBounds : IIntersectionCheck
    {
        private readonly Part _part;
        private readonly GeometryAnalyzer.ValueObjects.FrameVectorBase _fv;

        /// <summary>
        /// Planes built from LeftToRight through the leftmost and rightmost profile points; with
        /// the height planes they form the box that every query uses.
        /// </summary>
        private TwoBoundingPlanes _bpPartWidth;
        private TwoBoundingPlanes _bpPartHeight;
        private List<Curve> _partProfile;

        public PartIntersectionCheckerOnlyBounds(Part part, GeometryAnalyzer.ValueObjects.FrameVectorBase fv)
        {
            this._part = part;
            this._fv = fv;

            Init();
        }

        private void Init()
        {
            XYZ left = null;
            XYZ right = null;
            XYZ bottom = null;
            XYZ top = null;

            _partProfile = PartAnalyzer.GetPartProfile(_part, _fv);
            List<XYZ> points = _partProfile.GetEndPoints(true);

            MostDistantPointsInView mp = ElementGeometryBoundaryUtils.GetMostDistantPoints(points, _fv.LeftToRight, _fv.BottomToTop);

            left = mp.Left;
            right = mp.Right;
            bottom = mp.Bottom;
            top = mp.Top;

            _bpPartWidth = new TwoBoundingPlanes
            {
                Plane1 = PlaneUtils.NewPlane(_fv.LeftToRight, left),
                Plane2 = PlaneUtils.NewPlane(_fv.LeftToRight, right),
                Plane1IsBottomOfOriginal = true,
                Plane2IsTopOfOriginal = true
            };

            _bpPartHeight = new TwoBoundingPlanes
            {
                Plane1 = PlaneUtils.NewPlane(_fv.BottomToTop, bottom),
                Plane2 = PlaneUtils.NewPlane(_fv.BottomToTop, top),
                Plane1IsBottomOfOriginal = true,
                Plane2IsTopOfOriginal = true
            };
        }

        /// <summary>
        /// A line counts if it meets the width planes and its middle point lies between the height
        /// planes, or if it meets the height planes and its middle point lies between the width
        /// planes. For example, a line crossing the left plane with its middle point above the top
        /// plane fails the first test and can pass only through the second.
        /// </summary>
        public bool Intersects(Line line)
        {
            bool widthCheck = _bpPartWidth.IsLineIntersectingBoundsOrIsEqualToBounds(line);
            bool heightCheck = _bpPartHeight.IsLineIntersectingBoundsOrIsEqualToBounds(line);

            if(widthCheck)
            {
                widthCheck = _bpPartHeight.IsPointBetweenBounds(line.GetMiddlePointOfCurve(), true);
            }

            if(heightCheck)
            {
                heightCheck = _bpPartWidth.IsPointBetweenBounds(line.GetMiddlePointOfCurve(), true);
            }

            return widthCheck | heightCheck;
        }

        private bool IsLyingOnAnyOfPlanes(Line line)
        {
            return _bpPartHeight.IsLyingOnAnyOfPlanes(line) || _bpPartWidth.IsLyingOnAnyOfPlanes(line);
        }

        /// <summary>
        /// Both end points must lie between the bottom and top planes, and both must lie between
        /// the left and right planes.
        /// </summary>
        public bool IsTotalyInsideBounds(Curve line)
        {
            bool widthCheck = _bpPartHeight.IsPointBetweenBounds(line.GetEndPoint(0), true) && _bpPartHeight.IsPointBetweenBounds(line.GetEndPoint(1), true);
            bool heightCheck = _bpPartWidth.IsPointBetweenBounds(line.GetEndPoint(0), true) && _bpPartWidth.IsPointBetweenBounds(line.GetEndPoint(1), true);

            return widthCheck & heightCheck;
        }

        /// <summary>
        /// Each pair of planes needs only one end point between it, and not necessarily the same
        /// one: end point 0 inside only the height range and end point 1 inside only the width
        /// range still returns true.
        /// </summary>
        public bool IsPartlyInsideBounds(Curve line)
        {
            bool widthCheck = _bpPartHeight.IsPointBetweenBounds(line.GetEndPoint(0), true) || _bpPartHeight.IsPointBetweenBounds(line.GetEndPoint(1), true);
            bool heightCheck = _bpPartWidth.IsPointBetweenBounds(line.GetEndPoint(0), true) || _bpPartWidth.IsPointBetweenBounds(line.GetEndPoint(1), true);

            return widthCheck & heightCheck;
        }
    }
}
