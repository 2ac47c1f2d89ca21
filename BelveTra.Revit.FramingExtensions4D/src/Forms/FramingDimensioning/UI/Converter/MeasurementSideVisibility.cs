/*
 * Decides whether a measurement side option, named by the binding parameter, applies to a
 * measurement row. It reads the view type and measurement type from either of two wrapper types
 * and remaps diagonal measurements in some views. It then checks the parameter against a per-type
 * set of option names and returns a boxed bool.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Enumerations;
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter
{
    public class MeasurementSideVisibility : IValueConverter
    {
        /// <summary>
        /// Only Horizontal and Vertical carry an option. The three diagonal kinds map to empty
        /// sets, so they return false unless they are remapped first.
        /// </summary>
        private IDictionary<MeasurementType, HashSet<string>> _measurmentMap;

        public MeasurementSideVisibility()
        {
            _measurmentMap = new Dictionary<MeasurementType, HashSet<string>>
            {
                [MeasurementType.Horizontal] = new HashSet<string>() { "horizontal" },
                [MeasurementType.Vertical] = new HashSet<string>() { "vertical" },
                [MeasurementType.Diagonal] = new HashSet<string>(),
                [MeasurementType.TotalDiagonal] = new HashSet<string>(),
                [MeasurementType.DiagonalAcross] = new HashSet<string>(),
            };
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Defaults used when the value is neither wrapper type, so such a value counts as a
            // horizontal measurement in plan view.
            var viewType = ElementViewType.Plan;
            var measureType = MeasurementType.Horizontal;
            if (value is MeasurementDetailsWrapper measurement)
            {
                viewType = measurement.ViewType;
                measureType = measurement.MeasurementType;
            }

            //NearestElementMeasurementDetailsWrapper part
            if (value is NearestElementMeasurementDetailsWrapper nearestElementMeasurement)
            {
                viewType = nearestElementMeasurement.ViewType;
                measureType = nearestElementMeasurement.MeasurementType;
            }

            // Example: a Diagonal measurement in Plan becomes Horizontal and shows the
            // "horizontal" option, and in Top it becomes Vertical. In any other view it stays
            // Diagonal, and every parameter yields false.
            if (measureType == MeasurementType.Diagonal)
                switch (viewType)
                {
                    case ElementViewType.Plan: measureType = MeasurementType.Horizontal; break;
                    case ElementViewType.Top: measureType = MeasurementType.Vertical; break;
                }

            return _measurmentMap[measureType].Contains(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
