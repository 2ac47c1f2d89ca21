/*
 * Turns each element into a one- or two-entry size measurement. A size provider passed in by the
 * subclass builds the full measurement, and the MeasureSide flags pick its first and/or last
 * measure. Elements whose measurement has no segments are skipped before any side check. An empty
 * input, or one where no element has segments, therefore returns an empty list without throwing,
 * even for a rejected side.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Base;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Measure;
using System;
using System.Collections.Generic;

namespace BelveTra.Revit.FramingDimensioning.BusinessLogic.Measure.MeasureStrategies
{
    public abstract class SizeMeasurementStrategy : IMeasurementStrategy
    {
        #region Constructor(s)
        /// <summary>
        /// Set once at construction and applied to every element.
        /// </summary>
        private MeasureSide _side;
        private Func<ElementMeasureBase, Measurement> _sizeProvider;
        public SizeMeasurementStrategy(MeasureSide side, Func<ElementMeasureBase, Measurement> sizeProvider)
        {
            _side = side;
            _sizeProvider = sizeProvider;
        }

        #endregion


        #region Public Methods


        public virtual IList<Measurement> Measure(IEnumerable<ElementMeasureBase> measurables)
        {
            return MeasureLength(measurables);
        }

        #endregion



        #region Private Methods
        private IList<Measurement> MeasureLength(IEnumerable<ElementMeasureBase> measureElements)
        {
            var widths = new List<Measurement>();
            foreach (var measurable in measureElements)
            {
                var width = _sizeProvider(measurable);

                // Zero segments means there is nothing to dimension, so the element adds no entry.
                if (width.TotalSegements > 0)
                {

                    widths.Add(GetMeasurementBySide(width, _side));
                }
            }
            return widths;
        }



        /// <summary>
        /// Location line, rebar center, reference lines and both reference-plane sides throw
        /// ArgumentException whenever the flags include them, even if Left or Right is also set.
        /// </summary>
        public Measurement GetMeasurementBySide(Measurement measurement, MeasureSide side)
        {
            if (side.HasFlag(MeasureSide.LocationLine))
            {
                throw new ArgumentException("Location Line is invalid choice");
            }

            if (side.HasFlag(MeasureSide.RebarCenter))
            {
                throw new ArgumentException("RebarCenter is invalid choice");
            }

            if (side.HasFlag(MeasureSide.ReferenceLines))
            {
                throw new ArgumentException("ReferenceLines is invalid choice");
            }

            if (side.HasFlag(MeasureSide.MostOutsideReferencePlanes))
            {
                throw new ArgumentException("MostOutsideReferencePlanes is invalid choice");
            }

            if (side.HasFlag(MeasureSide.CenterReferencePlanes))
            {
                throw new ArgumentException("CenterReferencePlanes is invalid choice");
            }


            // The copy keeps the order direction and direction. Left adds the first measure with
            // its value and Right adds the last, so setting both gives two entries. Setting
            // neither gives an empty measurement, which is still added to the result.
            Measurement m = new Measurement(measurement.OrderDirection, measurement.Direction);

            if (side.HasFlag(MeasureSide.Left))
            {
                m.Add(measurement.FirstMeasure, measurement[measurement.FirstMeasure]);
            }

            if (side.HasFlag(MeasureSide.Right))
            {
                m.Add(measurement.LastMeasure, measurement[measurement.LastMeasure]);
            }

            return m;
        }

        #endregion
    }
}
