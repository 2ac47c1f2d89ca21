/*
 * Picks the levels to dimension against for a main element. All levels of the element's document
 * are measured purely in Z from its center. Those within the searching distance and strictly ahead
 * in each searched vertical direction compete, and the closest one wins. The settings then keep
 * the overall closest winner or all of them.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.ElementUtils;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearLevelsProvider
    {
        private readonly View _view;
        private readonly NearestElementMeasurementDetails _settings;
        private readonly bool _isVertical;

        public NearLevelsProvider(NearestElementMeasurementDetails settings, View view, bool isVertical)
        {
            _settings = settings;
            _view = view;
            _isVertical = isVertical;

        }

        public List<Level> GetLevels(ElementWithFaceMeasure mainElement)
        {
            List<Level> levelsToMeasureIn = new List<Level>();
            var allLevels = mainElement.Element.Instance.Document.GetAllLevels();
            List<DistanceAndItem<Level>> distancesAndLevelsMeasurements = new List<DistanceAndItem<Level>>();
            foreach (XYZ dir in this.GetDirectionToMeasureIn())
            {
                // Levels are considered only when the chosen view axis is vertical; with a
                // horizontal right or up direction nothing is found and the result is empty.
                if (dir.IsVectorsEqualAnySide(XYZ.BasisZ))
                {
                    var tempMeasures = new List<DistanceAndItem<Level>>();
                    foreach (var levelMeasure in allLevels)
                    {
                        // A level at elevation 12 over a center at Z 9 gives 3 upward. In the
                        // downward direction the sign flips: a level at 5 gives 4, while the one
                        // at 12 gives -3 and is dropped by the positive filter.
                        double distance = levelMeasure.Elevation - mainElement.Center.Z;
                        if (dir.IsVectorsEqual(XYZ.BasisZ.Negate()))
                        {
                            distance = -distance;
                        }

                        if (DoubleUtilities.IsLessOrEqual(distance, this._settings.SearchingDistance))
                        {
                            tempMeasures.Add(new DistanceAndItem<Level>(distance, levelMeasure));
                        }
                    }

                    var measure = tempMeasures.Where(x => x.Distance > 0).OrderBy(x => x.Distance)
                        .FirstOrDefault();
                    if (measure != null)
                    {
                        distancesAndLevelsMeasurements.Add(measure);
                    }
                }
            }

            // As with grids, OnNearestSide keeps only the closer of the upward and downward
            // winners.
            if(this._settings.SearchForForNearestSide == SearchForNearestDirection.OnNearestSide)
            {
                var closestMeasure = distancesAndLevelsMeasurements.OrderBy(x => x.Distance).FirstOrDefault();
                if (closestMeasure != null)
                {
                    levelsToMeasureIn.Add(closestMeasure.Measure);
                }
            }
            else
            {
                levelsToMeasureIn = distancesAndLevelsMeasurements.Select(x => x.Measure).ToList();
            }
            
            return levelsToMeasureIn;
        }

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
