/*
 * Decides whether a measurement option named by the binding parameter applies to an element view
 * type. It looks the view type up in a fixed map from view type to the set of option names allowed
 * there. Convert returns a boxed bool rather than a Visibility.
 */
using BelveTra.Revit.FramingDimensioning.BusinessLogic.Model.Rule.Enumerations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter
{
    public class MeasurementDetailsVisibility : IValueConverter
    {
        /// <summary>
        /// Filled once in the constructor. Plan, Top and Back share one set instance, and Bottom
        /// and Front share the other, so changing one set would affect every view type that points
        /// at it.
        /// </summary>
        private IDictionary<ElementViewType, HashSet<string>> _visibilityMap;

        /// <summary>
        /// Each constant's value equals its own name, so XAML parameters are written as these
        /// lowercase words.
        /// </summary>
        private const string vertical = nameof(vertical);
        private const string horizontal = nameof(horizontal);
        private const string length = nameof(length);
        private const string diagonalAcross = nameof(diagonalAcross);
        private const string totalDiagonal = nameof(totalDiagonal);

        public MeasurementDetailsVisibility()
        {
            var commonVisibleValues = new HashSet<string>() { vertical, horizontal, totalDiagonal };
            var plusNormalVisibleValues = new HashSet<string>() { vertical, horizontal, length, diagonalAcross, totalDiagonal };

            _visibilityMap = new Dictionary<ElementViewType, HashSet<string>>
            {
                [ElementViewType.Plan] = commonVisibleValues,
                [ElementViewType.Top] = commonVisibleValues,
                [ElementViewType.Bottom] = plusNormalVisibleValues,
                [ElementViewType.Front] = plusNormalVisibleValues,
                [ElementViewType.Back] = commonVisibleValues,
            };
        }

        /// <summary>
        /// The parameter must match one of the option names exactly, case included. A view type
        /// that is not in the map returns false, and a null parameter throws on
        /// ToString.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => _visibilityMap.TryGetValue((ElementViewType)value, out var visibleValues) && visibleValues.Contains(parameter.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
