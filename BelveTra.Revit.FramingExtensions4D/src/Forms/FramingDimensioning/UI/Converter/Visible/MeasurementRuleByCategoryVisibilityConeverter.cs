/*
 * Turns a measure rule into a visibility by checking whether the rule's category is in a set of
 * category ids. Derived classes choose the set in their constructors. The base class does the
 * lookup and hands the resulting bool to a BoolToVisibility converter with the same target type,
 * parameter and culture.
 */
using BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.ModelWrappers;
using System.Collections.Generic;
using System.Windows.Data;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB;
using System;
using System.Globalization;

namespace BelveTra.Revit.FramingExtensions4D.Forms.FramingDimensioning.UI.Converter.Visible
{
    // Categories are compared by their integer element id values
    // Also USE THIS ONLY FOR THE SAME DOCUMENT
    public class MeasurementRuleByCategoryVisibilityConeverterBase : IValueConverter
    {
        /// <summary>
        /// Must be filled by a derived constructor before Convert runs, since the base constructor
        /// leaves it unset.
        /// </summary>
        protected HashSet<int> _visibleForCategories;
        protected IValueConverter _boolToVisibilityConverter;

        public MeasurementRuleByCategoryVisibilityConeverterBase()
        {
            _boolToVisibilityConverter = new BoolToVisibility();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives false, while a non-null value of another type makes the cast
            // throw.
            var rule = (MeasureRuleWrapper)value;

            bool visible = false;
            if (rule != null)
            {
                visible = _visibleForCategories.Contains(rule.Category);
            }

            return _boolToVisibilityConverter.Convert(visible, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class MeasurementRuleByCategoryVisibilityConeverter : MeasurementRuleByCategoryVisibilityConeverterBase
    {
        public MeasurementRuleByCategoryVisibilityConeverter()
        {
            // Rules whose category is structural columns or structural framing count as visible.
            _visibleForCategories = new HashSet<int>
            {
                (int)BuiltInCategory.OST_StructuralColumns,
                (int)BuiltInCategory.OST_StructuralFraming,
            };
        }
    }


    public class MeasurementRuleJoinToLevelGridByCategoryVisibilityConverter : MeasurementRuleByCategoryVisibilityConeverterBase
    {
        public MeasurementRuleJoinToLevelGridByCategoryVisibilityConverter()
        {
            // Level and grid rules count as visible here.
            _visibleForCategories = new HashSet<int>
            {
                (int)BuiltInCategory.OST_Levels,
                (int)BuiltInCategory.OST_Grids
            };
        }
    }
}
