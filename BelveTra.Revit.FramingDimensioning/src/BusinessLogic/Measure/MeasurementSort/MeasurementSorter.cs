/*
 * Places dimension measurements at anchor points beside what they measure, and stacks measurements
 * that share an anchor so they step outward one after another. A side provider picks each anchor,
 * and an offset provider gives the direction and whether the measurement joins the shared stack.
 * Every displacement comes from GetOffsetVector, scaled by snap distance, view scale and the
 * base-plus-step coefficients. The _sideOffsets counter lives as long as the sorter, so repeated
 * MoveToSide calls keep stacking on the same anchors.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using BelveTra.Common.ValueProviders.Interfaces;
using BelveTra.ElementUtils.DimensionsUtils;
using BelveTra.Geometry;
using BelveTra.Geometry.Comparers;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort.SideProviders;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.DTOs;
using BelveTra.Revit.FramingDimensioning.Common.Converters;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasurementSort
{
    public class MeasurementSorter
    {
        /// <summary>
        /// Компаратор точек.
        /// </summary>
        private IEqualityComparer<XYZ> _pointEqualityComparer;

        /// <summary>
        /// Сдвиганные на данную сторону измерения.
        /// </summary>
        private IDictionary<XYZ, /*offset*/int> _sideOffsets;

        /// <summary>
        /// Базовый смещение.
        /// </summary>
        private double _baseOffsetCoef;

        /// <summary>
        /// Смещение между измерениями.
        /// </summary>
        private double _offsetCoef;

        /// <summary>
        /// Масштаб плана.
        /// </summary>
        private double _viewScale;

        /// <summary>
        /// Passes an EmptyConverter for the three coefficients.
        /// </summary>
        public MeasurementSorter(double baseOffsetCoef, double offsetCoef, double viewScale) : this(baseOffsetCoef, offsetCoef, viewScale, new EmptyConverter<double>()) { }

        public MeasurementSorter(double baseOffsetCoef, double offsetCoef, double viewScale, IValueProvider<double, double> converter)
        {
            // Each stored coefficient is the converter's output, not the raw argument.
            _baseOffsetCoef = converter.Provide(baseOffsetCoef);
            _offsetCoef = converter.Provide(offsetCoef);
            _viewScale = converter.Provide(viewScale);
            _pointEqualityComparer = new PointEqualityComparer();
            _sideOffsets = new Dictionary<XYZ, /*offset*/int>(_pointEqualityComparer);
        }

        public void MoveToSide(IEnumerable<Measurement> measurements, IMeasurementSideProvider sideProvider, Func<XYZ, Measurement, Offset> offsetDirectionProvider)
        {
            // With snapDist 0 the offset vector is zero, so each measurement lands exactly on its
            // anchor whatever its stacking step.
            MoveToSide(measurements, 0, sideProvider, offsetDirectionProvider);
        }

        public void MoveToSide(IEnumerable<Measurement> measurements, double snapDist, IMeasurementSideProvider sideProvider, Func<XYZ, Measurement, Offset> offsetDirectionProvider)
        {
            foreach (var measurement in measurements)
            {
                var point = sideProvider.Provide(measurement);
                var offset = offsetDirectionProvider(point, measurement);

                var count = 0;
                // Stacked measurements take the current count as their step and then increment it:
                // the first at an anchor gets step 0, the second step 1, and so on.
                if (!offset.OffsetSeparately)
                {
                    _sideOffsets.TryGetValue(point, out count);
                    _sideOffsets[point] = count + 1;
                }
                else if (measurement.MoveToSideManager != null)
                {
                    count = measurement.MoveToSideManager.GetOffset(measurement);
                }
                else if (measurement.Tag == "DiagonalTotalInTab")
                {
                    continue;
                }
                
                var offsetVector = GetOffsetVector(offset.Direction, snapDist, count);
                measurement.MoveTo(point + offsetVector);
            }
        }

        public void OffsetDimension(Measurement measurement, double snapDist, double times = 1)
        {
            // Offsets along the measurement's own direction, by one step unless told otherwise.
            OffsetDimension(measurement, measurement.Direction, snapDist, times);
        }

        public void OffsetDimension(Measurement measurement, XYZ direction, double snapDist, double times)
        {
            // Moves relative to the current position, whereas MoveToSide places the measurement at
            // an absolute point.
            measurement.Move(GetOffsetVector(direction, snapDist, times));
        }

        private void OffsetDimensions(IEnumerable<DimensionMeasure> measurements)
        {
            // A fresh counter is made for each call, keyed by direction, so measurements facing
            // one direction get steps 0, 1, 2 in input order.
            var dictionary = new Dictionary<XYZ, /*offsets*/int>(_pointEqualityComparer);

            foreach (var item in measurements)
            {
                if (!dictionary.ContainsKey(item.Measurement.Direction))
                {
                    dictionary.Add(item.Measurement.Direction, 0);
                }

                // snapDist stays 0.0, and so gives no movement, unless the Do callback runs and
                // reads the type's snap distance.
                var snapDist = 0.0;
                item.DimensionType.Do(d =>
                {
                    snapDist = d.GetSnapDistance();
                });
                OffsetDimension(item.Measurement, snapDist, dictionary[item.Measurement.Direction]++);
            }
        }

        private XYZ GetOffsetVector(XYZ direction, double snapDist, double times)
        {
            // Example: base 2, step coefficient 1.5 and times 2 give 5; with snapDist 0.01 and
            // view scale 50, the vector is direction × 2.5. A zero direction gives a zero vector.
            var offset = _baseOffsetCoef + _offsetCoef * times;

            return direction * snapDist * offset * this._viewScale;
        }
    }
}
