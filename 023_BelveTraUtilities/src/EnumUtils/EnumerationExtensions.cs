using System;

namespace BelveTra.Utilities.EnumUtils
{
    public static class EnumerationExtensions
    {
        /// <summary>Whether the value is one of the enum's members; false for null.</summary>
        public static bool IsEnumDefined(Type enumType, object value) => value != null && Enum.IsDefined(enumType, value);
    }
}
