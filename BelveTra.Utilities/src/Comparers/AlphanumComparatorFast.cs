using System;
using System.Collections.Generic;

namespace BelveTra.Utilities.Comparers
{
    /// <summary>
    /// Natural ("alphanumeric") order of the items' text: runs of digits compare by their number, so
    /// "Stud 2" comes before "Stud 10"; other runs compare as text. Null sorts first.
    /// </summary>
    public class AlphanumComparatorFast<T> : IComparer<T>
    {
        private readonly StringComparison _textComparison;

        public AlphanumComparatorFast(bool ignoreCase = true)
            : this(ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture)
        {
        }

        protected AlphanumComparatorFast(StringComparison textComparison)
        {
            _textComparison = textComparison;
        }

        public int Compare(T x, T y)
        {
            string s1 = x?.ToString(), s2 = y?.ToString();
            if (s1 == null || s2 == null) return s1 == null ? (s2 == null ? 0 : -1) : 1;

            int i1 = 0, i2 = 0;
            while (i1 < s1.Length && i2 < s2.Length)
            {
                string chunk1 = NextChunk(s1, ref i1), chunk2 = NextChunk(s2, ref i2);
                int result = char.IsDigit(chunk1[0]) && char.IsDigit(chunk2[0])
                    ? CompareNumbers(chunk1, chunk2)
                    : string.Compare(chunk1, chunk2, _textComparison);
                if (result != 0) return result;
            }
            return (s1.Length - i1).CompareTo(s2.Length - i2);
        }

        private static string NextChunk(string s, ref int index)
        {
            int start = index;
            bool digits = char.IsDigit(s[index]);
            while (index < s.Length && char.IsDigit(s[index]) == digits) index++;
            return s.Substring(start, index - start);
        }

        // Compares digit runs of any length by value, then the one with fewer leading zeros first.
        private static int CompareNumbers(string n1, string n2)
        {
            string t1 = n1.TrimStart('0'), t2 = n2.TrimStart('0');
            int result = t1.Length.CompareTo(t2.Length);
            if (result == 0) result = string.CompareOrdinal(t1, t2);
            return result != 0 ? result : n1.Length.CompareTo(n2.Length);
        }
    }
}
