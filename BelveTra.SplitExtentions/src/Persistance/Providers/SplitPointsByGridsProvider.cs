/*
 * Finds where an element's profile curve crosses each grid plane, drops duplicate points and
 * returns them ordered along the curve. Grids given as Grid objects are converted to grid planes
 * once, in the constructor.
 */
using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.GridUtils;
using BelveTra.Geometry;
using BelveTra.SplitExtentions.Models;
using BelveTra.Utilities;
using Autodesk.Revit.DB;
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;

namespace BelveTra.SplitExtentions.Persistance.Providers
{
    public class SplitPointsByGridsProvider
    {
        List<GridPlane> _grids;

        public SplitPointsByGridsProvider(List<Grid> grids)
        {
            this._grids = GridPlane.GetGridPlanes(grids);   
        }
        public SplitPointsByGridsProvider(List<GridPlane> grids)
        {
            this._grids = grids;
        }

        /// <summary>
        /// Each grid plane that intersects the profile curve contributes one point. An exception
        /// stops the loop, keeping the points found so far. Distinct points are then sorted: on an
        /// arc by distance along it from endpoint 0, otherwise along the curve's vector. No
        /// intersections give an empty list.
        /// </summary>
        public List<XYZ> Provide(ElementInfo elementInfo)
        {
            List<XYZ> panelSplittingPoints = new List<XYZ>();

            try
            {
                foreach (var grid in this._grids)
                {
                    XYZ point = IntersectionUtils.CurvePlaneIntersection(elementInfo.ProfileCurve, grid.GridsPlane, false);

                    if (point != null)
                        panelSplittingPoints.Add(point);
                }
            }
            catch { }

            if (!CollectionUtils.IsNullOrEmptyIList(panelSplittingPoints))
            {
                panelSplittingPoints = PointUtils.GetDistinctPoints(panelSplittingPoints);

                if (!CollectionUtils.IsNullOrEmptyIList(panelSplittingPoints))
                {
                    if (elementInfo.ProfileCurve is Arc)
                    {
                        var sp = CurveUtils.GetEndPoint(elementInfo.ProfileCurve, 0);
                        panelSplittingPoints = panelSplittingPoints.OrderBy(x => CurveUtils.GetDistanceOnArc(elementInfo.ProfileCurve as Arc, sp, x)).ToList();
                    }
                    else
                        panelSplittingPoints = panelSplittingPoints.SortPointsInDirection(elementInfo.ProfileCurve.GetVectorOfCurve());
                }
            }

            return panelSplittingPoints;
        }
    }
}
