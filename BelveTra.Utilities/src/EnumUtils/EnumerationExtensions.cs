using System;

namespace BelveTra.Utilities.EnumUtils
{
    public static class EnumerationExtensions
    {
        /// <summary>Whether the value is one of the enum's members; false for null.</summary>
        public static bool IsEnumDefined(Type enumType, object value) => value != null && Enum.IsDefined(enumType, value);

        /// <summary>Whether the value holds the other: by its bits for a [Flags] enum, else when the two are equal.</summary>
        public static bool Has<T>(this T value, T other) where T : struct
        {
            if (typeof(T).IsDefined(typeof(FlagsAttribute), false))
            {
                long otherBits = Convert.ToInt64(other);
                return (Convert.ToInt64(value) & otherBits) == otherBits;
            }
            return value.Equals(other);
        }
    }
}
