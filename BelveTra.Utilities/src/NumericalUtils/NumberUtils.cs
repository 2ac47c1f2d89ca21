/*
 * Int parity extensions; IsOdd tests for a nonzero remainder, so -3 (remainder -1) counts as odd.
 */
namespace BelveTra.Utilities.NumericalUtils
{
    public static class NumberUtils
    {
        public static bool IsEven(this int number)
        {
            return number % 2 == 0;
        }

        public static bool IsOdd(this int number)
        {
            return number % 2 != 0;
        }
    }
}
