/*
 * Turns Revit grids into vertical planes and orders or filters GridPlane wrappers by their
 * position against a line, a point or an element's extent. A grid plane contains the grid curve's
 * direction and the Z axis and passes through the curve's start point. Every method catches all
 * exceptions and returns null, an empty list, or the list built up to the failure.
 */
using Autodesk.Revit.DB;

using BelveTra.Geometry;
using BelveTra.ElementUtils.GeometryUtils;

using System.Collections.Generic;
using System.Linq;

namespace BelveTra.ElementUtils.GridUtils
{
    public static class GridUtilities
    {
        /// <summary>
        /// Builds the plane from the grid curve's direction and the Z axis through the curve's
        /// start point; returns null if the direction cannot be read.
        /// </summary>
        public static Plane GetGridPlane(Grid grid)
        {
            Plane plane = null;

            try
            {
                var GridCurveNormal = XYZ.BasisZ;
                var GridTangent = GetGridCurveDirection(grid);
                if (GridTangent != null)
                {
                    plane = PlaneUtils.NewPlane(GridTangent, GridCurveNormal, CurveUtils.GetEndPoint(CurveUtils.GetGridCurve(grid), 0));
                }
            }
            catch { }

            return plane;
        }

        /// <summary>
        /// Same construction as the Grid overload, taken directly from a curve.
        /// </summary>
        public static Plane GetGridPlane(Curve gridCurve)
        {
            Plane plane = null;

            try
            {
                var GridCurveNormal = XYZ.BasisZ;
                XYZ GridTangent = VectorUtils.GetVectorOfCurve(gridCurve);
                if (GridTangent != null)
                {
                    plane = PlaneUtils.NewPlane(GridTangent, GridCurveNormal, CurveUtils.GetEndPoint(gridCurve, 0));
                }
            }
            catch { }

            return plane;
        }

        public static XYZ GetGridCurveDirection(Grid grid)
        {
            XYZ vec = null;
            try
            {
                vec = VectorUtils.GetVectorOfCurve(CurveUtils.GetGridCurve(grid));
            }
            catch { }
            return vec;
        }

        /// <summary>
        /// Intersects each grid plane with sortLine, drops planes it does not meet, and orders the
        /// rest by distance from the point at parameter 0 of the line. For example, meeting points
        /// 3.0 and 1.0 from that point put the second grid first; the distance carries no sign, so
        /// grids on either side of the start are interleaved.
        /// </summary>
        public static List<GridPlane> SortGridsByVector(List<GridPlane> gridPlanes, Line sortLine)
        {
            var result = new List<GridPlane>();

            try
            {
                XYZ commonPoint = sortLine.Evaluate(0, false);
                result = (from gridPlane in gridPlanes
                          select new { gridPlane, intersection = IntersectionUtils.LinePlaneIntersection(gridPlane.GridsPlane, sortLine) }
                into b
                          where b.intersection != null
                          select new { b, distance = commonPoint.DistanceTo(b.intersection) }
                into b
                          orderby b.distance
                          select b.b.gridPlane).ToList();
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Orders by the distance from commonPoint to its projection on each plane, which is its
        /// perpendicular distance to that grid plane.
        /// </summary>
        public static List<GridPlane> SortGridsByVector(List<GridPlane> gridPlanes, XYZ commonPoint)
        {
            var result = new List<GridPlane>();

            try
            {
                result = (from gridPlane in gridPlanes
                          select new { gridPlane, intersection = ProjectionUtils.PointProjectionOnPlane(gridPlane.GridsPlane, commonPoint) }
                into b
                          where b.intersection != null
                          select new { b, distance = commonPoint.DistanceTo(b.intersection) }
                into b
                          orderby b.distance
                          select b.b.gridPlane).ToList();
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Spans the element's outermost points with a left-to-right line and a bottom-to-top line
        /// and keeps each grid whose curve meets either line on the XY plane at the origin.
        /// </summary>
        public static List<GridPlane> GetIntersectingGridPlanes(Element directFrameHost, List<GridPlane> gridPlanes)
        {
            var result = new List<GridPlane>();

            try
            {
                if (gridPlanes.Any())
                {
                    List<XYZ> points = ElementGeometryBoundaryUtils.GetAllPointsInGeometry(directFrameHost);
                    var extremePoints = ElementGeometryBoundaryUtils.GetMostDistantPoints(points, XYZ.BasisX, XYZ.BasisY);
                    Plane plane0 = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);

                    foreach (var item in gridPlanes)
                    {
                        if (extremePoints.Left != null && extremePoints.Right != null)
                        {
                            var line = LineUtils.NewLineBound(extremePoints.Left, extremePoints.Right);
                            if (IntersectionUtils.IsCurvesIntersectingInAnyWayOnPlane(line, item.GridCurve, plane0))
                            {
                                result.Add(item);
                            }
                        }
                        if (extremePoints.Top != null && extremePoints.Bottom != null)
                        {
                            var line = LineUtils.NewLineBound(extremePoints.Bottom, extremePoints.Top);
                            // Each line is tested on its own, so a grid that crosses both lines is
                            // added twice.
                            if (IntersectionUtils.IsCurvesIntersectingInAnyWayOnPlane(line, item.GridCurve, plane0))
                            {
                                result.Add(item);
                            }
                        }
                    }
                }
            }
            catch { }

            return result;
        }
        /// <summary>
        /// Wraps every Grid in the element's document; nothing here filters by distance to the
        /// element.
        /// </summary>
        public static List<GridPlane> CollectGridPlanesInElementDocument(Element element)
        {
            var result = new List<GridPlane>();
            try
            {
                // A null element gives an empty list.
                if (element != null)
                {

                    foreach (var grid in CollectorUtils.GetElements<Grid>(element.Document))
                    {
                        if (grid != null)
                        {
                            result.Add(new GridPlane(grid));
                        }
                    }
                }
            }
            catch { }

            return result;
        }


    }
}
