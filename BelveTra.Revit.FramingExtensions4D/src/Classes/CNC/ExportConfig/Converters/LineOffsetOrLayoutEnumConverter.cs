/*
 * WPF value converter, also usable directly as a markup extension, that shows a value either as a
 * length in the document's display units or as the description of a NailingLinePosition, and
 * parses text typed by the user back into one of them. ConvertBack tries a length first and then a
 * case-insensitive lookup among the position descriptions gathered by the constructor. Length
 * conversion in either direction depends on Doc holding a Revit Document.
 */
using Autodesk.Revit.DB;
using BelveTra.Revit.FramingExtensions4D.Classes.Parts.PartAnalysis.CncNailing;
using BelveTra.Revit.FramingExtensions4D.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace BelveTra.Revit.FramingExtensions4D.Classes.CNC.ExportConfig.Converters
{
    public class LineOffsetOrLayoutEnumConverter : MarkupExtension, IValueConverter
    {
        public LineOffsetOrLayoutEnumConverter()
        {
            // Keys are lower-cased descriptions so lookups ignore case; Unknown is left out so it
            // cannot be typed back. Two values with the same description would make Add throw
            // here.
            _linePositions = new Dictionary<string, NailingLinePosition>();
            foreach (NailingLinePosition item in Enum.GetValues(typeof(NailingLinePosition)))
                if (item != NailingLinePosition.Unknown)
                    _linePositions.Add(item.GetDescription().ToLower(), item);
        }

        private Dictionary<string, NailingLinePosition> _linePositions;

        /// <summary>
        /// Typed as object so it can be set from XAML; lengths are converted only when it holds a
        /// Document.
        /// </summary>
        public object Doc { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is null || value == DependencyProperty.UnsetValue)
                    return "0";
                // An enum value's text is its name, which fails to parse as a number, so it
                // reaches the description branch. A number with no Document set falls through to
                // "0".
                if (double.TryParse(value.ToString(), out double d))
                {
                    if (Doc is Document doc)
                        return UnitUtilities.MyUnit.ConvertLengthFromApiToVisibleStringValue(d, doc);
                }
                else return ((NailingLinePosition)value).GetDescription();
            }
            catch
            {
            }
            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var s = value.ToString();
                var parsed = false;
                // parsed is set through the ref argument and tells whether the text was a valid
                // length.
                var apiValue = UnitUtilities.MyUnit.ConvertLengthToApiFromVisibleStringValue(s, Doc as Document, ref parsed);
                if (parsed)
                    return apiValue;
                // Trimming and lower-casing here mirrors the key format, so a description with
                // different casing or surrounding spaces still matches.
                if (_linePositions.ContainsKey(s.Trim().ToLower()))
                    return _linePositions[s.Trim().ToLower()];
            }
            catch
            {
            }
            // When neither parse succeeds or anything throws, the result is a boxed int 0.
            return 0;
        }

        /// <summary>
        /// Returns itself so the converter can be written inline in a binding without a resource
        /// entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }
    }


}
