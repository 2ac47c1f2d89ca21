/*
 * Identity converter: Convert and ConvertBack both return the input object unchanged, so it fills
 * a converter slot without altering anything.
 */
using BelveTra.Common.ValueConverter.Interfaces;
using System;

namespace BelveTra.Common.ValueConverter.Implementations
{
    public class EmptyValueConverter : IValueConverter<object, object>
    {
        public object Convert(object val, bool appendUnitSymbol = true)
        {
            return val;
        }
        public object ConvertBack(object val)
        {
            return val;
        }
    }
}
