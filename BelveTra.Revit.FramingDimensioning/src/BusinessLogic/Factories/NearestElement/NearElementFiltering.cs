/*
 * Finds, for each search direction, the closest candidate element strictly ahead of the main
 * element's center, and labels it with the side it should be measured on. The search axis is the
 * view's right direction, or its up direction when vertical, and is taken in one or both senses
 * depending on the settings. Levels are measured by elevation, grids by the signed distance to
 * their line's midpoint, and other elements by the signed distance to their center or to the
 * endpoints of a curve chosen for that direction. The per-direction winners are then reduced to
 * the single closest one or returned together.
 */
using System.Collections.Generic;
using System.Linq;
using BelveTra.Geometry;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule;
using BelveTra.Utilities;
using Autodesk.Revit.DB;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Factories.NearestElement
{
    public class NearElementFiltering
    {
        private readonly View _view;
        private readonly NearestElementMeasurementDetails _settings;
        /// <summary>
        /// Switches the search axis from the view's right direction to its up direction; the grid
        /// and level providers take the same flag so their searches line up.
        /// </summary>
        private readonly bool _isVertical;

        public NearElementFiltering(View view, NearestElementMeasurementDetails settings, bool isVertical)
        {
            _isVertical = isVertical;
            _view = view;
            _settings = settings;
        }

        /// <summary>
        /// Every distance is taken from mainElement.Center. The result is empty when no candidate
        /// lies strictly ahead in any searched direction.
        /// </summary>
        public List<MeasureAndSide> FilterBySettings(List<ElementWithFaceMeasure> measures,
            ElementWithFaceMeasure mainElement)
        {
            List<MeasureAndSide> measuresToMeasureWith = new List<MeasureAndSide>();
            List<DistanceAndMeasure> distanceAndElements = new List<DistanceAndMeasure>();

            foreach (var nearestSearchDir in this.GetDirectionToMeasureIn())
            {
                DistanceAndMeasure measure = measures.Select(near =>
                    {
                        // Levels use elevation alone: elevation 10 with a center at Z 4 gives 6
                        // upward, while a -Z search flips it to -6, which the Distance > 0 filter
                        // drops.
                        if (near.Element.Instance is Level)
                        {
                            double distance = ((Level)near.Element.Instance).Elevation - mainElement.Center.Z;
                            if (nearestSearchDir.Direction.IsVectorsEqual(XYZ.BasisZ.Negate()))
                            {
                                distance = -distance;
                            }

                            return new DistanceAndMeasure(distance, near, nearestSearchDir.SimpleSide);
                        }
                        else if (near.Element.Instance is Grid grid)
                        {
                            // Linked grids are moved into model coordinates first so the midpoint
                            // distance is in the host's space. A curve that is not a Line, or a
                            // transform result of null, returns null, which the filter below
                            // removes.
                            var curve = grid.Curve as Line;
                            if (near.Element.LinkedInstance != null)
                            {
                                curve = near.Element.LinkedInstance.TransformLineToModel(curve);
                            }

                            if (curve == null)
                            {
                                return null;
                            }

                            return new DistanceAndMeasure(
                                mainElement.Center.GetDistanceInVerctorWithSign(curve.GetMiddlePointOfCurve(),
                                    nearestSearchDir.Direction),
                                near, nearestSearchDir.SimpleSide);
                        }
                        else
                        {
                            // By default the signed distance to the element's center is used; the
                            // picked curve changes this only when its endpoints fall on opposite
                            // sides of the main center.
                            var curveToMeasureFrom = near.PickCurveByDirection(nearestSearchDir.Direction);
                            double distanceToCenter = mainElement.Center.GetDistanceInVerctorWithSign(near.Center,
                                nearestSearchDir.Direction);
                            if (curveToMeasureFrom != null)
                            {
                                double distance1 = mainElement.Center.GetDistanceInVerctorWithSign(
                                    curveToMeasureFrom.GetEndPoint(0), nearestSearchDir.Direction);
                                double distance2 = mainElement.Center.GetDistanceInVerctorWithSign(
                                    curveToMeasureFrom.GetEndPoint(1), nearestSearchDir.Direction);
                                bool isPositive1 = !DoubleUtilities.IsNegative(distance1);
                                bool isPositive2 = !DoubleUtilities.IsNegative(distance2);
                                // Endpoint distances of, say, -2 and 3 mean the element reaches
                                // across the main center. The value then comes from
                                // GetMinOnlyPossitive, with the center distance included under
                                // ClosestFromOutline, and the side is inverted from the search
                                // side.
                                if (isPositive1 != isPositive2)
                                {
                                    if (this._settings.MeasureNearestSide == SearchForNearestSide.ClosestFromOutline)
                                    {
                                        return new DistanceAndMeasure(
                                            DoubleUtilities.GetMinOnlyPossitive(distanceToCenter, distance1, distance2), near,
                                            nearestSearchDir.GetInversed());
                                    }

                                    return new DistanceAndMeasure(
                                        DoubleUtilities.GetMinOnlyPossitive(distance1, distance2), near,
                                        nearestSearchDir.GetInversed());
                                }
                            }

                            return new DistanceAndMeasure(distanceToCenter, near, nearestSearchDir.SimpleSide);
                        }
                    }).Where(x => x != null && x.Distance > 0).OrderBy(x => x.Distance)
                    .FirstOrDefault();
                if (measure != null)
                {
                    distanceAndElements.Add(measure);
                }
            }

            distanceAndElements.RemoveAll(x => x == null);


            // OnNearestSide keeps only the closer of the two per-direction winners; other settings
            // return one entry for each direction that found something.
            if (this._settings.SearchForForNearestSide == SearchForNearestDirection.OnNearestSide)
            {
                var closestMeasure = distanceAndElements.OrderBy(x => x.Distance).FirstOrDefault();
                if (closestMeasure != null)
                {
                    measuresToMeasureWith.Add(new MeasureAndSide(closestMeasure.Measure, closestMeasure.SimpleSide));
                }
            }
            else
            {
                measuresToMeasureWith = distanceAndElements.Select(x => new MeasureAndSide(x.Measure, x.SimpleSide))
                    .ToList();
            }

            return measuresToMeasureWith;
        }


        /// <summary>
        /// Left is the negated axis and Right the axis itself. OnNearestSide and OnBothSides both
        /// search two directions, left first; a value outside the four listed cases yields no
        /// directions and so an empty result.
        /// </summary>
        private List<DirectionAndSimpleSide> GetDirectionToMeasureIn()
        {
            var outDir = new List<DirectionAndSimpleSide>();
            var dir = _view.RightDirection;
            if (_isVertical)
            {
                dir = _view.UpDirection;
            }

            switch (_settings.SearchForForNearestSide)
            {
                case SearchForNearestDirection.OnNearestSide:
                case SearchForNearestDirection.OnBothSides:
                    outDir.Add(new DirectionAndSimpleSide(dir.Negate(), MeasureSide.Left));
                    outDir.Add(new DirectionAndSimpleSide(dir, MeasureSide.Right));
                    break;
                case SearchForNearestDirection.OnLeftSide:
                    outDir.Add(new DirectionAndSimpleSide(dir.Negate(), MeasureSide.Left));
                    break;
                case SearchForNearestDirection.OnRightSide:
                    outDir.Add(new DirectionAndSimpleSide(dir, MeasureSide.Right));
                    break;
            }

            return outDir;
        }

        private class DirectionAndSimpleSide
        {
            public XYZ Direction { get; set; }
            public MeasureSide SimpleSide { get; set; }

            public DirectionAndSimpleSide(XYZ direction, MeasureSide simpleSide)
            {
                Direction = direction;
                SimpleSide = simpleSide;
            }

            /// <summary>
            /// Any side other than Left maps to Left.
            /// </summary>
            public MeasureSide GetInversed()
            {
                if (SimpleSide == MeasureSide.Left)
                {
                    return MeasureSide.Right;
                }
                else
                {
                    return MeasureSide.Left;
                }
            }
        }
    }
}
