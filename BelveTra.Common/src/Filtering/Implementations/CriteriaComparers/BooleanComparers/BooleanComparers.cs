/*
 * Filter comparisons for Yes/No values. Each concrete class fixes a target integer and whether the
 * value read must equal it or differ from it. MeetsCriteria compares the provider's value as text
 * against the target. So an int 1, a string "1" and any other object whose ToString gives "1" all
 * count as yes.
 */
using BelveTra.Common.Filtering.Interfaces;
using BelveTra.Common.ValueProviders.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers.BooleanComparers
{
    /// <summary>
    /// Yes/No comparers: a Yes/No value is read as the integer 1 (yes) or 0 (no); the criteria value
    /// is not used.
    /// </summary>
    public abstract class BooleanComparer<TElement, TParameter> : ICriteriaComparer<TElement, TParameter, object>
    {
        private readonly int _value;
        private readonly bool _equal;

        protected BooleanComparer(string name, string guid, int value, bool equal)
        {
            Name = name;
            Guid = guid;
            _value = value;
            _equal = equal;
        }

        public string Name { get; set; }
        public string Guid { get; set; }

        /// <summary>
        /// Worked cases: a value of 1 gives "1" == "1", which is true, so Yes (1, true) is met and
        /// NotYes (1, false) is not. A null value compares null with the target text, which is
        /// false. So Yes and No are not met, while NotYes and NotNo are.
        /// </summary>
        public bool MeetsCriteria(TElement item, IValueGeterAndSetter<TElement, TParameter, object> valueProvider, object criteria) =>
            (valueProvider.Provide(item)?.ToString() == _value.ToString()) == _equal;
    }

    public class BooleanYes<TElement, TParameter> : BooleanComparer<TElement, TParameter>
    {
        public static string BooleanYesGuid = "3E8A0D5C-71B2-4F94-8C6D-A0F9E2B4D613";
        public BooleanYes() : base("Yes", BooleanYesGuid, 1, true) { }
    }

    public class BooleanNo<TElement, TParameter> : BooleanComparer<TElement, TParameter>
    {
        public static string BooleanNoGuid = "7B1F9C24-E6D0-4A38-9F57-C2D8A1E03B96";
        public BooleanNo() : base("No", BooleanNoGuid, 0, true) { }
    }

    public class BooleanNotYes<TElement, TParameter> : BooleanComparer<TElement, TParameter>
    {
        public static string BooleanNotYesGuid = "D05C3A87-2B9F-4E61-A4D3-6F8E0C7B15A2";
        public BooleanNotYes() : base("Not yes", BooleanNotYesGuid, 1, false) { }
    }

    public class BooleanNotNo<TElement, TParameter> : BooleanComparer<TElement, TParameter>
    {
        public static string BooleanNotNoGuid = "92F6E1B3-0C4A-4D7E-B85F-1A3D9C6E20F8";
        public BooleanNotNo() : base("Not no", BooleanNotNoGuid, 0, false) { }
    }
}
