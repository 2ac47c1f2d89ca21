/*
 * Narrows the layout rule choices shown for a detail placement. The layout case set at
 * construction (line-based or not, X axis or not, and the layout direction) first decides whether
 * FixedSpacing is removed or kept as one of only two choices. A boolean converter parameter then
 * either drops FixedNumberAndRelativeToLength or keeps only the two fixed-number rules. Each
 * choice is compared by parsing its Value name as a LayoutRule.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BelveTra.Revit.FramingExtensions4D.Forms.MarkupExtensions;
using BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.WorkShop;

namespace BelveTra.Revit.FramingExtensions4D.Forms.SmartDetails.Converters
{
    public class LayoutRuleConverter : IValueConverter
    {
        /// <summary>
        /// These flags are set only by the three-argument constructor.
        /// </summary>
        private bool _isLineBased;
        private bool _isXAxis;
        private LayoutDirection _layoutDirection;

        public LayoutRuleConverter(bool isLineBased, bool isXAxis, LayoutDirection layoutDirection)
        {
            _layoutDirection = layoutDirection;
            _isXAxis = isXAxis;
            _isLineBased = isLineBased;
        }

        /// <summary>
        /// With this constructor the flags stay false, so the first filter branch removes
        /// FixedSpacing.
        /// </summary>
        public LayoutRuleConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A value that is not a member array makes ToList throw; the catch then returns
                // the value unchanged.
                var newList = (value as MultilangEnumerationExtension.EnumerationMember[]).ToList();
                if (_isLineBased || !_isXAxis)
                {
                    newList = newList.Where(x => !IsFixedSpacing(x.Value)).ToList();
                }
                else
                {
                    // On the X axis of a non-line-based layout, only Start and End directions keep
                    // FixedSpacing.
                    if(_layoutDirection != LayoutDirection.Start && _layoutDirection != LayoutDirection.End)
                    {
                        newList = newList.Where(x => !IsFixedSpacing(x.Value)).ToList();
                    }
                    else
                    {
                        // For Start or End, only FixedSpacing and fixednumberAndfixeddistance
                        // remain.
                        newList = newList.Where(x => IsFixedSpacing(x.Value) || IsFixedNumberAndFixedSpacing(x.Value)).ToList();
                    }
                }

                // When the parameter is null or does not parse as a bool, control falls to the
                // final return, which hands back the original value without the filtering above.
                var allowRelativeDistance = AllowRelativeDistance(parameter);
                if (allowRelativeDistance != null)
                {
                    if (newList != null)
                    {
                        if (!allowRelativeDistance.Value)
                        {
                            return newList.Where(x => !IsRelativeDistance(x.Value)).ToArray();
                        }

                        // Example: on the X axis with direction Start and parameter "True",
                        // FixedSpacing and fixednumberAndfixeddistance survive the first step, and
                        // this step leaves only fixednumberAndfixeddistance.
                        return newList.Where(x => IsFixedNumberOrRelativeDistance(x.Value)).ToArray();
                    }
                }
            }catch { }


            return value;
        }

        /// <summary>
        /// Each helper parses the member value's string form as a LayoutRule; text that matches no
        /// rule gives false.
        /// </summary>
        public bool IsRelativeDistance(object argValue)
        {
            if (Enum.TryParse(argValue.ToString(), out LayoutRule layoutRule))
            {
                return layoutRule == LayoutRule.FixedNumberAndRelativeToLength;
            }

            return false;
        }
        public bool IsFixedNumberAndFixedSpacing(object argValue)
        {
            if (Enum.TryParse(argValue.ToString(), out LayoutRule layoutRule))
            {
                return layoutRule == LayoutRule.fixednumberAndfixeddistance;
            }
            return false;
        }
        public bool IsFixedSpacing(object argValue)
        {
            if (Enum.TryParse(argValue.ToString(), out LayoutRule layoutRule))
            {
                return layoutRule == LayoutRule.FixedSpacing;
            }

            return false;
        }

        public bool IsFixedNumberOrRelativeDistance(object argValue)
        {
            if (Enum.TryParse(argValue.ToString(), out LayoutRule layoutRule))
            {
                return layoutRule == LayoutRule.FixedNumberAndRelativeToLength || layoutRule== LayoutRule.fixednumberAndfixeddistance;
            }

            return false;
        }

        /// <summary>
        /// Accepts any parameter whose text parses as a bool, such as the string "false".
        /// </summary>
        private static bool? AllowRelativeDistance(object parameter)
        {
            if (parameter != null)
            {
                if (bool.TryParse(parameter.ToString(), out bool result))
                {
                    return result;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
