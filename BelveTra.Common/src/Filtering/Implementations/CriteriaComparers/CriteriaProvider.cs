/*
 * Builds the comparison lists a filter row offers for text, numeric and Yes/No values. Each call
 * creates new comparer instances in a new list, so a caller may keep or change its list without
 * affecting another row's.
 */
using System.Collections.Generic;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.BooleanComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.DoubleComparers;
using BelveTra.Common.Filtering.Implementations.CriteriaComparers.StringComparers;
using BelveTra.Common.Filtering.Interfaces;

namespace BelveTra.Common.Filtering.Implementations.CriteriaComparers
{
    /// <summary>
    /// The comparisons a filter row offers per kind of value.
    /// </summary>
    public static class CriteriaProvider<TElement, TParameter>
    {
        /// <summary>
        /// Text and numeric values share ParameterNullCriteriaComparer and
        /// ParameterNotNullCriteriaComparer after their own equality test. Yes/No values get only
        /// the four Yes/No comparers, none of which reads the criteria value.
        /// </summary>
        public static List<ICriteriaComparer<TElement, TParameter, object>> GetAllStringCriteriaComparers() =>
            new List<ICriteriaComparer<TElement, TParameter, object>>
            {
                new IsStringEqual<TElement, TParameter>(),
                new ParameterNullCriteriaComparer<TElement, TParameter>(),
                new ParameterNotNullCriteriaComparer<TElement, TParameter>(),
            };

        public static List<ICriteriaComparer<TElement, TParameter, object>> GetAllDoubleCriteriaComparers() =>
            new List<ICriteriaComparer<TElement, TParameter, object>>
            {
                new IsDoubleEqual<TElement, TParameter>(),
                new ParameterNullCriteriaComparer<TElement, TParameter>(),
                new ParameterNotNullCriteriaComparer<TElement, TParameter>(),
            };

        public static List<ICriteriaComparer<TElement, TParameter, object>> GetAllYesNoCriterias() =>
            new List<ICriteriaComparer<TElement, TParameter, object>>
            {
                new BooleanYes<TElement, TParameter>(),
                new BooleanNo<TElement, TParameter>(),
                new BooleanNotYes<TElement, TParameter>(),
                new BooleanNotNo<TElement, TParameter>(),
            };
    }
}
