/*
 * Exchanges the values of two variables of any type passed by reference.
 */
namespace BelveTra.Utilities.GenericUtils
{
    public static class SwapUtills
    {
        public static void Swap<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }
    }
}
