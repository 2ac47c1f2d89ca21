/*
 * Exposes two double comparisons as extension methods that forward unchanged to DoubleUtilities.
 */
namespace BelveTra.Utilities.Extensions
{
    public static class DoubleExtensionMethods
    {
        public static bool IsDoubleEqual(this double d1, double d2)
        {
            return DoubleUtilities.IsDoublesEqual(d1, d2);
        }
        
        public static bool IsLesOrEqual(this double d1, double d2)
        {
            return DoubleUtilities.IsLessOrEqual(d1, d2);
        }
    }
}
