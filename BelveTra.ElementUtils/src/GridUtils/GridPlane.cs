/*
 * Wraps a plane that acts as a grid line, built from a Revit grid, a reference plane, a curve or a
 * bare point. Each constructor fills only what its source supplies, so the other properties keep
 * their defaults of null or false. OffsetPlane and ChangePlaneNormal derive new instances through
 * the point constructor and copy over the curve, grid, GridElement and both flags. GetOutline
 * turns the curve's end points into a tall box. GetGridPlanes builds one instance per grid.
 */
using System.Collections.Generic;
using BelveTra.Geometry;
using BelveTra.Geometry.Extensions;
using Autodesk.Revit.DB;

namespace BelveTra.ElementUtils.GridUtils
{
    public class GridPlane
    {
        public bool IsWallEndPlane { get; set; }
        public Curve GridCurve { get; set; }
        public Grid Grid { get; set; }
        public ReferencePlane RefPlane { get; set; }
        public Plane GridsPlane { get; set; }
        public XYZ GridPoint { get; set; }
        public bool IsInOpeningBounds { get; set; }

        /// <summary>
        /// Sets the grid, its plane and its curve; GridPoint stays null.
        /// </summary>
        public GridPlane(Grid grid)
        {
            Grid = grid;
            GridsPlane = GridUtilities.GetGridPlane(grid);
            GridCurve = CurveUtils.GetGridCurve(grid);
        }

        /// <summary>
        /// Only RefPlane and GridsPlane are set, so GridCurve and GridPoint stay null.
        /// </summary>
        public GridPlane(ReferencePlane refPlane)
        {
            RefPlane = refPlane;
            GridsPlane = refPlane.GetPlane();
        }

        /// <summary>
        /// IsWallEndPlane defaults to true for curves passed without a flag.
        /// </summary>
        public GridPlane(Curve gridCurve, bool isWallEndPlane = true)
        {
            IsWallEndPlane = isWallEndPlane;
            GridsPlane = GridUtilities.GetGridPlane(gridCurve);
            GridCurve = gridCurve;
        }

        /// <summary>
        /// Only GridPoint is set, so GridsPlane and GridCurve stay null until the caller assigns
        /// them, as OffsetPlane and ChangePlaneNormal do.
        /// </summary>
        public GridPlane(XYZ gridPoint)
        {
            GridPoint = gridPoint;
        }

        /// <summary>
        /// A null list gives an empty list; if building a plane throws, the exception is swallowed
        /// and the planes built so far are returned.
        /// </summary>
        public static List<GridPlane> GetGridPlanes(List<Grid> grids)
        {
            List<GridPlane> result = new List<GridPlane>();
            try
            {
                if (grids != null)
                {
                    foreach (Grid g in grids)
                    {
                        result.Add(new GridPlane(g));
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        public Outline GetOutline()
        {
            // The two curve end points are pushed 10000 units apart vertically, the first down and
            // the second up, so the box covers the curve's plan extent across almost any height.
            XYZ p1 = CurveUtils.GetEndPoint(GridCurve, 0);
            XYZ p2 = CurveUtils.GetEndPoint(GridCurve, 1);
            p1 += XYZ.BasisZ.Negate() * 10000;
            p2 += XYZ.BasisZ * 10000;
            return new Outline(PointUtils.GetXYZMin(p1, p2), PointUtils.GetXYZMax(p1, p2));
        }


        public object GridElement { get; set; }

        /// <summary>
        /// Moves GridPoint along dir by dist and puts a new plane there with this plane's normal,
        /// while the curve is offset separately by Curve.CreateOffset using normal as the reference
        /// vector. If any step throws, null is returned rather than a partial copy.
        /// </summary>
        public GridPlane OffsetPlane(XYZ dir, XYZ normal, double dist)
        {
            GridPlane gpOffs = null;

            try
            {
                // For example, GridPoint (1,2,0), dir (1,0,0) and dist 3 give (4,2,0).
                var resGridPoint = GridPoint + (dir * dist);
                var resGridPlane = resGridPoint.NewPlane(GridsPlane.Normal);
                // A null GridCurve yields a null curve on the copy instead of an exception.
                var gridCurve = GridCurve?.CreateOffset(dist, normal);

                gpOffs = new GridPlane(resGridPoint);
                gpOffs.GridsPlane = resGridPlane;
                gpOffs.GridCurve = gridCurve;
                gpOffs.GridElement = GridElement;
                gpOffs.IsInOpeningBounds = IsInOpeningBounds;
                gpOffs.IsWallEndPlane = IsWallEndPlane;
                gpOffs.Grid = Grid;
            }
            catch
            {
            }

            return gpOffs;
        }

        /// <summary>
        /// The new plane's origin is GridsPlane.Origin, not GridPoint; the curve is the same
        /// object, not offset. There is no try block here, so a null GridsPlane throws to the
        /// caller.
        /// </summary>
        public GridPlane ChangePlaneNormal(XYZ normal)
        {
            GridPlane gpChanged = new GridPlane(GridPoint);
            gpChanged.GridsPlane = GridsPlane.Origin.NewPlane(normal);
            gpChanged.GridCurve = GridCurve;
            gpChanged.GridElement = GridElement;
            gpChanged.IsInOpeningBounds = IsInOpeningBounds;
            gpChanged.IsWallEndPlane = IsWallEndPlane;
            gpChanged.Grid = Grid;

            return gpChanged;
        }
    }
}
