using System;

namespace BelveTra.Utilities.Comparers
{
    /// <summary>
    /// Natural order like AlphanumComparatorFast, with the text runs compared in the invariant
    /// culture, ignoring case, so the order does not change with the user's language.
    /// </summary>
    public class AlphanumComparatorIvariantCultureInfo<T> : AlphanumComparatorFast<T>
    {
        public AlphanumComparatorIvariantCultureInfo() : base(StringComparison.InvariantCultureIgnoreCase)
        {
        }
    }
}
