/*
 * Picks the grids to dimension against for a main element. Grid lines from the element's document
 * are searched in one or both senses of the view axis. Only grids crossing that axis are
 * considered: each gets the signed distance from the element's center to its midpoint, and those
 * within the searching distance are kept. The closest one strictly ahead wins per direction, and
 * the settings then keep either the overall closest or every winner.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils.GridUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearGridsProvider
    {
        private readonly View _view;
        private readonly NearestElementMeasurementDetails _settings;
        private readonly bool _isVertical;

        public NearGridsProvider(NearestElementMeasurementDetails settings, View view, bool isVertical)
        {
            _settings = settings;
            _view = view;
            _isVertical = isVertical;
        }

        public List<Grid> GetGrids(ElementWithFaceMeasure mainElement)
        {
            List<Grid> gridsToMeasureIn = new List<Grid>();
            var lines = GridUtilities.CollectGridPlanesInElementDocument(mainElement.Element.Instance);
            List<DistanceAndGrid> distanceAndElements = new List<DistanceAndGrid>();
            foreach (XYZ dir in this.GetDirectionToMeasureIn())
            {
                var tempMeasures = new List<DistanceAndGrid>();
                foreach (var gridPlane in lines)
                {
                    var curve = gridPlane.Grid.Curve as Line;
                    if (curve == null)
                    {
                        continue;
                    }

                    // Only grids perpendicular to the search axis qualify. With search direction
                    // (1,0,0), a grid along (0,1,0) gives the cross product (1,0,0) and is kept,
                    // while one along (1,0,0) gives (0,-1,0) and is skipped.
                    XYZ crossProd = curve.Direction.CrossProduct(XYZ.BasisZ);
                    if (!crossProd.IsVectorsEqualAnySide(dir))
                    {
                        continue;
                    }

                    double distance = mainElement.Center.GetDistanceInVerctorWithSign(curve.GetMiddlePointOfCurve(), dir);
                    // Negative distances pass this check; the Distance > 0 filter below removes
                    // them, keeping the closest grid strictly ahead.
                    if (DoubleUtilities.IsLessOrEqual(distance, this._settings.SearchingDistance))
                    {
                        tempMeasures.Add(new DistanceAndGrid(distance, gridPlane));
                    }
                }

                var measure = tempMeasures.Where(x => x.Distance > 0).OrderBy(x => x.Distance)
                    .FirstOrDefault();
                if (measure != null)
                {
                    distanceAndElements.Add(measure);
                }
            }

            // OnNearestSide returns at most one grid; other settings return at most one per
            // searched direction.
            if (this._settings.SearchForForNearestSide == SearchForNearestDirection.OnNearestSide)
            {
                var closestMeasure = distanceAndElements.OrderBy(x => x.Distance).FirstOrDefault();
                if (closestMeasure != null)
                {
                    gridsToMeasureIn.Add(closestMeasure.Measure.Grid);
                }
            }
            else
            {
                gridsToMeasureIn = distanceAndElements.Select(x => x.Measure.Grid).ToList();
            }

            return gridsToMeasureIn;
        }

        /// <summary>
        /// Builds the same negated-then-positive axis list as NearElementFiltering, without side
        /// labels.
        /// </summary>
        private List<XYZ> GetDirectionToMeasureIn()
        {
            var outDir = new List<XYZ>();
            var dir = this._view.RightDirection;
            if (this._isVertical)
            {
                dir = this._view.UpDirection;
            }

            switch (this._settings.SearchForForNearestSide)
            {
                case SearchForNearestDirection.OnNearestSide:
                case SearchForNearestDirection.OnBothSides:
                    outDir.Add(dir.Negate());
                    outDir.Add(dir);
                    break;
                case SearchForNearestDirection.OnLeftSide:
                    outDir.Add(dir.Negate());
                    break;
                case SearchForNearestDirection.OnRightSide:
                    outDir.Add(dir);
                    break;
            }

            return outDir;
        }
    }
}
