/*
 * Visits every index of an array of any rank and calls an action with the array and the current
 * index tuple. ArrayTraverse works like an odometer. ForEach calls the action, then Step advances
 * the first dimension fastest and carries into later dimensions until the last index has been
 * produced.
 */
using System;

namespace BelveTra.Utilities.ArrayExtensions
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // An array with any zero-length dimension has no elements. Without this return, the
            // do-while would still call the action once with all zeros.
            if (array.LongLength == 0)
            {
                return;
            }

            ArrayTraverse walker = new ArrayTraverse(array);
            // The action receives the same Position array every time, changed in place by Step, so
            // copy it to keep an index. For a 2x3 array the order is [0,0], [1,0], [0,1], [1,1],
            // [0,2], [1,2].
            do action(array, walker.Position);
            while (walker.Step());
        }
    }

    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }

            Position = new int[array.Rank];
        }

        /// <summary>
        /// Increments the lowest dimension still below its maximum and resets all lower dimensions
        /// to zero. Returns false once every dimension is at its maximum.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
                    {
                        Position[j] = 0;
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
